/*
 * Records a browser capture session: it checks typed and committed addresses as http or https
 * URIs, collects navigation, click and form steps into an ordered draft, attaches PNG screenshots
 * under a total byte budget, and turns the draft into a session manifest through
 * LocalDocumentPlanner. Each form edit or submit is remembered with its form name, and that map
 * decides which steps may take screenshots, which become repair candidates and which captions are
 * cleared. Repairs use a two-phase handshake. ReviewRepairs snapshots the draft id and both
 * revision counters, and ApplyRepairs accepts a selection only if none of them has changed since.
 */
using ValteVik.Contracts;
using ValteVik.Intelligence;
using System.Globalization;

namespace ValteVik.Windows.Project;

public static class BrowserAddress
{
    public static Uri? FromAddressBar(string text)
    {
        var value = text.Trim();
        return value.Length == 0 ? null
            : HttpUri(value.Contains("://", StringComparison.Ordinal) ? value : $"https://{value}");
    }
    public static string? ScreenshotOrigin(string? committedAddress) => HttpUri(committedAddress)?.GetLeftPart(UriPartial.Authority);

    public static Uri? HttpUri(string? value)
    {
        // Rejects backslashes, control characters, relative or malformed text, non-http schemes
        // and empty hosts before looking at the raw authority.
        if (string.IsNullOrEmpty(value) || value.Contains('\\') || value.Any(char.IsControl) ||
            !Uri.TryCreate(value, UriKind.Absolute, out var uri) ||
            (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) || string.IsNullOrEmpty(uri.Host) ||
            !uri.IsWellFormedOriginalString())
            return null;
        var scheme = value.IndexOf("://", StringComparison.Ordinal);
        if (scheme < 0) return null;
        var authority = value.AsSpan(scheme + 3);
        var end = authority.IndexOfAny('/', '?', '#');
        if (end >= 0) authority = authority[..end];
        return authority.Contains('@') ? null : uri;
    }
}
/// <summary>
/// The default value has no address and is not the demo, so HasContent is false.
/// </summary>
public readonly record struct BrowserTabPage
{
    BrowserTabPage(Uri? address, bool isDemo)
    {
        Address = address;
        IsDemo = isDemo;
    }

    public Uri? Address { get; }
    public bool IsDemo { get; }
    public static BrowserTabPage Demo { get; } = new((Uri?)null, true);
    public bool HasContent => Address is not null || IsDemo;

    /// <summary>
    /// "about:blank" maps to Demo only when allowsDemo is set; otherwise HttpUri rejects it and the
    /// result is the empty default.
    /// </summary>
    public static BrowserTabPage FromSource(string source, bool allowsDemo = false) =>
        source == "about:blank" && allowsDemo ? Demo :
        BrowserAddress.HttpUri(source) is { } uri ? new(uri, false) : default;
    /// <summary>
    /// Keeps the current page when it has content and falls back to the requested page only when it
    /// does not.
    /// </summary>
    public BrowserTabPage ForRecovery(BrowserTabPage requested) => HasContent ? this : requested;
}
public sealed record BrowserCapturePublication(
    SessionManifest Manifest,
    IReadOnlyDictionary<string, ReadOnlyMemory<byte>> Screenshots,
    BrowserRecordingFile? Recording = null, BrowserTutorialAssets? Tutorial = null);
/// <summary>
/// Holds the snapshot that ApplyRepairs checks against the draft; its internal constructor means
/// only the draft creates it.
/// </summary>
public sealed class BrowserRepairReview
{
    internal BrowserRepairReview(
        Guid draftId, int recordingRevision, int repairRevision, CaptureStep[] candidates)
    {
        DraftId = draftId;
        RecordingRevision = recordingRevision;
        RepairRevision = repairRevision;
        Candidates = Array.AsReadOnly(candidates);
    }

    internal Guid DraftId { get; }
    internal int RecordingRevision { get; }
    internal int RepairRevision { get; }
    public IReadOnlyList<CaptureStep> Candidates { get; }
}
public sealed class BrowserCaptureDraft
{
    /// <summary>
    /// The same limit also caps labels at 100 text elements in NormalizeLabel.
    /// </summary>
    public const int StepLimit = 100;
    /// <summary>
    /// Budget for all screenshots together, tracked by ScreenshotBytes.
    /// </summary>
    public const int ScreenshotByteLimit = 96_000_000;

