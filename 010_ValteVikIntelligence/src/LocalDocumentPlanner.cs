/*
 * Turns a recorded session into a document plan without any model. Each captured step is judged
 * kept or skipped, given a fallback caption and deterministic intelligence, then linked to its
 * neighbours by a flow relation, and the session may be renamed after its first kept step. The
 * private Plan walks the steps in order and carries the last non-skipped step forward so duplicate
 * detection can compare against it. ApplyFlowRelations then runs over the rewritten list, using
 * the decisions recorded in that first pass. Protected steps keep their existing intelligence and
 * skip flag.
 */
using ValteVik.Contracts;

namespace ValteVik.Intelligence;

public sealed class LocalDocumentPlanner
{
    /// <summary>
    /// Largest gap between a step and the previous kept step for the two to count as a duplicate;
    /// the bound is inclusive.
    /// </summary>
    private readonly TimeSpan _duplicateWindow;

    public LocalDocumentPlanner(TimeSpan? duplicateWindow = null)
    {
        // With no window given, the default is one second.
        _duplicateWindow = duplicateWindow ?? TimeSpan.FromSeconds(1);
    }

    public DocumentPlan Plan(SessionManifest session)
    {
        return Plan(session, protectedSteps: null);
    }

    /// <summary>
    /// Clears earlier planner output before planning, so every captured step is judged afresh. The
    /// optional caption callback is consulted only after an observed result, and
    /// presentationLanguage overrides the session's source language for all generated text.
    /// </summary>
    public DocumentPlan Regenerate(
        SessionManifest session,
        Func<CaptureStep, string>? caption = null,
        string? presentationLanguage = null)
    {
        return Plan(
            CreateRegenerationDraft(session),
            protectedSteps: null,
            caption,
            presentationLanguage);
    }

    /// <summary>
    /// Returns a copy in which every captured step loses its caption, skip flag and intelligence,
    /// while other steps pass through unchanged. Because intelligence becomes null, user-reviewed
    /// steps lose their protection in the following Plan call. Setting the name source to
    /// Deterministic lets CanGenerateName rename the session.
    /// </summary>
    internal static SessionManifest CreateRegenerationDraft(SessionManifest session)
    {
        return session with
        {
            NameIntelligenceSource = IntelligenceSource.Deterministic,
            Steps = session.Steps.Select(step =>
            {
                if (!IsCaptured(step.Kind))
                {
                    return step;
                }
                return step with
                {
                    Caption = string.Empty,
                    IsSkipped = false,
                    Intelligence = null
                };
            }).ToList()
        };
    }

    public DocumentPlan Plan(SessionManifest session, IReadOnlySet<Guid>? protectedSteps)
    {
        return Plan(session, protectedSteps, caption: null);
    }

    /// <summary>
    /// Desktop mode also protects steps whose intelligence came from the local model. It honours
    /// skip flags that capture already set, and it keeps state-changing clicks out of duplicate
    /// detection.
    /// </summary>
    public DocumentPlan PlanDesktopCapture(SessionManifest session)
    {
        return Plan(session, protectedSteps: null, caption: null, desktopCapture: true);
    }

