/*
 * Turns a recorded session into a size-bounded request. It keeps only captured step kinds and caps
 * them at 120 by keeping the first 3 and the last 117. Each kept step becomes a request step with
 * trimmed, length-capped text and coarse labels for scroll, drag, pause and no-op reason instead
 * of raw numbers. Between kept steps it sends either a pause bucket, when the steps were adjacent
 * in the original list, or a sequence-break flag, when anything was dropped between them.
 */
using ValteVik.Contracts;

namespace ValteVik.Intelligence;

/// <summary>Creates the compact, bounded wire request.</summary>
public static class IntelligenceRequestBuilder
{
    /// <summary>
    /// Matches the 3 + 117 split used when trimming the step list.
    /// </summary>
    private const int MaximumSteps = 120;

    public static IntelligenceRequest Build(SessionManifest session, IntelligencePreferences preferences)
    {
        // A blank or missing source language falls back to "zh-Hans".
        var language = Limited(session.SourceLanguage, 20) ?? "zh-Hans";
        // The index is taken before filtering, so continuity is checked against positions in the
        // full step list.
        var captured = session.Steps
            .Select((step, index) => (step, index))
            .Where(item => IsCaptured(item.step.Kind))
            .ToArray();
        // Example: 200 captured steps keep items 0–2 and 83–199, so the fourth kept step is not
        // continuous with the third.
        var selected = captured.Length <= MaximumSteps ? captured : captured.Take(3).Concat(captured.TakeLast(117)).ToArray();
        var steps = new List<IntelligenceRequestStep>(selected.Length);
        for (var item = 0; item < selected.Length; item++)
        {
            var current = selected[item];
            // A step is also not continuous when a filtered-out kind sat between two kept steps,
            // for example original indices 4 and 6.
            var continuous = item == 0 || current.index == selected[item - 1].index + 1;
            // The first step gets neither pause nor break. A break is sent as true or null, never
            // false. A pause is measured from the previous kept step's CapturedAt.
            steps.Add(BuildStep(
                current.step,
                pauseBefore: item == 0 || !continuous ? null : PauseBucket(current.step.CapturedAt - selected[item - 1].step.CapturedAt),
                sequenceBreak: item > 0 && !continuous ? true : null));
        }

        // An output language of "source" resolves to the session language. Any other value is
        // trimmed to 20 characters, and a blank one also falls back to the session language.
        return new IntelligenceRequest
        {
            ProtocolVersion = 1,
            Language = language,
            Preferences = preferences with
            {
                OutputLanguage = preferences.OutputLanguage == "source" ? language : Limited(preferences.OutputLanguage, 20) ?? language
            },
            Steps = steps
        };
    }

    /// <summary>
    /// Blank text fields become null through Limited, except Title, which becomes an empty string.
    /// Ancestry takes the first 6 labels before dropping blank ones, so it can hold fewer than 6
    /// even when later labels are non-blank.
    /// </summary>
    private static IntelligenceRequestStep BuildStep(CaptureStep step, string? pauseBefore, bool? sequenceBreak) => new()
    {
        Id = step.Id,
        Kind = step.Kind,
        PauseBefore = pauseBefore,
        SequenceBreak = sequenceBreak,
        ScrollDirection = step.ScrollDirection,
        ScrollDistance = ScrollDistance(step),
        TypingIntent = step.TypingIntent,
        KeyboardShortcut = Limited(step.KeyboardShortcut, 24),
        Drag = DragSummary(step),
        Title = Limited(step.Title, 200) ?? string.Empty,
        App = Limited(step.Target.AppName, 120),
        Window = Limited(step.Target.WindowTitle, 160),
        Role = Limited(step.Target.Role, 80),
        RoleDescription = Limited(step.Target.RoleDescription, 120),
        Subrole = Limited(step.Target.Subrole, 80),
        Label = Limited(step.Target.Label, 200),
        Identifier = Limited(step.Target.Identifier, 160),
        Help = Limited(step.Target.Help, 300),
        IsEnabled = step.Target.IsEnabled,
        IsSelected = step.Target.IsSelected,
        IsExpanded = step.Target.IsExpanded,
        Ancestry = step.Target.AncestryLabels.Take(6).Select(value => Limited(value, 120)).Where(value => value is not null).Cast<string>().ToList(),
        Outcome = step.OutcomeTarget is null ? null : Outcome(step.OutcomeTarget),
        ResultEvidence = step.OutcomeEvidence is null ? null : ResultEvidence(step.OutcomeEvidence),
        UnchangedOutcomeConfirmed = step.IsOutcomeUnchangedConfirmed,
        ConfirmedNoOp = ConfirmedNoOp(step),
        AvailableEvidenceSources = EvidenceSources(step)
    };