    readonly Guid _id = Guid.NewGuid();
    readonly List<CaptureStep> _steps = [];
    /// <summary>
    /// Maps a step id to its form name and whether the step was a submit (true) or an edit (false).
    /// </summary>
    readonly Dictionary<Guid, (string Form, bool Submit)> _formResults = [];
    /// <summary>
    /// Steps in this set come out of Finish marked as skipped.
    /// </summary>
    readonly HashSet<Guid> _repairedSteps = [];
    readonly Dictionary<string, ReadOnlyMemory<byte>> _screenshots = new(StringComparer.Ordinal);
    string? _name;
    DateTimeOffset _createdAt;
    /// <summary>
    /// Raised on every Start; recorders must pass the value they were given, so events from an
    /// earlier recording run are dropped.
    /// </summary>
    int _revision;
    /// <summary>
    /// Raised whenever the repaired set changes, which makes every outstanding review stale.
    /// </summary>
    int _repairRevision;

    public int Count => _steps.Count;
    public bool AtLimit => Count >= StepLimit;
    public int RepairedCount => _repairedSteps.Count;
    public int ScreenshotBytes { get; private set; }
    public bool IsRecording { get; private set; }
    public int? RecordingRevision => IsRecording ? _revision : null;

    /// <summary>
    /// The name and creation time are set only by the first successful Start; later starts keep
    /// them. It fails when the draft is full or already recording.
    /// </summary>
    public bool Start(string name, DateTimeOffset now)
    {
        if (AtLimit || IsRecording) return false;
        if (_name is null)
        {
            _name = name;
            _createdAt = now;
        }
        _revision++;
        IsRecording = true;
        return true;
    }

    public void Pause() => IsRecording = false;

    /// <summary>
    /// Returns the ids of form edit steps, that is, every entry that is not a submit.
    /// </summary>
    public IReadOnlySet<Guid> TutorialValidationFailures() => _formResults
        .Where(result => !result.Value.Submit).Select(result => result.Key).ToHashSet();

    public CaptureStep? RecordNavigation(
        int? revision, string title, string label, BrowserViewport viewport, string? appName, DateTimeOffset now,
        double? recordingTime = null) =>
        RecordStep(revision, ActionKind.Navigation, title, "", label, null, viewport, appName, now, recordingTime);

    public CaptureStep? RecordWebAction(
        int? revision, BrowserPageAction action, string title, string caption, BrowserViewport viewport, string? appName,
        DateTimeOffset now, double? recordingTime = null)
    {
        // Scroll actions never become steps.
        if (action.Kind == BrowserPageActionKind.Scroll) return null;
        // Edit becomes TextInput and both Click and Submit become Click; an empty label is stored
        // as null.
        var step = RecordStep(
            revision, action.Kind == BrowserPageActionKind.Edit ? ActionKind.TextInput : ActionKind.Click, title, caption,
            action.Label.Length > 0 ? action.Label : null, action.Control, viewport, appName, now, recordingTime);
        // A form entry is kept only when a step was made, the form name is non-empty and the
        // action was an edit or a submit.
        if (step is not null && action.Form is { Length: > 0 } form &&
            action.Kind is BrowserPageActionKind.Edit or BrowserPageActionKind.Submit)
            _formResults.Add(step.Id, (form, action.Kind is BrowserPageActionKind.Submit));
        return step;
    }

    CaptureStep? RecordStep(
        int? revision, ActionKind kind, string title, string caption, string? label, string? control,
        BrowserViewport viewport, string? appName, DateTimeOffset now, double? recordingTime)
    {
        // Returns null while paused, for a stale or null revision, when full, or for a viewport
        // under 1 pixel in either dimension.
        if (!IsRecording || revision != _revision || AtLimit || viewport.Width < 1 || viewport.Height < 1) return null;
        // A recording time is kept only when it is non-negative and finite, so -1, NaN or infinity
        // become null.
        var step = new CaptureStep
        {
            Id = Guid.NewGuid(),
            Kind = kind,
            Target = new()
            {
                Label = label, Role = kind is ActionKind.TextInput ? "AXTextField" : "AXButton",
                Identifier = control, AppName = appName, AncestryLabels = []
            },
            CapturedAt = now,
            RecordingTime = recordingTime is >= 0 and { } time && double.IsFinite(time) ? time : null,
            DisplayID = 0,
            DisplayFrame = new(0, 0, viewport.Width, viewport.Height),
            ScaleFactor = 1, Title = title, Caption = caption,
            IsSkipped = false, IsOutcomeUnchangedConfirmed = false, IsFramed = false,
            FramingTightness = 3, ShowsClickHighlight = false,
            Annotations = []
        };
        _steps.Add(step);
        // Adding the hundredth step pauses the draft, and Start then refuses to resume.
        if (AtLimit)
            Pause();
        return step;
    }

