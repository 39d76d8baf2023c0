/*
 * Packages a saved project into a ZIP archive, or into a plain library copy. It first checks that
 * the session.json on disk still serializes to the same manifest as the opened project. Then it
 * collects every referenced media file into a sorted name-to-path map and fingerprints each file.
 * The result is a PreparedPackage that checks its sources again before and while it is written.
 * All public prepare entry points funnel through PrepareSavedAsync and then the private
 * PrepareAsync. The recovery path works in three steps: ReviewRecovery snapshots the unavailable
 * media, PlanRecoveryAsync revalidates that snapshot, and RecoverGuide strips those references
 * from the manifest before packaging.
 */
using System.Linq;
using System.Text;
using System.Text.Json;
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>Creates an ordinary ZIP archive from a saved .valtevik project.</summary>
public sealed partial class ProjectPackageExporter
{
    /// <summary>
    /// Applies only to archive packages: the count check throws at 10,000 or more referenced media
    /// files, so at most 9,999 fit.
    /// </summary>
    internal const int MaximumEntryCount = 10_000;
    /// <summary>
    /// 4 GiB, that is 4,294,967,296 bytes, counted over the serialized manifest plus each media
    /// file's length, or its replacement's length when one is set.
    /// </summary>
    internal const long MaximumExpandedBytes = 4L * 1024 * 1024 * 1024;

    /// <summary>
    /// The annotation kinds of the shared .valtevik project format: the editor's tools, each of which
    /// the export renderer draws (its RenderedAnnotationKind holds the same names).
    /// </summary>
    public static readonly IReadOnlySet<AnnotationKind> SharedAnnotationKinds = new HashSet<AnnotationKind>
    {
        AnnotationKind.Arrow, AnnotationKind.Badge, AnnotationKind.Ellipse, AnnotationKind.Highlight,
        AnnotationKind.Line, AnnotationKind.MousePointer, AnnotationKind.Rectangle, AnnotationKind.Redaction,
        AnnotationKind.Spotlight, AnnotationKind.Text, AnnotationKind.TextHighlight
    };

    /// <summary>Returns true when every annotation is representable by the shared .valtevik project format.</summary>
    public static bool SupportsAnnotations(SessionManifest manifest) =>
        manifest.Steps.All(step => step.Annotations.All(mark => SharedAnnotationKinds.Contains(mark.Kind)));

    /// <summary>True when the guide can be packaged without its unavailable media.</summary>
    public static bool CanRecoverGuide(OpenedProject project) => ReviewRecovery(project) is not null;

    /// <summary>Captures every unavailable media file before the user decides to export the guide alone.</summary>
    public static RecoveryReview? ReviewRecovery(OpenedProject project)
    {
        // Background GUIDs whose style image file is unavailable; kept as a set so
        // RecoveryReview.RequireCurrent can compare it by set equality.
        var backgrounds = UnavailableBackgrounds(project).ToHashSet();
        // Missing background files join the missing screenshots and evidence as full paths, so
        // they count as unavailable images. Distinct drops a path that is reported twice.
        var images = UnavailableImages(project).Concat(backgrounds.Select(image => Path.Combine(project.ProjectDirectory, ScreenshotReplyStyle.BackgroundFileName(image)))).Distinct().ToArray();
        var attachments = UnavailableEditorAttachments(project);
        // Set only when the project reports its recording as unavailable; the manifest's recording
        // name is then assumed to be present.
        string? recording = project.HasUnavailableRecording ? Path.Combine(project.ProjectDirectory, project.Manifest.RecordingFile!) : null;
        // Returns null when there is nothing to recover: no unavailable editor attachments, and
        // either no steps at all or no missing recording and no missing images. For example, zero
        // steps with only the recording missing yields null.
        return attachments.Count == 0 && (project.Manifest.Steps.Count == 0 || (recording is null && images.Length == 0)) ? null : new RecoveryReview(project, images, recording, backgrounds, attachments);
    }

    /// <summary>
    /// Called only for archive packages; library copies skip it.
    /// </summary>
    internal static void ValidateAnnotations(SessionManifest manifest)
    {
        // A single annotation of a kind outside SharedAnnotationKinds is enough to fail the whole
        // export.
        if (!SupportsAnnotations(manifest)) throw new InvalidDataException("The editable .valtevik package contains annotations outside the shared project format.");
    }