    private DocumentPlan Plan(
        SessionManifest session,
        IReadOnlySet<Guid>? protectedSteps,
        Func<CaptureStep, string>? caption,
        string? presentationLanguage = null,
        bool desktopCapture = false)
    {
        // The presentation language falls back to the session's source language.
        var text = new LocalPlannerText(presentationLanguage ?? session.SourceLanguage);
        // Works on a copy of the list, so replacing entries by index leaves session.Steps
        // untouched.
        var steps = session.Steps.ToList();
        // Updated only for steps that end up not skipped, so duplicates are measured against the
        // last kept step. Example with a one-second window: identical clicks at 0s, 0.6s and 1.2s
        // give a skip at 0.6s, but the 1.2s click is 1.2s from the kept click at 0s, so it is
        // kept.
        CaptureStep? previousCaptured = null;
        var results = new List<StepPlanningResult>();

        for (var index = 0; index < steps.Count; index++)
        {
            var step = steps[index];
            if (!IsCaptured(step.Kind))
            {
                continue;
            }
            // A step is protected if its ID is listed, if a user reviewed it, or, in desktop mode,
            // if the local model produced it.
            var isProtected = (protectedSteps?.Contains(step.Id) ?? false)
                || step.Intelligence?.Source == IntelligenceSource.UserReviewed
                || (desktopCapture
                    && step.Intelligence?.Source == IntelligenceSource.LocalModel);

            var decision = isProtected
                ? PlanningDecision.Keep
                : Decision(step, previousCaptured, desktopCapture);
            // Protected steps keep their own skip flag; any other step is skipped for every
            // decision except Keep.
            var skipped = isProtected
                ? step.IsSkipped
                : decision != PlanningDecision.Keep;
            // A caption is generated only for an unprotected kept step whose caption is blank; an
            // existing caption is left as it is.
            var usedAction = !isProtected
                && !skipped
                && string.IsNullOrWhiteSpace(step.Caption);
            // Confidence is computed for protected steps too, but for them it reaches only the
            // planning result, not the step's intelligence.
            var confidence = Confidence(step, decision);
            var observedResult = isProtected
                ? null
                : SemanticSummary.ObservedResult(step, text);
            // Caption fallback order: the observed result, then the caller's callback, then the
            // built-in template caption.
            var replacedStep = step with
            {
                IsSkipped = skipped,
                Caption = usedAction
                    ? observedResult ?? caption?.Invoke(step) ?? Caption(step, text)
                    : step.Caption,
                Intelligence = isProtected
                    ? step.Intelligence
                    : new StepIntelligence
                    {
                        Source = IntelligenceSource.Deterministic,
                        Confidence = confidence,
                        Reason = Reason(decision, text),
                        ActionTarget = SemanticSummary.ActionTarget(step, text),
                        ObservedResult = observedResult,
                        EvidenceSources = SemanticSummary.EvidenceSources(step)
                    }
            };
            // Writing back at the same index keeps non-captured steps in their original positions.
            steps[index] = replacedStep;
            results.Add(
                new StepPlanningResult(
                    step.Id,
                    decision,
                    confidence,
                    usedAction));
            // Skipped steps are never used as the comparison point for the next step.
            if (!replacedStep.IsSkipped)
            {
                previousCaptured = replacedStep;
            }
        }

        // Runs after the whole pass, because a navigation step links forward to the next kept
        // step, and that needs every skip flag to be final.
        ApplyFlowRelations(steps, results, desktopCapture);
        var planned = session with { Steps = steps };
        // The name is replaced only when it is still a planner or default name and a suggestion
        // can be built.
        if (CanGenerateName(planned)
            && SuggestedName(planned, text) is { } name)
        {
            planned = planned with
            {
                Name = name,
                NameIntelligenceSource = IntelligenceSource.Deterministic
            };
        }
        return new DocumentPlan(planned, results);
    }

    /// <summary>
    /// The checks run in priority order: navigation, then the confirmed no-op reasons, then steps
    /// that desktop capture already skipped, then duplicate detection. For a pre-skipped desktop
    /// step, the existing flow relation decides between duplicate and unrecognized control.
    /// </summary>
    private PlanningDecision Decision(
        CaptureStep step,
        CaptureStep? previous,
        bool desktopCapture)
    {
        if (step.Kind == ActionKind.Navigation)
        {
            return PlanningDecision.SkipNavigation;
        }
        var confirmedNoOp = IntelligenceRequestBuilder.ConfirmedNoOp(step);
        if (confirmedNoOp == "disabled")
        {
            return PlanningDecision.SkipDisabled;
        }
        if (confirmedNoOp == "alreadySelected")
        {
            return PlanningDecision.SkipAlreadySelected;
        }
        if (confirmedNoOp == "confirmedUnchanged")
        {
            return PlanningDecision.SkipConfirmedNoChange;
        }
        if (desktopCapture && step.IsSkipped)
        {
            return step.Intelligence?.FlowRelation?.Kind
                == StepFlowRelationKind.RepeatsPrevious
                    ? PlanningDecision.SkipDuplicate
                    : PlanningDecision.SkipUnrecognizedControl;
        }
        return ShouldSkipDuplicate(step, previous, desktopCapture)
            ? PlanningDecision.SkipDuplicate
            : PlanningDecision.Keep;
    }

