/*
 * Derives list rows, selection and ordering for steps, where a skipped step is hidden from the
 * main list. Edits return a new manifest, or the unchanged current one when nothing applies.
 * Reordering works on the visible ids from VisibleOrder and writes them back through
 * ApplyVisibleOrder, which leaves skipped steps in their document slots.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>A step row together with its display number, if it has one.</summary>
public readonly record struct ProjectStepListEntry(CaptureStep Step, int? Ordinal);

public static class ProjectStepVisibility
{
    /// <summary>
    /// Skipped steps go to the small list without a number. Visible steps go to the large list, and
    /// only captured ones are numbered from 1 in document order. For example, captured, uncaptured,
    /// captured gives 1, none, 2.
    /// </summary>
    public static (IReadOnlyList<ProjectStepListEntry> Large, IReadOnlyList<ProjectStepListEntry> Small) ListEntries(
        IReadOnlyList<CaptureStep> steps)
    {
        var large = new List<ProjectStepListEntry>();
        var small = new List<ProjectStepListEntry>();
        var number = 0;
        foreach (var step in steps)
        {
            if (step.IsSkipped)
            {
                small.Add(new ProjectStepListEntry(step, null));
                continue;
            }
            large.Add(new ProjectStepListEntry(step, RecordingFrameSteps.IsCaptured(step) ? ++number : null));
        }
        return (large, small);
    }

    public static Guid? PrimarySelection(
        IEnumerable<CaptureStep> steps, IReadOnlySet<Guid> selectedIds, bool showsSkipped)
        => steps.FirstOrDefault(step => selectedIds.Contains(step.Id) && (showsSkipped || !step.IsSkipped))?.Id;

    /// <summary>Chooses by the deleted step's position before the mutation.</summary>
    public static Guid? SelectionAfterDeletion(SavedProjectStepEdit edit, bool showsSkipped)
    {
        // Example: previous A, B, C with B deleted and saved A, C picks C, the step now at B's old
        // index. Deleting C instead leaves nothing at index 2, so the last eligible earlier step,
        // B, is chosen. The result is null if the deleted id was not in the previous manifest.
        var index = edit.Previous.Steps.FindIndex(step => step.Id == edit.StepId);
        var steps = edit.Saved.Steps;
        if (index < 0) return null;
        var replacement = steps.Skip(index).FirstOrDefault(step => showsSkipped || !step.IsSkipped)
            ?? steps.Take(index).LastOrDefault(step => showsSkipped || !step.IsSkipped);
        return replacement?.Id;
    }

    public static Guid[] VisibleOrder(SessionManifest manifest)
        => manifest.Steps.Where(step => !step.IsSkipped).Select(step => step.Id).ToArray();

    /// <summary>
    /// Moves only visible rows and moves a multi-selection together while preserving its
    /// current relative order. Hidden steps keep their positions in the document.
    /// </summary>
    public static SessionManifest MoveVisible(
        SessionManifest current,
        IReadOnlySet<Guid> sourceIds,
        Guid targetId,
        bool afterTarget,
        IReadOnlyList<Guid>? expectedOrder)
    {
        if (sourceIds.Count == 0 || sourceIds.Contains(targetId)) return current;
        var order = VisibleOrder(current);
        // The move is refused when a supplied expected order differs from the current visible
        // order.
        if (expectedOrder != null && !order.SequenceEqual(expectedOrder)) return current;
        var sources = order.Where(sourceIds.Contains).ToArray();
        var target = order.Where(id => !sourceIds.Contains(id)).ToList();
        var targetIndex = target.IndexOf(targetId);
        // A hidden or absent source or target makes the move a no-op. Example: with order A, B, C,
        // D, moving sources D and B before A gives B, D, A, C.
        if (sources.Length != sourceIds.Count || targetIndex < 0) return current;
        target.InsertRange(afterTarget ? targetIndex + 1 : targetIndex, sources);
        return ApplyVisibleOrder(current, order, target);
    }

    internal static SessionManifest RestoreVisibleOrder(
        SessionManifest current, IReadOnlyList<Guid> expected, IReadOnlyList<Guid> target)
    {
        var order = VisibleOrder(current);
        // The target is applied only when the visible order still equals expected and target holds
        // exactly the same ids.
        return order.SequenceEqual(expected) && order.Length == target.Count
            && order.ToHashSet().SetEquals(target)
                ? ApplyVisibleOrder(current, order, target)
                : current;
    }

    private static SessionManifest ApplyVisibleOrder(
        SessionManifest current, IReadOnlyList<Guid> order, IReadOnlyList<Guid> target)
    {
        if (order.SequenceEqual(target)) return current;
        // Each visible slot, taken in document order, receives the next id from target, so target
        // must list every visible step once. For example, A, hidden h, B, C with target C, A, B
        // becomes C, h, A, B.
        var visible = current.Steps.Where(step => !step.IsSkipped).ToDictionary(step => step.Id);
        var nextVisible = 0;
        return current with
        {
            Steps = current.Steps
                .Select(step => step.IsSkipped ? step : visible[target[nextVisible++]])
                .ToList()
        };
    }

    public static bool SelectionWouldSkip(IEnumerable<CaptureStep> steps, IReadOnlySet<Guid> ids)
        => steps.Any(step => !step.IsSkipped && ids.Contains(step.Id));

    public static SessionManifest SetSkipped(
        SessionManifest current, IReadOnlySet<Guid> ids, bool skipped, string authorReason)
    {
        // When no selected step would change, the manifest is returned as is. Otherwise every
        // selected step, including one already in the requested state, passes through
        // WithVisibility.
        if (!current.Steps.Any(step => ids.Contains(step.Id) && step.IsSkipped != skipped)) return current;
        var steps = current.Steps.Select(step =>
            ids.Contains(step.Id) ? WithVisibility(step, skipped, authorReason) : step);
        return current with { Steps = steps.ToList() };
    }

    public static SessionManifest SetSkipped(
        SessionManifest current, Guid stepId, bool skipped, string authorReason)
    {
        var index = current.Steps.FindIndex(step => step.Id == stepId);
        if (index < 0 || current.Steps[index].IsSkipped == skipped) return current;
        var steps = current.Steps.ToList();
        steps[index] = WithVisibility(current.Steps[index], skipped, authorReason);
        return current with { Steps = steps };
    }

    private static CaptureStep WithVisibility(CaptureStep step, bool skipped, string authorReason)
        => step with
        {
            IsSkipped = skipped,
            Intelligence = StepIntelligence.AttributedToAuthor(step.Intelligence, authorReason)
        };
}
