using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

public static partial class ProjectManifestStore
{
    /// <summary>Adds a step for a recording frame, placed after the last step timed before it.</summary>
    public static Task<SavedRecordingFrameStep?> AddRecordingFrameStepAsync(OpenedProject project, OpenedRecordingFile recording,
        RecordingStepFrame frame, string title, string reason, Stream png, CancellationToken token = default) =>
        SaveFrameStepAsync(project, recording, png, Guid.NewGuid(), null, (current, id, file) =>
            RecordingFrameSteps.Insert(current, frame, id, file, title, reason, project.VerifiedRecordingDuration), token);

    /// <summary>Splits a step at a later recording frame, adding the frame as a new step after it.</summary>
    public static Task<SavedRecordingFrameStep?> SplitRecordingFrameStepAsync(OpenedProject project, OpenedRecordingFile recording,
        Guid stepId, RecordingStepFrame frame, string titleFormat, string reason, Stream png, CancellationToken token = default) =>
        project.Manifest.Steps.FirstOrDefault(step => step.Id == stepId) is not { } selected
            ? Task.FromResult<SavedRecordingFrameStep?>(null)
            : SaveFrameStepAsync(project, recording, png, Guid.NewGuid(), null, (current, id, file) =>
                RecordingFrameSteps.Split(current, selected, frame, id, file, titleFormat, reason, project.VerifiedRecordingDuration), token);

    /// <summary>Replaces a step screenshot with a recording frame while the old screenshot is unchanged.</summary>
    public static Task<SavedRecordingFrameStep?> ReplaceRecordingStepScreenshotAsync(OpenedProject project, OpenedRecordingFile recording,
        Guid stepId, ProjectFileFingerprint? screenshot, string reason, Stream png, CancellationToken token = default,
        RecordingStepFrame? frame = null) =>
        project.Manifest.Steps.FirstOrDefault(step => step.Id == stepId) is not { } selected ||
        (selected.ScreenshotFile is not null && screenshot is null)
            ? Task.FromResult<SavedRecordingFrameStep?>(null)
            : SaveFrameStepAsync(project, recording, png, stepId, screenshot, (current, _, file) =>
                RecordingFrameSteps.ReplaceScreenshot(current, selected, file, reason, frame), token);

    private static async Task<SavedRecordingFrameStep?> SaveFrameStepAsync(OpenedProject project, OpenedRecordingFile recording,
        Stream png, Guid id, ProjectFileFingerprint? oldScreenshot, Func<SessionManifest, Guid, string, SessionManifest> edit,
        CancellationToken token)
    {
        // The recording must be the project's own file and unchanged since it was opened.
        // Otherwise null is returned before anything is written.
        if (project.RecordingPath is null || !recording.Matches(project.RecordingPath)) return null;
        try { recording.RequireCurrent(); }
        catch (ProjectFileContentChangedException) { return null; }
        // For a replacement, the old screenshot must still match its fingerprint. Insert and split
        // pass null and skip this check.
        if (oldScreenshot is not null && !await HasScreenshotAsync(project, id, oldScreenshot, token).ConfigureAwait(false)) return null;
        var images = ProjectPngFiles.EnsureLocalDirectory(Path.Combine(project.ProjectDirectory, "images"));
        // A fresh random name means a new frame never overwrites an existing image, including the
        // one being replaced.
        var fileName = $"frame-{Guid.NewGuid():N}.png";
        var path = Path.Combine(images.FullName, fileName);
        var kept = false;
        try
        {
            await ProjectPngFiles.WriteNewAsync(path, png, token).ConfigureAwait(false);
            // The fingerprint is taken from the file just written and returned for undo. A missing
            // media version throws, and finally removes the file.
            var fingerprint = await ProjectFileFingerprint.CaptureAsync(path,
                ProjectMediaVersion.Read(path) ?? throw new ProjectFileContentChangedException(), token).ConfigureAwait(false);
            var saved = await EditAsync(project, current =>
            {
                var updated = edit(current, id, fileName);
                // An edit that returns the current manifest counts as refused, so the frame file
                // is discarded.
                return ReferenceEquals(updated, current) ? null : updated;
            }, token, id).ConfigureAwait(false);
            if (saved is null) return null;
            // kept is set only after the manifest is saved. Every other exit, including exceptions
            // and cancellation, deletes the PNG.
            kept = true;
            return new SavedRecordingFrameStep(saved.Previous, saved.Saved, id, path,
                new Dictionary<string, ProjectFileFingerprint> { [fileName] = fingerprint });
        }
        finally
        {
            if (!kept && File.Exists(path)) File.Delete(path);
        }
    }

    /// <summary>
    /// Merges evidence sampled from the finalized recording into the stored manifest and publishes
    /// the staged frames it references. Null when the recording changed or nothing was merged.
    /// </summary>
    public static async Task<SessionManifest?> ApplyFinalizedRecordingEvidenceAsync(RecordingEvidenceBatch batch,
        IReadOnlyDictionary<Guid, RecordingEvidenceUpdate> updates, CancellationToken token = default)
    {
        // The manifest is re-read from disk and used as the baseline, so EditAsync refuses only a
        // change made between this read and taking the gate.
        var project = await ReadStoredAsync(batch.ProjectDirectory, token).ConfigureAwait(false);
        var published = new List<string>();
        try
        {
            var saved = await EditAsync(project, current =>
            {
                var merged = RecordingEvidenceMerge.Apply(current, batch, updates);
                return ReferenceEquals(merged, current) ? null : merged;
            }, token, beforeWrite: manifest => batch.Publish(manifest, published, token)).ConfigureAwait(false);
            // Once the manifest is written, the list is cleared so finally keeps the published
            // frames.
            published.Clear();
            return saved?.Saved;
        }
        finally
        {
            // Frames moved for a manifest that was never written are taken back out.
            foreach (var file in published) if (File.Exists(file)) File.Delete(file);
        }
    }

    /// <summary>
    /// This opened project has no recording path and no screenshot paths. It serves only as a
    /// baseline for EditAsync.
    /// </summary>
    private static async Task<OpenedProject> ReadStoredAsync(string directory, CancellationToken token) =>
        new(LegacyProjectPackageManifest.Read(await File.ReadAllTextAsync(Path.Combine(directory, ManifestName), token)
            .ConfigureAwait(false)), directory, null, new Dictionary<Guid, string>(),
            new Dictionary<Guid, ResolvedVisualEvidence>(), false);

    /// <summary>
    /// Copies detected redactions onto finished steps whose artwork still matches the baseline
    /// the detection ran on. Null when the project changed identity or nothing was added.
    /// </summary>
    public static async Task<SessionManifest?> ApplyFinalizedRedactionsAsync(string directory, SessionManifest baseline,
        IReadOnlyDictionary<Guid, DetectedRedactions> detected, Guid? editingArtworkStep, CancellationToken token = default)
    {
        // Reads the current manifest as the baseline. RecordingRedactions.Apply decides per step
        // against the detection baseline.
        var project = await ReadStoredAsync(directory, token).ConfigureAwait(false);
        var saved = await EditAsync(project, current =>
        {
            var redacted = RecordingRedactions.Apply(directory, current, baseline, detected, editingArtworkStep);
            return ReferenceEquals(redacted, current) ? null : redacted;
        }, token).ConfigureAwait(false);
        return saved?.Saved;
    }
}
