using ValteVik.Contracts;
using ValteVik.Intelligence;

namespace ValteVik.Windows.Project;

public static partial class ProjectManifestStore
{
    /// <summary>The newest finalized manifest to plan from: after evidence, else after redactions, else the baseline.</summary>
    public static SessionManifest FinalizedCapturePlanningSource(SessionManifest baseline, SessionManifest? redactions,
        SessionManifest? evidence) => evidence ?? redactions ?? baseline;

    /// <summary>
    /// Merges a refined cloud plan into the stored manifest, leaving the step being edited and
    /// steps whose visual source no longer matches alone. Null when nothing was merged.
    /// </summary>
    public static async Task<SessionManifest?> ApplyFinalizedCloudPlanAsync(string directory, SessionManifest source,
        SessionManifest refined, Guid? editingStepId, CancellationToken token = default,
        IReadOnlyDictionary<Guid, Func<bool>>? visualSourceChecks = null)
    {
        var project = await ReadStoredAsync(directory, token).ConfigureAwait(false);
        var saved = await EditAsync(project, current =>
        {
            var merged = CaptureCloudPlanMerge.ApplyFinal(current, source, refined, editingStepId, Stale(visualSourceChecks));
            return ReferenceEquals(merged, current) ? null : merged;
        }, token).ConfigureAwait(false);
        return saved?.Saved;
    }

    /// <summary>Applies the accepted review changes that still hold against the stored manifest.</summary>
    public static Task<SavedProjectStepEdit?> ApplyReviewedDocumentChangesAsync(OpenedProject project, DocumentChangeSet changes,
        IReadOnlySet<DocumentChangeID> accepted, CancellationToken token = default,
        IReadOnlyDictionary<Guid, Func<bool>>? visualChecks = null) =>
        EditAsync(project, current =>
        {
            var applied = changes.Apply(accepted, current, Stale(visualChecks));
            return ReferenceEquals(applied, current) ? null : applied;
        }, token);

    /// <summary>
    /// Undoes or redoes a reviewed edit as a whole. A redo guard must still find all of its
    /// changes reviewable (with current visual sources) or nothing is restored.
    /// </summary>
    public static Task<SavedProjectStepEdit?> RestoreReviewedDocumentChangesAsync(OpenedProject project,
        DocumentChangeSet restore, CancellationToken token = default, DocumentChangeSet? visualGuard = null,
        IReadOnlyDictionary<Guid, Func<bool>>? visualChecks = null) =>
        EditAsync(project, current =>
        {
            if (visualGuard is not null &&
                visualGuard.ReviewableChanges(current, Stale(visualChecks)).Count != visualGuard.Changes.Count) return null;
            var restored = restore.RestoreReviewedEdit(current);
            return ReferenceEquals(restored, current) ? null : restored;
        }, token);

    private static IReadOnlySet<Guid>? Stale(IReadOnlyDictionary<Guid, Func<bool>>? checks) =>
        checks?.Where(check => !check.Value()).Select(check => check.Key).ToHashSet();
}