    /// <summary>
    /// Only bare steps can be duplicates: not already skipped, no caption, no annotations, and the
    /// same kind as the previous kept step.
    /// </summary>
    private bool ShouldSkipDuplicate(
        CaptureStep step,
        CaptureStep? previous,
        bool desktopCapture)
    {
        if (step.IsSkipped
            || !string.IsNullOrWhiteSpace(step.Caption)
            || step.Annotations.Count > 0
            || previous is null
            || step.Kind != previous.Kind)
        {
            return false;
        }
        // Only these kinds are eligible; text entry, drag and screenshot steps are never removed
        // as duplicates.
        var rootAction = step.Kind
            is ActionKind.Click
                or ActionKind.DoubleClick
                or ActionKind.RightClick
                or ActionKind.Hotkey
                or ActionKind.ElementValueChanged
                or ActionKind.Dwell;
        if (!rootAction)
        {
            return false;
        }
        // In desktop mode, a step with evidence of a control change or navigation is kept, because
        // repeating it changes state. The same holds for a click on a checkbox, radio button, tab
        // item or combo box.
        if (desktopCapture
            && (step.OutcomeEvidence?.Kind
                    is OutcomeEvidenceKind.ControlChanged
                        or OutcomeEvidenceKind.Navigated
                || (step.Kind == ActionKind.Click
                    && step.Target.Role
                        is "checkbox"
                            or "radiobutton"
                            or "tabitem"
                            or "combobox")))
        {
            return false;
        }
        // A negative gap, where timestamps are out of order, never counts as a duplicate. Example:
        // previous step at 10.0s and this one at 10.8s gives 0.8s, which is within one second, so
        // the targets are compared.
        var elapsed = step.CapturedAt - previous.CapturedAt;
        return elapsed >= TimeSpan.Zero
            && elapsed <= _duplicateWindow
            && SameSemanticAction(step, previous);
    }

    /// <summary>
    /// App identity uses BundleID when present and AppName otherwise. Every other target field must
    /// match exactly, including ancestry labels in order, the element frame and the keyboard
    /// shortcut.
    /// </summary>
    private static bool SameSemanticAction(
        CaptureStep step,
        CaptureStep previous)
    {
        var target = step.Target;
        var previousTarget = previous.Target;
        return (target.BundleID ?? target.AppName)
                == (previousTarget.BundleID ?? previousTarget.AppName)
            && target.WindowTitle == previousTarget.WindowTitle
            && target.Role == previousTarget.Role
            && target.Identifier == previousTarget.Identifier
            && target.Label == previousTarget.Label
            && target.AncestryLabels.SequenceEqual(
                previousTarget.AncestryLabels)
            && target.ElementFrame == previousTarget.ElementFrame
            && step.KeyboardShortcut == previous.KeyboardShortcut;
    }

    /// <summary>
    /// Skip decisions have fixed scores. A kept step is scored by how well its target can be
    /// identified. Example: a kept click with a label and a role but no identifier scores 0.94, and
    /// with only a role it scores 0.78.
    /// </summary>
    private static double Confidence(
        CaptureStep step,
        PlanningDecision decision) => decision switch
        {
            PlanningDecision.SkipDuplicate => 0.98,
            PlanningDecision.SkipDisabled => 0.99,
            PlanningDecision.SkipAlreadySelected => 0.97,
            PlanningDecision.SkipConfirmedNoChange => 0.96,
            PlanningDecision.SkipNavigation => 1,
            PlanningDecision.SkipUnrecognizedControl => 0.55,
            _ when step.Kind == ActionKind.Screenshot => 1,
            _ when step.Target.Identifier is not null => 0.98,
            _ when step.Target.Label is not null && step.Target.Role is not null => 0.94,
            _ when step.Target.Role is not null => 0.78,
            _ => 0.55
        };

