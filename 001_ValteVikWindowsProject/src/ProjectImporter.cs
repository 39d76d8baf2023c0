/*
 * Opens capture projects either from a local folder holding session.json or from a ZIP package
 * (.valtevik or legacy .actioncapture), and returns an OpenedProject only after the manifest and
 * the media it references pass validation. Package entries are checked for path safety, size and
 * count, then extracted with CRC checks into a .tmp folder under the library root. That folder
 * goes through the same ReadProjectAsync validation as a local project and is then renamed to a
 * folder named after the manifest id, with a fresh id chosen when that name is taken. The
 * manifest's length and write time are checked again after media resolution, so a concurrent edit
 * aborts the open. Legacy local manifests are upgraded on disk and then read again.
 */
namespace ValteVik.Windows.Project;

using ValteVik.Contracts;
using System.IO.Compression;
using ValteVik.Windows.Storage;

/// <summary>
/// Builds a project so all referenced media is stored under relative basenames.
/// It accepts the exporter's native package path and the legacy <c>session.json</c>
/// file format. It does not block on the UI thread.
/// </summary>
public sealed class ProjectImporter
{
    /// <summary>
    /// Absolute folder that receives published package imports and the temporary .tmp staging
    /// folders.
    /// </summary>
    readonly string _libraryRoot;
    /// <summary>
    /// Other active library folders, never including _libraryRoot. A folder name already used in
    /// any of them makes an imported id count as taken.
    /// </summary>
    readonly string[] _otherLibraryRoots;
    /// <summary>
    /// Project ids already claimed elsewhere. When null, only folder existence decides whether an
    /// id is free.
    /// </summary>
    readonly IReadOnlySet<Guid>? _occupiedProjectIds;

    /// <summary>
    /// The default library is an "Imported" folder under the app storage root, with no other roots
    /// and no occupied ids.
    /// </summary>
    public ProjectImporter(string? libraryRoot = null)
        : this(libraryRoot ?? System.IO.Path.Combine(AppStoragePaths.Root, "Imported"), [])
    {
    }

    /// <summary>
    /// All paths are made absolute here, so later Path.Combine and Move calls work on full paths
    /// whatever the current directory is.
    /// </summary>
    internal ProjectImporter(
        string libraryRoot,
        IEnumerable<string> activeLibraryRoots,
        IReadOnlySet<Guid>? occupiedProjectIds = null)
    {
        _libraryRoot = Path.GetFullPath(libraryRoot);
        // The own root is filtered out with the project-folder comparer, so the collision check in
        // PublishImportedProjectAsync does not probe the same folder twice.
        _otherLibraryRoots = activeLibraryRoots.Select(Path.GetFullPath)
            .Where(root => !CaptureProjectLocation.FolderComparer.Equals(root, _libraryRoot))
            .ToArray();
        _occupiedProjectIds = occupiedProjectIds;
    }

