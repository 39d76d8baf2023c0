/*
 * Keeps a library of capture projects, each a folder named by its upper-case project id and
 * holding session.json plus an images folder. Listing scans the main root first and then any extra
 * roots; opening goes through ProjectImporter, and metadata edits go through EditItemAsync and
 * ProjectManifestStore. New projects and the example are built in a dot-prefixed staging folder,
 * and the manifest is written after the media. The staging folder is then renamed in one
 * Directory.Move to its final name. Deletion renames a folder to a dot-prefixed aside name before
 * removing it, and listing skips dot-prefixed folders, so neither staging nor aside folders show
 * up as projects.
 */
using ValteVik.Contracts;
using ValteVik.Windows.Storage;

namespace ValteVik.Windows.Project;

/// <summary>
/// The saved projects under one library folder: one sub-folder per project holding session.json
/// and its media. Listing reads every manifest; edits go through ProjectManifestStore after the
/// item is checked to still name the same project (id and creation time).
/// </summary>
public sealed partial class ProjectLibrary
{
    /// <summary>
    /// Listing only counts a folder as a project when this file exists inside it.
    /// </summary>
    private const string ManifestName = "session.json";
    private readonly string _root;
    /// <summary>
    /// Extra folders that are listed and handed to the importer; saving, the example install and
    /// the .Trash folder use only _root, while duplicates go beside their source.
    /// </summary>
    private readonly string[] _otherRoots;

    /// <summary>
    /// Default library under AppStoragePaths.Root\Sessions, with no location override and no extra
    /// roots.
    /// </summary>
    public ProjectLibrary() : this(null, Path.Combine(AppStoragePaths.Root, "Sessions"), null) { }

    public ProjectLibrary(CaptureProjectLocation? location, string defaultRoot, IEnumerable<string>? otherRoots)
    {
        // A location's effective folder replaces defaultRoot, and a null location or null result
        // falls back to it; the full path is what the root comparison below and the listing use.
        _root = Path.GetFullPath(location?.EffectiveFolder(defaultRoot) ?? defaultRoot);
        // Extra roots that equal _root under FolderComparer are dropped, so ListAsync, which
        // prepends _root, does not enumerate the main root twice.
        _otherRoots = (otherRoots ?? []).Select(Path.GetFullPath)
            .Where(root => !CaptureProjectLocation.FolderComparer.Equals(root, _root)).ToArray();
    }

    public string Root => _root;

    /// <summary>Moves a project folder to the Recycle Bin; when set, MoveToTrashAsync goes through it.</summary>
    public Func<string, Task>? RecycleBin { get; set; }

    /// <summary>The separate library that holds screenshot replies.</summary>
    public static ProjectLibrary CreateScreenshotReplyLibrary() =>
        new(null, Path.Combine(AppStoragePaths.Root, "Screenshots"), null);

    /// <summary>True when both lists hold the same steps with the same artwork, text and annotations.</summary>
    public static bool ScreenshotReplyStepsMatch(IEnumerable<CaptureStep> left, IEnumerable<CaptureStep> right)
    {
        // Both sequences are materialized so their lengths can be compared before pairing.
        var first = left.ToArray();
        var second = right.ToArray();
        // Zip pairs steps by position, so the same steps in a different order do not match, and
        // annotations must also be equal element by element in the same order.
        return first.Length == second.Length && first.Zip(second).All(pair =>
            pair.First.Id == pair.Second.Id && pair.First.ScreenshotFile == pair.Second.ScreenshotFile &&
            pair.First.Title == pair.Second.Title && pair.First.Caption == pair.Second.Caption &&
            pair.First.CustomCrop == pair.Second.CustomCrop && pair.First.Annotations.SequenceEqual(pair.Second.Annotations));
    }

    /// <summary>
    /// A new importer is built on each use from the same main and extra roots.
    /// </summary>
    private ProjectImporter Importer => new(_root, _otherRoots);