    /// <summary>
    /// Kept steps get no reason; each skip decision maps to its localized explanation.
    /// </summary>
    private static string? Reason(PlanningDecision decision, LocalPlannerText text) => decision switch
    {
        PlanningDecision.SkipDuplicate => text.Duplicate,
        PlanningDecision.SkipDisabled => text.Disabled,
        PlanningDecision.SkipAlreadySelected => text.AlreadySelected,
        PlanningDecision.SkipConfirmedNoChange => text.ConfirmedNoChange,
        PlanningDecision.SkipNavigation => text.NavigationOnly,
        PlanningDecision.SkipUnrecognizedControl => text.UnrecognizedControl,
        _ => null
    };

    /// <summary>
    /// The target label is truncated to 200 characters and fills the localized template for each
    /// kind. For hotkeys, the shortcut both selects the template and fills it. Drags use a
    /// direction caption only when a drag summary exists; every other case falls back to the step
    /// title.
    /// </summary>
    private static string Caption(CaptureStep step, LocalPlannerText text)
    {
        var label = IntelligenceRequestBuilder.Limited(step.Target.Label, 200);
        return step.Kind switch
        {
            ActionKind.TextEntry when step.TypingIntent == TypingIntent.Deletion
                => label is null
                    ? text.Delete
                    : Format(text.DeleteFrom, label),
            ActionKind.TextEntry
                => label is null
                    ? text.Typing
                    : Format(text.TypingIn, label),
            ActionKind.Screenshot => text.Manual,
            ActionKind.Hotkey when !string.IsNullOrWhiteSpace(step.KeyboardShortcut)
                => Format(
                    ShortcutCaption(step.KeyboardShortcut!, text),
                    step.KeyboardShortcut!),
            ActionKind.Dwell => label is null
                ? text.Dwell
                : Format(text.DwellAt, label),
            ActionKind.Drag when IntelligenceRequestBuilder.DragSummary(step) is { } danger
                => DragCaption(step, text, label, danger.Direction),
            _ => Format(text.FromTitle, step.Title)
        };
    }

    /// <summary>
    /// Exact string matches only, covering both the Ctrl and ⌘ spellings. Any other shortcut gets
    /// the generic shortcut text.
    /// </summary>
    private static string ShortcutCaption(
        string shortcut,
        LocalPlannerText text) => shortcut switch
        {
            "Ctrl+S" or "⌘S" => text.SaveShortcut,
            "Ctrl+C" or "⌘C" => text.CopyShortcut,
            "Ctrl+V" or "⌘V" => text.PasteShortcut,
            "Ctrl+Z" or "⌘Z" => text.UndoShortcut,
            "Ctrl+Y" or "Ctrl+Shift+Z" or "⇧⌘Z" => text.RedoShortcut,
            _ => text.Shortcut
        };

    /// <summary>
    /// An unrecognized direction falls through to right. There are three shapes: with no source
    /// label, only the direction is shown; with a missing destination, or one equal to the source,
    /// the direction and source are shown; otherwise source, direction and destination are all
    /// shown.
    /// </summary>
    private static string DragCaption(
        CaptureStep step,
        LocalPlannerText text,
        string? source,
        string direction)
    {
        var direct = direction switch
        {
            "up" => text.Up,
            "upLeft" => text.UpLeft,
            "upRight" => text.UpRight,
            "down" => text.Down,
            "downLeft" => text.DownLeft,
            "downRight" => text.DownRight,
            "left" => text.Left,
            _ => text.Right
        };
        var destination = IntelligenceRequestBuilder.Limited(
            step.OutcomeTarget?.Label,
            200);
        return source is null
            ? Format(text.Drag, direct)
            : destination is null || destination == source
                ? Format(text.DragFrom, direct, source)
                : Format(text.DragTo, source, direct, destination);
    }

