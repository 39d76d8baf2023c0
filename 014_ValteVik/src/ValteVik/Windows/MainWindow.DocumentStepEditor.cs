using ValteVik.Contracts;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

// Document step edits (skip, restore, duplicate, delete, insert, move, merge; one step or a selection) saved through ProjectManifestStore.
public sealed partial class MainWindow
{
    /// <summary>Holds the manifest the recording's intelligence state works on; no code of this version creates one.</summary>
    private sealed class RecordingIntelligenceManifest
    {
        /// <summary>
        /// The setter is private, so ReplaceManifest is the only way to change the manifest.
        /// </summary>
        public SessionManifest? Manifest { get; private set; }
        public void ReplaceManifest(SessionManifest manifest) => Manifest = manifest;
    }

    private RecordingIntelligenceManifest? RecordingIntelligenceState;

    private sealed record DocumentStepSaveResult(OpenedProject Project, Guid StepId)
    {
        /// <summary>
        /// Every skip or restore made through this editor records this reason on the step.
        /// </summary>
        internal const string AuthorReason = "Changed by the author";

        public static SessionManifest WithSkippedStatusCleared(SessionManifest manifest, Guid stepId)
            => ProjectStepVisibility.SetSkipped(manifest, stepId, false, AuthorReason);

        public static SessionManifest WithSkippedStatusStep(SessionManifest manifest, Guid stepId)
            => ProjectStepVisibility.SetSkipped(manifest, stepId, true, AuthorReason);
    }

    /// <summary>Each edit is computed on the opened manifest and saved only while the stored one still equals it.</summary>
    private static class DocumentStepEditor
    {
        /// <summary>
        /// First throws when move.StepIds is empty. The result carries the id of the first moved
        /// step.
        /// </summary>
        public static Task<DocumentStepSaveResult> MoveStepsAsync(OpenedProject project, ProjectStepMove move,
            Func<bool> canEdit, CancellationToken token)
            => WriteAsync(project, move.StepIds.First(), manifest => ProjectStepVisibility.MoveVisible(
                manifest, move.StepIds, move.TargetId, move.AfterTarget, move.Order), token);

        /// <summary>Skips, restores, merges or removes every selected step in one save.</summary>
        public static Task<DocumentStepSaveResult> SaveSelectionAsync(OpenedProject project, Guid stepId,
            DocumentStepEdit edit, IReadOnlySet<Guid> selection, CancellationToken token)
            => WriteAsync(project, stepId, manifest => edit switch
            {
                DocumentStepEdit.SkipSelection or DocumentStepEdit.RestoreSelection => ProjectStepVisibility.SetSkipped(
                    manifest, selection, edit == DocumentStepEdit.SkipSelection, DocumentStepSaveResult.AuthorReason),
                DocumentStepEdit.MergeSelection => ProjectStepMerge.SurvivorId(manifest.Steps, selection) is { } survivor
                    ? ProjectStepMerge.Apply(manifest, survivor, selection) : manifest,
                DocumentStepEdit.DeleteSelection
                    => manifest with { Steps = manifest.Steps.Where(item => !selection.Contains(item.Id)).ToList() },
                _ => throw new InvalidOperationException()
            }, token);

        /// <summary>
        /// A null result from the store means the stored package no longer matches the opened one.
        /// That case becomes ProjectPackageSourceChangedException.
        /// </summary>
        public static async Task<DocumentStepSaveResult> MergeRecordingStepAsync(OpenedProject project, Guid stepId,
            Guid next, Func<bool> canEdit, CancellationToken token)
        {
            var merged = await ProjectManifestStore.MergeRecordingStepWithNextAsync(project, stepId, token)
                ?? throw new ProjectPackageSourceChangedException();
            return new(project with { Manifest = merged.Saved }, stepId);
        }

        public static Task<DocumentStepSaveResult> MoveStepInVisibleReviewAsync(OpenedProject project, Guid stepId,
            bool up, bool showsSkipped, Func<bool> canEdit, CancellationToken token)
            => WriteAsync(project, stepId, manifest => Swap(manifest, stepId, up, step => showsSkipped || step.IsSkipped), token);

        public static Task<DocumentStepSaveResult> IncludeSkippedStatusStepAsync(OpenedProject project, Guid stepId,
            Func<bool> canEdit, CancellationToken token)
            => WriteAsync(project, stepId, manifest => DocumentStepSaveResult.WithSkippedStatusCleared(manifest, stepId), token);

