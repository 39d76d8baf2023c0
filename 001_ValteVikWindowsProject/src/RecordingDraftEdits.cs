/*
 * Edits a capture-step list in place: it restores a skipped step and credits the author with the
 * reason, or it removes the latest step captured at or before a given time and then repairs the
 * remaining steps' references to it.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>Project-owned compensating operations for <see cref="CaptureStep"/>.</summary>
public static class RecordingDraftEdits
{
    public static bool RestoreStep(List<CaptureStep> steps, Guid stepId, string reason)
    {
        // Cursor-path and automatic-event steps are never restored, and an unknown id or a step
        // that isn't skipped returns false.
        var index = steps.FindIndex(step => step.Id == stepId && step.IsSkipped &&
                                      step.Kind is not (ActionKind.CursorPath or ActionKind.AutomaticEvent));
        if (index < 0)
        {
            return false;
        }

        var step = steps[index];
        steps[index] = step with
        {
            IsSkipped = false,
            Intelligence = StepIntelligence.AttributedToAuthor(step.Intelligence, reason),
        };
        return true;
    }

    public static CaptureStep? RemoveLastStep(List<CaptureStep> steps, DateTimeOffset requestedAt)
    {
        var index = steps.FindLastIndex(step => step.CapturedAt <= requestedAt);
        if (index < 0)
        {
            return null;
        }

        var removed = steps[index];
        steps.RemoveAt(index);
        ProjectStepReferences.RepairAfterRemoval(steps, removed.Id);
        return removed;
    }
}
