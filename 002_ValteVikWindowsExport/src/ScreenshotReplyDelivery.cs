/*
 * Builds a snapshot of one screenshot reply, checks that it still matches what the user saw, and
 * then rechecks that snapshot before each delivery step. Preparation fingerprints the manifest,
 * the reply style file, each selected screenshot and each background into one map from path to
 * fingerprint. It then reopens the project and compares it with the expected one. The resulting
 * object keeps that map, and rendering, sharing, clipboard publication and saving recheck it
 * around their work. Artwork is read only through the verified opener, and any mismatch surfaces
 * as ScreenshotReplyDeliveryChangedException.
 */
using System.IO;
using ValteVik.Windows.Project;
using SkiaSharp;
using System.Text.Json;

namespace ValteVik.Windows.Export;

/// <summary>
/// One confirmed screenshot selection and the artwork the user approved.
/// Rendering, clipboard publication and file saving must all deliver this
/// bundle instead of replaying their callback passes independently.
/// </summary>
public sealed class ScreenshotReplyDelivery
{
    /// <summary>
    /// Fingerprints recorded during preparation, keyed by file path; a null value records that the
    /// file had no readable version then, so it must still be absent at each later check.
    /// </summary>
    private readonly Dictionary<string, ProjectFileFingerprint?> _sources;
    /// <summary>
    /// True when prepared for a single tutorial step, which routes rendering and saving to the
    /// step-specific exporter calls.
    /// </summary>
    private readonly bool _tutorialStep;

    private ScreenshotReplyDelivery(OpenedProject project,
                                    Guid? target,
                                    int screenshotCount,
                                    Dictionary<string, ProjectFileFingerprint?> sources,
                                    bool tutorialStep)
    {
        Project = project;
        Target = target;
        ScreenshotCount = screenshotCount;
        _sources = sources;
        _tutorialStep = tutorialStep;
    }

    public OpenedProject Project { get; }
    public Guid? Target { get; }
    public int ScreenshotCount { get; }

    /// <summary>
    /// Fingerprints the item's manifest path and reopens the project through the library's
    /// screenshot reply loader; viewed and viewedBackground, when given, pin the fingerprint the
    /// user saw for one step's screenshot or background.
    /// </summary>
    public static Task<ScreenshotReplyDelivery> PrepareAsync(ProjectLibrary library,
                                                             ProjectLibraryItem item,
                                                             OpenedProject expected,
                                                             Guid? target,
                                                             CancellationToken token = default,
                                                             ScreenshotReplyPreviewSource? preview = null,
                                                             (Guid Id, ProjectFileFingerprint Fingerprint)? viewed = null,
                                                             (Guid Id, ProjectFileFingerprint Fingerprint)? viewedBackground = null) =>
        PrepareAsync(expected, target, item.ManifestPath,
                     () => library.OpenScreenshotReplyAsync(item, token),
                     preview, viewed, viewedBackground, false, token);

    /// <summary>
    /// The step id becomes the target, so only that step is selected and checked, and the manifest
    /// fingerprinted is session.json in the project directory.
    /// </summary>
    public static Task<ScreenshotReplyDelivery> PrepareTutorialStepAsync(ProjectLibrary library,
                                                                         OpenedProject expected,
                                                                         Guid stepId,
                                                                         ProjectFileFingerprint viewed,
                                                                         CancellationToken token = default,
                                                                         (Guid Id, ProjectFileFingerprint Fingerprint)?
                                                                             viewedBackground = null)
    {
        var manifestPath = Path.Combine(expected.ProjectDirectory, "session.json");
        return PrepareAsync(expected, stepId, manifestPath,
                            () => library.OpenPathAsync(manifestPath, token), null,
                            viewed is null ? null : (stepId, viewed), viewedBackground, true, token);
    }

