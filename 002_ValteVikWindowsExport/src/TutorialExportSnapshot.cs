using System.Text.Json;
using ValteVik.Contracts;
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Export;

/// <summary>Captures one exact tutorial revision and rejects deliveries after its source files change.</summary>
public sealed class TutorialExportSnapshot
{
    readonly ExportProject _project;
    readonly string _manifestPath;
    readonly ProjectFileFingerprint _manifest;
    readonly IReadOnlyDictionary<string, ProjectFileFingerprint> _images;
    readonly string _stylePath;
    readonly ProjectFileFingerprint? _styles;
    readonly IReadOnlyDictionary<Guid, ProjectFileFingerprint> _wallpapers;

    TutorialExportSnapshot(
        ExportProject project,
        string manifestPath,
        ProjectFileFingerprint manifest,
        IReadOnlyDictionary<string, ProjectFileFingerprint> images,
        string stylePath,
        ProjectFileFingerprint? styles,
        IReadOnlyDictionary<Guid, ProjectFileFingerprint> wallpapers)
    {
        _project = project;
        _manifestPath = manifestPath;
        _manifest = manifest;
        _images = images;
        _stylePath = stylePath;
        _styles = styles;
        _wallpapers = wallpapers;
    }

    /// <summary>Freezes the exact tutorial sources that will later be opened for publication.</summary>
    public static async Task<TutorialExportSnapshot> CaptureAsync(
        string manifestPath,
        ExportProject project,
        CancellationToken token = default)
    {
        // Paths are made absolute so the ordinal path keys used later match exactly.
        manifestPath = Path.GetFullPath(manifestPath);
        var manifest = await FingerprintAsync(manifestPath, token).ConfigureAwait(false)
            ?? throw new TutorialExportSourceChangedException();
        SessionManifest liveManifest;
        try
        {
            await using var stream = await manifest.OpenVerifiedAsync(manifestPath, token).ConfigureAwait(false);
            using var reader = new StreamReader(stream);
            liveManifest = ManifestJson.Read(await reader.ReadToEndAsync(token).ConfigureAwait(false));
        }
        catch (ProjectFileContentChangedException)
        {
            throw new TutorialExportSourceChangedException();
        }
        // Comparing the serialized permitted blocks under both manifests catches any change to the
        // steps that would actually be exported, not just to the header fields.
        if (liveManifest.Id != project.Manifest.Id
            || liveManifest.Name != project.Manifest.Name
            || liveManifest.CreatedAt != project.Manifest.CreatedAt
            || liveManifest.SourceLanguage != project.Manifest.SourceLanguage
            || liveManifest.Mode != project.Manifest.Mode
            || !JsonSerializer.SerializeToUtf8Bytes(Blocks(project), ManifestJson.Options).AsSpan()
                .SequenceEqual(JsonSerializer.SerializeToUtf8Bytes(
                    Blocks(project with { Manifest = liveManifest }), ManifestJson.Options)))
            throw new TutorialExportSourceChangedException();
        var manifestDirectory = Path.GetDirectoryName(manifestPath)!;
        var stylePath = Path.Combine(manifestDirectory, "reply-style.json");
        var capturedProject = project with { Manifest = liveManifest };
        var styleSteps = Blocks(capturedProject).Where(step => project.ScreenshotPaths.ContainsKey(step.Id)).ToArray();
        // The shared style file is tracked only when at least one exported step has a screenshot.
        // Otherwise it stays null and is never listed as a source.
        var styles = styleSteps.Length == 0 ? null : await FingerprintAsync(stylePath, token).ConfigureAwait(false);
        var storedStyles = await ScreenshotReplyStyle.TryReadProjectStylesAsync(
            manifestDirectory,
            styleSteps.Select(step => step.Id),
            token).ConfigureAwait(false);
        var storedReplyStyles = styleSteps.ToDictionary(
            step => step.Id,
            step => storedStyles.GetValueOrDefault(step.Id) ?? ScreenshotReplyStyle.Default);
        var memoryStyles = project.ScreenshotStyles;
        // A null in-memory style map skips this check. Otherwise every stored style must equal its
        // in-memory one, with a missing entry on either side counting as the default.
        if (memoryStyles is not null && storedReplyStyles.Any(style =>
            style.Value != (memoryStyles.GetValueOrDefault(style.Key) ?? ScreenshotReplyStyle.Default)))
            throw new TutorialExportSourceChangedException();
        var wallpapers = new Dictionary<Guid, ProjectFileFingerprint>();
        // Distinct keeps Add from throwing when several steps share one wallpaper.
        foreach (var id in storedReplyStyles.Values.Select(style => style.Image).OfType<Guid>().Distinct())
        {
            var fingerprint = await FingerprintAsync(Path.Combine(
                manifestDirectory,
                ScreenshotReplyStyle.BackgroundFileName(id)), token).ConfigureAwait(false);
            wallpapers.Add(id, fingerprint);
        }
        // Caller-owned collections and logo bytes are copied so later edits to the live project
        // cannot alter what this snapshot publishes. Styles come from disk, not memory.
        var frozen = project with
        {
            Manifest = liveManifest,
            ScreenshotPaths = new Dictionary<Guid, string>(project.ScreenshotPaths),
            ScreenshotStyles = storedReplyStyles,
            ScreenshotStyleDirectory = manifestDirectory,
            StepIds = project.StepIds is null ? null : project.StepIds.ToHashSet(),
            Options = project.Options is null ? null : project.Options with
            {
                LogoPng = project.Options.LogoPng is null ? null : [.. project.Options.LogoPng]
            }
        };
        var images = new Dictionary<string, ProjectFileFingerprint>(StringComparer.Ordinal);
        // A screenshot shared by several steps is fingerprinted once. Without Distinct, Add would
        // throw on the duplicate path.
        foreach (var imagePath in styleSteps.Select(step => frozen.ScreenshotPaths[step.Id]).Distinct(StringComparer.Ordinal))
        {
            var fingerprint = await FingerprintAsync(imagePath, token).ConfigureAwait(false);
            images.Add(imagePath, fingerprint);
        }
        var snapshot = new TutorialExportSnapshot(
            frozen,
            manifestPath,
            manifest,
            images,
            stylePath,
            styles,
            wallpapers);
        // Only versions are checked here, since contents were just fingerprinted.
        RequireCurrentSources(snapshot.SourceFiles(frozen), verifyContents: false);
        return snapshot;
    }

