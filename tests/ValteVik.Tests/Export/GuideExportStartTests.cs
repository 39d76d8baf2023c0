using System.Text.Json;
using SkiaSharp;
using ValteVik.Contracts;
using ValteVik.Tests.Intelligence;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;

namespace ValteVik.Tests.Export;

/// <summary>The library calls behind the guide preview and the package save of a guide whose media is missing.</summary>
public sealed class GuideExportStartTests : IDisposable
{
    readonly string _root = Directory.CreateTempSubdirectory("valtevik-guide-").FullName;
    readonly ProjectLibrary _library;

    public GuideExportStartTests() => _library = new ProjectLibrary(null, Path.Combine(_root, "Sessions"), null);

    public void Dispose() => Directory.Delete(_root, true);

    static readonly ExampleProjectText Example = new("en-US", "Example guide", "Examples",
    [
        new("Start", "Click Start", "Opens the menu."),
        new("Search", "Type a name", "Finds the app."),
        new("Open", "Click Open", "Opens the app."),
    ]);

    [Fact]
    public async Task RecoveredGuidePackageLeavesOutTheMissingScreenshot()
    {
        var installed = await _library.InstallExampleAsync(Example);
        // The manifest still names the second step's screenshot, but the file is gone.
        File.Delete(installed.ScreenshotPaths[installed.Manifest.Steps[1].Id]);
        var item = Assert.Single((await _library.ListAsync()).Projects);
        var project = await _library.ReadItemAsync(item);

        // The review must be a RecoveryReview, because that is what the recovered save below
        // accepts.
        var review = Assert.IsType<ProjectPackageExporter.RecoveryReview>(ProjectPackageExporter.ReviewRecovery(project));
        // Without the recovery the package save ends in "LibraryPackageFailed".
        await Assert.ThrowsAsync<InvalidDataException>(() => new ProjectPackageExporter().PrepareAsync(project));
        var prepared = await new ProjectPackageExporter().PrepareRecoveredGuideAsync(project, review);
        var package = Path.Combine(_root, "guide-recovered.valtevik");
        await prepared.WriteAsync(await ProjectPackageDestination.CaptureAsync(package));

        var imported = await new ProjectImporter(Path.Combine(_root, "Imported")).OpenAsync(package);
        // All three steps survive. Only the step whose screenshot was missing loses its file
        // reference, so two images come back.
        Assert.Equal(3, imported.Manifest.Steps.Count);
        Assert.Null(imported.Manifest.Steps[1].ScreenshotFile);
        Assert.Equal(2, imported.ScreenshotPaths.Count);
    }

    [Fact]
    public async Task PreviewRendersTheGuideForAFreePlan()
    {
        var project = await _library.InstallExampleAsync(Example);
        var preview = await TutorialPreviewDocument.CaptureAsync(Path.Combine(project.ProjectDirectory, "session.json"),
            new ExportProject(project.Manifest, project.ScreenshotPaths, new ProjectExportOptions(), ExportEntitlement.Free));
        using var pdf = new MemoryStream();
        // Three steps render as four pages, with the last step on the fourth page.
        var pages = await preview.RenderAsync(pdf, watermark: false);
        Assert.Equal(4, pages.Count);
        Assert.Contains("Click Open", pages[3]);
    }

    [Fact]
    public async Task ScreenshotReplyGoogleDocAndNotionNeedProAndHoldTheShot()
    {
        // The images folder is created first, and its parent becomes the project folder.
        var directory = Directory.CreateDirectory(Path.Combine(_root, "Replies", "reply", "images")).Parent!.FullName;
        var manifest = Sessions.Manifest(Sessions.Step(ActionKind.Screenshot, "Settings", 0) with { ScreenshotFile = "step-1.png" })
            with { Mode = CaptureMode.Screenshot };
        using (var bitmap = new SKBitmap(64, 48))
            File.WriteAllBytes(Path.Combine(directory, "images", "step-1.png"), bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
        File.WriteAllText(Path.Combine(directory, "session.json"), JsonSerializer.Serialize(manifest, ManifestJson.Options));
        var library = new ProjectLibrary(null, Path.Combine(_root, "Replies"), null);
        var reply = await library.OpenScreenshotReplyAsync(Assert.Single((await library.ListAsync()).Projects));

        // The entitlement is read through the delegate. Free must make both the Notion and the
        // document export throw.
        await Assert.ThrowsAsync<ExportEntitlementChangedException>(() => ScreenshotReplyExporter.PrepareNotionAsync(reply, () => ExportEntitlement.Free));
        await Assert.ThrowsAsync<ExportEntitlementChangedException>(() => ScreenshotReplyDocumentExporter.PrepareAsync(reply, () => ExportEntitlement.Free, "Step {0}"));
        Assert.NotNull(await ScreenshotReplyExporter.PrepareNotionAsync(reply, () => ExportEntitlement.Pro));
        using var document = await ScreenshotReplyDocumentExporter.PrepareAsync(reply, () => ExportEntitlement.Pro, "Step {0}");
        Assert.EndsWith(".docx", document.FileName);
        Assert.True(document.Length > 0);
    }
}
