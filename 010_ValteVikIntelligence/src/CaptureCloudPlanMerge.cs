using ValteVik.Contracts;

namespace ValteVik.Intelligence;

/// <summary>
/// Local/cloud plan reconciliation shared by the app's one-time final refresh and tests.
/// Merging is deliberately keyed by immutable capture-step ID, never visual proximity.
/// </summary>
public static class CaptureCloudPlanMerge
{
    /// <summary>
    /// Entry point for finished sessions. All three manifests must be finished and describe the
    /// same session, otherwise current is returned unchanged.
    /// </summary>
    public static SessionManifest ApplyFinal(
        SessionManifest current,
        SessionManifest baseline,
        SessionManifest refined,
        Guid? editingStepId = null,
        IReadOnlySet<Guid>? staleVisualSources = null)
    {
        return Apply(
            current,
            baseline,
            refined,
            finalized: true,
            editingStepId,
            staleVisualSources);
    }

    internal static SessionManifest Apply(
        SessionManifest current,
        SessionManifest baseline,
        SessionManifest refined,
        bool finalized,
        Guid? editingStepId = null,
        IReadOnlySet<Guid>? staleVisualSources = null)
    {
        // A proposal from another session, recording or finish state is ignored outright rather
        // than partly merged.
        if (current.IsFinished != finalized
            || baseline.IsFinished != finalized
            || refined.IsFinished != finalized
            || current.Id != baseline.Id
            || refined.Id != baseline.Id
            || current.CreatedAt != baseline.CreatedAt
            || current.RecordingFile != baseline.RecordingFile)
        {
            return current;
        }

        // ToDictionary throws on a duplicate step ID, so each manifest must hold unique IDs.
        var baselineById = baseline.Steps.ToDictionary(step => step.Id);
        var updates = refined.Steps.ToDictionary(step => step.Id);

        // Reordering and the session name are adopted only when no visual source
        // went stale and every proposal's source still matches.
        var proposalsMatch = staleVisualSources is not { Count: > 0 }
            && refined.Steps.AllProposalSourcesMatch(
                baselineById,
                current.Steps.ToDictionary(step => step.Id));

        // Only captured steps are candidates for updates, and only they may be the target of a
        // kept flow link.
        var reviewedVisualIds = current.Steps
            .Where(step => LocalDocumentPlanner.IsCaptured(step.Kind))
            .Select(step => step.Id)
            .ToHashSet();

        var merged = (List<CaptureStep>?)null;
        for (var index = 0; index < current.Steps.Count; index++)
        {
            var step = current.Steps[index];
            // The step that is being edited keeps its current content.
            if (step.Id == editingStepId)
            {
                continue;
            }
            var visualIsReviewed = reviewedVisualIds.Contains(step.Id);
            if (!visualIsReviewed)
            {
                continue;
            }
            // A user-edited description is never replaced.
            if (step.Intelligence?.Source == IntelligenceSource.UserEdited)
            {
                continue;
            }
            if (visualIsReviewed
                && staleVisualSources is { Count: > 0 }
                && staleVisualSources.Contains(step.Id))
            {
                continue;
            }
            // Steps missing from the baseline or the proposal are left alone. A proposal built
            // from visual samples also requires the step's visual source to still match the
            // baseline's.
            if (!baselineById.TryGetValue(step.Id, out var reviewedBaseline)
                || !updates.TryGetValue(step.Id, out var update)
                || (VisualSampleEvidence.UsedBy(update)
                    && !VisualSampleEvidence.MatchesSource(reviewedBaseline, step)))
            {
                continue;
            }

            // Preserve an explicit user replacement while adopting unchanged
            // fields. A changed skip state keeps the local skip state and
            // intelligence; otherwise the proposal's are adopted, dropping a flow
            // link that points at the step itself or at a step that is not a
            // reviewed visual.
            var actionChanged = step.IsSkipped != reviewedBaseline.IsSkipped;
            StepIntelligence? mergedIntelligence;
            if (!actionChanged)
            {
                var relatedId = update.Intelligence?.FlowRelation?.RelatedStepID;
                mergedIntelligence = relatedId is { } id
                    && (id == step.Id || !reviewedVisualIds.Contains(id))
                    ? update.Intelligence with { FlowRelation = null }
                    : update.Intelligence;
            }
            else
            {
                mergedIntelligence = step.Intelligence;
            }
            // A field is adopted only if it still equals the baseline. If the baseline title is
            // "Open menu" and the user typed "Open File menu", the user's title stays.
            var mergedStep = step with
            {
                Title = step.Title == reviewedBaseline.Title
                    ? update.Title
                    : step.Title,
                Caption = step.Caption == reviewedBaseline.Caption
                    ? update.Caption
                    : step.Caption
            };
            mergedStep = mergedStep with
            {
                IsSkipped = actionChanged ? step.IsSkipped : update.IsSkipped,
                Intelligence = mergedIntelligence
            };

            // The list is copied on the first change only, so an unchanged run returns current
            // itself.
            if (mergedStep != step)
            {
                merged ??= [.. current.Steps];
                merged[index] = mergedStep;
            }
        }

        // Reordering needs a finished, not-being-edited session with as many steps as the
        // proposal.
        if (finalized
            && proposalsMatch
            && editingStepId is null
            && current.Steps.Count == updates.Count)
        {
            var sameOrder = current.Steps.Select(step => step.Id)
                .SequenceEqual(baseline.Steps.Select(step => step.Id));
            var appliedById = updates;
            if (sameOrder
                && current.Steps.All(step => appliedById.ContainsKey(step.Id))
                && !current.Steps.Select(step => step.Id)
                    .SequenceEqual(refined.Steps.Select(step => step.Id)))
            {
                // Adopt the proposal's order only while the user has not
                // reordered the steps since the baseline.
                var mergedById = (merged ?? current.Steps).ToDictionary(step => step.Id);
                // The equal count and the containment check make the ID sets equal, so every
                // lookup here succeeds.
                merged = refined.Steps.Select(step => mergedById[step.Id]).ToList();
            }
        }

        // The name is adopted only if the user has not renamed the session since the baseline and
        // the proposal changes the name or its source.
        var adoptName = proposalsMatch
            && current.Name == baseline.Name
            && current.NameIntelligenceSource != IntelligenceSource.UserEdited
            && (refined.Name != current.Name
                || refined.NameIntelligenceSource != current.NameIntelligenceSource);

        return merged is null && !adoptName
            ? current
            : current with
            {
                Steps = merged ?? current.Steps,
                Name = adoptName ? refined.Name : current.Name,
                NameIntelligenceSource = adoptName
                    ? refined.NameIntelligenceSource
                    : current.NameIntelligenceSource
            };
    }

}
