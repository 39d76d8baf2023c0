/*
 * Derives the short semantic fields stored on a step's deterministic intelligence: what was acted
 * on, what resulted, and which evidence applies. ObservedResult looks first for concrete
 * before/after differences between the step's target and its outcome target. It falls back to the
 * coarse outcome evidence kind only when it finds none. The planner stores the result and also
 * uses it as its first-choice caption.
 */
using ValteVik.Contracts;

namespace ValteVik.Intelligence;

internal static class SemanticSummary
{
    /// <summary>
    /// Fallback order: label, then the shortcut for hotkeys, then role description, window title
    /// and app name, each limited to 200 characters. A screenshot with none of these gets the
    /// current-screen text.
    /// </summary>
    internal static string? ActionTarget(CaptureStep step, LocalPlannerText text)
    {
        var label = IntelligenceRequestBuilder.Limited(step.Target.Label, 200);
        if (label is not null)
        {
            return label;
        }
        if (step.Kind == ActionKind.Hotkey)
        {
            label = IntelligenceRequestBuilder.Limited(step.KeyboardShortcut, 200);
            if (label is not null)
            {
                return label;
            }
        }
        label = IntelligenceRequestBuilder.Limited(step.Target.RoleDescription, 200);
        if (label is not null)
        {
            return label;
        }
        label = IntelligenceRequestBuilder.Limited(step.Target.WindowTitle, 200);
        if (label is not null)
        {
            return label;
        }
        label = IntelligenceRequestBuilder.Limited(step.Target.AppName, 200);
        if (label is not null)
        {
            return label;
        }
        return step.Kind == ActionKind.Screenshot ? text.CurrentScreen : null;
    }

    /// <summary>
    /// Priority: a selection toggle or expansion change on the same control, then a switch of
    /// application, then a new window title, then the outcome evidence kind.
    /// </summary>
    internal static string? ObservedResult(CaptureStep step, LocalPlannerText text)
    {
        if (step.OutcomeTarget is { } outcome)
        {
            var control = IntelligenceRequestBuilder.Limited(step.Target.Label, 200)
                ?? IntelligenceRequestBuilder.Limited(step.Target.RoleDescription, 200);
            // State changes are reported only when the control can be named and the outcome target
            // is judged to be the same control.
            if (control is not null && SameControl(step.Target, outcome))
            {
                if (step.Target.IsSelected is { } before
                    && outcome.IsSelected is { } after
                    && before != after)
                {
                    return LocalDocumentPlanner.Format(
                        after ? text.TurnedOn : text.TurnedOff,
                        control);
                }
                if (step.Target.IsExpanded is { } beforeExpanded
                    && outcome.IsExpanded is { } afterExpanded
                    && beforeExpanded != afterExpanded)
                {
                    return LocalDocumentPlanner.Format(
                        afterExpanded ? text.Expanded : text.Collapsed,
                        control);
                }
            }
            var app = IntelligenceRequestBuilder.Limited(outcome.AppName, 200);
            // Changed needs both sides present, so a missing bundle ID or app name never counts as
            // a switch.
            if (app is not null
                && (Changed(step.Target.BundleID, outcome.BundleID)
                    || Changed(step.Target.AppName, outcome.AppName)))
            {
                return LocalDocumentPlanner.Format(text.NewApplication, app);
            }
            // Here null against a value does count as a change, but the new title must survive
            // Limited to be reported.
            if (step.Target.WindowTitle != outcome.WindowTitle)
            {
                var title = IntelligenceRequestBuilder.Limited(outcome.WindowTitle, 200);
                if (title is not null)
                {
                    return LocalDocumentPlanner.Format(text.NewWindow, title);
                }
            }
        }
        return step.OutcomeEvidence?.Kind switch
        {
            OutcomeEvidenceKind.ControlChanged => text.ControlChanged,
            OutcomeEvidenceKind.Navigated => text.Navigated,
            OutcomeEvidenceKind.VisualChange => text.VisualChange,
            OutcomeEvidenceKind.NoVisibleChange => text.NoVisibleChange,
            _ => null
        };
    }

    /// <summary>
    /// Unknown values are treated as unchanged.
    /// </summary>
    private static bool Changed(string? before, string? after)
    {
        return before is not null && after is not null && before != after;
    }

    internal static List<IntelligenceEvidenceSource> EvidenceSources(CaptureStep step)
    {
        return IntelligenceRequestBuilder.EvidenceSources(step);
    }

    /// <summary>
    /// Cloud output may also cite the observed result, even when the step's own evidence lacks it.
    /// </summary>
    internal static HashSet<IntelligenceEvidenceSource> AllowedCloudEvidenceSources(
        CaptureStep step)
    {
        var sources = EvidenceSources(step).ToHashSet();
        sources.Add(IntelligenceEvidenceSource.ObservedResulting);
        return sources;
    }

    /// <summary>
    /// Differing app names rule a match out. With an identifier, the identifier and bundle must
    /// match; otherwise bundle, role and label must all match. A null app name on either side does
    /// not decide the result.
    /// </summary>
    private static bool SameControl(ActionTarget before, ActionTarget after)
    {
        if (Changed(before.AppName, after.AppName))
        {
            return false;
        }
        if (!string.IsNullOrWhiteSpace(before.Identifier))
        {
            return before.Identifier == after.Identifier
                && before.BundleID == after.BundleID;
        }
        return before.BundleID == after.BundleID
            && before.Role == after.Role
            && before.Label == after.Label;
    }
}
