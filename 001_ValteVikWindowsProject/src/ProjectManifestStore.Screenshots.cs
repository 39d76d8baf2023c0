using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

public static partial class ProjectManifestStore
{
    /// <summary>
    /// Adds a captured screenshot as a new step after the given step (at the end when none is
    /// given). The PNG must match its captured region; authorize runs again just before publishing.
    /// </summary>
    public static async Task<SavedProjectStepEdit> InsertProjectScreenshotAsync(OpenedProject project, Guid? after,
        ReadOnlyMemory<byte> png, LogicalRect region, string title, DateTimeOffset capturedAt, bool isScrolling,
        CancellationToken token = default, Action? authorize = null)
    {
        // Authorization runs before any file is written, and again inside the edit right before
        // the step enters the manifest.
        authorize?.Invoke();
        var frame = ProjectScreenshotCapture.Validate(png, region, isScrolling);
        var id = Guid.NewGuid();
        var fileName = $"screenshot-{id:N}.png";
        var images = ProjectPngFiles.EnsureLocalDirectory(Path.Combine(project.ProjectDirectory, "images"));
        var path = Path.Combine(images.FullName, fileName);
        var kept = false;
        try
        {
            // MemoryStream needs an array, so the bytes are copied once.
            await using (var source = new MemoryStream(png.ToArray(), false))
                await ProjectPngFiles.WriteNewAsync(path, source, token).ConfigureAwait(false);
            var saved = await EditAsync(project, current =>
            {
                // With no anchor, index is Count - 1, so the insert appends. For an empty step
                // list that is index -1, and the step lands at 0.
                var index = after is { } anchor ? current.Steps.FindIndex(step => step.Id == anchor) : current.Steps.Count - 1;
                // An anchor removed since opening refuses the edit. The null becomes
                // ProjectPackageSourceChangedException, and finally deletes the PNG.
                if (after is not null && index < 0) return null;
                var steps = current.Steps.ToList();
                steps.Insert(index + 1, ProjectScreenshotCapture.CreateStep(id, fileName, frame, capturedAt, title));
                authorize?.Invoke();
                return current with { Steps = steps };
            }, token, id).ConfigureAwait(false) ?? throw new ProjectPackageSourceChangedException();
            kept = true;
            return saved;
        }
        finally
        {
            if (!kept && File.Exists(path)) File.Delete(path);
        }
    }

    /// <summary>
    /// Changes one step's screenshot style while the stored one still equals expected; a new
    /// background image is written beside the project first. Returns every step's styles.
    /// </summary>
    public static async Task<IReadOnlyDictionary<Guid, ScreenshotReplyStyle>> SaveProjectScreenshotStyleAsync(
        OpenedProject project, Guid stepId, ScreenshotReplyStyle expected, ScreenshotReplyStyle target,
        Func<bool> allowsStyleEditing, CancellationToken token = default, ReadOnlyMemory<byte> wallpaper = default)
    {
        // Access is checked before any validation or disk work.
        ScreenshotReplyStyle.RequireStyleAccess(allowsStyleEditing);
        if (!target.IsValid || project.Manifest.Steps.All(step => step.Id != stepId))
            throw new InvalidDataException("The screenshot style is invalid.");
        // This is the same per-directory gate manifest edits use, so style saves and manifest
        // writes for one project never overlap.
        var gate = Gate(project.ProjectDirectory);
        await gate.WaitAsync(token).ConfigureAwait(false);
        try
        {
            var current = await ScreenshotReplyStyle.LoadAsync(project, token).ConfigureAwait(false);
            // A step with no stored entry counts as Default. Any difference from expected aborts
            // before writing.
            if (current.GetValueOrDefault(stepId, ScreenshotReplyStyle.Default) != expected)
                throw new IOException("The screenshot style changed before saving.");
            // The wallpaper is checked and written only when the target names an image and bytes
            // were supplied. The size and both sides are capped.
            if (target.Image is { } image && !wallpaper.IsEmpty)
            {
                if (wallpaper.Length > ScreenshotReplyStyle.MaximumImageBytes ||
                    !BrandLogoPng.TryReadDimensions(wallpaper.Span, out var width, out var height) ||
                    width > ScreenshotReplyStyle.MaximumImageSide || height > ScreenshotReplyStyle.MaximumImageSide)
                    throw new InvalidDataException("The background image is not a supported PNG.");
                var file = Path.Combine(project.ProjectDirectory, ScreenshotReplyStyle.BackgroundFileName(image));
                // An existing background file is left as it is and never overwritten.
                if (!File.Exists(file))
                {
                    await using var source = new MemoryStream(wallpaper.ToArray(), false);
                    await ProjectPngFiles.WriteNewAsync(file, source, token).ConfigureAwait(false);
                }
            }
            var updated = current.ToDictionary(pair => pair.Key, pair => pair.Value);
            // Default styles are removed, so the saved map holds only steps with a non-default
            // style.
            if (target == ScreenshotReplyStyle.Default) updated.Remove(stepId);
            else updated[stepId] = target;
            await ScreenshotReplyStyle.SaveAsync(project.ProjectDirectory, updated, allowsStyleEditing, token).ConfigureAwait(false);
            return updated;
        }
        finally { gate.Release(); }
    }
}
