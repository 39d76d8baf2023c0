using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Nodes;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;

namespace ValteVik.Tests.Project;

public sealed class ProjectLibraryTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("valtevik-library-").FullName;
    private readonly ProjectLibrary _library;

    public ProjectLibraryTests() => _library = new ProjectLibrary(null, Path.Combine(_root, "Sessions"), null);

    public void Dispose() => Directory.Delete(_root, true);

    private static readonly ExampleProjectText Example = new("en-US", "Example guide", "Examples",
    [
        new("Start", "Click Start", "Opens the menu."),
        new("Search", "Type a name", "Finds the app."),
        new("Open", "Click Open", "Opens the app."),
    ]);

    [Fact]
    public async Task SavedProjectIsListedWithItsEdits()
    {
        var project = await _library.InstallExampleAsync(Example);
        var step = project.Manifest.Steps[0];
        var saved = await ProjectManifestStore.SaveProjectStepTextAsync(project,
            new Dictionary<Guid, ProjectStepTextDraft> { [step.Id] = new("Press Start") }, "edited", ["Guides"]);
        Assert.NotNull(saved);
        // A second save against the stale baseline is a conflict.
        Assert.Null(await ProjectManifestStore.SaveProjectTagsAsync(project, ["Other"]));

        var item = Assert.Single((await _library.ListAsync()).Projects);
        Assert.Equal("Press Start", item.StepTitles[0]);
        Assert.Equal(["Guides"], item.Tags);
        Assert.Equal(3, item.CaptureStepCount);

        await _library.RenameAsync(item, "Renamed");
        await _library.SetTagAsync(item, "Pinned", true);
        var renamed = Assert.Single((await _library.ListAsync()).Projects);
        Assert.Equal("Renamed", renamed.Name);
        Assert.Equal(["Guides", "Pinned"], renamed.Tags);
        // The listed item still has the old name, so renaming from it again is refused.
        await Assert.ThrowsAsync<ProjectLibraryNameChangedException>(() => _library.RenameAsync(item, "Again"));

        var reopened = await _library.OpenItemAsync(renamed);
        Assert.Equal(IntelligenceSource.Author, Intelligence(reopened.Manifest.Steps[0]));
        var copy = await _library.DuplicateAsync(renamed, await _library.ReadItemAsync(renamed), name => name + " copy");
        Assert.Equal(3, copy.ScreenshotPaths.Count);
        var result = await _library.DeleteAsync([renamed]);
        Assert.Equal(1, result.DeletedCount);
        Assert.Equal("Renamed copy", Assert.Single((await _library.ListAsync()).Projects).Name);
    }

    private static IntelligenceSource? Intelligence(CaptureStep step) => step.Intelligence?.Source;

    [Fact]
    public async Task MissingRecordingIsListedForRecoveryReview()
    {
        var project = await _library.InstallExampleAsync(Example);
        var manifest = Path.Combine(project.ProjectDirectory, "session.json");
        await ProjectManifestStore.WriteAsync(manifest, project.Manifest with { RecordingFile = "video.mp4", IsFinished = false }, default);
        var item = Assert.Single((await _library.ListAsync()).Projects);
        Assert.True(item.RequiresRecoveryReview && item.RecoveryProofReadMayBeUnsaved);
        await File.WriteAllBytesAsync(Path.Combine(project.ProjectDirectory, "video.mp4"), [1]);
        Assert.False(Assert.Single((await _library.ListAsync()).Projects).RequiresRecoveryReview);
    }

    [Fact]
    public async Task GuideWithoutScreenshotListsWithNoThumbnailAndIsNoScreenshot()
    {
        var project = await _library.InstallExampleAsync(Example);
        await ProjectManifestStore.WriteAsync(Path.Combine(project.ProjectDirectory, "session.json"), project.Manifest with
        {
            Steps = project.Manifest.Steps.Select(step => step with { ScreenshotFile = null }).ToList()
        }, default);
        var snapshot = await _library.ListAsync();
        Assert.Null(Assert.Single(snapshot.Projects).ThumbnailPath);
        Assert.Empty(ScreenshotLibraryQuery.Replies(snapshot.Projects));
    }

    [Fact]
    public async Task RerecordedGuideWithoutVideoIsAppliedUnderTheOriginalName()
    {
        var original = await _library.InstallExampleAsync(Example);
        var listed = Assert.Single((await _library.ListAsync()).Projects);
        var recorded = await _library.DuplicateAsync(listed, await _library.ReadItemAsync(listed), _ => "Recording");
        await ProjectManifestStore.WriteAsync(Path.Combine(recorded.ProjectDirectory, "session.json"),
            recorded.Manifest with { RecordingFile = "recording.mp4", IsFinished = true }, default);
        var candidate = Assert.Single((await _library.ListAsync()).Projects, item => item.Id != original.Manifest.Id);

        // The calls TutorialUpdateDialog makes when OK is chosen.
        var revision = await _library.ReadItemAsync(candidate);
        var (_, media) = await TutorialComparisonRenderer.ReviewAsync(original, revision);
        await media.RequireCurrentAsync(default);
        var recovery = await Task.Run(() => ProjectPackageExporter.ReviewRecovery(revision));
        var copy = await _library.DuplicateAsync(candidate, revision, _ => original.Manifest.Name, recovery);

        Assert.True(File.Exists(Path.Combine(copy.ProjectDirectory, "session.json")));
        Assert.Equal((original.Manifest.Name, null, 3), (copy.Manifest.Name, copy.Manifest.RecordingFile, copy.Manifest.Steps.Count));
    }

    [Fact]
    public async Task CapturesListUnderTheSidebarScopesAndOldModeNamesReadAndWriteOneName()
    {
        var guide = await _library.InstallExampleAsync(Example);
        var listed = Assert.Single((await _library.ListAsync()).Projects);
        var video = await _library.DuplicateAsync(listed, await _library.ReadItemAsync(listed), _ => "Video");
        var browser = await _library.DuplicateAsync(listed, await _library.ReadItemAsync(listed), _ => "Browser");
        // The modes the recorder and the browser capture write; the video is saved under older names.
        await ProjectManifestStore.WriteAsync(Path.Combine(guide.ProjectDirectory, "session.json"), guide.Manifest with { Mode = CaptureMode.Steps }, default);
        await ProjectManifestStore.WriteAsync(Path.Combine(browser.ProjectDirectory, "session.json"),
            browser.Manifest with { Mode = CaptureMode.Browser, Target = CaptureTarget.Browser }, default);
        var old = JsonNode.Parse(JsonSerializer.Serialize(video.Manifest, ManifestJson.Options))!;
        (old["mode"], old["target"]) = ("screenRecording", "activeWindow");
        await File.WriteAllTextAsync(Path.Combine(video.ProjectDirectory, "session.json"), old.ToJsonString());

        // The scopes MainWindow.Library offers for step guides, screen recordings and browser captures.
        var projects = (await _library.ListAsync()).Projects;
        Assert.Equal(guide.Manifest.Name, Assert.Single(ProjectLibraryQuery.Filter(projects, mode: CaptureMode.ActionDriven)).Name);
        var recording = Assert.Single(ProjectLibraryQuery.Filter(projects, mode: CaptureMode.Screen));
        Assert.Equal("Browser", Assert.Single(ProjectLibraryQuery.Filter(projects, mode: CaptureMode.BrowserExtension)).Name);

        Assert.NotNull(await ProjectManifestStore.SaveProjectTagsAsync(await _library.ReadItemAsync(recording), ["Saved"]));
        var saved = JsonNode.Parse(await File.ReadAllTextAsync(recording.ManifestPath))!;
        Assert.Equal(("Video", "video", "window"), (recording.Name, (string?)saved["mode"], (string?)saved["target"]));
    }

    [Fact]
    public async Task ExportedPackageImportsWithTheSameSteps()
    {
        var project = await _library.InstallExampleAsync(Example);
        var package = Path.Combine(_root, "guide.valtevik");
        await new ProjectPackageExporter().ExportAsync(project, package);

        var imported = await new ProjectImporter(Path.Combine(_root, "Imported")).OpenAsync(package);
        Assert.True(imported.WasImported);
        Assert.Equal(project.Manifest.Steps.Select(step => (step.Id, step.Title)), imported.Manifest.Steps.Select(step => (step.Id, step.Title)));
        Assert.All(imported.ScreenshotPaths.Values, path => Assert.True(File.Exists(path)));
        // The same package again gets a fresh id rather than overwriting the first import.
        var again = await new ProjectImporter(Path.Combine(_root, "Imported")).OpenAsync(package);
        Assert.NotEqual(imported.Manifest.Id, again.Manifest.Id);
    }

    [Fact]
    public async Task DamagedOrUnsafePackagesAreRefused()
    {
        var project = await _library.InstallExampleAsync(Example);
        var package = Path.Combine(_root, "guide.valtevik");
        await new ProjectPackageExporter().ExportAsync(project, package);
        var importer = new ProjectImporter(Path.Combine(_root, "Imported"));

        // Flip a byte inside the stored (uncompressed) PNG data of the last entry.
        var bytes = await File.ReadAllBytesAsync(package);
        var damaged = Path.Combine(_root, "damaged.valtevik");
        var offset = bytes.AsSpan().LastIndexOf("IEND"u8) - 20;
        bytes[offset] ^= 0xFF;
        await File.WriteAllBytesAsync(damaged, bytes);
        // A checksum failure reaches the caller as itself, so the app can name the damaged file.
        await Assert.ThrowsAsync<ProjectPackageChecksumException>(() => importer.OpenAsync(damaged));

        var unsafePackage = Path.Combine(_root, "unsafe.valtevik");
        using (var zip = ZipFile.Open(unsafePackage, ZipArchiveMode.Create))
        {
            zip.CreateEntry("session.json");
            zip.CreateEntry("images/../../escape.png");
        }
        var error = await Assert.ThrowsAsync<ProjectPackageUnreadableException>(() => importer.OpenAsync(unsafePackage));
        Assert.IsType<InvalidDataException>(error.InnerException);
        Assert.False(Directory.Exists(Path.Combine(_root, "Imported")) &&
            Directory.EnumerateFileSystemEntries(Path.Combine(_root, "Imported")).Any());
    }

    [Fact]
    public async Task AnnotationEditsSaveAndUndo()
    {
        var project = await _library.InstallExampleAsync(Example);
        var step = project.Manifest.Steps[1];
        var arrow = StepAnnotation.CreateDefault(AnnotationKind.Arrow, new LogicalRect(0, 0, 1440, 900), "");
        var screenshot = project.ScreenshotPaths[step.Id];
        var fingerprint = await ProjectFileFingerprint.CaptureAsync(screenshot, ProjectMediaVersion.Read(screenshot)!.Value);

        var added = await ProjectManifestStore.AddProjectAnnotationsAsync(project, step, [arrow], fingerprint);
        Assert.NotNull(added);
        var current = project with { Manifest = added.Saved };
        var moved = arrow with { End = new LogicalPoint(10, 10) };
        // An update made from a stale original is refused.
        Assert.Null(await ProjectManifestStore.UpdateProjectCanvasAnnotationAsync(current, step, moved, moved));
        var updated = await ProjectManifestStore.UpdateProjectCanvasAnnotationAsync(current, added.Saved.Steps[1], arrow, moved,
            default, fingerprint);
        Assert.Equal(moved, Assert.Single(updated!.Saved.Steps[1].Annotations));

        // Undo saves the manifest from before the edit.
        current = current with { Manifest = updated.Saved };
        var undone = await ProjectManifestStore.SaveAsync(current, added.Previous);
        Assert.Empty(undone.Steps[1].Annotations);
        Assert.Empty((await _library.OpenPathAsync(Path.Combine(project.ProjectDirectory, "session.json"))).Manifest.Steps[1].Annotations);

        // A changed screenshot makes the stored fingerprint stale.
        await File.AppendAllTextAsync(screenshot, "x");
        Assert.Null(await ProjectManifestStore.AddProjectAnnotationsAsync(current with { Manifest = undone }, step, [arrow], fingerprint));
    }

    [Fact]
    public async Task ScreenshotReplyIsSavedAppendedAndEdited()
    {
        var replies = new ProjectLibrary(null, Path.Combine(_root, "Screenshots"), null);
        var region = new LogicalRect(10, 20, 40, 30);
        var saved = await replies.SaveScreenshotReplyAsync(Png(40, 30), region, "Reply", "en-US", DateTimeOffset.UtcNow);
        // A screenshot that does not match its region is refused.
        await Assert.ThrowsAsync<InvalidDataException>(() => replies.SaveScreenshotReplyAsync(Png(40, 31), region, "Bad", "en-US", DateTimeOffset.UtcNow));

        // Opening the just-saved reply also hands back its library entry, as the editor needs it.
        var (item, reply) = await replies.OpenSavedScreenshotReplyAsync(saved);
        Assert.Equal(saved.Id, reply.Manifest.Id);
        Assert.True(ProjectLibraryQuery.IsSameProject(Assert.Single((await replies.ListAsync()).Projects), item));
        var opened = await replies.AppendScreenshotReplyAsync(item, Png(40, 30), region, DateTimeOffset.UtcNow);
        var second = opened.Manifest.Steps[1].Id;
        var moved = await replies.MoveScreenshotReplyStepAsync(item, second, true);
        Assert.Equal(second, moved.Manifest.Steps[0].Id);
        var captions = await replies.SaveScreenshotReplyCaptionsAsync(item,
            new Dictionary<Guid, ScreenshotReplyCaptionDraft> { [second] = new("", "Look here") });
        Assert.Equal("Look here", Assert.Single(captions.WrittenSteps!).Caption);
        // A draft made against other saved text is a conflict.
        await Assert.ThrowsAsync<ScreenshotReplyCaptionConflictException>(() => replies.SaveScreenshotReplyCaptionsAsync(item,
            new Dictionary<Guid, ScreenshotReplyCaptionDraft> { [second] = new("", "Again") }));
        var removed = await replies.RemoveScreenshotReplyStepAsync(item, second);
        Assert.Equal(saved.Id, removed.Manifest.Id);
        await Assert.ThrowsAsync<ProjectPackageSourceChangedException>(() =>
            replies.RemoveScreenshotReplyStepAsync(item, removed.Manifest.Steps[0].Id));

        // Given a Recycle Bin mover, the trash hands it the reply's folder instead of moving it to .Trash.
        string? recycled = null;
        replies.RecycleBin = directory => Task.FromResult(recycled = directory);
        await replies.MoveToTrashAsync(Assert.Single((await replies.ListAsync()).Projects));
        Assert.Equal(Path.GetDirectoryName(item.ManifestPath), recycled);
        Assert.False(Directory.Exists(Path.Combine(replies.Root, ".Trash")));
    }

    internal static byte[] Png(int width, int height)
    {
        static byte[] Chunk(string type, byte[] data)
        {
            var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            var crc = System.IO.Hashing.Crc32.HashToUInt32(body);
            return [.. BigEndian((uint)data.Length), .. body, .. BigEndian(crc)];
        }
        static byte[] BigEndian(uint value) => [(byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value];
        using var pixels = new MemoryStream();
        using (var zlib = new ZLibStream(pixels, CompressionLevel.Fastest, true))
            for (var row = 0; row < height; row++) zlib.Write(new byte[1 + width * 3]);
        return [.. new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 },
            .. Chunk("IHDR", [.. BigEndian((uint)width), .. BigEndian((uint)height), 8, 2, 0, 0, 0]),
            .. Chunk("IDAT", pixels.ToArray()), .. Chunk("IEND", [])];
    }

    [Fact]
    public void AnnotationLayersMoveAndRejectDuplicates()
    {
        var bounds = new LogicalRect(0, 0, 100, 100);
        var first = StepAnnotation.CreateDefault(AnnotationKind.Rectangle, bounds, "");
        var second = StepAnnotation.CreateDefault(AnnotationKind.Arrow, bounds, "");
        var step = ProjectAnnotations.Add(ProjectAnnotations.Add(ProjectScreenshotCapture.CreateStep(Guid.NewGuid(), "a.png",
            bounds, DateTimeOffset.UtcNow, "Shot"), first), second);
        Assert.Same(step, ProjectAnnotations.MoveLayerToFront(step, second.Id));
        Assert.Equal([second.Id, first.Id], ProjectAnnotations.MoveLayer(step, second.Id, -5).Annotations.Select(mark => mark.Id));
        Assert.Throws<InvalidDataException>(() => ProjectAnnotations.Add(step, first));
        Assert.Throws<InvalidDataException>(() => ProjectAnnotations.Update(step, first with { LineWidth = 0 }));
    }
}