    /// <summary>Builds the shared delivery whose media opener is bound to the captured bytes and versions.</summary>
    public ExportProject ForDelivery() => Guard(_project);

    /// <summary>Publishes the captured tutorial to the destination in its chosen format.</summary>
    public Task SaveAsync(TutorialExportDestination destination, CancellationToken token = default)
    {
        var project = Guard(_project) with { LocalDestination = destination };
        token.ThrowIfCancellationRequested();
        project.RequireCurrentEntitlement();
        project.RequireOutputCurrent();
        return destination.Format switch
        {
            ProjectExportFormat.Pdf => PdfProjectExporter.WriteAsync(project, destination.Path, token),
            ProjectExportFormat.Html => HtmlProjectExporter.WriteAsync(project, destination.Path, token),
            ProjectExportFormat.Markdown => MarkdownProjectExporter.WriteAsync(project, destination.Path, token),
            _ => throw new ArgumentOutOfRangeException(nameof(destination))
        };
    }

    ExportProject Guard(ExportProject project)
    {
        var sources = SourceFiles(project).ToArray();
        var confirmed = sources.ToDictionary(source => source.Path, source => source.Expected, StringComparer.Ordinal);
        return project with
        {
            OpenConfirmedArtwork = async (path, token) =>
            {
                // Only paths frozen at capture may be opened.
                if (!confirmed.TryGetValue(path, out var expected)) throw new TutorialExportSourceChangedException();
                try
                {
                    if (expected is not null) return await expected.OpenVerifiedAsync(path, token).ConfigureAwait(false);
                    // A null fingerprint means the file had no version at capture, so it must
                    // still have none. Once one appears, the export is rejected instead of showing
                    // unverified artwork.
                    return ProjectMediaVersion.Read(path) is null ? null : throw new TutorialExportSourceChangedException();
                }
                catch (ProjectFileContentChangedException)
                {
                    throw new TutorialExportSourceChangedException();
                }
            },
            OpenPublicationSourcesAsync = async token =>
            {
                var files = new PublicationSources();
                try
                {
                    // Every verified reader is opened before versions are rechecked, so the
                    // returned streams match files that are still at their captured versions.
                    foreach (var (path, expected) in sources)
                    {
                        token.ThrowIfCancellationRequested();
                        if (expected is null) continue;
                        files.Readers.Add(await expected.OpenVerifiedAsync(path, token).ConfigureAwait(false));
                    }
                    RequireCurrentSources(sources, verifyContents: false);
                    return files;
                }
                catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
                {
                    files.Dispose();
                    throw new TutorialExportSourceChangedException();
                }
                catch
                {
                    files.Dispose();
                    throw;
                }
            },
            ValidateOutput = () => RequireCurrentSources(sources, verifyContents: true),
            ValidateTransfer = () => RequireCurrentSources(sources, verifyContents: false)
        };
    }

