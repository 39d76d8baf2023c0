/*
 * Holds launch settings and checks that their mode, target and optional region fall within the
 * supported values.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Settings;

/// <summary>Current launch settings.</summary>
public sealed record CapturePreferences
{
    public CaptureMode Mode { get; init; }
    public CaptureTarget Target { get; init; }
    public LogicalRect? Region { get; init; }
    public bool HighlightsActions { get; init; } = true;
    public bool MergesTyping { get; init; } = true;

    /// <summary>
    /// A Steps or Video scope overrides Mode, and a null or other scope falls back to Mode.
    /// </summary>
    public CaptureMode ModeForScope(CaptureMode? scope) =>
        scope is CaptureMode.Steps or CaptureMode.Video ? scope.Value : Mode;

    internal bool IsSupported() =>
        Mode is CaptureMode.Steps or CaptureMode.Video &&
            Target is CaptureTarget.Display or CaptureTarget.ActiveWindow or CaptureTarget.Region &&
            (Region is not { } region || IsPixelRegion(region));

    /// <summary>
    /// The region must sit on whole pixels within int range, with even sizes of at least 2, and its
    /// right and bottom edges must not pass int.MaxValue. For example, a width of 3 or an X of 10.5
    /// fails.
    /// </summary>
    static bool IsPixelRegion(LogicalRect region) => region.X is >= int.MinValue and <= int.MaxValue &&
        region.Y is >= int.MinValue and <= int.MaxValue &&
        region.X == Math.Truncate(region.X) && region.Y == Math.Truncate(region.Y) &&
        region.Width is >= 2 and <= int.MaxValue && region.Width % 2 == 0 &&
        region.Height is >= 2 and <= int.MaxValue && region.Height % 2 == 0 &&
        region.X + region.Width <= int.MaxValue && region.Y + region.Height <= int.MaxValue;
}