    /// <summary>
    /// Templates use positional placeholders and are formatted with the current culture.
    /// </summary>
    internal static string Format(string template, params string[] arguments)
    {
        return string.Format(
            System.Globalization.CultureInfo.CurrentCulture,
            template,
            arguments);
    }

    /// <summary>
    /// Attaches newly recorded evidence to a step. A step without intelligence just takes the
    /// evidence. Model or user intelligence only merges in the new evidence sources. Deterministic
    /// intelligence has its observed result recomputed.
    /// </summary>
    public static CaptureStep WithRecordedEvidence(
        CaptureStep step,
        StepVisualEvidence? visual,
        StepOutcomeEvidence? outcome,
        string language)
    {
        var updated = step with
        {
            VisualEvidence = visual,
            OutcomeEvidence = outcome
        };
        if (step.Intelligence is not { } intelligence)
        {
            return updated;
        }
        // Computed from the updated step so the sources reflect the new evidence.
        var sources = SemanticSummary.EvidenceSources(updated);
        if (intelligence.Source != IntelligenceSource.Deterministic)
        {
            return updated with
            {
                Intelligence = intelligence with
                {
                    EvidenceSources = intelligence.EvidenceSources.Union(sources).ToList()
                }
            };
        }
        var text = new LocalPlannerText(language);
        var observedResult = SemanticSummary.ObservedResult(updated, text);
        // The caption is treated as planner-made if it is blank, equals the previous observed
        // result, or equals the template caption. Only then is it replaced, so a caption typed by
        // hand survives.
        var replacesFallbackCaption = string.IsNullOrWhiteSpace(step.Caption)
            || step.Caption == intelligence.ObservedResult
            || step.Caption == Caption(step, text);
        return updated with
        {
            Caption = !step.IsSkipped && replacesFallbackCaption && observedResult is not null
                ? observedResult
                : step.Caption,
            Intelligence = intelligence with
            {
                ObservedResult = observedResult,
                EvidenceSources = sources
            }
        };
    }

    /// <summary>
    /// Second pass that links each captured step to its neighbours. Step IDs must be unique, or
    /// ToDictionary throws.
    /// </summary>
    private static void ApplyFlowRelations(
        List<CaptureStep> steps,
        IReadOnlyList<StepPlanningResult> results,
        bool desktopCapture)
    {
        var decisions = results.ToDictionary(
            result => result.StepID,
            result => result.Decision);
        // Used in desktop mode to drop relations that point at a step that is not a captured step
        // in the list.
        var capturedIDs = steps
            .Where(step => IsCaptured(step.Kind))
            .Select(step => step.Id)
            .ToHashSet();
        // Tracks the last captured step that is not skipped, protected ones included.
        Guid? previousKept = null;
        for (var index = 0; index < steps.Count; index++)
        {
            var step = steps[index];
            if (!IsCaptured(step.Kind))
            {
                continue;
            }
            // Steps without intelligence, protected steps, and steps with no recorded decision
            // keep their relation. They still advance previousKept when not skipped.
            if (step.Intelligence is null
                || step.Intelligence.Source == IntelligenceSource.UserReviewed
                || (desktopCapture
                    && step.Intelligence.Source == IntelligenceSource.LocalModel)
                || !decisions.TryGetValue(step.Id, out var decision))
            {
                // Clears a stale relation whose related step is not a captured step in the list.
                if (desktopCapture
                    && step.Intelligence?.FlowRelation
                        is { RelatedStepID: { } related }
                    && !capturedIDs.Contains(related))
                {
                    steps[index] = step with
                    {
                        Intelligence = step.Intelligence with
                        {
                            FlowRelation = null
                        }
                    };
                }
                if (!step.IsSkipped)
                {
                    previousKept = step.Id;
                }
                continue;
            }
            // The first kept step starts the flow, and later kept steps continue from the previous
            // kept one. A duplicate points back to the step it repeats. Navigation points forward
            // to the next non-skipped captured step, which may be none. Other skips are marked
            // unrecognized and point back.
            var relation = decision switch
            {
                PlanningDecision.Keep when previousKept is { } previousID
                    => new StepFlowRelation
                    {
                        Kind = StepFlowRelationKind.ContinuesFrom,
                        RelatedStepID = previousID
                    },
                PlanningDecision.Keep
                    => new StepFlowRelation
                    {
                        Kind = StepFlowRelationKind.StartsFlow
                    },
                PlanningDecision.SkipDuplicate
                    => new StepFlowRelation
                    {
                        Kind = StepFlowRelationKind.RepeatsPrevious,
                        RelatedStepID = previousKept
                    },
                PlanningDecision.SkipNavigation
                    => new StepFlowRelation
                    {
                        Kind = StepFlowRelationKind.NavigationFeedback,
                        RelatedStepID = steps.Skip(index + 1)
                            .FirstOrDefault(candidate =>
                                IsCaptured(candidate.Kind)
                                && !candidate.IsSkipped)?.Id
                    },
                _
                => new StepFlowRelation
                {
                    Kind = StepFlowRelationKind.Unrecognized,
                    RelatedStepID = previousKept
                }
            };
            steps[index] = step with
            {
                Intelligence = step.Intelligence with
                {
                    FlowRelation = relation
                }
            };
            if (!step.IsSkipped)
            {
                previousKept = step.Id;
            }
        }
    }

