using ValteVik.Contracts;

namespace ValteVik.Tests.Intelligence;

internal static class Sessions
{
    /// <summary>
    /// A fixed start keeps CapturedAt values and names repeatable.
    /// </summary>
    internal static readonly DateTimeOffset Start = new(2025, 3, 1, 9, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// seconds is an offset from Start, so steps at 1 and 1.5 are half a second apart.
    /// </summary>
    internal static CaptureStep Step(ActionKind kind, string title, double seconds, string? label = null, string? role = null) => new()
    {
        Id = Guid.NewGuid(),
        Kind = kind,
        Target = new ActionTarget { AncestryLabels = [], AppName = "Notepad", WindowTitle = "Untitled", Label = label, Role = role },
        CapturedAt = Start.AddSeconds(seconds),
        DisplayID = 1,
        DisplayFrame = new LogicalRect(0, 0, 1920, 1080),
        ScaleFactor = 1,
        IsOutcomeUnchangedConfirmed = false,
        Title = title,
        Caption = "",
        IsSkipped = false,
        IsFramed = false,
        FramingTightness = 3,
        ShowsClickHighlight = true,
        Annotations = []
    };

    /// <summary>
    /// The steps are copied into the manifest in the order given, and the session is marked
    /// finished.
    /// </summary>
    internal static SessionManifest Manifest(params CaptureStep[] steps) => new()
    {
        SchemaVersion = SessionManifest.CurrentSchemaVersion,
        OriginPlatform = CapturePlatform.Windows,
        Id = Guid.NewGuid(),
        Name = "ValteVik 2025-03-01",
        CreatedAt = Start,
        UpdatedAt = Start,
        Mode = CaptureMode.Steps,
        Target = CaptureTarget.Display,
        SourceLanguage = "en",
        Steps = [.. steps],
        Tags = [],
        IsFinished = true
    };
}