    /// <summary>
    /// The style path is yielded once per screenshot step. Deduplication keeps the ToDictionary in
    /// Guard from throwing on repeated keys.
    /// </summary>
    IEnumerable<(string Path, ProjectFileFingerprint? Expected)> SourceFiles(ExportProject project)
        => EnumerateSourceFiles(project).DistinctBy(source => source.Path, StringComparer.Ordinal);

    IEnumerable<(string Path, ProjectFileFingerprint? Expected)> EnumerateSourceFiles(ExportProject project)
    {
        yield return (_manifestPath, _manifest);
        foreach (var step in Blocks(project))
        {
            // Steps without a captured screenshot contribute nothing, so neither their style nor
            // their wallpaper is tracked.
            if (!project.ScreenshotPaths.TryGetValue(step.Id, out var path)
                || !_images.TryGetValue(path, out var image))
                continue;
            yield return (_stylePath, _styles);
            yield return (path, image);
            if (project.ScreenshotStyles?.GetValueOrDefault(step.Id)?.Image is { } wallpaperId
                && _wallpapers.TryGetValue(wallpaperId, out var wallpaper))
                yield return (Path.Combine(
                    project.ScreenshotStyleDirectory,
                    ScreenshotReplyStyle.BackgroundFileName(wallpaperId)), wallpaper);
        }
    }

    /// <summary>
    /// Returns null when the file has no readable version, which records it as absent.
    /// </summary>
    static async Task<ProjectFileFingerprint?> FingerprintAsync(string path, CancellationToken token)
    {
        try
        {
            return ProjectMediaVersion.Read(path) is { } version
                ? await ProjectFileFingerprint.CaptureAsync(path, version, token).ConfigureAwait(false)
                : null;
        }
        catch (ProjectFileContentChangedException)
        {
            throw new TutorialExportSourceChangedException();
        }
    }

    static void RequireCurrentSources(
        IEnumerable<(string Path, ProjectFileFingerprint? Expected)> sources,
        bool verifyContents)
    {
        try
        {
            foreach (var (path, expected) in sources)
            {
                var current = ProjectMediaVersion.Read(path);
                // Parsed as "version differs OR (verifyContents AND content differs)". A source
                // with no fingerprint passes only while it still has no version.
                if (current != expected?.Version || verifyContents
                    && expected is not null && ProjectFileFingerprint.Capture(path, expected.Version) != expected)
                    throw new TutorialExportSourceChangedException();
            }
        }
        catch (ProjectFileContentChangedException)
        {
            throw new TutorialExportSourceChangedException();
        }
    }

    static IEnumerable<CaptureStep> Blocks(ExportProject project)
    {
        // Only steps the entitlement permits are exported, narrowed further to StepIds when that
        // set is present.
        var permitted = ExportEntitlementPolicy.PermittedBlocks(project.Entitlement, project.Manifest.Steps);
        return project.StepIds is { } ids ? permitted.Where(step => ids.Contains(step.Id)) : permitted;
    }

    sealed class PublicationSources : IDisposable
    {
        public List<FileStream> Readers { get; } = [];
        public void Dispose() { foreach (var stream in Readers) stream.Dispose(); }
    }
}