    private static IntelligenceOutcome Outcome(ActionTarget target) => new()
    {
        App = Limited(target.AppName, 120),
        Window = Limited(target.WindowTitle, 160),
        Role = Limited(target.Role, 80),
        Label = Limited(target.Label, 200),
        Identifier = Limited(target.Identifier, 160),
        IsEnabled = target.IsEnabled,
        IsSelected = target.IsSelected,
        IsExpanded = target.IsExpanded
    };

    /// <summary>
    /// Ratio and confidence are clamped into 0–1, and duplicate sources are removed.
    /// </summary>
    private static IntelligenceResultEvidence ResultEvidence(StepOutcomeEvidence evidence) => new()
    {
        Kind = evidence.Kind,
        ChangedPixelRatio = Math.Clamp(evidence.ChangedPixelRatio, 0, 1),
        Sources = evidence.Sources.Distinct().ToList(),
        Confidence = Math.Clamp(evidence.Confidence, 0, 1)
    };

    /// <summary>
    /// Checks run in order and the first match wins. Platform roles such as "AXRadioButton" or
    /// "Tab" count as already selected on selection alone. Lowercase "radiobutton" and "tabitem"
    /// also need a confirmed unchanged outcome.
    /// </summary>
    internal static string? ConfirmedNoOp(CaptureStep step)
    {
        if (step.Kind == ActionKind.ScrollReadingAid) return "navigationScroll";
        if (step.Target.IsEnabled == false && step.Kind is ActionKind.Click or ActionKind.DirectAction or ActionKind.MouseDown or ActionKind.MouseUp or ActionKind.RightClick) return "disabled";
        if (step.Kind == ActionKind.Click && step.Target.IsSelected == true && (step.Target.Role is "AXRadioButton" or "AXTabGroup" or "RadioButton" or "Tab" ||
            (step.Target.Role is "radiobutton" or "tabitem" && step.IsOutcomeUnchangedConfirmed))) return "alreadySelected";
        if (step.Kind == ActionKind.Click && step.IsOutcomeUnchangedConfirmed && step.Target.Role is "AXCheckBox" or "CheckBox" or "checkbox") return "confirmedUnchanged";
        return null;
    }

    /// <summary>
    /// ActionIntent is always present. The set absorbs Accessibility being added by two checks.
    /// Sorting by enum name gives a stable order.
    /// </summary>
    internal static List<IntelligenceEvidenceSource> EvidenceSources(CaptureStep step)
    {
        var sources = new HashSet<IntelligenceEvidenceSource> { IntelligenceEvidenceSource.ActionIntent };
        if (!string.IsNullOrWhiteSpace(step.Target.Label) || !string.IsNullOrWhiteSpace(step.Target.Role) || step.OutcomeTarget is not null) sources.Add(IntelligenceEvidenceSource.Accessibility);
        if (step.VisualEvidence?.Before is not null || step.VisualEvidence?.After is not null || step.VisualEvidence?.Stable is not null) sources.Add(IntelligenceEvidenceSource.ScreenshotCrops);
        if (step.OutcomeEvidence?.Sources.Contains(OutcomeEvidenceSource.Accessibility) == true) sources.Add(IntelligenceEvidenceSource.Accessibility);
        if (step.OutcomeEvidence?.Sources.Contains(OutcomeEvidenceSource.VisualDifferencing) == true) sources.Add(IntelligenceEvidenceSource.ScreenSummary);
        return sources.OrderBy(value => value.ToString()).ToList();
    }