    /// <summary>
    /// Renaming is allowed when the planner set the name before, or when no source is recorded and
    /// the name still carries one of the default prefixes.
    /// </summary>
    private static bool CanGenerateName(SessionManifest session)
    {
        return session.NameIntelligenceSource == IntelligenceSource.Deterministic
            || (session.NameIntelligenceSource is null
                && (session.Name.StartsWith("ValteVik ", StringComparison.Ordinal)
                    || session.Name.StartsWith("Action Capture ", StringComparison.Ordinal)));
    }

    /// <summary>
    /// Names the session after the first kept captured step. Both the app and the window are used
    /// when present and they differ ignoring case; otherwise the window title is used, or else the
    /// app name. The result is limited to 120 characters. Example: app "Finder" and window "finder"
    /// give just "finder".
    /// </summary>
    private static string? SuggestedName(
        SessionManifest session,
        LocalPlannerText text)
    {
        var firstAction = session.Steps.FirstOrDefault(
            step => IsCaptured(step.Kind) && !step.IsSkipped);
        if (firstAction is null)
        {
            return null;
        }
        var appName = CleanName(firstAction.Target.AppName);
        var windowTitle = CleanName(firstAction.Target.WindowTitle);
        var name = appName is not null
            && windowTitle is not null
            && !string.Equals(appName, windowTitle, StringComparison.OrdinalIgnoreCase)
            ? Format(text.AppAndWindow, appName, windowTitle)
            : windowTitle ?? appName;
        return IntelligenceRequestBuilder.Limited(name, 120);
    }

    /// <summary>
    /// Splitting on the default separator breaks on any whitespace. Rejoining collapses runs of
    /// whitespace to single spaces and trims the ends, and the result is limited to 80 characters.
    /// </summary>
    private static string? CleanName(string? value)
    {
        return IntelligenceRequestBuilder.Limited(
            value is null
                ? null
                : string.Join(' ', value.Split(default(char[]), StringSplitOptions.RemoveEmptyEntries)),
            80);
    }

    /// <summary>
    /// Visual-change and input-activity entries are supporting records, not steps; every pass here
    /// skips them.
    /// </summary>
    internal static bool IsCaptured(ActionKind kind)
    {
        return kind != ActionKind.VisualChange
            && kind != ActionKind.InputActivity;
    }
}
