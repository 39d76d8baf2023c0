using ValteVik.Contracts;
using ValteVik.Windows.Project;

namespace ValteVik.Tests.Project;

// The screenshot reply window's tool strip: a drawn mark and a crop drag are saved on the step
// (ArtworkReleased), and the crop tool's menu (FinishCropEdit) saves the step without its crop.
public sealed class ScreenshotReplyToolsTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("valtevik-reply-tools-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public async Task MarkAndCropAreSavedAndTheCropResetKeepsTheMarks()
    {
        var replies = new ProjectLibrary(null, _root, null);
        var saved = await replies.SaveScreenshotReplyAsync(ProjectLibraryTests.Png(40, 30), new LogicalRect(10, 20, 40, 30),
            "Reply", "en-US", DateTimeOffset.UtcNow);
        var (item, reply) = await replies.OpenSavedScreenshotReplyAsync(saved);
        var step = reply.Manifest.Steps[0];
        // A Blur drag makes a mark; one too small makes none.
        StepAnnotation? Blur(LogicalPoint end) => AnnotationCanvasEditing.CreateFromGesture(
            AnnotationKind.Redaction, new(12, 22), end, step.DisplayFrame, step.DisplayFrame);
        Assert.Null(Blur(new(15, 25)));
        var mark = Blur(new(30, 40))!;
        step = Assert.Single((await replies.SaveScreenshotReplyArtworkWithHistoryAsync(item, step, step.CustomCrop, [mark])).WrittenSteps!);

        var crop = ProjectFraming.CropFromDrag(new(10, 20), new(40, 48), step.DisplayFrame);
        Assert.NotNull(crop);
        step = Assert.Single((await replies.SaveScreenshotReplyArtworkWithHistoryAsync(item, step, crop, step.Annotations)).WrittenSteps!);
        Assert.Equal(crop, step.CustomCrop);

        var reset = Assert.Single((await replies.SaveScreenshotReplyArtworkWithHistoryAsync(item, step, null, step.Annotations)).WrittenSteps!);
        Assert.Null(reset.CustomCrop);
        Assert.Equal(mark.Id, Assert.Single(reset.Annotations).Id);
    }
}