    public bool AttachScreenshot(Guid stepID, BrowserViewport viewport, ReadOnlyMemory<byte> png,
        int toolbarPixels = 0) => AttachScreenshot(stepID, viewport, viewport, png, toolbarPixels);
    public bool AttachScreenshot(
        Guid stepID, BrowserViewport stepViewport, BrowserViewport imageViewport, ReadOnlyMemory<byte> png,
        int toolbarPixels = 0)
    {
        var index = _steps.FindIndex(step => step.Id == stepID);
        // The check compares the image size with the remaining budget, and ScreenshotScale must
        // yield a scale for the image.
        if (index < 0 || png.Length > ScreenshotByteLimit - ScreenshotBytes ||
            imageViewport.ScreenshotScale(png.Span, toolbarPixels) is not { } scale)
            return false;
        var step = _steps[index];
        // Only navigation steps and clicks that are not form edits take a screenshot, and each
        // takes one; the recorded viewport size must match stepViewport exactly.
        if (step.Kind is not ActionKind.Click and not ActionKind.Navigation || step.ScreenshotFile is not null ||
            _formResults.TryGetValue(stepID, out var form) && !form.Submit ||
            step.DisplayFrame.Width != stepViewport.Width || step.DisplayFrame.Height != stepViewport.Height)
            return false;
        // Named from the 1-based step position, so index 0 gives "step-0001.png".
        var file = FormattableString.Invariant($"step-{index + 1:D4}.png");
        _screenshots.Add(file, png);
        ScreenshotBytes += png.Length;
        // The frame takes the image viewport and adds the toolbar height in scaled units; with 80
        // toolbar pixels and scale 2 the height grows by 40.
        _steps[index] = step with
        {
            ScreenshotFile = file, ScaleFactor = scale,
            DisplayFrame = new(0, 0, imageViewport.Width, imageViewport.Height + toolbarPixels / scale)
        };
        return true;
    }

    public BrowserRepairReview ReviewRepairs(string language, DateTimeOffset now)
    {
        // Pausing here matters because ApplyRepairs refuses while recording, and it also stops new
        // steps from being added between review and apply.
        Pause();
        return new(_id, _revision, _repairRevision, RepairCandidates(language, now));
    }

    public bool ApplyRepairs(BrowserRepairReview review, IReadOnlySet<Guid> selected)
    {
        if (IsRecording || review.DraftId != _id || review.RecordingRevision != _revision ||
            review.RepairRevision != _repairRevision || selected.Count == 0) return false;
        var before = _repairedSteps.Count;
        _repairedSteps.UnionWith(review.Candidates.Where(step => selected.Contains(step.Id)).Select(step => step.Id));
        // A selection that adds no new ids returns false and leaves the repair revision unchanged,
        // so the review stays valid.
        if (_repairedSteps.Count == before) return false;
        _repairRevision++;
        return true;
    }

    public bool IsRepaired(Guid stepID) => _repairedSteps.Contains(stepID);

    public void UndoRepairs()
    {
        // The revision is raised only when something was actually cleared.
        if (_repairedSteps.Count == 0) return;
        _repairedSteps.Clear();
        _repairRevision++;
    }