    /// <summary>
    /// Runs on the thread pool; roots that do not exist are skipped silently rather than counted as
    /// unreadable.
    /// </summary>
    public Task<ProjectLibrarySnapshot> ListAsync(CancellationToken token = default) => Task.Run(() =>
    {
        var items = new List<ProjectLibraryItem>();
        var unreadable = 0;
        foreach (var root in _otherRoots.Prepend(_root).Where(Directory.Exists))
        {
            foreach (var directory in Directory.EnumerateDirectories(root))
            {
                // Cancellation is checked once per folder, so a long scan stops between folders.
                token.ThrowIfCancellationRequested();
                var manifestPath = Path.Combine(directory, ManifestName);
                // Dot-prefixed folders (staging, aside and .Trash) and folders without
                // session.json are ignored without counting as unreadable.
                if (Path.GetFileName(directory).StartsWith('.') || !File.Exists(manifestPath)) continue;
                // Only these five exception types are counted as unreadable; any other exception
                // fails the whole listing.
                try { items.Add(ReadItem(manifestPath)); }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException
                    or System.Text.Json.JsonException or InvalidOperationException) { unreadable++; }
            }
        }
        // Pinned projects come first, because true sorts above false when descending, and within
        // each group the newest UpdatedAt comes first.
        return new ProjectLibrarySnapshot(items.OrderByDescending(item => item.IsPinned)
            .ThenByDescending(item => item.UpdatedAt).ToArray(), unreadable);
    }, token);

    private static ProjectLibraryItem ReadItem(string manifestPath)
    {
        var info = new FileInfo(manifestPath);
        // A manifest that is a link or an empty file is rejected as InvalidDataException, which
        // ListAsync counts as unreadable and IsSameProject treats as a different project.
        if (info.LinkTarget is not null || info.Length == 0) throw new InvalidDataException("The project manifest is unavailable.");
        var text = File.ReadAllText(manifestPath);
        // The file's last write time goes to the legacy reader, and a non-null legacy result marks
        // the item as needing a schema upgrade.
        var manifest = LegacyProjectPackageManifest.Read(text, new DateTimeOffset(info.LastWriteTimeUtc), out var legacy);
        var directory = info.DirectoryName!;
        // The thumbnail is the first step that is not skipped and has a screenshot; its path is
        // built under the project's images folder.
        var thumbnail = manifest.Steps.FirstOrDefault(step => !step.IsSkipped && step.ScreenshotFile is not null);
        // The step count includes only steps that RecordingFrameSteps.IsCaptured accepts, not
        // every step in the manifest.
        return new ProjectLibraryItem(manifest.Id, manifest.Name, manifest.CreatedAt, manifest.UpdatedAt,
            manifest.Steps.Count(RecordingFrameSteps.IsCaptured), manifest.OriginPlatform, manifest.Mode, manifest.Target,
            manifest.Tags, manifest.Steps.Select(step => step.Title).ToArray(), manifest.IsPinned, manifest.IsFinished,
            manifestPath, manifest.RecordingFile is not null,
            thumbnail is null ? null : Path.Combine(directory, "images", thumbnail.ScreenshotFile!))
        {
            StepCaptions = manifest.Steps.Select(step => step.Caption).ToArray(),
            ThumbnailStep = thumbnail,
            LastStepId = manifest.Steps.LastOrDefault()?.Id,
            RequiresSchemaUpgrade = legacy is not null,
            RequiresRecoveryReview = manifest.RecordingFile is not null
                && new FileInfo(Path.Combine(directory, manifest.RecordingFile)) is not { Exists: true, Length: > 0 },
            ManifestDigest = ProjectManifestStore.ComputeManifestDigest(text),
        };
    }

    /// <summary>Reads the project as saved, without upgrading it.</summary>
    public Task<OpenedProject> ReadItemAsync(ProjectLibraryItem item, CancellationToken token = default) =>
        Importer.OpenLocalAsync(item.ManifestPath, token, item.Id, upgradeLegacy: false, item.CreatedAt);

    /// <summary>Opens the project for editing, upgrading a legacy manifest first.</summary>
    public Task<OpenedProject> OpenItemAsync(ProjectLibraryItem item, CancellationToken token = default) =>
        Importer.OpenLocalAsync(item.ManifestPath, token, item.Id, upgradeLegacy: true, item.CreatedAt);

    /// <summary>
    /// Same as OpenItemAsync, so a legacy reply manifest is upgraded when opened.
    /// </summary>
    public Task<OpenedProject> OpenScreenshotReplyAsync(ProjectLibraryItem item, CancellationToken token = default) =>
        OpenItemAsync(item, token);

    /// <summary>
    /// The path is normalized, and no expected id or creation time is passed, unlike the item-based
    /// opens.
    /// </summary>
    public Task<OpenedProject> OpenPathAsync(string manifestPath, CancellationToken token = default) =>
        Importer.OpenLocalAsync(Path.GetFullPath(manifestPath), token);

    /// <summary>Opens a capture that was just saved, checking its recording receipt.</summary>
    public async Task<OpenedProject> OpenSavedCaptureAsync(SavedCaptureProject capture, CancellationToken token = default)
    {
        // Opens with the capture's id and creation time and with the legacy upgrade enabled.
        var opened = await Importer.OpenLocalAsync(capture.ManifestPath, token, capture.Id, true, capture.CreatedAt)
            .ConfigureAwait(false);
        // The result of the recording check is what the caller receives, not the project opened
        // just before it.
        return await capture.VerifyRecordingAsync(opened, token).ConfigureAwait(false);
    }

    /// <summary>Opens a just-saved reply together with its library entry, which the editor keeps.</summary>
    public async Task<(ProjectLibraryItem Reply, OpenedProject Project)> OpenSavedScreenshotReplyAsync(
        SavedCaptureProject capture, CancellationToken token = default)
    {
        // The project is opened and verified first; its list entry is read afterwards from the
        // same manifest on the thread pool.
        var project = await OpenSavedCaptureAsync(capture, token).ConfigureAwait(false);
        return (await Task.Run(() => ReadItem(capture.ManifestPath), token).ConfigureAwait(false), project);
    }

    /// <summary>Opens a confirmed package (imported into this library) or session.json.</summary>
    public Task<OpenedProject> OpenConfirmedFileAsync(ProjectFileOpenSource source, CancellationToken token = default) =>
        Importer.OpenConfirmedFileAsync(source, token);

    public Task RenameAsync(ProjectLibraryItem item, string name, CancellationToken token = default)
    {
        // Surrounding whitespace is removed, so a name of only spaces is rejected before anything
        // is read from disk.
        var trimmed = name.Trim();
        if (trimmed.Length == 0) throw new InvalidDataException("A project name cannot be empty.");
        // The rename is refused when the stored name no longer equals the listed one, so a rename
        // made elsewhere is not silently overwritten; for example, a project listed as "Draft" but
        // since saved as "Final" throws ProjectLibraryNameChangedException.
        return EditItemAsync(item, manifest => manifest.Name != item.Name
            ? throw new ProjectLibraryNameChangedException()
            : manifest with { Name = trimmed }, token);
    }

    /// <summary>
    /// Unlike RenameAsync, no field other than id and creation time is compared before writing.
    /// </summary>
    public Task SetPinnedAsync(ProjectLibraryItem item, bool pinned, CancellationToken token = default) =>
        EditItemAsync(item, manifest => manifest with { IsPinned = pinned }, token);

    /// <summary>
    /// The tag list is rebuilt from the stored manifest inside the edit, not from the listed item's
    /// tags.
    /// </summary>
    public Task SetTagAsync(ProjectLibraryItem item, string tag, bool included, CancellationToken token = default) =>
        EditItemAsync(item, manifest => manifest with { Tags = WithTag(manifest.Tags, tag, included) }, token);

    /// <summary>
    /// Finishes an interrupted draft; false when the project changed since it was listed. Throws
    /// <see cref="InterruptedCaptureUnavailableException"/> when the draft has no steps and no usable recording.
    /// </summary>
    public async Task<bool> MarkInterruptedDraftFinishedAsync(ProjectLibraryItem item, CancellationToken token = default)
    {
        var directory = Path.GetDirectoryName(item.ManifestPath)!;
        try
        {
            // An already finished draft gives null from the edit function. The draft is refused
            // when it has no steps and its recording is absent, missing on disk or empty. The
            // method returns true only when EditAsync returns a non-null result.
            return await EditItemAsync(item, manifest => manifest.IsFinished ? null
                : manifest.Steps.Count == 0 && (manifest.RecordingFile is null ||
                    new FileInfo(Path.Combine(directory, manifest.RecordingFile)) is not { Exists: true, Length: > 0 })
                    ? throw new InterruptedCaptureUnavailableException()
                    : manifest with { IsFinished = true }, token)
                .ConfigureAwait(false) is not null;
        }
        catch (ProjectPackageSourceChangedException) { return false; }
    }

    public async Task<ProjectTagRemovalResult> RemoveTagEverywhereAsync(string tag, IReadOnlySet<Guid>? busy,
        CancellationToken token = default)
    {
        // Works from a fresh listing, so projects added since the caller's last listing are
        // included.
        var snapshot = await ListAsync(token).ConfigureAwait(false);
        int cleared = 0, busyCount = 0, failed = 0;
        foreach (var item in snapshot.Projects.Where(item => ProjectTags.Contains(item.Tags, tag)))
        {
            // Busy projects are skipped and counted, not edited.
            if (busy?.Contains(item.Id) == true) { busyCount++; continue; }
            try
            {
                // Each project is edited on its own, and only IO, access and invalid-data failures
                // are counted so the loop continues; other exceptions end the whole removal.
                await EditItemAsync(item, manifest => manifest with { Tags = WithTag(manifest.Tags, tag, false) }, token).ConfigureAwait(false);
                cleared++;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException) { failed++; }
        }
        // The unreadable count comes from the listing, so manifests that could not be read are
        // reported but not changed.
        return new ProjectTagRemovalResult(cleared, busyCount, failed, snapshot.UnreadableProjectCount);
    }

    /// <summary>
    /// Adding appends the tag before normalizing; removing keeps only values that
    /// ProjectTags.Matches does not pair with the tag.
    /// </summary>
    private static List<string> WithTag(IEnumerable<string> tags, string tag, bool included) =>
        ProjectTags.Normalize(included ? tags.Append(tag) : tags.Where(value => !ProjectTags.Matches(value, tag)));

    /// <summary>Copies the saved project (or its recoverable guide) as a new project beside it.</summary>
    public async Task<OpenedProject> DuplicateAsync(ProjectLibraryItem item, OpenedProject source, Func<string, string> name,
        ProjectPackageExporter.RecoveryReview? review = null, CancellationToken token = default)
    {
        // The opened source must still be the listed project, by id and creation time, before
        // anything is copied.
        if (source.Manifest.Id != item.Id || source.Manifest.CreatedAt != item.CreatedAt) throw new ProjectPackageSourceChangedException();
        var prepared = await ProjectPackageExporter.PrepareLibraryCopyAsync(source, token, review).ConfigureAwait(false);
        var now = DateTimeOffset.UtcNow;
        // The copy gets a fresh id, a name from the caller's function applied to the original
        // name, both timestamps set to now, and is unpinned.
        var manifest = prepared.Manifest with { Id = Guid.NewGuid(), Name = name(prepared.Manifest.Name), CreatedAt = now, UpdatedAt = now, IsPinned = false };
        // The copy is placed in the same root folder as the source, which may be one of the extra
        // roots, under the new id in upper-case D format.
        var directory = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(item.ManifestPath)!)!, manifest.Id.ToString("D").ToUpperInvariant());
        var staging = directory + ".tmp";
        try
        {
            Directory.CreateDirectory(staging);
            var buffer = new byte[81920];
            foreach (var file in prepared.Media)
            {
                // Media names use '/' as separator and are turned into this platform's separator,
                // so nested media keep their sub-folders.
                var destination = Path.Combine(staging, file.Name.Replace('/', Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
                // CreateNew throws if a destination file already exists; one 81,920-byte buffer is
                // reused for every file.
                await using var output = new FileStream(destination, FileMode.CreateNew, FileAccess.Write, FileShare.None, 81920, true);
                await file.CopyToAsync(output, buffer, token).ConfigureAwait(false);
            }
            // The manifest is written after all media, so the staged folder only has session.json
            // once its files are in place.
            await ProjectManifestStore.WriteAsync(Path.Combine(staging, ManifestName), manifest, token).ConfigureAwait(false);
            // The prepared sources are checked again just before the rename; if that call throws,
            // nothing is published and the finally block removes the staging folder.
            prepared.RequireCurrentSources();
            Directory.Move(staging, directory);
        }
        finally { PrivateFileSecurity.DeleteOwnedDirectoryTree(Directory.Exists(staging) ? staging : null); }
        // Returns the copy reopened from its new path rather than the prepared manifest.
        return await OpenPathAsync(Path.Combine(directory, ManifestName), token).ConfigureAwait(false);
    }

    /// <summary>Splits a selection into projects that can be deleted now, busy ones and changed ones.</summary>
    public Task<ProjectLibraryDeletionReview> ReviewDeletionAsync(IEnumerable<ProjectLibraryItem> projects,
        IReadOnlySet<Guid>? busy = null, CancellationToken token = default) => Task.Run(() =>
    {
        // A busy project is counted as busy even if it has also changed; only projects that are
        // not busy are checked for identity.
        var ready = new List<ProjectLibraryItem>();
        int busyCount = 0, failed = 0;
        foreach (var item in projects)
        {
            token.ThrowIfCancellationRequested();
            if (busy?.Contains(item.Id) == true) busyCount++;
            else if (IsSameProject(item)) ready.Add(item);
            else failed++;
        }
        return new ProjectLibraryDeletionReview(ready, busyCount, failed);
    }, token);

    /// <summary>
    /// Deletes each project folder that still holds the listed project. The folder is first
    /// renamed aside so a half-deleted project never lists; leftovers count as cleanup pending.
    /// </summary>
    public async Task<ProjectLibraryDeletionResult> DeleteAsync(IEnumerable<ProjectLibraryItem> projects,
        IReadOnlySet<Guid>? busy = null, CancellationToken token = default, bool measureReclaimedBytes = false,
        bool moveToTrash = false)
    {
        // Projects that changed since listing start the failed count, before any folder is moved.
        var review = await ReviewDeletionAsync(projects, busy, token).ConfigureAwait(false);
        int deleted = 0, failed = review.FailedCount, pending = 0;
        var ids = new List<Guid>();
        long bytes = 0;
        foreach (var item in review.Projects)
        {
            token.ThrowIfCancellationRequested();
            var directory = Path.GetDirectoryName(item.ManifestPath)!;
            // The size is measured before the move only when asked, and then covers every file in
            // every sub-folder.
            long size = measureReclaimedBytes
                ? new DirectoryInfo(directory).EnumerateFiles("*", SearchOption.AllDirectories).Sum(file => file.Length)
                : 0;
            // With the trash option the aside folder sits in _root\.Trash, whatever root the
            // project came from; otherwise it sits beside the project folder. Either way the dot
            // prefix keeps it out of listings.
            var aside = Path.Combine(moveToTrash ? Path.Combine(_root, ".Trash") : Path.GetDirectoryName(directory)!,
                $".deleting-{Guid.NewGuid():N}");
            try
            {
                if (moveToTrash) Directory.CreateDirectory(Path.GetDirectoryName(aside)!);
                // Renaming first means a failed delete never leaves a half-removed folder under a
                // listed name.
                Directory.Move(directory, aside);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { failed++; continue; }
            // A project counts as deleted once its folder is moved aside, even if removing the
            // files later leaves some behind.
            deleted++;
            ids.Add(item.Id);
            bytes += size;
            // Trashed folders are kept in .Trash rather than deleted.
            if (moveToTrash) continue;
            PrivateFileSecurity.DeleteOwnedDirectoryTree(aside);
            // Anything still present after the delete attempt is reported as cleanup pending.
            if (Directory.Exists(aside)) pending++;
        }
        return new ProjectLibraryDeletionResult(deleted, review.BusyCount, failed, pending)
        { ReclaimedBytes = bytes, Moved = moveToTrash, DeletedManifestIds = ids, DestinationName = moveToTrash ? ".Trash" : null };
    }

    /// <summary>
    /// Moves one project through RecycleBin, or without one into the library's .Trash folder; throws
    /// when it could not be moved.
    /// </summary>
    public async Task MoveToTrashAsync(ProjectLibraryItem item, CancellationToken token = default)
    {
        // The callback is read once so a concurrent change cannot split the check from the call.
        var recycle = RecycleBin;
        // Without a recycle callback, the move into .Trash must report exactly one deletion; with
        // a callback, the item only has to pass the deletion review (not busy, still the same
        // project) before the callback gets its folder.
        if (recycle is null ? (await DeleteAsync([item], null, token, false, true).ConfigureAwait(false)).DeletedCount != 1
            : (await ReviewDeletionAsync([item], null, token).ConfigureAwait(false)).Projects.Count != 1)
            throw new IOException("The screenshot could not be moved to the trash.");
        if (recycle is not null) await recycle(Path.GetDirectoryName(item.ManifestPath)!).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<ScreenshotReplyTrashResult>> MoveScreenshotRepliesToTrashAsync(
        IEnumerable<ProjectLibraryItem> replies, Func<string, Task>? progress = null, CancellationToken token = default)
    {
        var results = new List<ScreenshotReplyTrashResult>();
        foreach (var reply in replies)
        {
            token.ThrowIfCancellationRequested();
            // Each reply is handled on its own: IO and access failures are recorded in that
            // reply's result and the loop goes on.
            try
            {
                await MoveToTrashAsync(reply, token).ConfigureAwait(false);
                results.Add(new ScreenshotReplyTrashResult(reply, null));
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { results.Add(new ScreenshotReplyTrashResult(reply, ex)); }
            // Progress is reported with the reply's name after every reply, whether or not it
            // moved.
            if (progress is not null) await progress(reply.Name).ConfigureAwait(false);
        }
        return results;
    }

    /// <summary>Saves one captured screenshot as a new reply project.</summary>
    public async Task<SavedCaptureProject> SaveScreenshotReplyAsync(byte[] png, LogicalRect region, string title,
        string language, DateTimeOffset capturedAt, CancellationToken token = default, Action? authorizeScrolling = null)
    {
        // Only scrolling captures carry an access check, and only they may be taller than their region.
        authorizeScrolling?.Invoke();
        // Scrolling captures may be taller than the region; plain captures are validated against
        // the region alone.
        var frame = ProjectScreenshotCapture.Validate(png, region, authorizeScrolling is not null);
        // This id names the step and its PNG file; the manifest gets its own separate new id
        // below.
        var id = Guid.NewGuid();
        var fileName = $"screenshot-{id:N}.png";
        var manifest = new SessionManifest
        {
            SchemaVersion = SessionManifest.CurrentSchemaVersion, OriginPlatform = CapturePlatform.Windows,
            Id = Guid.NewGuid(), Name = title, CreatedAt = capturedAt, UpdatedAt = capturedAt,
            Mode = CaptureMode.Screenshot, Target = CaptureTarget.Region, RegionRect = region, SourceLanguage = language,
            Steps = [ProjectScreenshotCapture.CreateStep(id, fileName, frame, capturedAt, title)], Tags = [], IsFinished = true,
        };
        // The PNG is written into the staging images folder, and the scrolling check runs again
        // after the write, before the folder is published.
        var manifestPath = await PublishAsync(manifest, async staging =>
        {
            await using var source = new MemoryStream(png, false);
            await ProjectPngFiles.WriteNewAsync(Path.Combine(staging, "images", fileName), source, token).ConfigureAwait(false);
            authorizeScrolling?.Invoke();
        }, token).ConfigureAwait(false);
        return new SavedCaptureProject(manifestPath, manifest);
    }

    /// <summary>Saves a finished browser capture: screenshots, the recording copy and any tutorial narration.</summary>
    public Task<string> SaveBrowserCaptureAsync(BrowserCapturePublication publication, CancellationToken token = default)
    {
        // A tutorial whose narration no longer matches the publication is refused before anything
        // is written to disk.
        if (publication.Tutorial is { } tutorial && !tutorial.MatchesPublication(publication))
            throw new BrowserNarrationSourceChangedException();
        // Streams returned by staging are kept open until PublishAsync calls the release action,
        // which disposes them all.
        var held = new List<FileStream>();
        return PublishAsync(publication.Manifest, async staging =>
        {
            foreach (var (name, png) in publication.Screenshots)
            {
                // Every screenshot name is checked as a media basename before it is joined to the
                // staging path.
                ProjectImporter.ValidateMediaBasename(name, "screenshotFile");
                await using var source = new MemoryStream(png.ToArray(), false);
                await ProjectPngFiles.WriteNewAsync(Path.Combine(staging, "images", name), source, token).ConfigureAwait(false);
            }
            // The recording is copied only when the publication has one and the manifest names its
            // file; tutorial assets are staged next to that copy.
            if (publication.Recording is { } recording && publication.Manifest.RecordingFile is { } file)
            {
                ProjectImporter.ValidateMediaBasename(file, "recordingFile");
                var target = Path.Combine(staging, file);
                // A fingerprint mismatch while copying the recording is reported as the package
                // source having changed.
                try { held.Add(await recording.Fingerprint.StageCopyAsync(recording.Path, target, token).ConfigureAwait(false)); }
                catch (ProjectFileContentChangedException) { throw new ProjectPackageSourceChangedException(); }
                if (publication.Tutorial is { } assets) held.Add(await assets.StageAsync(target, token).ConfigureAwait(false));
            }
        }, token, () => held.ForEach(stream => stream.Dispose()));
    }

    /// <summary>Fills a staging folder, writes the manifest and renames the folder to the project id.</summary>
    private async Task<string> PublishAsync(SessionManifest manifest, Func<string, Task> fill, CancellationToken token,
        Action? release = null)
    {
        // The manifest is validated before any folder is created, so an invalid manifest leaves
        // nothing on disk.
        ProjectManifestStore.Validate(manifest);
        var directory = Path.Combine(_root, manifest.Id.ToString("D").ToUpperInvariant());
        // The dot-prefixed staging name keeps the unfinished folder out of listings.
        var staging = Path.Combine(_root, $".saving-{Guid.NewGuid():N}");
        try
        {
            // The images folder is created up front, even when no images will be written.
            Directory.CreateDirectory(Path.Combine(staging, "images"));
            await fill(staging).ConfigureAwait(false);
            await ProjectManifestStore.WriteAsync(Path.Combine(staging, ManifestName), manifest, token).ConfigureAwait(false);
            // Cancellation is checked one last time before the folder becomes visible.
            token.ThrowIfCancellationRequested();
            // Held streams are released before the rename. On success release runs again in the
            // finally block, so it must cope with being called twice.
            release?.Invoke();
            // Directory.Move throws if a folder with this id already exists; the staging folder is
            // then removed in the finally block.
            Directory.Move(staging, directory);
        }
        finally
        {
            release?.Invoke();
            PrivateFileSecurity.DeleteOwnedDirectoryTree(Directory.Exists(staging) ? staging : null);
        }
        return Path.Combine(directory, ManifestName);
    }

    public Task<string> GetManifestPathForRevealAsync(ProjectLibraryItem item, CancellationToken token = default) =>
        Task.Run(() => IsSameProject(item) ? item.ManifestPath : throw new ProjectPackageSourceChangedException(), token);

    /// <summary>Installs (or reopens) the example project, with its placeholder step artwork.</summary>
    public async Task<OpenedProject> InstallExampleAsync(ExampleProjectText text, CancellationToken token = default)
    {
        // The example always lives in a fixed folder named by the catalog's project id.
        var directory = Path.Combine(_root, ExampleProjectCatalog.ProjectId.ToString("D").ToUpperInvariant());
        var manifestPath = Path.Combine(directory, ManifestName);
        // An existing example is reopened as it is, not rewritten.
        if (File.Exists(manifestPath)) return await OpenPathAsync(manifestPath, token).ConfigureAwait(false);
        var manifest = ExampleProjectCatalog.MakeManifest(text);
        var staging = Path.Combine(_root, $".example-{Guid.NewGuid():N}");
        try
        {
            Directory.CreateDirectory(Path.Combine(staging, "images"));
            for (var index = 0; index < manifest.Steps.Count; index++)
            {
                // Artwork is numbered from one, so step index 0 uses artwork 1.
                await using var artwork = ExampleProjectCatalog.OpenArtwork(text.Locale, index + 1);
                await using var output = File.Create(Path.Combine(staging, "images", manifest.Steps[index].ScreenshotFile!));
                await artwork.CopyToAsync(output, token).ConfigureAwait(false);
            }
            await ProjectManifestStore.WriteAsync(Path.Combine(staging, ManifestName), manifest, token).ConfigureAwait(false);
            // If another install created the folder first, Move throws and the staging copy is
            // cleaned up.
            Directory.Move(staging, directory);
        }
        finally { PrivateFileSecurity.DeleteOwnedDirectoryTree(Directory.Exists(staging) ? staging : null); }
        return await OpenPathAsync(manifestPath, token).ConfigureAwait(false);
    }

    /// <summary>
    /// Re-reads the manifest and compares only id and creation time, so a renamed or re-tagged
    /// project still counts as the same one.
    /// </summary>
    private static bool IsSameProject(ProjectLibraryItem item)
    {
        try
        {
            var current = ReadItem(item.ManifestPath);
            return current.Id == item.Id && current.CreatedAt == item.CreatedAt;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException
            or System.Text.Json.JsonException or InvalidOperationException) { return false; }
    }

    private static async Task<SavedProjectStepEdit?> EditItemAsync(ProjectLibraryItem item,
        Func<SessionManifest, SessionManifest?> edit, CancellationToken token)
    {
        var directory = Path.GetDirectoryName(item.ManifestPath)!;
        // Reads the current manifest text directly rather than trusting the listed item, so the
        // identity check below sees the latest saved state.
        var stored = LegacyProjectPackageManifest.Read(await File.ReadAllTextAsync(item.ManifestPath, token).ConfigureAwait(false));
        if (stored.Id != item.Id || stored.CreatedAt != item.CreatedAt) throw new ProjectPackageSourceChangedException();
        // The project is wrapped with its folder and empty media and evidence maps, which is all a
        // metadata edit passes to the store.
        var project = new OpenedProject(stored, directory, null, new Dictionary<Guid, string>(),
            new Dictionary<Guid, ResolvedVisualEvidence>(), false);
        // The edit function runs inside ProjectManifestStore.EditAsync, and its result is what the
        // public edit methods return or discard.
        return await ProjectManifestStore.EditAsync(project, edit, token).ConfigureAwait(false);
    }
}
