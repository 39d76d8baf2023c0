using ValteVik.Windows.Export;
using ValteVik.Windows.Project;

namespace ValteVik.Tests.AppVideo;

/// <summary>Library calls the video editor's joined handlers make: package from the editor, preview zoom, original captions.</summary>
public sealed class VideoEditorJoinsTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("valtevik-editor-joins-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public async Task PackageFromTheEditorCarriesTheRecordingItOpened()
    {
        var library = new ProjectLibrary(null, Path.Combine(_root, "Sessions"), null);
        var installed = await library.InstallExampleAsync(new ExampleProjectText("en-US", "Example", "Examples",
            [new("Start", "Click Start", "Opens."), new("Search", "Type", "Finds."), new("Open", "Click Open", "Opens.")]));
        await ProjectManifestStore.WriteAsync(Path.Combine(installed.ProjectDirectory, "session.json"),
            installed.Manifest with { RecordingFile = "video.mp4", IsFinished = true, RecordingDuration = 5 }, default);
        var recordingPath = Path.Combine(installed.ProjectDirectory, "video.mp4");
        // Four known bytes, so the imported recording can be compared byte for byte.
        await File.WriteAllBytesAsync(recordingPath, [1, 2, 3, 4]);
        // Reads the project back through the listing, as the editor opens it.
        var project = await library.ReadItemAsync(Assert.Single((await library.ListAsync()).Projects));
        // As SaveProjectPackageAsync does from the open editor: its opened recording and accepted edits.
        var recording = await OpenedRecordingFile.OpenAsync(recordingPath, null);
        var prepared = await new ProjectPackageExporter().PrepareFromEditorAsync(
            project, recording, RecordingTrimStore.Load(recordingPath), null);
        var package = Path.Combine(_root, "guide.valtevik");
        await prepared.WriteAsync(package, null);
        var imported = await new ProjectImporter(Path.Combine(_root, "Imported")).OpenAsync(package);
        Assert.Equal([1, 2, 3, 4], await File.ReadAllBytesAsync(imported.RecordingPath!));

        // The editor's recording no longer matches the file: nothing is packaged from it.
        await File.WriteAllBytesAsync(recordingPath, [9, 9, 9, 9, 9]);
        // The bytes changed after the recording was opened, so preparing the package throws.
        await Assert.ThrowsAsync<RecordingExportSourceChangedException>(() => new ProjectPackageExporter().PrepareFromEditorAsync(
            project, recording, RecordingTrimStore.Load(recordingPath), null));
    }

    [Fact]
    public void PreviewZoomScalesTheCanvasAndFullScreenFits()
    {
        // UpdateVideoCanvasLayout → UpdateVideoPreviewViewport: a 1000×600 viewer, a 1920×1080 canvas.
        var fitted = RecordingPreviewViewport.Create(1000, 600, 1920, 1080, 1)!.Value;
        var zoomed = RecordingPreviewViewport.Create(1000, 600, 1920, 1080, 2)!.Value;
        // Zoom 2 doubles the canvas width, and the content becomes wider than the viewer.
        Assert.Equal(fitted.Canvas.Width * 2, zoomed.Canvas.Width, 3);
        Assert.True(zoomed.ContentWidth > zoomed.Width);
        // Full screen ignores the zoom and fits the canvas. 1920×1080 scaled to a width of 1000 is
        // 562.5 high, which fits in 600, so the content is 1000 wide.
        Assert.Equal(1000, RecordingPreviewViewport.Create(1000, 600, 1920, 1080, 2, fullScreen: true)!.Value.ContentWidth, 3);
    }

    [Fact]
    public async Task OriginalCaptionsThatVanishedWriteNothing()
    {
        // ExportOriginalCaptionsAsync checked the cues before; a false answer here becomes
        // RecordingExportSourceChangedException in OriginalCaptionExport.ExportAsync.
        var recording = Path.Combine(_root, "take.mp4");
        File.WriteAllBytes(recording, new byte[64]);
        // The captions file holds an empty list: there are no cues, so the save reports false and
        // creates no output.
        File.WriteAllText(RecordingCaptions.FilePath(recording), "[]");
        var output = Path.Combine(_root, "take.srt");
        Assert.False(await OriginalCaptionExporter.SaveAsync(recording, output, null));
        Assert.False(File.Exists(output));
    }
}