    /// <summary>
    /// Opens a supported project file. A package becomes a private local project
    /// keyed by its manifest id; an already local manifest remains in place. Image
    /// and recording references are resolved separately so missing files can be
    /// surfaced with the failing field name.
    /// </summary>
    public async Task<OpenedProject> OpenAsync(string sourcePath, CancellationToken cancellationToken = default)
    {
        // Resolving to a full path first means the extension and file-name tests below act on the
        // final segment of a normalized path.
        var path = Path.GetFullPath(sourcePath);
        // Packages are imported with no accepted fingerprint, so the archive is opened directly
        // rather than verified against an earlier confirmation.
        if (IsProjectPackagePath(path))
        {
            return await ImportPackageAsync(path, accepted: null, cancellationToken).ConfigureAwait(false);
        }

        // Any non-package file must be named session.json, case-insensitively. The project folder
        // is the file's parent directory.
        if (!string.Equals(Path.GetFileName(path), "session.json", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException("Choose a .valtevik, legacy .actioncapture, or session.json file.");
        }

        return await OpenLocalAsync(path, cancellationToken).ConfigureAwait(false);
    }

    public Task<OpenedProject> OpenConfirmedFileAsync(
        ProjectFileOpenSource source,
        CancellationToken token = default)
    {
        // A confirmed package is opened through its fingerprint. A confirmed manifest is read from
        // the confirmed source rather than from disk, with legacy upgrade enabled.
        return source.IsPackage
            ? ImportPackageAsync(source.Path, source.Fingerprint, token)
            : ReadProjectAsync(Path.GetDirectoryName(source.Path)!, false, token, upgradeLegacy: true, confirmed: source);
    }

    /// <summary>
    /// Reads a project from the folder containing manifestPath. expectedId and expectedCreatedAt
    /// make the read fail if the manifest now describes a different project.
    /// </summary>
    internal Task<OpenedProject> OpenLocalAsync(
        string manifestPath,
        CancellationToken token,
        Guid? expectedId = null,
        bool upgradeLegacy = true,
        DateTimeOffset? expectedCreatedAt = null)
    {
        return ReadProjectAsync(
            Path.GetDirectoryName(manifestPath)!, false, token, expectedId, upgradeLegacy, expectedCreatedAt);
    }

    public const string ProjectPackageFileType = ".valtevik";

    /// <summary>
    /// Both the current and the legacy package extension count as packages, compared
    /// case-insensitively; for example, "X.ACTIONCAPTURE" is a package.
    /// </summary>
    public static bool IsProjectPackagePath(string path)
    {
        var extension = Path.GetExtension(path);
        return extension.Equals(".valtevik", StringComparison.OrdinalIgnoreCase) ||
            extension.Equals(".actioncapture", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Validates all entries before writing anything, extracts into a private staging folder, reads
    /// it as an imported project and publishes it. The finally block removes the staging tree and
    /// closes the archive on every path.
    /// </summary>
    async Task<OpenedProject> ImportPackageAsync(
        string packagePath,
        ProjectFileFingerprint? accepted,
        CancellationToken cancellationToken)
    {
        FileStream? archive = null;
        ZipArchive? zip = null;
        string? prepared = null;
        try
        {
            archive = await OpenArchiveAsync(packagePath, accepted, cancellationToken)
                .ConfigureAwait(false);
            // The package's length and timestamp are captured now and compared again just before
            // publishing, so a package rewritten during the import is rejected.
            var version = ProjectMediaVersion.Read(packagePath) ?? throw new ProjectPackageSourceChangedException();
            // The ZipArchive owns the FileStream (leaveOpen false), while the finally block still
            // disposes both defensively.
            zip = new ZipArchive(archive, ZipArchiveMode.Read, leaveOpen: false);
            var totalExtractedBytes = 0L;
            // Caps the declared uncompressed total at 8 GiB and the entry count at one million
            // before any byte is written.
            const long maxExtractedBytes = 8L * 1024 * 1024 * 1024;
            const int maxEntries = 1_000_000;
            // One 80 KiB buffer is reused for every entry, because entries are extracted one after
            // another.
            var extractionBuffer = new byte[81920];

            var scannedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var entry in zip.Entries)
            {
                // The first pass only inspects metadata: names, types, sizes and duplicates. A bad
                // entry therefore fails the import before the staging folder exists.
                ValidateEntry(entry);
                // The test is written as a subtraction so it cannot overflow. With 7 GiB already
                // counted, a 2 GiB entry fails because 2 GiB exceeds the remaining 1 GiB.
                if (entry.Length < 0 || entry.Length > maxExtractedBytes - totalExtractedBytes)
                {
                    throw new InvalidDataException("Project package expands beyond the safety limit.");
                }

                totalExtractedBytes += entry.Length;
                // A trailing slash is trimmed, and names are compared ignoring case, so "images/"
                // and "IMAGES" count as duplicates. Such pairs would otherwise map to the same
                // Windows path.
                if (scannedPaths.Count >= maxEntries || !scannedPaths.Add(entry.FullName.TrimEnd('/')))
                {
                    throw new InvalidDataException("Project package contains duplicate or too many entries.");
                }
            }
            // The manifest must sit at the archive root under exactly this name
            // (case-insensitive); a nested session.json does not count.
            if (zip.Entries.All(entry => !string.Equals(
                entry.FullName,
                "session.json",
                StringComparison.OrdinalIgnoreCase)))
            {
                throw new InvalidDataException("Project package does not contain session.json.");
            }

            // Staging inside the library root keeps the later Directory.Move on the same volume.
            // The random name avoids clashes with concurrent imports.
            prepared = Path.Combine(_libraryRoot, Guid.NewGuid().ToString("N") + ".tmp");
            Directory.CreateDirectory(prepared);
            // The trimmed full path becomes the staged ProjectDirectory, from which Project()
            // later computes relative paths.
            var preparedRoot = Path.TrimEndingDirectorySeparator(Path.GetFullPath(prepared));
            foreach (var entry in zip.Entries)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Every entry is resolved again against the staging root, in addition to the name
                // checks already done in ValidateEntry.
                var destination = SafeDestination(prepared, entry.FullName);
                // A trailing slash or the DOS directory attribute bit (FileAttributes.Directory)
                // marks a directory entry, which is created rather than extracted.
                var isDirectory = entry.FullName.EndsWith('/')
                    || (entry.ExternalAttributes & 0x10) == 0x10;
                if (isDirectory)
                {
                    Directory.CreateDirectory(destination);
                    continue;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
                await ExtractFileAsync(entry, destination, extractionBuffer, cancellationToken)
                    .ConfigureAwait(false);
            }

            // wasImported is true, so every referenced media file must be present in the package;
            // an unavailable file is not tolerated here.
            var staged = await ReadProjectAsync(
                preparedRoot,
                true,
                cancellationToken,
                upgradeLegacy: true).ConfigureAwait(false);
            return await PublishImportedProjectAsync(
                staged,
                prepared,
                packagePath,
                version,
                cancellationToken).ConfigureAwait(false);
        }
        catch(Exception ex) when (ex is not (ProjectPackageUnreadableException or ProjectPackageChecksumException
            or ProjectPackageSourceChangedException or LegacyProjectUpgradeException or OperationCanceledException))
        {
            // Failures other than the listed types are reported as an unreadable package.
            // Checksum, source-change, legacy-upgrade and cancellation errors keep their own types
            // for callers.
            throw new ProjectPackageUnreadableException(ex);
        }
        finally
        {
            // This runs after success too. By then Directory.Move has relocated the staged tree to
            // its published folder.
            PrivateFileSecurity.DeleteOwnedDirectoryTree(prepared);
            zip?.Dispose();
            if (archive is not null)
            {
                await archive.DisposeAsync().ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Opens the package for async reading, or through the accepted fingerprint when one is given.
    /// A missing file or changed content is reported as a changed source.
    /// </summary>
    static async Task<FileStream> OpenArchiveAsync(
        string path,
        ProjectFileFingerprint? accepted,
        CancellationToken token)
    {
        try
        {
            // Without a fingerprint, FileShare.Read lets other readers in but blocks writers while
            // the archive stays open.
            return accepted is null
                ? new FileStream(
                    path,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read,
                    bufferSize: 81920,
                    FileOptions.Asynchronous)
                : await accepted.OpenVerifiedAsync(path, token).ConfigureAwait(false);
        }
        catch (Exception ex) when (
            ex is ProjectFileContentChangedException or FileNotFoundException
            or DirectoryNotFoundException)
        {
            throw new ProjectPackageSourceChangedException();
        }
    }

    /// <summary>
    /// Loops until the project lands under a free id-named folder. Each round that finds the name
    /// taken, or loses the rename race, retries with a new random id.
    /// </summary>
    async Task<OpenedProject> PublishImportedProjectAsync(
        OpenedProject staged,
        string prepared,
        string packagePath,
        ProjectMediaVersion version,
        CancellationToken token)
    {
        var manifest = staged.Manifest;
        string? manifestText = null;
        while (true)
        {
            token.ThrowIfCancellationRequested();
            // Folder names use the hyphenated uppercase form of the id, for example
            // "0F8FAD5B-D9CB-469F-A165-70867728950E".
            var name = manifest.Id.ToString("D").ToUpperInvariant();
            var destination = Path.Combine(_libraryRoot, name);
            // An id is free only if it is not in the occupied set and no entry, including a
            // dangling link, exists with that name in this library or in any other root.
            if (_occupiedProjectIds?.Contains(manifest.Id) != true && !EntryExists(destination) &&
                !_otherLibraryRoots.Any(root => EntryExists(Path.Combine(root, name))))
            {
                // The published session.json is always the serialized manifest, not the packaged
                // text. Its digest, taken below, therefore matches what is on disk.
                manifestText ??= System.Text.Json.JsonSerializer.Serialize(
                    manifest,
                    ManifestJson.Options);
                // Overwrites the extracted manifest so the published file carries the current,
                // possibly reassigned, id.
                await File.WriteAllTextAsync(
                    Path.Combine(prepared, "session.json"),
                    manifestText,
                    token).ConfigureAwait(false);
                token.ThrowIfCancellationRequested();
                // This is the last check that the package is unchanged, made just before the
                // staged folder becomes visible.
                if (ProjectMediaVersion.Read(packagePath) != version)
                {
                    throw new ProjectPackageSourceChangedException();
                }

                // Maps a staged path to its published location. For example, staging\images\a.png
                // becomes destination\images\a.png.
                string Project(string path)
                {
                    var relative = Path.GetRelativePath(staged.ProjectDirectory, path);
                    return Path.Combine(destination, relative);
                }

                // Every resolved media path and the manifest digest are rewritten to match the
                // published folder, while the validation results from staging are kept.
                var projected = staged with
                {
                    Manifest = manifest,
                    ManifestDigest = ProjectManifestStore.ComputeManifestDigest(manifestText),
                    ProjectDirectory = destination,
                    RecordingPath = staged.RecordingPath is null ? null : Project(staged.RecordingPath),
                    ScreenshotPaths = staged.ScreenshotPaths.ToDictionary(
                        pair => pair.Key, pair => Project(pair.Value)),
                    EvidencePaths = staged.EvidencePaths.ToDictionary(
                        pair => pair.Key,
                        pair => new ResolvedVisualEvidence(
                            pair.Value.BeforePath is { } before ? Project(before) : null,
                            pair.Value.AfterPath is { } after ? Project(after) : null,
                            pair.Value.StablePath is { } stable ? Project(stable) : null))
                };

                // The rename is the commit point. An IOException where the destination now exists
                // falls through to retry with a new id; any other IOException propagates.
                var winner = projected;
                try
                {
                    // Same-volume rename is an atomic no-overwrite publish.
                    Directory.Move(prepared, destination);
                    return winner;
                }
                catch (IOException) when (EntryExists(destination))
                {
                    // A concurrent same-id import won before any convenience state moved.
                }
            }

            // The cached text holds the old id, so it must be serialized again for the new id.
            manifestText = null;
            manifest = manifest with { Id = Guid.NewGuid() };
        }
    }

    /// <summary>
    /// Path.Exists reports false for a link whose target is missing, so LinkTarget is checked too,
    /// and a dangling link still counts as an occupied name.
    /// </summary>
    static bool EntryExists(string path) => Path.Exists(path) || new FileInfo(path).LinkTarget is not null;

    /// <summary>
    /// Parses and validates the manifest, resolves the recording, screenshots and evidence, and
    /// checks that the manifest did not change meanwhile. It may upgrade a legacy local project and
    /// then call itself once with upgrade disabled.
    /// </summary>
    static async Task<OpenedProject> ReadProjectAsync(
        string projectDirectory,
        bool wasImported,
        CancellationToken cancellationToken,
        Guid? expectedId = null,
        bool upgradeLegacy = false,
        DateTimeOffset? expectedCreatedAt = null,
        ProjectFileOpenSource? confirmed = null)
    {
        // A confirmed source supplies both the manifest path and its recorded version, so the
        // on-disk existence and link checks are skipped for it.
        var manifestPath = confirmed?.Path
            ?? Path.Combine(projectDirectory, "session.json");
        var manifestInfo = new FileInfo(manifestPath);
        if (confirmed is null)
        {
            if (!manifestInfo.Exists || manifestInfo.Length == 0)
            {
                throw new InvalidDataException("The project has no session.json at its root.");
            }
            // A manifest that is a reparse point (symlink or junction) is refused, so the project
            // cannot read its manifest from elsewhere.
            if (manifestInfo.Attributes.HasFlag(FileAttributes.ReparsePoint))
            {
                throw new InvalidDataException("The project manifest cannot be a link.");
            }
        }

        // This baseline length and UTC write time are what RequireUnchangedManifest compares
        // against later.
        var originalManifestVersion = confirmed?.Fingerprint.Version ??
            new ProjectMediaVersion(manifestInfo.Length, manifestInfo.LastWriteTimeUtc);
        var manifestText = confirmed is null
            ? await File.ReadAllTextAsync(manifestPath, cancellationToken)
                .ConfigureAwait(false)
            : await confirmed.ReadConfirmedManifestAsync(cancellationToken)
                .ConfigureAwait(false);
        // Fails if the manifest vanished, became a link, or changed length or write time since the
        // baseline was taken.
        void RequireUnchangedManifest()
        {
            manifestInfo.Refresh();
            if (!manifestInfo.Exists || manifestInfo.Attributes.HasFlag(FileAttributes.ReparsePoint) ||
                manifestInfo.Length != originalManifestVersion.Length ||
                manifestInfo.LastWriteTimeUtc != originalManifestVersion.LastWriteTimeUtc)
            {
                throw new ProjectPackageSourceChangedException();
            }
        }

        // The first check ensures the text just read matches the baseline. A later check covers
        // the time spent resolving media.
        RequireUnchangedManifest();
        // The manifest's write time is passed to the reader. A non-null legacySchemaVersion later
        // triggers an on-disk upgrade of local projects.
        var manifest = LegacyProjectPackageManifest.Read(
            manifestText,
            new DateTimeOffset(originalManifestVersion.LastWriteTimeUtc),
            out var legacySchemaVersion);
        // && binds tighter than ||, so each expectation is checked only when it is given. This
        // catches a folder that was replaced between calls.
        if (expectedId is { } id && manifest.Id != id ||
            expectedCreatedAt is { } createdAt && manifest.CreatedAt != createdAt)
        {
            throw new InvalidDataException("The library project has been replaced.");
        }
        // Step ids must be unique because the screenshot and evidence maps are keyed by step id.
        if (manifest.Steps.Select(step => step.Id).Distinct().Count() != manifest.Steps.Count)
        {
            throw new InvalidDataException("Step ids must be unique.");
        }
        // A documented duration must be a finite number of zero or more; NaN, infinity and
        // negatives are rejected.
        if (manifest.RecordingDuration is { } documentedDuration &&
            (!double.IsFinite(documentedDuration) || documentedDuration < 0))
        {
            throw new InvalidDataException("Recording duration must be finite and non-negative.");
        }
        foreach (var step in manifest.Steps.Where(step => step.RecordingTime is not null))
        {
            var time = step.RecordingTime!.Value;
            if (!double.IsFinite(time) || time < 0)
            {
                throw new InvalidDataException($"Step {step.Id} has an invalid recording time.");
            }
        }
        foreach (var step in manifest.Steps.Where(step => step.CustomCrop is not null))
        {
            // A crop may have any finite origin, but its width and height must be positive.
            var crop = step.CustomCrop!.Value;
            if (!double.IsFinite(crop.X) || !double.IsFinite(crop.Y) ||
                !double.IsFinite(crop.Width) || !double.IsFinite(crop.Height) ||
                crop.Width <= 0 || crop.Height <= 0)
            {
                throw new InvalidDataException($"Step {step.Id} has an invalid custom crop.");
            }
        }
        foreach (var step in manifest.Steps)
        {
            ProjectAnnotations.Validate(step);
        }
        // Ratios and confidences must lie in [0, 1], sources must not repeat, and a changed region
        // must have a non-negative origin and a positive size.
        foreach (var step in manifest.Steps.Where(step => step.OutcomeEvidence is not null))
        {
            var evidence = step.OutcomeEvidence!;
            if (!double.IsFinite(evidence.ChangedPixelRatio) ||
                evidence.ChangedPixelRatio < 0 || evidence.ChangedPixelRatio > 1)
            {
                throw new InvalidDataException($"Step {step.Id} has an invalid visual change ratio.");
            }
            if (!double.IsFinite(evidence.Confidence) || evidence.Confidence < 0 ||
                evidence.Confidence > 1)
            {
                throw new InvalidDataException($"Step {step.Id} has invalid outcome confidence.");
            }
            if (evidence.Sources.Distinct().Count() != evidence.Sources.Count)
            {
                throw new InvalidDataException($"Step {step.Id} repeats an outcome evidence source.");
            }
            if (evidence.ChangedRegion is { } region && (!double.IsFinite(region.X) ||
                !double.IsFinite(region.Y) || !double.IsFinite(region.Width) ||
                !double.IsFinite(region.Height) || region.X < 0 || region.Y < 0 ||
                region.Width <= 0 || region.Height <= 0))
            {
                throw new InvalidDataException($"Step {step.Id} has an invalid visual change region.");
            }
        }
        // Note and region-extraction steps are excluded, so a flow relation can only point at a
        // captured step.
        var capturedStepIDs = manifest.Steps
            .Where(step => step.Kind is not ActionKind.Note and not ActionKind.RegionExtraction)
            .Select(step => step.Id).ToHashSet();
        foreach (var step in manifest.Steps.Where(step => step.Intelligence is not null))
        {
            var intelligence = step.Intelligence!;
            if (!double.IsFinite(intelligence.Confidence) ||
                intelligence.Confidence < 0 || intelligence.Confidence > 1)
            {
                throw new InvalidDataException($"Step {step.Id} has invalid intelligence confidence.");
            }
            if (intelligence.EvidenceSources.Distinct().Count() != intelligence.EvidenceSources.Count)
            {
                throw new InvalidDataException($"Step {step.Id} repeats an intelligence evidence source.");
            }
            // A related step must differ from the step itself and be in the captured set. A
            // relation to a note step, or to itself, is therefore rejected.
            var relatedStepID = intelligence.FlowRelation?.RelatedStepID;
            if (relatedStepID is { } related &&
                (related == step.Id || !capturedStepIDs.Contains(related)))
            {
                throw new InvalidDataException($"Step {step.Id} has an invalid flow relation.");
            }
        }

        string? recordingPath = null;
        double? recordingDuration = null;
        if (manifest.RecordingFile is not null)
        {
            // The recording must be a plain file name in the project root with a .mov or .mp4
            // extension.
            ValidateMediaBasename(manifest.RecordingFile, "recordingFile");
            var candidate = Path.Combine(projectDirectory, manifest.RecordingFile);
            var extension = Path.GetExtension(candidate);
            if (!extension.Equals(".mov", StringComparison.OrdinalIgnoreCase) &&
                !extension.Equals(".mp4", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("The recording must use a MOV or MP4 container.");
            }
            var recordingInfo = new FileInfo(candidate);
            // A length of zero does not count as existing, so an empty placeholder is treated like
            // a missing file unless it is a link or a directory.
            var recordingExists = recordingInfo.Exists && recordingInfo.Length > 0;
            var recordingLink = recordingInfo.LinkTarget is not null;
            var directory = Directory.Exists(candidate);
            // Local media that is simply absent (not a link, not a directory) is skipped and
            // leaves recordingPath null. Imported projects always validate the file, so missing
            // media fails.
            if (wasImported || recordingExists || recordingLink || directory)
            {
                // Omit only genuinely undownloaded cloud media; retain corrupt,
                // empty, linked, or misleadingly named directory aliases for review.
                ValidateMediaFile(candidate, "recording");
                // A finished project with a positive documented duration keeps its recording path
                // and measures the track duration off the calling thread.
                if (manifest.IsFinished && manifest.RecordingDuration is > 0)
                {
                    // Reading the duration may index a potentially large container,
                    // so keep it off this async caller.
                    recordingPath = candidate;
                    recordingDuration = await Task.Run(
                        () => RecordingTrackInventory.TryReadDuration(
                            candidate,
                            cancellationToken),
                        cancellationToken)
                        .ConfigureAwait(false);
                }
                else
                {
                    // Otherwise the recording must read as finalized for a local project to keep
                    // it, while an imported recording is kept regardless. The finalized duration,
                    // if any, becomes the measured value.
                    var finalized = await Task.Run(
                        () => RecordingFinalization.TryRead(candidate, cancellationToken),
                        cancellationToken).ConfigureAwait(false);
                    if (wasImported || finalized is not null)
                    {
                        recordingPath = candidate;
                    }
                    recordingDuration = finalized?.Duration;
                }
            }
        }

        // The recording end is the larger of the saved and measured durations, and is null when no
        // duration was saved.
        recordingDuration = RecordingDurationBound(manifest.RecordingDuration, recordingDuration);
        if (recordingDuration is { } maximumTime)
        {
            // Step times may exceed the end by up to 0.3 s. With a 10 s recording, a step at 10.25
            // passes and one at 10.4 fails.
            foreach (var step in manifest.Steps.Where(step =>
                         step.RecordingTime is { } time && time > maximumTime + 0.3))
            {
                throw new InvalidDataException($"Step {step.Id} is outside the recording duration.");
            }
        }

        // Local projects tolerate screenshots that have not been downloaded yet; imports do not.
        var screenshots = ResolveScreenshotPaths(
            projectDirectory,
            manifest,
            allowUnavailable: !wasImported);
        // Evidence times are checked against the same combined duration, and recording-sourced
        // frames need a recording file named in the manifest.
        var evidencePaths = ResolveEvidencePaths(
            projectDirectory,
            manifest,
            manifest.RecordingFile is not null,
            recordingDuration,
            allowUnavailable: !wasImported);
        var project = new OpenedProject(
            manifest,
            projectDirectory,
            recordingPath,
            screenshots,
            evidencePaths,
            wasImported) { VerifiedRecordingDuration = recordingDuration };
        // Reply styles load before the final manifest check, so any change that happens while they
        // load is also caught.
        var styles = await ScreenshotReplyStyle.TryLoadAsync(project, cancellationToken)
            .ConfigureAwait(false);
        // This second comparison covers all the media resolution above; a change since the first
        // read aborts with a changed-source error.
        RequireUnchangedManifest();
        if (confirmed is not null)
        {
            // Revalidate and retain this exact file while publishing the graph.
            await using var verified = await confirmed.OpenVerifiedAsync(cancellationToken)
                .ConfigureAwait(false);
        }

        // Only local projects are upgraded on disk. Imports skip this step because their published
        // manifest is written freshly serialized.
        if (!wasImported && upgradeLegacy && legacySchemaVersion is { } legacy)
        {
            await ProjectManifestStore.UpgradeLegacyAsync(
                project,
                manifestText,
                legacy,
                cancellationToken).ConfigureAwait(false);
            // Re-reading with upgradeLegacy false stops further recursion. The expected id and
            // creation time make sure the rewritten file still describes the same project.
            return await ReadProjectAsync(
                projectDirectory,
                false,
                cancellationToken,
                expectedId: manifest.Id,
                upgradeLegacy: false,
                expectedCreatedAt: manifest.CreatedAt).ConfigureAwait(false);
        }

        // Compute the digest with the same function used by later saves.
        return project with
        {
            ScreenshotStyles = styles,
            LegacySchemaVersion = wasImported ? null : legacySchemaVersion,
            ManifestDigest = ProjectManifestStore.ComputeManifestDigest(manifestText)
        };
    }

    /// <summary>
    /// Examples: saved 10 with measured 12 gives 12; saved 10 with nothing measured gives 10; with
    /// nothing saved the result is null, whatever was measured.
    /// </summary>
    static double? RecordingDurationBound(double? saved, double? measured)
        // A timeline cannot end before media that has already been written.
        => saved is not { } indicated ? null : Math.Max(indicated, measured ?? indicated);

    /// <summary>
    /// Returns resolved PNG paths keyed by id. Missing and non-PNG references are failures;
    /// an absent optional screenshotFile simply yields no screenshot.
    /// </summary>
    public static IReadOnlyDictionary<Guid, string> ResolveScreenshotPaths(
        string projectDirectory,
        SessionManifest manifest,
        bool allowUnavailable = false)
    {
        // Duplicate step ids are checked here as well, because this public method can be called
        // without ReadProjectAsync.
        var paths = new Dictionary<Guid, string>();
        var identifiers = new HashSet<Guid>();

        foreach (var step in manifest.Steps.Where(step => step.ScreenshotFile is not null))
        {
            if (!identifiers.Add(step.Id))
            {
                throw new InvalidDataException($"Duplicate step id {step.Id}.");
            }

            var file = step.ScreenshotFile!;
            ValidateMediaBasename(file, "screenshotFile");
            if (!Path.GetExtension(file).Equals(".png", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Step screenshots must be PNG files.");
            }

            // Screenshots live under the project's images folder. A file counted as unavailable is
            // left out of the map when allowUnavailable is set, instead of failing.
            var candidate = Path.Combine(projectDirectory, "images", file);
            // A logically complete cloud project may still have undownloaded media.
            if (!allowUnavailable || !IsUnavailableLocalMedia(candidate))
            {
                ValidateMediaFile(candidate, $"screenshot for step {step.Id}");
                paths.Add(step.Id, candidate);
            }
        }

        return paths;
    }

    /// <summary>
    /// True only for a missing or zero-length file that is not a link or a directory and whose
    /// parent folder is not a link. Such a file is treated as media not yet downloaded.
    /// </summary>
    internal static bool IsUnavailableLocalMedia(string path)
    {
        var info = new FileInfo(path);
        if (!info.Exists || info.Length == 0)
        {
            // A link or a directory at the path is never treated as unavailable, so it goes to
            // ValidateMediaFile and fails there.
            if (info.LinkTarget is not null || Directory.Exists(path))
            {
                return false;
            }
            // A zero-length file carrying the reparse-point flag, or one inside a linked or
            // reparse-point folder, returns false and is then rejected by validation.
            return (!info.Exists || !info.Attributes.HasFlag(FileAttributes.ReparsePoint)) &&
                info.Directory?.LinkTarget is null &&
                (info.Directory is not { Exists: true } directory ||
                    !directory.Attributes.HasFlag(FileAttributes.ReparsePoint));
        }
        return false;
    }

    /// <summary>
    /// Examples: "a/b.png" fails because GetFileName returns "b.png"; "x.png:s" fails on the colon;
    /// whitespace, "." and ".." fail.
    /// </summary>
    internal static void ValidateMediaBasename(string fileName, string field)
    {
        // GetFileName strips any directory segment, so a mismatch exposes a
        // subdirectory path. Reject dot segments and drive or stream separators as well.
        if (string.IsNullOrWhiteSpace(fileName) || fileName != Path.GetFileName(fileName) ||
            fileName == "." || fileName == ".." || fileName.Contains(':'))
        {
            throw new InvalidDataException(field + " must be a safe relative basename.");
        }
    }

    /// <summary>
    /// A media file must exist, be non-empty and not be a reparse point. Each failure names the
    /// description passed in.
    /// </summary>
    static void ValidateMediaFile(string path, string description)
    {
        var info = new FileInfo(path);
        if (!info.Exists || info.Length == 0)
        {
            throw new InvalidDataException($"The referenced {description} is missing or empty.");
        }
        if (info.Attributes.HasFlag(FileAttributes.ReparsePoint))
        {
            throw new InvalidDataException($"The referenced {description} cannot be a link.");
        }
    }

    /// <summary>
    /// Resolves only files under the project evidence folder and returns one resolved
    /// frame per present relation. A corrupt relation is a failure; an absent optional
    /// relation may be omitted independently.
    /// </summary>
    public static IReadOnlyDictionary<Guid, ResolvedVisualEvidence> ResolveEvidencePaths(
        string projectDirectory,
        SessionManifest manifest,
        bool hasRecording,
        double? verifiedRecordingDuration = null,
        bool allowUnavailable = false)
    {
        // This uses the same end rule as ReadProjectAsync, so evidence is bounded by the later of
        // the saved and measured durations.
        var duration = RecordingDurationBound(manifest.RecordingDuration, verifiedRecordingDuration);
        var resolved = new Dictionary<Guid, ResolvedVisualEvidence>();
        foreach (var step in manifest.Steps.Where(step => step.VisualEvidence is not null))
        {
            var before = step.VisualEvidence!.Before;
            var after = step.VisualEvidence.After;
            var stable = step.VisualEvidence.Stable;
            var evidence = new ResolvedVisualEvidence(
                ResolveFrame(step.Id, "before", before),
                ResolveFrame(step.Id, "after", after),
                ResolveFrame(step.Id, "stable", stable));
            // A step is added only if at least one frame resolved. When every frame is
            // unavailable, the step has no entry.
            if ((evidence.BeforePath is not null ||
                    evidence.AfterPath is not null ||
                    evidence.StablePath is not null) &&
                !resolved.TryAdd(step.Id, evidence))
                throw new InvalidDataException($"Duplicate step id {step.Id}.");
        }
        return resolved;

        // Metadata is checked before availability, so a frame with a bad name, time or confidence
        // fails even when its file is not downloaded.
        string? ResolveFrame(Guid stepID, string kind, VisualEvidenceFrame? frame)
        {
            if (frame is null) return null;
            ValidateMediaBasename(frame.FileName, $"visualEvidence.{kind}.fileName");
            if (!Path.GetExtension(frame.FileName).Equals(
                    ".png", StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Visual evidence frames must be PNG files.");
            // The save-time overflow rule permits up to one frame interval plus scheduler
            // jitter. Do not make a historical valid folder unopenable with an absolute bound.
            if (!double.IsFinite(frame.RecordingTime) || frame.RecordingTime < 0)
                throw new InvalidDataException($"Step {stepID} has an invalid {kind} evidence time.");
            // Evidence may exceed the end by only 0.05 s. For a 10 s recording, a frame at 10.04
            // passes and one at 10.06 fails.
            if (duration is { } maximum && frame.RecordingTime > maximum + .05)
                throw new InvalidDataException(
                    $"Step {stepID} has {kind} evidence outside the recording duration.");
            if (!double.IsFinite(frame.Confidence) || frame.Confidence < 0 || frame.Confidence > 1)
                throw new InvalidDataException($"Step {stepID} has invalid {kind} evidence confidence.");
            if (frame.Source == VisualEvidenceSource.Recording && !hasRecording)
                throw new InvalidDataException($"Step {stepID} references recording evidence without a recording.");
            // Evidence frames resolve only under the project's evidence folder.
            var candidate = Path.Combine(projectDirectory, "evidence", frame.FileName);
            if (allowUnavailable && IsUnavailableLocalMedia(candidate)) return null;
            ValidateMediaFile(candidate, $"{kind} evidence for step {stepID}");
            return candidate;
        }
    }

    /// <summary>
    /// Rejects empty names, backslashes, colons, rooted paths, non-portable components, and any
    /// entry type other than a regular file or directory.
    /// </summary>
    static void ValidateEntry(ZipArchiveEntry entry)
    {
        if (string.IsNullOrEmpty(entry.FullName))
        {
            throw new InvalidDataException("The package contains an unnamed entry.");
        }

        if (entry.FullName.Contains('\\') || entry.FullName.Contains(':') ||
            Path.IsPathRooted(entry.FullName))
        {
            throw new InvalidDataException("Unsafe package path: " + entry.FullName);
        }

        // A directory entry's trailing slash is removed first, so "images/" is checked as the
        // single component "images".
        var components = entry.FullName.EndsWith('/')
            ? entry.FullName[..^1]
            : entry.FullName;
        if (components.Split('/').Any(component =>
                !ProjectPackageExporter.IsPortableFileName(component)))
        {
            throw new InvalidDataException("Unsafe package path: " + entry.FullName);
        }

        // ZIP external attributes store the Unix mode high and Win32/DOS flags low.
        var type = (entry.ExternalAttributes >> 16) & 0xF000;
        // Only the low 16 bits hold the DOS/Win32 attribute flags, and the reparse-point flag
        // among them is refused.
        var dosAttributes = (FileAttributes)(entry.ExternalAttributes & 0xFFFF);
        // A zero Unix type is accepted as a regular file, since archives that record no Unix mode
        // leave those bits clear. Symlinks and other special types fail the check below.
        var regular = type == 0x8000 || type == 0;
        var directory = type == 0x4000;
        if ((!regular && !directory) || dosAttributes.HasFlag(FileAttributes.ReparsePoint))
        {
            throw new InvalidDataException(
                "Only regular files and directories are allowed in project packages: " + entry.FullName);
        }
    }

    static string SafeDestination(string root, string relativePath)
    {
        // Separators are converted before GetFullPath collapses any dot segments, so the
        // containment test sees the final location.
        var fullPath = Path.GetFullPath(Path.Combine(
            root,
            relativePath.Replace('/', Path.DirectorySeparatorChar)));
        var rootPath = Path.GetFullPath(root);
        // The path must lie strictly inside the root. The root itself, or a sibling such as
        // "root2", fails because the root path plus a separator is not a prefix of it.
        if (!fullPath.StartsWith(rootPath + Path.DirectorySeparatorChar,
                StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException("Unsafe package path: " + relativePath);
        }

        return fullPath;
    }

    /// <summary>
    /// Copies exactly the declared number of bytes, computes CRC-32 on the way, and then requires
    /// the stream to be at its end with a CRC matching the entry's recorded value.
    /// </summary>
    static async Task ExtractFileAsync(
        ZipArchiveEntry entry,
        string destination,
        byte[] buffer,
        CancellationToken token)
    {
        try
        {
            await using var input = entry.Open();
            // CreateNew fails rather than overwriting if the file already exists, so no extracted
            // file can replace another.
            await using var output = new FileStream(
                destination,
                FileMode.CreateNew,
                FileAccess.Write,
                FileShare.None,
                bufferSize: buffer.Length,
                FileOptions.Asynchronous);
            var checksum = new System.IO.Hashing.Crc32();
            var remaining = entry.Length;
            while (remaining > 0)
            {
                // Chunks are at most the buffer size. A 200000-byte entry with an 81920-byte
                // buffer is read as 81920, 81920 and 36160 bytes.
                var bytes = buffer.AsMemory(0,
                    (int)Math.Min(remaining, (long)buffer.Length));
                // A stream shorter than the declared length throws EndOfStreamException, which the
                // catch below reports as a checksum failure.
                await input.ReadExactlyAsync(bytes, token).ConfigureAwait(false);
                checksum.Append(bytes.Span);
                await output.WriteAsync(bytes, token).ConfigureAwait(false);
                remaining -= bytes.Length;
            }
            // End-of-entry proves the decompressed bytes match both declared ZIP metadata.
            if (await input.ReadAsync(buffer.AsMemory(0, 1), token).ConfigureAwait(false) != 0 ||
                checksum.GetCurrentHashAsUInt32() != entry.Crc32)
            {
                // Reached when the entry holds extra bytes beyond its declared length or its CRC
                // does not match.
                throw new ProjectPackageChecksumException(entry.FullName);
            }
        }
        catch (Exception ex) when (ex is InvalidDataException or EndOfStreamException)
        {
            // Compression and CRC failures mean a corrupt package, not cancellation.
            throw new ProjectPackageChecksumException(entry.FullName, ex);
        }
    }
}