    /// <summary>Writes a package copy; the source project remains unchanged and editable.</summary>
    public async Task ExportAsync(OpenedProject project, string destinationPath, CancellationToken cancellationToken = default)
    {
        // Fails fast before session.json or any media file is read.
        cancellationToken.ThrowIfCancellationRequested();
        var prepared = await PrepareSavedAsync(project, true, cancellationToken).ConfigureAwait(false);
        // The destination is captured only after preparation succeeds. The WriteAsync overload
        // that takes this destination then supplies its selected version as the expected one.
        var destination = await ProjectPackageDestination.CaptureAsync(destinationPath, cancellationToken).ConfigureAwait(false);
        await prepared.WriteAsync(destination, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Computes package bytes without writing a destination.</summary>
    public Task<PreparedPackage> PrepareAsync(OpenedProject project, CancellationToken cancellationToken = default) =>
        PrepareSavedAsync(project, true, cancellationToken);

    /// <summary>Captures a recovery review and prepares the guide without its unavailable media.</summary>
    public Task<PreparedPackage> PrepareRecoveredGuideAsync(OpenedProject project, CancellationToken cancellationToken = default) =>
        PrepareRecoveredGuideAsync(project, ReviewRecovery(project) ?? throw new ProjectPackageSourceChangedException(), cancellationToken);

    /// <summary>Resumes the exact confirmation that was captured when Guide recovery was offered.</summary>
    public Task<PreparedPackage> PrepareRecoveredGuideAsync(OpenedProject project, RecoveryReview review, CancellationToken cancellationToken = default) => PrepareSavedAsync(project, true, cancellationToken, null, review);

    /// <summary>Prepares a package and verifies that the expected narration source is still packaged.</summary>
    public Task<PreparedPackage> PrepareAsync(OpenedProject project, BrowserNarrationSource? expectedNarration, CancellationToken cancellationToken = default) =>
        PrepareAsync(project, (ProjectFileFingerprint?)null, expectedNarration, cancellationToken);

    /// <summary>Prepares a package whose recording must still match the expected fingerprint.</summary>
    public Task<PreparedPackage> PrepareAsync(
        OpenedProject project,
        ProjectFileFingerprint? expectedRecording,
        BrowserNarrationSource? expectedNarration,
        CancellationToken cancellationToken = default) =>
        PrepareConfirmedAsync(project, expectedRecording, expectedNarration, null, cancellationToken);

    /// <summary>Prepares a package from a recording descriptor the caller already opened.</summary>
    public Task<PreparedPackage> PrepareAsync(
        OpenedProject project,
        OpenedRecordingFile openedRecording,
        BrowserNarrationSource? expectedNarration,
        CancellationToken cancellationToken = default) =>
        PrepareConfirmedAsync(project, openedRecording.Fingerprint, expectedNarration, openedRecording, cancellationToken);

    /// <summary>Verifies that an editor's accepted cut edits and attached media are still the bytes being packaged.</summary>
    public async Task<PreparedPackage> PrepareFromEditorAsync(
        OpenedProject project,
        OpenedRecordingFile recording,
        RecordingTrimState edits,
        BrowserNarrationSource? narration,
        CancellationToken token = default,
        RecoveryReview? review = null)
    {
        // A recovery review must still belong to the same project instance and describe the same
        // unavailable media; otherwise it throws.
        review?.RequireCurrent(project);
        string? omittedNarration = null;
        // A browser tutorial with no narration source is accepted only during recovery, and only
        // when the narration file is itself unavailable.
        if (edits.HasBrowserTutorial && narration is null)
        {
            if (review is null || !BrowserNarrationSource.IsUnavailable(project, edits)) throw new BrowserNarrationSourceChangedException();
            // The path is remembered so the code can later confirm that the recovery plan really
            // omitted this attachment.
            omittedNarration = BrowserNarrationSource.PathFor(project, edits);
        }
        // Snapshots the accepted edits before the package is prepared, so the package's metadata
        // can be compared against what the user accepted.
        var accepted = RecordingExportSource.CaptureEdited(
            project,
            recording.File,
            edits,
            token,
            true,
            null,
            narration,
            recording);
        // Passing the opened recording's fingerprint makes the prepare step reject a project whose
        // recording receipt hash differs from it.
        var prepared = await PrepareConfirmedAsync(project, recording.Fingerprint, narration, recording, token, review).ConfigureAwait(false);
        // If the omitted narration is not in the recovery plan's unavailable attachments, the
        // package and the edits disagree, and preparation fails.
        if (omittedNarration is not null && !prepared.OmitsAttachment(omittedNarration)) throw new ProjectPackageSourceChangedException();
        // Package manifest/style text can change without changing media bytes. Keep a strong reference to the
        // accepted sidecars until both the previous metadata and media comparisons have completed.
        using var editState = await accepted.OpenCapturedEditStateAsync(token).ConfigureAwait(false);
        // Every packaged file's path and fingerprint must match the metadata captured with the
        // accepted edits.
        if (prepared.Media.Any(file => !accepted.MatchesCapturedMetadata(file.Path, file.Fingerprint)))
            throw new ProjectPackageSourceChangedException();
        // The awaits above leave time for files to change, so all sources are checked once more
        // before the package is returned.
        prepared.RequireCurrentSources();
        return prepared;
    }

    /// <summary>
    /// When an expected recording is given, the project must still name a recording and have a
    /// resolved path. An opened descriptor, if any, must match that path, and an existing receipt
    /// must carry the same SHA-256. A project without a receipt passes this hash check.
    /// </summary>
    private static async Task<PreparedPackage> PrepareConfirmedAsync(
        OpenedProject project,
        ProjectFileFingerprint? expectedRecording,
        BrowserNarrationSource? expectedNarration,
        OpenedRecordingFile? openedRecording,
        CancellationToken cancellationToken,
        RecoveryReview? review = null)
    {
        // Package only when the project still has that same media identity.
        if (expectedRecording is not null &&
            (project.RecordingPath is null || project.Manifest.RecordingFile is null ||
             (openedRecording is not null && !openedRecording.Matches(project.RecordingPath)) ||
             (project.RecordingReceipt is { } currentReceipt &&
              currentReceipt.Sha256 != expectedRecording.Sha256)))
            throw new ProjectPackageSourceChangedException();
        // The expected recording replaces the project's receipt, so the private PrepareAsync later
        // compares the packaged recording entry's hash against it.
        var prepared = await PrepareSavedAsync(project, true, cancellationToken, openedRecording, review, expectedRecording).ConfigureAwait(false);
        // The expected narration must be among the packaged media with the same path and the same
        // fingerprint. The path comparison ignores case on Windows and is exact elsewhere.
        if (expectedNarration is not null &&
            !prepared.Media.Any(file => string.Equals(file.Path, expectedNarration.File.Path, OperatingSystem.IsWindows() ?
                StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) && file.Fingerprint == expectedNarration.Fingerprint))
            throw new ProjectPackageSourceChangedException();
        return prepared;
    }

    /// <summary>
    /// A library copy passes forArchive false, which skips the annotation check, the entry count
    /// and size limits, and the cross-platform name collision check.
    /// </summary>
    internal static Task<PreparedPackage> PrepareLibraryCopyAsync(
        OpenedProject project,
        CancellationToken cancellationToken,
        RecoveryReview? review = null) => PrepareSavedAsync(project, false, cancellationToken, null, review);

    private static async Task<PreparedPackage> PrepareSavedAsync(
        OpenedProject project,
        bool forArchive,
        CancellationToken cancellationToken,
        OpenedRecordingFile? openedRecording = null,
        RecoveryReview? review = null,
        ProjectFileFingerprint? expectedRecording = null)
    {
        // The manifest is always read from session.json in the project directory, not from the
        // in-memory copy.
        var projectFile = Path.Combine(project.ProjectDirectory, "session.json");
        // A null version for session.json is treated as a changed source.
        var manifestVersion = ProjectMediaVersion.Read(projectFile) ??
            throw new ProjectPackageSourceChangedException();
        var manifestJson = await File.ReadAllTextAsync(projectFile, cancellationToken).ConfigureAwait(false);
        // The file's last write time is passed as the timestamp used for reading a legacy
        // manifest; the out value is discarded.
        var saved = LegacyProjectPackageManifest.Read(
            manifestJson, new DateTimeOffset(manifestVersion.LastWriteTimeUtc), out _);
        // Both manifests are serialized with the same options and compared byte for byte, so any
        // unsaved in-memory edit or any disk change aborts the export.
        if (!JsonSerializer.SerializeToUtf8Bytes(saved, ManifestJson.Options)
            .AsSpan().SequenceEqual(JsonSerializer.SerializeToUtf8Bytes(project.Manifest, ManifestJson.Options)))
            throw new ProjectPackageSourceChangedException();
        // Recovery is planned before the project record is replaced, because RequireCurrent checks
        // reference identity against the caller's original instance.
        RecoveryPlan? recovery = review is null ? null : await PlanRecoveryAsync(project, review, cancellationToken).ConfigureAwait(false);
        // The saved manifest serializes identically to the in-memory one, and an expected
        // recording fingerprint overrides the stored receipt.
        project = project with { Manifest = saved, RecordingReceipt = expectedRecording ?? project.RecordingReceipt };
        if (recovery is not null) project = RecoverGuide(project, recovery);
        // The digest of the exact text read here lets RequireCurrentSources detect a content
        // change even when the version metadata still matches.
        return await PrepareAsync(project, manifestVersion, forArchive, cancellationToken, ProjectManifestStore.ComputeManifestDigest(manifestJson), openedRecording, recovery).ConfigureAwait(false);
    }

    private static IEnumerable<string> UnavailableImages(OpenedProject project)
    {
        foreach (var step in project.Manifest.Steps)
        {
            // A screenshot counts as unavailable when the step has no entry in the resolved
            // screenshot paths.
            if (step.ScreenshotFile is { } file && !project.ScreenshotPaths.ContainsKey(step.Id))
                yield return Path.Combine(project.ProjectDirectory, "images", file);
            if (step.VisualEvidence is not { } frames) continue;
            // When a step has no resolved evidence entry, available is null and every frame it
            // declares is reported as unavailable.
            var available = project.EvidencePaths.GetValueOrDefault(step.Id);
            if (frames.Before is { } before && available?.BeforePath is null) yield return Path.Combine(project.ProjectDirectory, "evidence", before.FileName);
            if (frames.After is { } after && available?.AfterPath is null) yield return Path.Combine(project.ProjectDirectory, "evidence", after.FileName);
            if (frames.Stable is { } stable && available?.StablePath is null) yield return Path.Combine(project.ProjectDirectory, "evidence", stable.FileName);
        }
    }

    /// <summary>
    /// Collects the distinct background images used by the steps' styles, keeping only those whose
    /// file is unavailable local media.
    /// </summary>
    private static IEnumerable<Guid> UnavailableBackgrounds(OpenedProject project) =>
        project.Manifest.Steps.Select(step => project.ScreenshotStyle(step.Id).Image).OfType<Guid>().Distinct()
            .Where(image => ProjectImporter.IsUnavailableLocalMedia(Path.Combine(project.ProjectDirectory, ScreenshotReplyStyle.BackgroundFileName(image))));

    /// <summary>
    /// Returns an empty set when the project has no recording path, since editor attachments are
    /// found from the recording.
    /// </summary>
    private static HashSet<string> UnavailableEditorAttachments(OpenedProject project) =>
        project.RecordingPath is { } recording ? RecordingEditMedia.FindUnavailableAttachments(recording) : [];

    private static async Task<RecoveryPlan> PlanRecoveryAsync(OpenedProject project, RecoveryReview review, CancellationToken token)
    {
        // The review must still match this exact project instance before any recovery work starts.
        review.RequireCurrent(project);
        // RequireCurrent already matched the attachments to what the recording reports, and that
        // is empty without a recording path, so a non-empty set implies the path exists.
        var attachments = review.Attachments.Count == 0 ? null : await RecordingEditMedia.RecoverAttachmentsAsync(project.RecordingPath!, review.Attachments, token).ConfigureAwait(false);
        // StyleSource starts as null; it is set below only when the reply style has to be
        // rewritten.
        var plan = new RecoveryPlan(review.Images, review.Recording, review.Backgrounds, null, attachments);
        // Any file the review called unavailable that has come back makes the review stale.
        plan.RequireStillUnavailable();
        // With no missing backgrounds, reply-style.json is packaged as it is, so no fingerprint is
        // needed.
        if (review.Backgrounds.Count == 0) return plan;
        var styleFile = Path.Combine(project.ProjectDirectory, "reply-style.json");
        var before = ProjectMediaVersion.Read(styleFile) ?? throw new ProjectPackageSourceChangedException();
        // This fingerprint is what the private PrepareAsync later requires of the reply-style.json
        // entry before substituting the re-encoded styles.
        var fingerprint = await ProjectFileFingerprint.CaptureAsync(styleFile, before, token).ConfigureAwait(false);
        var current = await ScreenshotReplyStyle.LoadAsync(project, token).ConfigureAwait(false);
        // The styles on disk must equal the in-memory styles in count and for every key. Otherwise
        // re-encoding the in-memory styles would overwrite a change made on disk.
        if (current.Count != project.ScreenshotStyles.Count || current.Any(style => project.ScreenshotStyles.GetValueOrDefault(style.Key) != style.Value)) throw new ProjectPackageSourceChangedException();
        // A non-null StyleSource is the signal used downstream: RecoverGuide clears the missing
        // images, and ReferencedMedia lists the adjusted style files.
        return plan with { StyleSource = fingerprint };
    }

    private static OpenedProject RecoverGuide(OpenedProject project, RecoveryPlan recovery)
    {
        // The recording and everything derived from it are dropped together only when the
        // recording itself is unavailable.
        var dropRecording = project.HasUnavailableRecording;
        // A step keeps its screenshot only if that screenshot resolved, loses its recording time
        // when the recording is dropped, and keeps only the evidence frames that are still usable.
        var steps = project.Manifest.Steps.Select(step => step with
        {
            ScreenshotFile = project.ScreenshotPaths.ContainsKey(step.Id) ? step.ScreenshotFile : null,
            RecordingTime = dropRecording ? null : step.RecordingTime,
            VisualEvidence = RecoverEvidence(step.VisualEvidence, project.EvidencePaths.GetValueOrDefault(step.Id), dropRecording)
        }).ToList();
        return project with
        {
            Manifest = project.Manifest with
            {
                RecordingFile = dropRecording ? null : project.Manifest.RecordingFile,
                RecordingDuration = dropRecording ? null : project.Manifest.RecordingDuration,
                Steps = steps
            },
            ScreenshotStyles = recovery.StyleSource is null ? project.ScreenshotStyles : project.ScreenshotStyles.ToDictionary(
                style => style.Key,
                style => style.Value.Image is { } image && recovery.Backgrounds.Contains(image) ? style.Value with { Image = null } : style.Value),
            RecordingReceipt = dropRecording ? null : project.RecordingReceipt,
            VerifiedRecordingDuration = dropRecording ? null : project.VerifiedRecordingDuration,
            BrowserNarrationReceipt = dropRecording ? null : project.BrowserNarrationReceipt
        };
    }

    /// <summary>
    /// Builds the evidence kept for one step from the frames whose files resolved.
    /// </summary>
    private static StepVisualEvidence? RecoverEvidence(StepVisualEvidence? original, ResolvedVisualEvidence? available, bool dropRecording)
    {
        // A step without declared evidence, or without any resolved evidence entry, ends up with
        // no evidence.
        if (original is null || available is null) return null;
        // A frame survives if its path resolved. When the recording is dropped, a frame also needs
        // the Captured source; frames from any other source are removed.
        VisualEvidenceFrame? Keep(VisualEvidenceFrame? frame, string? path) => path is not null && !(dropRecording && frame?.Source != VisualEvidenceSource.Captured) ? frame : null;
        var before = Keep(original.Before, available.BeforePath);
        var after = Keep(original.After, available.AfterPath);
        var stable = Keep(original.Stable, available.StablePath);
        // If all three frames were removed, the step's evidence becomes null instead of an empty
        // object.
        return before is null && after is null && stable is null ? null : new StepVisualEvidence { Before = before, After = after, Stable = stable };
    }

    private static async Task<PreparedPackage> PrepareAsync(
        OpenedProject project,
        ProjectMediaVersion? matchingManifest,
        bool forArchive,
        CancellationToken token,
        string? manifestDigest = null,
        OpenedRecordingFile? openedRecording = null,
        RecoveryPlan? recovery = null)
    {
        token.ThrowIfCancellationRequested();
        // Only schema version 2 can be packaged.
        if (project.Manifest.SchemaVersion != 2) throw new InvalidDataException($"Unsupported schema version {project.Manifest.SchemaVersion}.");
        if (forArchive) ValidateAnnotations(project.Manifest);
        var directory = Path.GetFullPath(project.ProjectDirectory);
        var directoryInfo = new DirectoryInfo(directory);
        // Working from the full path, the code rejects a missing project directory and one that is
        // itself a reparse point.
        if (!directoryInfo.Exists || directoryInfo.Attributes.HasFlag(FileAttributes.ReparsePoint))
            throw new InvalidDataException("The project directory is missing or is a link.");
        // The style flag and the excluded attachments must match what RequireCurrentSources passes
        // later, or the two reference sets would differ.
        var referenced = ReferencedMedia(project, directory, recovery?.StyleSource is not null, recovery?.EditorAttachments?.Unavailable);
        // The manifest bytes come from serializing the manifest, which may have been recovered,
        // not from the text of session.json.
        var manifest = JsonSerializer.SerializeToUtf8Bytes(project.Manifest, ManifestJson.Options);
        if (forArchive && referenced.Count >= MaximumEntryCount) throw new InvalidDataException("The project package contains too many files.");
        // Keys are normalized to NFC and compared ignoring case, so "images/A.png" and
        // "images/a.png" count as one name and the export fails.
        if (forArchive && referenced.Keys.Select(PortablePathKey).Distinct(StringComparer.OrdinalIgnoreCase).Count() != referenced.Count)
            throw new InvalidDataException("The project contains filenames that are equivalent on another platform.");
        // The manifest's bytes count toward the 4 GiB limit before any media file is added.
        long expandedBytes = manifest.Length;
        var media = new List<PreparedPackage.FileEntry>(referenced.Count);
        // The adjusted styles are encoded once, from the styles after recovery cleared the missing
        // background images.
        var adjustedStyles = recovery?.StyleSource is null ? null : ScreenshotReplyStyle.Encode(project.ScreenshotStyles);
        foreach (var (name, path) in referenced)
        {
            token.ThrowIfCancellationRequested();
            var version = ProjectMediaVersion.Read(path) ?? throw new ProjectPackageSourceChangedException();
            // Recovered edit bytes apply only to the entry whose path equals the recovered sidecar
            // path.
            var recoveredEdits = recovery?.EditorAttachments is { } attachments && attachments.Sidecar == path ? attachments : null;
            var replacement = name == "reply-style.json" ? adjustedStyles : recoveredEdits?.Edits;
            // The limit is checked against the bytes that will actually be written: the
            // replacement's length when there is one, otherwise the file's length.
            long length = replacement?.Length ?? version.Length;
            // Subtracting from the limit avoids overflow. For example, with 100 bytes of room
            // left, a 200-byte file exceeds it and throws.
            if (forArchive && length > MaximumExpandedBytes - expandedBytes) throw new InvalidDataException("The expanded project package is too large.");
            if (forArchive) expandedBytes += length;
            // The opened recording descriptor is passed only for the recording's own entry.
            var entry = await PreparedPackage.FileEntry.CaptureAsync(name, path, version, token, name == project.Manifest.RecordingFile ? openedRecording : null).ConfigureAwait(false);
            // The captured hash of the recording must equal the project's receipt whenever a
            // receipt exists.
            if (name == project.Manifest.RecordingFile && project.RecordingReceipt is { } receipt && entry.Fingerprint.Sha256 != receipt.Sha256)
                throw new ProjectPackageSourceChangedException();
            if (replacement is not null)
            {
                // Replacement bytes are used only if the file still has the fingerprint captured
                // during recovery planning.
                if (entry.Fingerprint != (recoveredEdits?.Fingerprint ?? recovery?.StyleSource)) throw new ProjectPackageSourceChangedException();
                entry = entry with { Replacement = replacement };
            }
            media.Add(entry);
        }
        var prepared = new PreparedPackage(project, directory, manifest, matchingManifest, manifestDigest, media, openedRecording, recovery);
        // Sources are checked once more after every file has been fingerprinted, before the
        // package is handed out.
        prepared.RequireCurrentSources();
        return prepared;
    }

    /// <summary>
    /// An immutable snapshot of what was unavailable when recovery was offered. Its constructor is
    /// internal, so only ReviewRecovery creates it.
    /// </summary>
    public sealed class RecoveryReview
    {
        internal RecoveryReview(OpenedProject project, string[] images, string? recording, HashSet<Guid> backgrounds, HashSet<string> attachments) => (Project, Images, Recording, Backgrounds, Attachments) = (project, images, recording, backgrounds, attachments);
        internal OpenedProject Project { get; }
        internal string[] Images { get; }
        internal string? Recording { get; }
        internal HashSet<Guid> Backgrounds { get; }
        internal HashSet<string> Attachments { get; }
        internal void RequireCurrent(OpenedProject project)
        {
            // Passes only if the instance is the same, the unavailable background and attachment
            // sets are unchanged, and no screenshot or evidence path that resolved has since
            // become unavailable.
            if (ReferenceEquals(Project, project) && Backgrounds.SetEquals(UnavailableBackgrounds(project)) &&
                Attachments.SetEquals(UnavailableEditorAttachments(project)) &&
                !project.ScreenshotPaths.Values.Any(path => path is not null && ProjectImporter.IsUnavailableLocalMedia(path)) &&
                !project.EvidencePaths.Values.Any(frames => (frames.BeforePath is not null && ProjectImporter.IsUnavailableLocalMedia(frames.BeforePath)) ||
                    (frames.AfterPath is not null && ProjectImporter.IsUnavailableLocalMedia(frames.AfterPath)) ||
                    (frames.StablePath is not null && ProjectImporter.IsUnavailableLocalMedia(frames.StablePath)))) return;
            throw new ProjectPackageSourceChangedException();
        }
    }
    /// <summary>
    /// The verified recovery decision. StyleSource holds the fingerprint of reply-style.json when
    /// the styles will be re-encoded.
    /// </summary>
    internal sealed record RecoveryPlan(string[] Images, string? Recording, HashSet<Guid> Backgrounds, ProjectFileFingerprint? StyleSource, RecordingEditMedia.RecoveredAttachments? EditorAttachments)
    {
        internal void RequireStillUnavailable()
        {
            // Every image path and every omitted attachment must still be unavailable; if one
            // reappears, recovery no longer fits the project.
            if (Images.Any(path => !ProjectImporter.IsUnavailableLocalMedia(path)) ||
                EditorAttachments?.Unavailable.Any(path => !ProjectImporter.IsUnavailableLocalMedia(path)) == true)
                throw new ProjectPackageSourceChangedException();
            // A recording that is no longer unavailable fails the check when its version cannot be
            // read or when finalization data is found for it.
            if (Recording is { } recording && !ProjectImporter.IsUnavailableLocalMedia(recording) &&
                (ProjectMediaVersion.Read(recording) is null ||
                RecordingFinalization.TryRead(recording, CancellationToken.None) is not null))
                throw new ProjectPackageSourceChangedException();
        }
    }

    /// <summary>A fully verified and materialized package ready for one atomic destination write.</summary>
    public sealed partial class PreparedPackage
    {
        private readonly OpenedProject _project;
        private readonly string _directory;
        private readonly byte[] _manifest;
        /// <summary>
        /// The version of session.json captured at preparation time; when it is set,
        /// RequireCurrentSources checks the file against it.
        /// </summary>
        private readonly ProjectMediaVersion? _manifestOnDisk;
        /// <summary>
        /// A digest of the manifest text that was read, compared again in RequireCurrentSources.
        /// </summary>
        private readonly string? _manifestDigest;
        /// <summary>
        /// The fingerprinted media entries, in the ordinal key order of ReferencedMedia.
        /// </summary>
        private readonly IReadOnlyList<FileEntry> _media;
        private readonly OpenedRecordingFile? _openedRecording;
        private readonly RecoveryPlan? _recovery;
        internal PreparedPackage(OpenedProject project, string directory, byte[] manifest,
            ProjectMediaVersion? manifestOnDisk, string? manifestDigest, IReadOnlyList<FileEntry> media, OpenedRecordingFile? openedRecording, RecoveryPlan? recovery)
        {
            _project = project; _directory = directory; _manifest = manifest;
            _manifestOnDisk = manifestOnDisk; _manifestDigest = manifestDigest; _media = media;
            _openedRecording = openedRecording; _recovery = recovery;
        }
        internal IReadOnlyList<FileEntry> Media => _media;
        internal SessionManifest Manifest => _project.Manifest;
        /// <summary>
        /// True only when a recovery plan exists and lists this path among its unavailable editor
        /// attachments.
        /// </summary>
        internal bool OmitsAttachment(string path) => _recovery?.EditorAttachments?.Unavailable.Contains(path) == true;

        /// <summary>Writes the package to a destination whose current version must match the expected one.</summary>
        public Task WriteAsync(string destinationPath, ProjectMediaVersion? expectedDestination, CancellationToken cancellationToken = default) =>
            WriteCoreAsync(destinationPath, expectedDestination, null, cancellationToken);

        /// <summary>Writes to a destination whose parent and existing container were captured when a target directory was selected.</summary>
        public Task WriteAsync(ProjectPackageDestination destination, CancellationToken cancellationToken = default) =>
            WriteCoreAsync(destination.Path, destination.SelectedVersion, destination, cancellationToken);

        /// <summary>Opens every packaged file, revalidating the recording descriptor without rereading its media in memory.</summary>
        internal static async Task<IDisposable> OpenVerifiedMediaAsync(
            IReadOnlyList<FileEntry> media,
            CancellationToken token)
        {
            // Keep one read descriptor for every media file until the package's central directory has been written.
            var readers = new MediaReaders(media.Count);
            // If any open fails, the streams already opened are disposed before the exception
            // propagates.
            try
            {
                foreach (var file in media)
                {
                    // Each entry opens and verifies its own file; the recording entry reuses its
                    // descriptor.
                    readers.Files.Add(await file.OpenVerifiedAsync(token).ConfigureAwait(false));
                }
                // The caller owns the returned object and must dispose it to release every stream.
                return readers;
            }
            catch
            {
                readers.Dispose();
                throw;
            }
        }

        private sealed class MediaReaders : IDisposable
        {
            public MediaReaders(int count) => Files = new List<FileStream>(count);
            public List<FileStream> Files { get; }
            public void Dispose()
            {
                // Disposes every stream that was opened; the list holds only successful opens.
                foreach (var file in Files) file.Dispose();
            }
        }

        /// <summary>
        /// Opens session.json only at its captured version with a 65,536-byte buffer, and returns
        /// null when no version was captured.
        /// </summary>
        internal FileStream? OpenManifestForPublication()
        {
            var manifest = _manifestOnDisk;
            return manifest is null ? null : ProjectFileFingerprint.OpenRead(
                Path.Combine(_directory, "session.json"),
                manifest.Value,
                FileOptions.None,
                FileShare.Read,
                65_536);
        }

        /// <summary>Rejects source changes after capture and before a destination is replaced.</summary>
        internal void RequireCurrentSources()
        {
            // Checks run in a fixed order: the recovery state, then the recording descriptor, then
            // the manifest, then the referenced media set.
            _recovery?.RequireStillUnavailable();
            // A content change in the recording descriptor is reported as a package source change.
            try { _openedRecording?.RequireCurrent(); }
            catch (ProjectFileContentChangedException) { throw new ProjectPackageSourceChangedException(); }
            if (_manifestOnDisk is { } manifest)
            {
                string projectFile = Path.Combine(_directory, "session.json");
                // The version is read before and after reading the digest text, so a write that
                // lands between the two reads is still caught.
                if (ProjectMediaVersion.Read(projectFile) != manifest ||
                    (_manifestDigest is { } expected && ProjectManifestStore.ComputeManifestDigest(File.ReadAllText(projectFile)) != expected) ||
                    ProjectMediaVersion.Read(projectFile) != manifest)
                    throw new ProjectPackageSourceChangedException();
            }
            SortedDictionary<string, string> referenced;
            // Referencing is recomputed with the same flags used in preparation. A validation
            // failure, such as a file now missing or now a link, counts as a source change.
            try { referenced = ProjectPackageExporter.ReferencedMedia(_project, _directory, _recovery?.StyleSource is not null, _recovery?.EditorAttachments?.Unavailable); }
            catch (InvalidDataException) { throw new ProjectPackageSourceChangedException(); }
            // The recomputed set must have the same size, and every entry must still map its name
            // to the same path at the same version.
            if (referenced.Count != _media.Count || _media.Any(file =>
                    !referenced.TryGetValue(file.Name, out var path) || file.Path != path ||
                    ProjectMediaVersion.Read(path) != file.Fingerprint.Version))
                throw new ProjectPackageSourceChangedException();
        }

        /// <summary>One verified media file.</summary>
        internal sealed record FileEntry(string Name, string Path, ProjectFileFingerprint Fingerprint, OpenedRecordingFile? OpenedRecording)
        {
            /// <summary>
            /// When set, these bytes are written in place of the file's contents; the file is still
            /// opened and verified.
            /// </summary>
            internal byte[]? Replacement { get; init; }
            public static async Task<FileEntry> CaptureAsync(
                string name,
                string path,
                ProjectMediaVersion version,
                CancellationToken token,
                OpenedRecordingFile? openedRecording = null)
            {
                try
                {
                    if (openedRecording is not null)
                    {
                        // The descriptor must refer to this path and be at the version just read.
                        if (!openedRecording.Matches(path) || openedRecording.File.Version != version)
                            throw new ProjectPackageSourceChangedException();
                        // The recording is opened once so that a failure to open shows up at
                        // capture time; the stream is disposed when the method returns.
                        await using var read = await openedRecording.OpenReadAsync(token).ConfigureAwait(false);
                        return new FileEntry(name, path, openedRecording.Fingerprint, openedRecording);
                    }
                    // Other files are fingerprinted from their path at the captured version.
                    var fingerprint = await ProjectFileFingerprint
                        .CaptureAsync(path, version, token)
                        .ConfigureAwait(false);
                    return new FileEntry(name, path, fingerprint, null);
                }
                catch (ProjectFileContentChangedException) { throw new ProjectPackageSourceChangedException(); }
            }

            public Task<FileStream> OpenVerifiedAsync(CancellationToken token)
            {
                token.ThrowIfCancellationRequested();
                // The recording is read through the descriptor that was already opened, not
                // reopened by path.
                if (OpenedRecording is { } opened) return opened.OpenReadAsync(token);
                var read = ProjectFileFingerprint.OpenRead(
                    Path,
                    Fingerprint.Version,
                    FileOptions.SequentialScan | FileOptions.Asynchronous,
                    FileShare.Read,
                    1);
                // The stream is returned only after it has been verified against the captured
                // fingerprint.
                return Fingerprint.VerifyOpenFileAsync(read, token);
            }

            public async Task CopyToAsync(Stream output, byte[] buffer, CancellationToken token)
            {
                if (Replacement is { } bytes)
                {
                    // The original file is opened and verified, and kept open while the
                    // replacement is written, so a changed source still fails the copy.
                    await using var verified = await OpenVerifiedAsync(token).ConfigureAwait(false);
                    await output.WriteAsync(bytes, token).ConfigureAwait(false);
                    return;
                }
                // The copy reports the fingerprint of what it read; any difference from the
                // captured fingerprint aborts the copy.
                if (await ProjectFileFingerprint.CopyAsync(Path, Fingerprint.Version, output, buffer, token)
                    .ConfigureAwait(false) != Fingerprint)
                    throw new ProjectPackageSourceChangedException();
            }
        }
    }

    /// <summary>
    /// Maps package entry names to source paths. The recording, its caption and its edit files sit
    /// at the root, images and evidence in folders, then the style files. Ordinal sorting keeps the
    /// order deterministic.
    /// </summary>
    internal static SortedDictionary<string, string> ReferencedMedia(
        OpenedProject project,
        string projectDirectory,
        bool adjustedStyles = false,
        IReadOnlySet<string>? excludedEditorFiles = null)
    {
        var media = new SortedDictionary<string, string>(StringComparer.Ordinal);
        var recording = project.Manifest.RecordingFile;
        if (recording is not null)
        {
            // The recording is added with no folder, so it must be a MOV or MP4 file.
            AddReferencedFile(media, recording, projectDirectory, null);
            // The caption path is derived from the recording's resolved path.
            var caption = new FileInfo(RecordingCaptions.FilePath(media[recording]));
            // The caption is packaged only when something exists at its path, and at most
            // 16,777,216 bytes are allowed.
            if (OptionalSidecar(caption, 16 * 1024 * 1024)) media.Add(caption.Name, caption.FullName);
            foreach (var file in RecordingEditMedia.FindFiles(media[recording]))
            {
                // Editor files listed as unavailable by the recovery plan are skipped, so they do
                // not have to exist.
                if (excludedEditorFiles is null || !excludedEditorFiles.Contains(file)) { ValidateSourceFile(file); media.Add(Path.GetFileName(file), file); }
            }
        }
        foreach (var step in project.Manifest.Steps)
        {
            var screenshot = step.ScreenshotFile;
            if (screenshot is not null) AddReferencedFile(media, screenshot, projectDirectory, "images");
            var evidence = step.VisualEvidence;
            if (evidence is null) continue;
            foreach (var frame in new[] { evidence.Before, evidence.After, evidence.Stable })
                if (frame is not null) AddReferencedFile(media, frame.FileName, projectDirectory, "evidence");
        }
        // Adjusted styles list reply-style.json plus a background file for each style image still
        // set. Images cleared by recovery are therefore no longer included.
        var styles = adjustedStyles
            ? project.Manifest.Steps.Select(step => project.ScreenshotStyle(step.Id).Image).OfType<Guid>()
                .Select(ScreenshotReplyStyle.BackgroundFileName).Prepend("reply-style.json").Distinct()
            : ProjectScreenshotStyleMedia.ReferencedFiles(project.Manifest, projectDirectory);
        foreach (var name in styles)
        {
            var path = Path.Combine(projectDirectory, name);
            // Every style file must exist, must not be empty and must not be a link.
            ValidateSourceFile(path);
            media.Add(name, path);
        }
        return media;
    }

    private static void AddReferencedFile(IDictionary<string, string> media, string fileName, string projectDirectory, string? folder)
    {
        ValidateBasename(fileName);
        var ext = Path.GetExtension(fileName);
        // Files placed in a folder, that is images and evidence, must be PNG.
        if (folder is not null && !ext.Equals(".png", StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("Project images and evidence must use PNG files.");
        if (folder is null && !ext.Equals(".mov", StringComparison.OrdinalIgnoreCase) &&
            !ext.Equals(".mp4", StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("The recording must use a MOV or MP4 container.");
        var path = folder is null ? Path.Combine(projectDirectory, fileName) : Path.Combine(projectDirectory, folder, fileName);
        ValidateSourceFile(path);
        var key = folder is null ? fileName : folder + "/" + fileName;
        // The same key mapping again to the same path is allowed, such as two steps sharing one
        // screenshot. A key mapping to a different path throws.
        if (media.TryGetValue(key, out var existing) && !string.Equals(existing, path, StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("Conflicting project media path: " + key);
        media[key] = path;
    }

    private static void ValidateDestination(string destination)
    {
        // An existing directory at the destination is rejected outright.
        if (Directory.Exists(destination)) throw new InvalidDataException("The package destination cannot be a directory.");
        var info = new FileInfo(destination);
        // The destination is rejected when it is a link or an existing reparse point.
        if (info.LinkTarget is not null || (info.Exists && info.Attributes.HasFlag(FileAttributes.ReparsePoint))) throw new InvalidDataException("The package destination cannot be a link.");
    }

    private static void ValidateBasename(string fileName)
    {
        if (!IsPortableFileName(fileName)) throw new InvalidDataException("Project media names must be safe relative basenames.");
    }
    /// <summary>
    /// Rejects names that would be invalid or reserved on Windows, even when exporting on another
    /// platform.
    /// </summary>
    internal static bool IsPortableFileName(string name)
    {
        // Blank names, names ending in a space or dot, control characters, and path or wildcard
        // characters all fail.
        if (string.IsNullOrWhiteSpace(name) || name.EndsWith(' ') || name.EndsWith('.') ||
            name.Any(value => char.IsControl(value) || value is '/' or '\\' or ':' or '*' or '?' or '"' or '<' or '>' or '|')) return false;
        // The stem is the text before the first dot with trailing spaces trimmed, so "con .txt"
        // yields "CON" and is rejected.
        var stem = name.Split('.', 2)[0].TrimEnd(' ').ToUpperInvariant();
        // Four-character stems starting with COM or LPT fail when followed by 1 through 9 or a
        // superscript 1, 2 or 3. "COM0" and "COM10" pass.
        return stem is not ("CON" or "PRN" or "AUX" or "NUL" or "CONIN$" or "CONOUT$") && (stem.Length != 4 ||
            stem[3] is not ('1' or '2' or '3' or '4' or '5' or '6' or '7' or '8' or '9' or '\u00b2' or '\u00b3' or '\u00b9') ||
            (!stem.StartsWith("COM", StringComparison.Ordinal) && !stem.StartsWith("LPT", StringComparison.Ordinal)));
    }
    /// <summary>
    /// NFC normalization makes names that differ only in Unicode composition compare as equal.
    /// </summary>
    internal static string PortablePathKey(string path) => path.Normalize(NormalizationForm.FormC);

    internal static void ValidateSourceFile(string path)
    {
        var file = new FileInfo(path);
        // A zero-length file is treated the same as a missing one.
        if (!file.Exists || file.Length == 0) throw new InvalidDataException("A referenced project media file is missing or empty.");
        // The file is rejected when it is a link or reparse point, or when its parent directory is
        // a reparse point.
        if (file.LinkTarget is not null || file.Attributes.HasFlag(FileAttributes.ReparsePoint) || file.Directory?.Attributes.HasFlag(FileAttributes.ReparsePoint) == true)
            throw new InvalidDataException("Referenced project media cannot be a link.");
    }
    internal static bool OptionalSidecar(FileInfo file, int maximumBytes)
    {
        // Returns false only when no file, link or directory exists at the path. A directory found
        // there then fails validation as missing.
        if (!file.Exists && file.LinkTarget is null && !Directory.Exists(file.FullName)) return false;
        ValidateSourceFile(file.FullName);
        // The size cap is checked only after the sidecar passes validation.
        if (file.Length > maximumBytes) throw new InvalidDataException("A recording sidecar is too large.");
        return true;
    }
}