    private static async Task<ScreenshotReplyDelivery> PrepareAsync(OpenedProject expected,
                                                                    Guid? target,
                                                                    string manifestPath,
                                                                    Func<Task<OpenedProject>> reopen,
                                                                    ScreenshotReplyPreviewSource? preview,
                                                                    (Guid Id, ProjectFileFingerprint Fingerprint)? viewed,
                                                                    (Guid Id, ProjectFileFingerprint Fingerprint)? viewedBackground,
                                                                    bool tutorialStep,
                                                                    CancellationToken token)
    {
        // A preview of a different step than the target cannot confirm this selection; with no
        // target, which means all steps, any preview step passes this check.
        if (preview is not null && target is Guid previewTarget && preview.StepId != previewTarget)
            throw new ScreenshotReplyDeliveryChangedException();
        // The preview's confirmed fingerprint is what the matching screenshot's fresh fingerprint
        // must equal in the loop below.
        var confirmedPreview = preview is null ? null
                             : await preview.ConfirmContentsAsync(token).ConfigureAwait(false);
        var files = new Dictionary<string, ProjectFileFingerprint?>();

        // Fingerprints a path at most once per preparation and caches the result, including null
        // for a file with no readable version, so a path reached again returns the same value.
        async Task<ProjectFileFingerprint?> file(string path)
        {
            if (files.TryGetValue(path, out var existing))
                return existing;
            try
            {
                var version = ProjectMediaVersion.Read(path);
                return files[path] = version is null
                    ? null
                    : await ProjectFileFingerprint.CaptureAsync(path, version.Value, token).ConfigureAwait(false);
            }
            catch (ProjectFileContentChangedException)
            {
                throw new ScreenshotReplyDeliveryChangedException();
            }
        }

        // The manifest and style file are fingerprinted before the project is reopened, so an edit
        // made after capture no longer matches the recorded fingerprint and fails the final
        // confirmation; a missing manifest fails at once.
        if (await file(manifestPath).ConfigureAwait(false) is null)
            throw new ScreenshotReplyDeliveryChangedException();
        // The style file may be absent; its null entry then requires it to stay absent at every
        // later check.
        await file(Path.Combine(expected.ProjectDirectory,
                                "reply-style.json")).ConfigureAwait(false);
        var project = await reopen().ConfigureAwait(false);
        preview?.RequireCurrent(project);
        var shots = SelectSteps(project, target);
        // The reopened project must still have steps and match the expected one in id, creation
        // time, name, step list and each step's style; otherwise the user's confirmation no longer
        // describes what would be delivered.
        if (shots.Length == 0
            || project.Manifest.Id != expected.Manifest.Id
            || project.Manifest.CreatedAt != expected.Manifest.CreatedAt
            || project.Manifest.Name != expected.Manifest.Name
            || !ProjectLibrary.ScreenshotReplyStepsMatch(SelectSteps(expected, target), shots)
            || shots.Any(step => project.ScreenshotStyle(step.Id) != expected.ScreenshotStyle(step.Id)))
        {
            throw new ScreenshotReplyDeliveryChangedException();
        }

        // Each selected step needs a screenshot path whose file has a readable version, and that
        // fingerprint must equal whatever the caller pinned for the step.
        foreach (var shot in shots)
        {
            if (!project.ScreenshotPaths.TryGetValue(shot.Id, out var path)
                || await file(path).ConfigureAwait(false) is not { } source)
            {
                throw new ScreenshotReplyDeliveryChangedException();
            }
            if (preview is not null && shot.Id == preview.StepId && source != confirmedPreview)
                throw preview.Changed();
            if (viewed is { } screenshot && shot.Id == screenshot.Id && source != screenshot.Fingerprint)
                throw new ScreenshotReplyDeliveryChangedException();
            if (project.ScreenshotStyle(shot.Id).Image is not { } background)
                continue;
            var backgroundPath = Path.Combine(project.ProjectDirectory,
                                              ScreenshotReplyStyle.BackgroundFileName(background));
            // A background must exist; it is compared with viewedBackground only when that pin
            // names this step, so a pin for step A leaves step B's background merely required to
            // exist.
            if (await file(backgroundPath).ConfigureAwait(false)
                    is { } selectedBackground
                && (viewedBackground is not { } selectedBackgroundFile
                    || shot.Id != selectedBackgroundFile.Id
                    || selectedBackground == selectedBackgroundFile.Fingerprint))
            {
                continue;
            }
            throw new ScreenshotReplyDeliveryChangedException();
        }

        // The preview is checked again because the awaits above give it time to change.
        preview?.RequireCurrent(project);
        var selected = new ScreenshotReplyDelivery(project, target, shots.Length, files, tutorialStep);
        // A full content recheck of every recorded file catches any change since capture,
        // including one made before the project was reopened.
        selected.RequireConfirmedSources();
        return selected;
    }