    CaptureStep[] RepairCandidates(string language, DateTimeOffset now)
    {
        if (_steps.Count == 0) return [];
        // The planner is told that navigations and every form step, edits and submits alike, are
        // real actions.
        var actions = _steps.Where(step => step.Kind == ActionKind.Navigation || _formResults.ContainsKey(step.Id))
            .Select(step => step.Id).ToHashSet();
        var plan = new LocalDocumentPlanner().Plan(Manifest(language, now), actions);
        var candidates = plan.Results.Where(result => result.Decision == PlanningDecision.Repairable)
            .Select(result => result.StepID).ToHashSet();
        // Collects edit steps per form until a submit of the same form arrives; the submit then
        // makes them all candidates. For edit A(f), edit B(f), submit C(f), steps A and B are
        // added. Edits never followed by a submit are not added.
        var pending = new Dictionary<string, List<Guid>>(StringComparer.Ordinal);
        foreach (var step in _steps)
            if (_formResults.TryGetValue(step.Id, out var form))
            {
                if (form.Submit)
                {
                    if (pending.Remove(form.Form, out var ids)) candidates.UnionWith(ids);
                }
                else
                {
                    if (!pending.TryGetValue(form.Form, out var ids)) pending.Add(form.Form, ids = []);
                    ids.Add(step.Id);
                }
            }
        // Steps already repaired are left out, and the result keeps recording order.
        candidates.ExceptWith(_repairedSteps);
        return _steps.Where(step => candidates.Contains(step.Id)).ToArray();
    }

    public SessionManifest Finish(string language, DateTimeOffset now) => Finish(language, now, null);
    SessionManifest Finish(
        string language, DateTimeOffset now, Func<string, string>? screenshotCaption,
        BrowserRecordingFile? recording = null)
    {
        Pause();
        var source = Manifest(language, now, recording);
        // Unlike RepairCandidates, only navigations and form edits count as actions here; submits
        // are treated like plain clicks.
        var actions = _steps.Where(step => step.Kind == ActionKind.Navigation ||
            _formResults.TryGetValue(step.Id, out var form) && !form.Submit)
            .Select(step => step.Id).ToHashSet();
        var plan = new LocalDocumentPlanner().Plan(source, actions);
        return plan.Session with
        {
            Steps = plan.Session.Steps.Select(step =>
        {
            var caption = step.Caption;
            // Plain clicks without a screenshot lose their caption. With a screenshot, a non-empty
            // caption is replaced by screenshotCaption(title) when a callback is given.
            if (step.Kind == ActionKind.Click && !_formResults.ContainsKey(step.Id))
                caption = step.ScreenshotFile is null ? "" :
                    caption.Length > 0 && screenshotCaption is not null ? screenshotCaption(step.Title) : caption;
            // A recording time survives only when a recording is supplied and the time does not
            // exceed its duration.
            return step with { IsSkipped = IsRepaired(step.Id), Caption = caption,
                RecordingTime = recording is not null && step.RecordingTime is { } time && time <= recording.Duration ? time : null };
        }).ToList()
        };
    }

    /// <summary>
    /// The screenshots are copied into a new dictionary, so later attachments do not change the
    /// publication; Tutorial stays null.
    /// </summary>
    public BrowserCapturePublication PreparePublication(
        string language, DateTimeOffset now, Func<string, string>? screenshotCaption = null,
        BrowserRecordingFile? recording = null) =>
        new(Finish(language, now, screenshotCaption, recording),
            new Dictionary<string, ReadOnlyMemory<byte>>(_screenshots, StringComparer.Ordinal),
            recording);

    /// <summary>
    /// Throws when Start was never called, or when there are no steps and no recording.
    /// </summary>
    SessionManifest Manifest(string language, DateTimeOffset now, BrowserRecordingFile? recording = null) => _name is null || Count == 0 && recording is null
        ? throw new InvalidOperationException("The browser recording has no captured content.")
        : new()
        {
            SchemaVersion = 2,
            OriginPlatform = CapturePlatform.Browser,
            Id = _id,
            Name = _name,
            CreatedAt = _createdAt,
            UpdatedAt = now,
            Mode = CaptureMode.Browser,
            Target = CaptureTarget.Browser,
            SourceLanguage = language,
            NameIntelligenceSource = IntelligenceSource.Browser,
            RecordingFile = recording is null ? null : "recording.mp4",
            RecordingDuration = recording?.Duration,
            Steps = [.. _steps], Tags = [], IsFinished = true
        };

    public static string NormalizeLabel(string label)
    {
        // Strips control characters and trims, then cuts to 100 text elements so that a combined
        // character sequence is never split.
        var clean = string.Concat(label.Where(character => !char.IsControl(character))).Trim();
        var text = new StringInfo(clean);
        return text.LengthInTextElements <= StepLimit ? clean : text.SubstringByTextElements(0, StepLimit);
    }
}
