using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>
/// Saves a project's session.json. Every save runs under a per-project gate, re-reads the stored
/// manifest and writes only while it still equals the caller's baseline; a stale baseline gives
/// null (or, for SaveAsync, ProjectPackageSourceChangedException). Writes replace the file
/// atomically through a temporary file in the same folder.
/// </summary>
public static partial class ProjectManifestStore
{
    private const string ManifestName = "session.json";
    /// <summary>
    /// Gates are keyed by full path, case-insensitively, and are never removed, so one directory
    /// always maps to one semaphore.
    /// </summary>
    private static readonly ConcurrentDictionary<string, SemaphoreSlim> Gates = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Uppercase hex of the SHA-256 of the UTF-8 bytes, always 64 characters.
    /// </summary>
    public static string ComputeManifestDigest(string json) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(json)));

    /// <summary>Rewrites a schema-1 manifest as the current schema, keeping the original beside it.</summary>
    public static async Task UpgradeLegacyAsync(OpenedProject project, string manifestText, int legacySchemaVersion,
        CancellationToken token = default)
    {
        var path = Path.Combine(project.ProjectDirectory, ManifestName);
        var gate = Gate(project.ProjectDirectory);
        await gate.WaitAsync(token).ConfigureAwait(false);
        try
        {
            // The exact text must match what was opened. Any change since then aborts the upgrade.
            if (await File.ReadAllTextAsync(path, token).ConfigureAwait(false) != manifestText)
                throw new ProjectPackageSourceChangedException();
            var backup = Path.Combine(project.ProjectDirectory, $"session.v{legacySchemaVersion}.json");
            // An existing backup is kept, so repeated upgrades never replace the first legacy
            // copy.
            if (!File.Exists(backup)) await File.WriteAllTextAsync(backup, manifestText, token).ConfigureAwait(false);
            await WriteAsync(path, project.Manifest, token).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException && ex is not ProjectPackageSourceChangedException)
        {
            // IO and access failures are wrapped. ProjectPackageSourceChangedException is excluded
            // by the filter and reaches callers as itself.
            throw new LegacyProjectUpgradeException(ex);
        }
        finally { gate.Release(); }
    }

    /// <summary>Saves a whole manifest, such as an undo target, over the opened one.</summary>
    public static async Task<SessionManifest> SaveAsync(OpenedProject project, SessionManifest manifest,
        CancellationToken token = default)
    {
        // Identity is checked up front. EditAsync checks it again against the stored manifest.
        if (manifest.Id != project.Manifest.Id || manifest.CreatedAt != project.Manifest.CreatedAt)
            throw new InvalidDataException("The manifest belongs to another project.");
        // The edit ignores the stored content, but the stored manifest must still equal the opened
        // one.
        var saved = await EditAsync(project, _ => manifest, token).ConfigureAwait(false);
        return saved?.Saved ?? throw new ProjectPackageSourceChangedException();
    }

    /// <summary>Applies title and caption drafts, attributing each edited step to the author, and optional tags.</summary>
    public static Task<SavedProjectStepEdit?> SaveProjectStepTextAsync(OpenedProject project,
        IReadOnlyDictionary<Guid, ProjectStepTextDraft> drafts, string authorReason, List<string>? tags,
        CancellationToken token = default) =>
        EditAsync(project, current =>
        {
            // WithoutSavedValues drops draft values equal to the stored ones. Only drafts with
            // real changes edit the step and attribute it to the author.
            var steps = current.Steps.Select(step => drafts.GetValueOrDefault(step.Id)?.WithoutSavedValues(step) is { HasChanges: true } draft
                ? step with
                {
                    Title = draft.Title ?? step.Title,
                    Caption = draft.Caption ?? step.Caption,
                    Intelligence = StepIntelligence.AttributedToAuthor(step.Intelligence, authorReason),
                }
                : step).ToList();
            var normalized = tags is null ? current.Tags : ProjectTags.Normalize(tags);
            // Returning current means nothing changed, and EditAsync then skips the write.
            return steps.SequenceEqual(current.Steps) && normalized.SequenceEqual(current.Tags)
                ? current
                : current with { Steps = steps, Tags = normalized };
        }, token, drafts.Keys.FirstOrDefault());

    public static Task<SavedProjectStepEdit?> SaveProjectTagsAsync(OpenedProject project, IEnumerable<string> tags,
        CancellationToken token = default)
    {
        var normalized = ProjectTags.Normalize(tags);
        return EditAsync(project, current => normalized.SequenceEqual(current.Tags) ? current : current with { Tags = normalized }, token);
    }

    /// <summary>Adds annotations on top of a step while its screenshot still has the fingerprint seen by the editor.</summary>
    public static async Task<SavedProjectStepEdit?> AddProjectAnnotationsAsync(OpenedProject project, CaptureStep step,
        IReadOnlyList<StepAnnotation> annotations, ProjectFileFingerprint? screenshot, CancellationToken token = default)
    {
        if (!await HasScreenshotAsync(project, step.Id, screenshot, token).ConfigureAwait(false)) return null;
        // The stored step must still reference the same screenshot file. Marks are added in list
        // order, so the last ends on top. Exceeding the cap throws before any write.
        return await EditStepAsync(project, step.Id, current => current.ScreenshotFile != step.ScreenshotFile
            ? null : annotations.Aggregate(current, ProjectAnnotations.Add), token).ConfigureAwait(false);
    }

    /// <summary>Replaces one annotation while the stored one still equals the original.</summary>
    public static async Task<SavedProjectStepEdit?> UpdateProjectCanvasAnnotationAsync(OpenedProject project,
        CaptureStep step, StepAnnotation original, StepAnnotation updated, CancellationToken token = default,
        ProjectFileFingerprint? screenshot = null)
    {
        // An update may not change the annotation's id.
        if (original.Id != updated.Id ||
            !await HasScreenshotAsync(project, step.Id, screenshot, token).ConfigureAwait(false)) return null;
        // The stored annotation must still equal original, by record equality. Otherwise the edit
        // is refused.
        return await EditStepAsync(project, step.Id, current =>
            current.Annotations.FirstOrDefault(mark => mark.Id == original.Id) == original
                ? ProjectAnnotations.Update(current, updated.Validated())
                : null, token).ConfigureAwait(false);
    }

    /// <summary>Sets a step's framing (on/off, tightness, custom crop) while the stored framing still equals the one seen.</summary>
    public static Task<SavedProjectStepEdit?> SaveProjectStepFramingAsync(OpenedProject project, CaptureStep step,
        CaptureStep updated, CancellationToken token = default) =>
        EditStepAsync(project, step.Id, current => current.IsFramed != step.IsFramed ||
            current.FramingTightness != step.FramingTightness || current.CustomCrop != step.CustomCrop ? null
            : current with { IsFramed = updated.IsFramed, FramingTightness = updated.FramingTightness, CustomCrop = updated.CustomCrop }, token);

    public static Task<SavedProjectStepEdit?> SetProjectClickHighlightVisibleAsync(OpenedProject project, Guid stepId,
        bool visible, CancellationToken token = default) =>
        EditStepAsync(project, stepId, step => step.ShowsClickHighlight == visible ? step : step with { ShowsClickHighlight = visible }, token);

    /// <summary>Puts the visible steps back in the target order while they still show the expected order.</summary>
    public static Task<SavedProjectStepEdit?> RestoreVisibleProjectStepOrderAsync(OpenedProject project,
        IReadOnlyList<Guid> expected, IReadOnlyList<Guid> target, CancellationToken token = default) =>
        EditAsync(project, current =>
        {
            var restored = ProjectStepVisibility.RestoreVisibleOrder(current, expected, target);
            // An unchanged result is a refusal unless expected already equals target, which is
            // accepted as a no-op.
            return ReferenceEquals(restored, current) && !expected.SequenceEqual(target) ? null : restored;
        }, token);

    /// <summary>
    /// Merges a recording step with the step after it. The removed step's screenshot stays on disk;
    /// its fingerprint comes back for undo.
    /// </summary>
    public static async Task<SavedRecordingStepMerge?> MergeRecordingStepWithNextAsync(OpenedProject project, Guid? stepId,
        CancellationToken token = default)
    {
        // Nothing to merge without a step id and a following step.
        if (stepId is not { } id || RecordingStepMerge.NextStepId(project.Manifest.Steps, id) is not { } next) return null;
        var screenshots = new Dictionary<string, ProjectFileFingerprint>();
        // The next step's screenshot fingerprint is captured before the merge, for undo. If the
        // file is missing or has no version, it is simply not listed.
        if (project.Manifest.Steps.First(step => step.Id == next).ScreenshotFile is { } file &&
            project.ScreenshotPaths.TryGetValue(next, out var path) && ProjectMediaVersion.Read(path) is { } version)
            screenshots[file] = await ProjectFileFingerprint.CaptureAsync(path, version, token).ConfigureAwait(false);
        // The following step is recomputed on the stored manifest. A different neighbour refuses
        // the merge.
        var saved = await EditAsync(project, current => RecordingStepMerge.NextStepId(current.Steps, id) == next
            ? RecordingStepMerge.Apply(current, id, next) : null, token, id).ConfigureAwait(false);
        // A merge that changed nothing is reported as null.
        return saved is null || ReferenceEquals(saved.Previous, saved.Saved) ? null
            : new SavedRecordingStepMerge(saved.Previous, saved.Saved, next, screenshots);
    }

    private static Task<SavedProjectStepEdit?> EditStepAsync(OpenedProject project, Guid stepId,
        Func<CaptureStep, CaptureStep?> edit, CancellationToken token) =>
        EditAsync(project, current =>
        {
            var index = current.Steps.FindIndex(step => step.Id == stepId);
            if (index < 0 || edit(current.Steps[index]) is not { } updated) return null;
            // The same instance means no change. Returning current lets EditAsync skip the write.
            if (ReferenceEquals(updated, current.Steps[index])) return current;
            var steps = current.Steps.ToList();
            steps[index] = updated;
            return current with { Steps = steps };
        }, token, stepId);

    private static async Task<bool> HasScreenshotAsync(OpenedProject project, Guid stepId,
        ProjectFileFingerprint? expected, CancellationToken token)
    {
        // A null fingerprint means the caller asked for no check.
        if (expected is null) return true;
        if (!project.ScreenshotPaths.TryGetValue(stepId, out var path)) return false;
        try
        {
            // Opening the verified stream proves the content matches. The stream is disposed at
            // once.
            await using var verified = await expected.OpenVerifiedAsync(path, token).ConfigureAwait(false);
            return true;
        }
        catch (ProjectFileContentChangedException) { return false; }
    }

    /// <summary>
    /// Reads the stored manifest under the gate, applies the edit when it still equals the opened
    /// one, validates and writes the result. Null means a conflict or a refused edit; an unchanged
    /// result returns Previous and Saved as the same instance without writing.
    /// </summary>
    internal static async Task<SavedProjectStepEdit?> EditAsync(OpenedProject project,
        Func<SessionManifest, SessionManifest?> edit, CancellationToken token, Guid stepId = default,
        Action<SessionManifest>? beforeWrite = null)
    {
        // Cancellation is honoured before waiting on the gate.
        token.ThrowIfCancellationRequested();
        var path = Path.Combine(project.ProjectDirectory, ManifestName);
        var gate = Gate(project.ProjectDirectory);
        await gate.WaitAsync(token).ConfigureAwait(false);
        try
        {
            var stored = LegacyProjectPackageManifest.Read(await File.ReadAllTextAsync(path, token).ConfigureAwait(false));
            // Equality is byte equality of the serialized JSON, so any stored change since opening
            // returns null.
            if (!Same(stored, project.Manifest) || edit(stored) is not { } updated) return null;
            // An unchanged result writes nothing, and Previous and Saved are the same instance.
            if (ReferenceEquals(updated, stored) || Same(updated, stored)) return new SavedProjectStepEdit(stored, stored, stepId);
            if (updated.Id != stored.Id || updated.CreatedAt != stored.CreatedAt)
                throw new InvalidDataException("The manifest belongs to another project.");
            var now = DateTimeOffset.UtcNow;
            // UpdatedAt always increases, even if the clock steps back. For example, with stored
            // 10:00:00.500 and now 10:00:00.400, it becomes 10:00:00.501.
            updated = updated with { UpdatedAt = now > stored.UpdatedAt ? now : stored.UpdatedAt.AddMilliseconds(1) };
            // Validation comes before beforeWrite, so files are published only for a manifest that
            // will be written.
            Validate(updated);
            beforeWrite?.Invoke(updated);
            await WriteAsync(path, updated, token).ConfigureAwait(false);
            return new SavedProjectStepEdit(stored, updated, stepId);
        }
        finally { gate.Release(); }
    }

    internal static void Validate(SessionManifest manifest)
    {
        if (manifest.SchemaVersion != SessionManifest.CurrentSchemaVersion)
            throw new InvalidDataException($"Unsupported schema version {manifest.SchemaVersion}.");
        // Repeated step ids are rejected.
        if (manifest.Steps.Select(step => step.Id).Distinct().Count() != manifest.Steps.Count)
            throw new InvalidDataException("Step ids must be unique.");
        foreach (var step in manifest.Steps) ProjectAnnotations.Validate(step);
        // Normalize is called only for its validation. Its result is discarded.
        ProjectTags.Normalize(manifest.Tags);
    }

    /// <summary>
    /// Compares the serialized bytes under the manifest options rather than record equality.
    /// </summary>
    private static bool Same(SessionManifest left, SessionManifest right) =>
        JsonSerializer.SerializeToUtf8Bytes(left, ManifestJson.Options).AsSpan()
            .SequenceEqual(JsonSerializer.SerializeToUtf8Bytes(right, ManifestJson.Options));

    /// <summary>
    /// Full paths let relative and absolute spellings of one directory share a gate.
    /// </summary>
    private static SemaphoreSlim Gate(string directory) =>
        Gates.GetOrAdd(Path.GetFullPath(directory), _ => new SemaphoreSlim(1, 1));

    /// <summary>Writes the manifest through a flushed temporary file, then moves it over the target.</summary>
    internal static async Task WriteAsync(string path, SessionManifest manifest, CancellationToken token)
    {
        var info = new FileInfo(path);
        // A manifest that is a link or a reparse point is refused, so the write never follows it
        // elsewhere.
        if (info.LinkTarget is not null || (info.Exists && info.Attributes.HasFlag(FileAttributes.ReparsePoint)))
            throw new InvalidDataException("The project manifest cannot be a link.");
        // The temporary file sits in the manifest's folder so the final move stays on one volume.
        var temporary = Path.Combine(info.DirectoryName!, $".session-{Guid.NewGuid():N}.saving");
        try
        {
            await using (var output = new FileStream(temporary, FileMode.CreateNew, FileAccess.Write, FileShare.None, 65536, true))
            {
                await JsonSerializer.SerializeAsync(output, manifest, ManifestJson.Options, token).ConfigureAwait(false);
                await output.FlushAsync(token).ConfigureAwait(false);
                // Forces operating-system buffers to disk before the move replaces the manifest.
                output.Flush(flushToDisk: true);
            }
            // Cancellation after the flush still leaves the old manifest intact. finally removes
            // the temporary file.
            token.ThrowIfCancellationRequested();
            File.Move(temporary, path, overwrite: true);
        }
        finally { if (File.Exists(temporary)) File.Delete(temporary); }
    }
}
