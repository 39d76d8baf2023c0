using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>
/// Edits of a screenshot reply (a project of screenshot steps) from its editor window. Each edit
/// saves through the manifest store and returns the reopened project.
/// </summary>
public sealed partial class ProjectLibrary
{
    /// <summary>Writes caption drafts whose expected text still matches the stored caption.</summary>
    public async Task<SavedScreenshotReplySteps> SaveScreenshotReplyCaptionsAsync(ProjectLibraryItem item,
        IReadOnlyDictionary<Guid, ScreenshotReplyCaptionDraft> drafts, CancellationToken token = default)
    {
        SessionManifest? previous = null;
        Guid? conflict = null;
        await EditItemAsync(item, manifest =>
        {
            previous = manifest;
            // The first step whose stored caption, once normalized, differs from its draft's
            // expected text blocks the whole save. The edit then returns null and nothing is
            // written.
            conflict = manifest.Steps.FirstOrDefault(step => drafts.TryGetValue(step.Id, out var draft) &&
                ScreenshotReplyCaptionDraft.Normalize(step.Caption) != draft.Expected)?.Id;
            return conflict is not null ? null : manifest with { Steps = manifest.Steps.Select(step => drafts.TryGetValue(step.Id, out var draft)
                ? step with { Caption = ScreenshotReplyCaptionDraft.Limit(draft.Text) } : step).ToList() };
        }, token).ConfigureAwait(false);
        // The project is reopened even on a conflict, so the exception carries the current state.
        var project = await OpenItemAsync(item, token).ConfigureAwait(false);
        if (conflict is { } step) throw new ScreenshotReplyCaptionConflictException(step, project);
        // previous is set by the edit delegate. The result pairs the steps before the save with
        // the drafted steps after it.
        return new SavedScreenshotReplySteps(project, previous!.Steps,
            project.Manifest.Steps.Where(step => drafts.ContainsKey(step.Id)).ToArray());
    }

    public Task<OpenedProject> MoveScreenshotStepUpAsync(ProjectLibraryItem item, Guid id, CancellationToken token = default) =>
        MoveScreenshotReplyStepAsync(item, id, true, token);

    public Task<OpenedProject> MoveScreenshotStepDownAsync(ProjectLibraryItem item, Guid id, CancellationToken token = default) =>
        MoveScreenshotReplyStepAsync(item, id, false, token);

    public Task<OpenedProject> MoveScreenshotReplyStepAsync(ProjectLibraryItem item, Guid id, bool up, CancellationToken token = default) =>
        EditReplyAsync(item, steps =>
        {
            var index = steps.FindIndex(step => step.Id == id);
            var target = up ? index - 1 : index + 1;
            // An unknown id, or a move past either end, returns null, which EditReplyAsync reports
            // as ProjectPackageSourceChangedException.
            if (index < 0 || target < 0 || target >= steps.Count) return null;
            (steps[index], steps[target]) = (steps[target], steps[index]);
            return steps;
        }, token);

    /// <summary>Moves a step to an insertion index, while the order is still the one the drag began with.</summary>
    public Task<OpenedProject> MoveScreenshotReplyStepToAsync(ProjectLibraryItem item, Guid id, int insertion,
        IReadOnlyList<Guid> expectedOrder, CancellationToken token = default) =>
        EditReplyAsync(item, steps =>
        {
            // Any change to the stored order since the drag began refuses the move.
            if (!steps.Select(step => step.Id).SequenceEqual(expectedOrder)) return null;
            var index = steps.FindIndex(step => step.Id == id);
            if (index < 0 || insertion < 0 || insertion > steps.Count) return null;
            var step = steps[index];
            steps.RemoveAt(index);
            // insertion is counted before removal. For A,B,C, moving A to insertion 2 removes it
            // and inserts at 1, giving B,A,C. insertion == Count appends.
            steps.Insert(insertion > index ? insertion - 1 : insertion, step);
            return steps;
        }, token);

    public Task<OpenedProject> RemoveScreenshotStepAsync(ProjectLibraryItem item, Guid id, CancellationToken token = default) =>
        RemoveScreenshotReplyStepAsync(item, id, token);

    /// <summary>Removes a step; the last step of a reply cannot be removed.</summary>
    public Task<OpenedProject> RemoveScreenshotReplyStepAsync(ProjectLibraryItem item, Guid id, CancellationToken token = default) =>
        EditReplyAsync(item, steps => steps.Count > 1 && steps.RemoveAll(step => step.Id == id) == 1 ? steps : null, token);

    /// <summary>Undo or redo: writes the target steps while the stored steps still equal before.</summary>
    public Task<OpenedProject> RestoreScreenshotReplyStepsAsync(ProjectLibraryItem item, IReadOnlyList<CaptureStep> before,
        IReadOnlyList<CaptureStep> target, CancellationToken token = default,
        IReadOnlyDictionary<string, ProjectFileFingerprint>? artwork = null) =>
        EditReplyAsync(item, steps =>
        {
            // Each listed artwork file must still have its recorded media version, so undo does
            // not restore marks onto a changed image.
            if (!ScreenshotReplyStepsMatch(steps, before)) return null;
            var directory = Path.GetDirectoryName(item.ManifestPath)!;
            foreach (var (file, fingerprint) in artwork ?? new Dictionary<string, ProjectFileFingerprint>())
                if (ProjectMediaVersion.Read(Path.Combine(directory, "images", file)) != fingerprint.Version) return null;
            return target.ToList();
        }, token);

