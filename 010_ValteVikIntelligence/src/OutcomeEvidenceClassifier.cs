/*
 * Turns a recorded step into outcome evidence: a kind, a confidence and the sources it rests on.
 * ClassifyAccessibility uses only the before and after accessibility targets. Classify also takes
 * a VisualChangeObservation, so a visible change can raise confidence or supply evidence when
 * accessibility finds none. Both rely on AccessibleOutcome, which checks for a state change on the
 * same control before checking for a move to another app or window.
 */
using ValteVik.Contracts;

namespace ValteVik.Intelligence;

public static class OutcomeEvidenceClassifier
{
    /// <summary>
    /// This is the minimum changed-pixel ratio, 0.2%, for a screenshot difference to count as
    /// visible. Below it, the screenshot is taken as showing no change.
    /// </summary>
    private const double VisibleChangeThreshold = 0.002;

    /// <summary>
    /// Returns null when there is no outcome target, or when that target shows neither a state
    /// change nor a new destination.
    /// </summary>
    public static StepOutcomeEvidence? ClassifyAccessibility(CaptureStep step)
    {
        var outcome = step.OutcomeTarget;
        if (outcome is null) return null;
        var kind = AccessibleOutcome(step, outcome);
        return kind is null
            ? null
            : new StepOutcomeEvidence
            {
                Kind = kind.Value,
                Confidence = kind.Value == OutcomeEvidenceKind.Navigated ? 0.94 : 0.96,
                ChangedPixelRatio = 0,
                Sources = [OutcomeEvidenceSource.Accessibility]
            };
    }

    public static StepOutcomeEvidence Classify(CaptureStep step, VisualChangeObservation visual)
    {
        // Clamping keeps the ratio within 0..1 before it meets the threshold and the square root
        // below.
        var ratio = Math.Clamp(visual.ChangedPixelRatio, 0, 1);
        var hasVisualChange = visual.ChangedRegion is not null && ratio >= VisibleChangeThreshold;
        var outcome = step.OutcomeTarget;
        var sources = new List<OutcomeEvidenceSource>(2);
        if (outcome is not null) sources.Add(OutcomeEvidenceSource.Accessibility);
        // The screenshot counts as a source when it shows a changed region, or when the ratio is
        // under the threshold. A ratio of 0.002 or more with no region adds nothing, so Sources
        // can end up empty.
        if (hasVisualChange || ratio < VisibleChangeThreshold) sources.Add(OutcomeEvidenceSource.Screenshot);

        // The cases are tried in order: an accessibility outcome, then a confirmed-unchanged step
        // with no visible change, then a visible change, and otherwise no direct evidence. For an
        // accessibility outcome, a visible change raises 0.94 to 0.98 or 0.96 to 0.99. For a
        // visible change alone, a ratio of 0.04 gives 0.72 + 0.2 × 0.25 = 0.77, and any ratio of
        // 0.64 or more reaches the 0.92 cap.
        var (kind, confidence) = outcome is not null &&
                                 AccessibleOutcome(step, outcome) is { } accessibleKind
            ? (accessibleKind, accessibleKind == OutcomeEvidenceKind.Navigated
                ? hasVisualChange ? 0.98 : 0.94
                : hasVisualChange ? 0.99 : 0.96)
            : step.IsOutcomeUnchangedConfirmed && !hasVisualChange
            ? (OutcomeEvidenceKind.ConfirmedUnchanged, outcome is not null ? 0.96 : 0.78)
            : hasVisualChange
            ? (OutcomeEvidenceKind.VisibleChange,
               Math.Min(0.92, 0.72 + Math.Sqrt(ratio) * 0.25))
            : (OutcomeEvidenceKind.NoDirectEvidence, outcome is not null ? 0.50 : 0.35);

        return new StepOutcomeEvidence
        {
            Kind = kind,
            Confidence = confidence,
            ChangedRegion = visual.ChangedRegion,
            ChangedPixelRatio = ratio,
            Sources = sources
        };
    }

    /// <summary>
    /// A same-control state change wins even if the window title also differs, because it is
    /// checked first and SameControl ignores the title.
    /// </summary>
    private static OutcomeEvidenceKind? AccessibleOutcome(CaptureStep step,
        ActionTarget outcome)
    {
        if (SameControl(step.Target, outcome) && ChangedState(step.Target, outcome))
            return OutcomeEvidenceKind.ElementChanged;
        return ChangedDestination(step.Target, outcome) ? OutcomeEvidenceKind.Navigated : null;
    }

    /// <summary>
    /// Bundle IDs must match exactly, and the app names must not be two different non-null values.
    /// A non-empty Identifier decides on its own; without one, both role and label must match.
    /// </summary>
    private static bool SameControl(ActionTarget before, ActionTarget after) =>
        before.BundleID == after.BundleID &&
        !DifferentKnownValue(before.AppName, after.AppName) &&
        (string.IsNullOrEmpty(before.Identifier)
            ? before.Role == after.Role && before.Label == after.Label
            : before.Identifier == after.Identifier);

    /// <summary>
    /// Only a flag known on both sides can count, so a null on either side is never a change.
    /// </summary>
    private static bool ChangedState(ActionTarget before, ActionTarget after) =>
        before.IsSelected is not null && after.IsSelected is not null &&
        before.IsSelected != after.IsSelected ||
        before.IsExpanded is not null && after.IsExpanded is not null &&
        before.IsExpanded != after.IsExpanded;

    private static bool ChangedDestination(ActionTarget before, ActionTarget after) =>
        DifferentKnownValue(before.BundleID, after.BundleID) ||
        DifferentKnownValue(before.AppName, after.AppName) ||
        DifferentKnownValue(before.WindowTitle, after.WindowTitle);

    /// <summary>
    /// A null on either side means the value is unknown, not different.
    /// </summary>
    private static bool DifferentKnownValue(string? before, string? after) =>
        before is not null && after is not null && before != after;
}
