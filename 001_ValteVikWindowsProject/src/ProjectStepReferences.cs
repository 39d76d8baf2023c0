/*
 * Redirects or clears flow relations that point at removed steps, replacing entries of the given
 * list in place.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>
/// Step identifiers are manifest-local references. Any edit that removes a step must
/// repair every remaining reference in that same document.
/// </summary>
internal static class ProjectStepReferences
{
    internal static void RepairAfterRemoval(List<CaptureStep> steps, Guid removedId, Guid? replacementId = null)
        => RepairAfterRemoval(steps, new HashSet<Guid> { removedId }, replacementId);

    internal static void RepairAfterRemoval(
        List<CaptureStep> steps, IReadOnlySet<Guid> removedIds, Guid? replacementId = null)
    {
        for (var i = 0; i < steps.Count; i++)
        {
            var step = steps[i];
            // Only steps whose flow relation names a removed step are rewritten, and all other
            // steps are left as they are.
            if (step.Intelligence is not { FlowRelation: { } relation } intelligence
                || relation.RelatedStepID is not { } relatedId
                || !removedIds.Contains(relatedId)) continue;
            steps[i] = step with
            {
                Intelligence = intelligence with
                {
                    FlowRelation = replacementId is { } replacement && replacement != step.Id
                        ? relation with { RelatedStepID = replacement }
                        : null
                }
            };
        }
    }
}