    /// <summary>Saves crop and marks for a step whose screenshot still has the previewed fingerprint.</summary>
    public async Task<SavedScreenshotReplySteps> SaveScreenshotReplyArtworkWithHistoryAsync(ProjectLibraryItem item,
        CaptureStep expected, LogicalRect? crop, IReadOnlyList<StepAnnotation> marks, CancellationToken token = default,
        ProjectFileFingerprint? version = null)
    {
        var image = Path.Combine(Path.GetDirectoryName(item.ManifestPath)!, "images", expected.ScreenshotFile ?? "");
        // This early check happens outside the gate. The edit below still rechecks the step
        // against expected.
        if (version is not null && ProjectMediaVersion.Read(image) != version.Version) throw new ProjectPackageSourceChangedException();
        List<CaptureStep>? previous = null;
        var project = await EditReplyAsync(item, steps =>
        {
            previous = steps.ToList();
            var index = steps.FindIndex(step => step.Id == expected.Id);
            if (index < 0 || !ScreenshotReplyStepsMatch([steps[index]], [expected])) return null;
            var updated = steps[index] with { CustomCrop = crop, Annotations = marks.ToList() };
            // Invalid, repeated or excess marks throw inside the edit, before anything is written.
            ProjectAnnotations.Validate(updated);
            steps[index] = updated;
            return steps;
        }, token).ConfigureAwait(false);
        return new SavedScreenshotReplySteps(project, previous!, project.Manifest.Steps.Where(step => step.Id == expected.Id).ToArray(),
            version is null ? null : new Dictionary<string, ProjectFileFingerprint> { [expected.ScreenshotFile!] = version });
    }

    /// <summary>Changes one step's background style and returns the reopened reply.</summary>
    public async Task<OpenedProject> SaveScreenshotReplyStyleAsync(ProjectLibraryItem item, Guid step, ScreenshotReplyStyle expected,
        ScreenshotReplyStyle target, Func<bool> allowsStyleEditing, CancellationToken token = default,
        ReadOnlyMemory<byte> wallpaper = default, string? screenshotFile = null, ProjectFileFingerprint? screenshot = null)
    {
        var project = await OpenItemAsync(item, token).ConfigureAwait(false);
        if (screenshot is not null && screenshotFile is not null &&
            ProjectMediaVersion.Read(Path.Combine(project.ProjectDirectory, "images", screenshotFile)) != screenshot.Version)
            throw new ProjectPackageSourceChangedException();
        var styles = await ProjectManifestStore.SaveProjectScreenshotStyleAsync(project, step, expected, target,
            allowsStyleEditing, token, wallpaper).ConfigureAwait(false);
        return project with { ScreenshotStyles = styles };
    }

    /// <summary>Appends another captured screenshot to a reply.</summary>
    public async Task<OpenedProject> AppendScreenshotReplyAsync(ProjectLibraryItem item, byte[] png, LogicalRect region,
        DateTimeOffset capturedAt, CancellationToken token = default, Action? authorizeScrolling = null, Guid? stepId = null)
    {
        // Authorization runs before any file work, and again inside the edit just before the step
        // is added.
        authorizeScrolling?.Invoke();
        // Scrolling captures are accepted only when an authorizeScrolling callback was supplied.
        var frame = ProjectScreenshotCapture.Validate(png, region, authorizeScrolling is not null);
        var id = stepId ?? Guid.NewGuid();
        // The file name is derived from the step id, so each step maps to one image name.
        var fileName = $"screenshot-{id:N}.png";
        var images = ProjectPngFiles.EnsureLocalDirectory(Path.Combine(Path.GetDirectoryName(item.ManifestPath)!, "images"));
        var path = Path.Combine(images.FullName, fileName);
        await using (var source = new MemoryStream(png, false))
            await ProjectPngFiles.WriteNewAsync(path, source, token).ConfigureAwait(false);
        try
        {
            return await EditReplyAsync(item, steps =>
            {
                authorizeScrolling?.Invoke();
                steps.Add(ProjectScreenshotCapture.CreateStep(id, fileName, frame, capturedAt, item.Name));
                return steps;
            }, token).ConfigureAwait(false);
        }
        catch
        {
            // The new PNG is deleted when the save is refused or throws, so no unreferenced image
            // remains.
            File.Delete(path);
            throw;
        }
    }

    private async Task<OpenedProject> EditReplyAsync(ProjectLibraryItem item, Func<List<CaptureStep>, List<CaptureStep>?> edit,
        CancellationToken token)
    {
        // The edit receives a copy of the steps. A null return means the edit was refused.
        var saved = await EditItemAsync(item, manifest => edit(manifest.Steps.ToList()) is { } steps
            ? manifest with { Steps = steps } : null, token).ConfigureAwait(false);
        // A refused edit and a stale manifest both surface as
        // ProjectPackageSourceChangedException.
        if (saved is null) throw new ProjectPackageSourceChangedException();
        return await OpenItemAsync(item, token).ConfigureAwait(false);
    }
}