    /// <summary>
    /// Only nonzero reading-aid scrolls get a label. Example: an amount of -30 gives magnitude 30,
    /// which is "medium"; below 20 is "short", and 150 or more is "long".
    /// </summary>
    private static string? ScrollDistance(CaptureStep step)
    {
        if (step.Kind != ActionKind.ScrollReadingAid || Math.Abs(step.ScrollAmount ?? 0) == 0) return null;
        var magnitude = Math.Abs(step.ScrollAmount!.Value);
        return magnitude < 20 ? "short" : magnitude < 150 ? "medium" : "long";
    }

    /// <summary>
    /// Applies only to MouseDown steps with both points and some movement. A positive dy maps
    /// toward "down". Example: dx 0, dy -50 gives an angle of -90, which is "up".
    /// </summary>
    internal static IntelligenceDragSummary? DragSummary(CaptureStep step)
    {
        if (step.Kind != ActionKind.MouseDown || step.ActionPoint is null || step.DragEndPoint is null) return null;
        var dx = step.DragEndPoint.Value.X - step.ActionPoint.Value.X;
        var dy = step.DragEndPoint.Value.Y - step.ActionPoint.Value.Y;
        if (dx == 0 && dy == 0) return null;
        var angle = Math.Atan2(dy, dx) * 180 / Math.PI;
        var direction = angle < -157.5 ? "left" :
            angle < -112.5 ? "upLeft" : angle < -67.5 ? "up" :
            angle < -22.5 ? "upRight" : angle < 22.5 ? "right" :
            angle < 67.5 ? "downRight" : angle < 112.5 ? "down" : angle < 157.5 ? "downLeft" : "left";
        // Flooring the diagonal at 1 keeps an empty display frame from dividing by zero. Example:
        // a 1920×1080 frame has a diagonal of about 2203, so a 300-unit drag gives a ratio of
        // 0.136, which is "medium".
        var diagonal = Math.Max(Math.Sqrt(step.DisplayFrame.Width * step.DisplayFrame.Width + step.DisplayFrame.Height * step.DisplayFrame.Height), 1);
        var ratio = Math.Sqrt(dx * dx + dy * dy) / diagonal;
        return new IntelligenceDragSummary { Direction = direction, Distance = ratio < 0.06 ? "short" : ratio < 0.22 ? "medium" : "long" };
    }

    /// <summary>
    /// A negative interval yields no pause. Bounds are inclusive, so exactly 1 second is
    /// "immediate" and exactly 5 seconds is "short".
    /// </summary>
    private static string? PauseBucket(TimeSpan interval)
    {
        if (interval < TimeSpan.Zero) return null;
        if (interval <= TimeSpan.FromSeconds(1)) return "immediate";
        if (interval <= TimeSpan.FromSeconds(5)) return "short";
        if (interval <= TimeSpan.FromSeconds(30)) return "medium";
        return "long";
    }

    /// <summary>
    /// Two cue kinds are excluded from the request and from continuity.
    /// </summary>
    private static bool IsCaptured(ActionKind kind) => kind != ActionKind.RefLeaveCueWithCapture && kind != ActionKind.TipContinueCapture;

    /// <summary>
    /// Null or whitespace gives null. Otherwise the value is trimmed, then cut to at most limit
    /// UTF-16 characters.
    /// </summary>
    internal static string? Limited(string? value, int limit)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        var trimmed = value.Trim();
        return trimmed.Length <= limit ? trimmed : trimmed[..limit];
    }
}