    /// <summary>
    /// A null selection returns every step in manifest order; otherwise only steps with that id,
    /// possibly none.
    /// </summary>
    internal static CaptureStep[] SelectSteps(OpenedProject opened, Guid? selected) =>
        opened.Manifest.Steps.Where(step => selected is not { } id || step.Id == id).ToArray();

    /// Rejects source edits between rendering and publication.
    public void RequireCurrentSources() => RequireSources(false);

    /// <summary>
    /// Besides comparing versions like RequireCurrentSources, this recaptures each file that
    /// existed and compares whole fingerprints, which costs more.
    /// </summary>
    public void RequireConfirmedSources() => RequireSources(true);

    /// <summary>
    /// Returns without publishing if the operation is no longer current, checking before and after
    /// the content recheck because that await can take long.
    /// </summary>
    public async Task PublishClipboardAsync(Func<bool> isCurrent,
                                            Func<ExportEntitlement> entitlement,
                                            Action publish,
                                            CancellationToken token = default)
    {
        if (!isCurrent())
            return;
        // The content recheck runs on a worker thread; the cheaper version check then runs on the
        // calling thread just before publish.
        await Task.Run(RequireConfirmedSources, token);
        token.ThrowIfCancellationRequested();
        if (!isCurrent())
            return;
        RequireCurrentSources();
        ScreenshotReplyExporter.RequireCurrentAccess(ScreenshotCount, entitlement, ScreenshotReplyFormat.Png);
        publish();
    }

    /// <summary>
    /// Returns false when the license confirmation yields nothing; otherwise it rechecks source
    /// contents, then requires the operation to still be current and the freshly read entitlement
    /// to allow pro screenshot features.
    /// </summary>
    public async Task<bool> AuthorizeAsync(Func<Func<ExportEntitlement, bool>,
                                                  Task<bool>> confirmInLicenseCenter,
                                          Func<bool> isCurrent,
                                          Func<ExportEntitlement> entitlement,
                                          CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        var confirmation = await ExportAuthorization.RequestAsync(
            confirmInLicenseCenter,
            isCurrent,
            entitlement,
            ExportEntitlementPolicy.AllowsScreenshotProFeatures);
        if (confirmation is null)
            return false;
        await Task.Run(RequireConfirmedSources, token);
        token.ThrowIfCancellationRequested();
        return isCurrent() && ExportEntitlementPolicy.AllowsScreenshotProFeatures(entitlement());
    }

    /// <summary>
    /// Throws at the first recorded path whose version differs. Example: the style file was absent
    /// at preparation, so its entry is null, but it was created since; its version is now non-null,
    /// so the check throws.
    /// </summary>
    private void RequireSources(bool verifyContents)
    {
        try
        {
            foreach (var (path, expected) in _sources)
            {
                var current = ProjectMediaVersion.Read(path);
                // Grouped as a version mismatch, or else verifyContents with an existing recorded
                // file whose fingerprint differs.
                if (current != expected?.Version || verifyContents
                    && expected is not null
                    && ProjectFileFingerprint.Capture(path, expected.Version) != expected)
                {
                    throw new ScreenshotReplyDeliveryChangedException();
                }
            }
        }
        catch (ProjectFileContentChangedException)
        {
            throw new ScreenshotReplyDeliveryChangedException();
        }
    }