        public static Task<DocumentStepSaveResult> AnnotateSkippedStatusStepAsync(OpenedProject project, Guid stepId,
            Func<bool> canEdit, CancellationToken token)
            => WriteAsync(project, stepId, manifest => DocumentStepSaveResult.WithSkippedStatusStep(manifest, stepId), token);

        /// <summary>No kind toggles the step's skip; the other kinds duplicate, remove, move or insert after it.</summary>
        public static async Task<DocumentStepSaveResult> SaveAsync(OpenedProject project, Guid stepId, ActionKind? kind,
            string? title, Func<bool> canEdit, CancellationToken token)
        {
            // Throws when stepId is not in the opened manifest. The step is taken from the opened
            // manifest, not from the one the edit receives.
            var step = project.Manifest.Steps.First(item => item.Id == stepId);
            // A duplicate keeps everything except the id. A note or section copies the step but
            // clears its content, evidence, skip and annotations.
            var added = kind is ActionKind.StepDuplicate
                ? step with { Id = Guid.NewGuid() }
                : kind is ActionKind.DocumentNote or ActionKind.DocumentSection
                    ? step with
                    {
                        Id = Guid.NewGuid(), Kind = kind.Value, Title = title ?? string.Empty, Caption = string.Empty,
                        ScreenshotFile = null, VisualEvidence = null, OutcomeEvidence = null, IsSkipped = false,
                        Intelligence = null, Annotations = []
                    }
                    : null;
            // Insertion places the original step and then the new one directly after it. Example:
            // [a, b, c] with b duplicated gives [a, b, b′, c].
            var result = await WriteAsync(project, stepId, manifest => kind switch
            {
                null => ProjectStepVisibility.SetSkipped(manifest, stepId, !step.IsSkipped, DocumentStepSaveResult.AuthorReason),
                ActionKind.StepMoveUp or ActionKind.StepMoveDown
                    => Swap(manifest, stepId, kind == ActionKind.StepMoveUp, item => !item.IsSkipped),
                ActionKind.StepRemove => manifest with { Steps = manifest.Steps.Where(item => item.Id != stepId).ToList() },
                _ when added is not null => manifest with
                {
                    Steps = [.. manifest.Steps.TakeWhile(item => item.Id != stepId), step, added,
                        .. manifest.Steps.SkipWhile(item => item.Id != stepId).Skip(1)]
                },
                _ => throw new InvalidOperationException()
            }, token);
            // A duplicate shows the same screenshot as its source.
            return kind is ActionKind.StepDuplicate && project.ScreenshotPaths.TryGetValue(stepId, out var path)
                ? result with { Project = result.Project with
                    { ScreenshotPaths = new Dictionary<Guid, string>(project.ScreenshotPaths) { [added!.Id] = path } } }
                : result;
        }

        // Swaps the step with its nearest neighbour in the given direction among the steps the filter keeps.
        private static SessionManifest Swap(SessionManifest manifest, Guid stepId, bool up, Func<CaptureStep, bool> among)
        {
            // The swap works on a copy, so the passed manifest keeps its own list.
            var steps = manifest.Steps.ToList();
            var index = steps.FindIndex(item => item.Id == stepId);
            // The walk passes over steps the filter rejects. It ends out of range when there is no
            // kept neighbour. Example: moving up from index 0 reaches -1, and the manifest is
            // returned unchanged.
            var other = index;
            do other += up ? -1 : 1;
            while (other >= 0 && other < steps.Count && !among(steps[other]));
            // An unknown step id gives index -1, which also returns the manifest unchanged.
            if (index < 0 || other < 0 || other >= steps.Count) return manifest;
            (steps[index], steps[other]) = (steps[other], steps[index]);
            return manifest with { Steps = steps };
        }

        private static async Task<DocumentStepSaveResult> WriteAsync(OpenedProject project, Guid stepId,
            Func<SessionManifest, SessionManifest> edit, CancellationToken token)
        {
            // When an edit returns the same instance (a swap with no neighbour, or a merge with no
            // survivor), the save is skipped and the opened manifest is kept.
            var manifest = edit(project.Manifest);
            var saved = ReferenceEquals(manifest, project.Manifest) ? manifest
                : await ProjectManifestStore.SaveAsync(project, manifest, token);
            return new(project with { Manifest = saved }, stepId);
        }
    }
}