    /// <summary>
    /// Only paths that existed when fingerprinted can be opened, and each opens through its
    /// recorded fingerprint so content changes surface as the delivery exception.
    /// </summary>
    internal async Task<FileStream> OpenConfirmedArtworkAsync(string path, CancellationToken token)
    {
        if (!_sources.TryGetValue(path, out var expected) || expected is null)
            throw new ScreenshotReplyDeliveryChangedException();
        try
        {
            return await expected.OpenVerifiedAsync(path, token).ConfigureAwait(false);
        }
        catch (ProjectFileContentChangedException)
        {
            throw new ScreenshotReplyDeliveryChangedException();
        }
    }

    /// <summary>
    /// Sources are confirmed before and after drawing, and access is rechecked at the end, so a PNG
    /// is returned only if nothing changed while it was rendered.
    /// </summary>
    public async Task<byte[]> RenderPngAsync(Func<ExportEntitlement> entitlement,
                                             CancellationToken token = default)
    {
        RequireConfirmedSources();
        // Tutorial preparation with a target uses the single-step renderer; otherwise the general
        // renderer handles the target or, when null, all steps.
        var png = _tutorialStep && Target is { } stepId
            ? await ScreenshotReplyExporter.RenderStepScreenshotPngAsync(
                Project, stepId, entitlement, token, OpenConfirmedArtworkAsync).ConfigureAwait(false)
            : await ScreenshotReplyExporter.RenderPngAsync(Project, Target, entitlement, token,
                                                         OpenConfirmedArtworkAsync).ConfigureAwait(false);
        RequireConfirmedSources();
        ScreenshotReplyExporter.RequireCurrentAccess(ScreenshotCount, entitlement, ScreenshotReplyFormat.Png);
        return png;
    }

    /// <summary>
    /// The exporter receives both check delegates and the verified opener so it can recheck sources
    /// at its own stages.
    /// </summary>
    public Task<ScreenshotReplyShareAttachment> PrepareShareAsync(Func<ExportEntitlement> entitlement,
                                                                  CancellationToken token = default)
    {
        RequireConfirmedSources();
        return ScreenshotReplyExporter.PrepareShareAsync(Project, Target, entitlement, token,
                                                         RequireCurrentSources, RequireConfirmedSources,
                                                         OpenConfirmedArtworkAsync);
    }

    /// <summary>
    /// expectedDestination is the CaptureDestination result the caller observed; null means nothing
    /// existed at the path.
    /// </summary>
    public Task SaveAsync(string destination,
                          ProjectFileFingerprint? expectedDestination,
                          ScreenshotReplyFormat format,
                          Func<ExportEntitlement> entitlement,
                          CancellationToken token = default,
                          Func<SKBitmap, string, CancellationToken, Task>? writeTiff = null,
                          Action? validatePublication = null)
    {
        // Runs once now and again before publication, where the caller's extra check follows it.
        void validate()
        {
            RequireConfirmedSources();
            if (CaptureDestination(destination) != expectedDestination)
                throw new ScreenshotReplyDestinationChangedException();
        }
        validate();
        void validateBeforePublication()
        {
            validate();
            validatePublication?.Invoke();
        }
        return _tutorialStep && Target is { } stepId
            ? ScreenshotReplyExporter.SaveStepScreenshotAsync(
                Project, stepId, destination, format, entitlement, token, writeTiff,
                validateBeforePublication, OpenConfirmedArtworkAsync)
            : ScreenshotReplyExporter.SaveAsync(
                Project, Target, destination, format, entitlement, token, writeTiff,
                validateBeforePublication, OpenConfirmedArtworkAsync);
    }

    /// <summary>
    /// Returns the fingerprint of a file with a readable version, null when nothing is at the path,
    /// and throws when something else exists there. Example: an empty folder has no version and
    /// Directory.Exists is true, so it throws.
    /// </summary>
    public static ProjectFileFingerprint? CaptureDestination(string path)
    {
        try
        {
            return ProjectMediaVersion.Read(path) is { } version
                ? ProjectFileFingerprint.Capture(path, version)
                : Directory.Exists(path) || File.Exists(path)
                    || new FileInfo(path).LinkTarget is not null
                    ? throw new ScreenshotReplyDestinationChangedException()
                    : null;
        }
        catch (ProjectFileContentChangedException)
        {
            throw new ScreenshotReplyDestinationChangedException();
        }
    }
}
