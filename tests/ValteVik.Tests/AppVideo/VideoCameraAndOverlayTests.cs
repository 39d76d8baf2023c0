using SkiaSharp;
using ValteVik.Windows;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;

namespace ValteVik.Tests.AppVideo;

/// <summary>The camera layouts the inspector cards and scene menu offer, the layout examples, and the overlay badges.</summary>
public sealed class VideoCameraAndOverlayTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("valtevik-camera-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public async Task EachOfferedCameraLayoutSavesAndReopens()
    {
        var recording = Path.Combine(_root, "take.mp4");
        await File.WriteAllBytesAsync(recording, new byte[64]);
        Func<bool> canEdit = () => ExportEntitlementPolicy.AllowsVideoEditing(ExportEntitlement.Pro);
        // As BuildCameraCards and CameraSceneMenu walk the layouts.
        var offered = Enum.GetValues<RecordingCameraLayout>().Distinct().ToArray();
        Assert.Equal([RecordingCameraLayout.ScreenOnly, RecordingCameraLayout.FullscreenCamera, RecordingCameraLayout.SplitScreen,
            RecordingCameraLayout.CameraOverlay, RecordingCameraLayout.CameraCutout], offered);
        var state = RecordingTrimStore.Load(recording);
        foreach (var layout in offered.Reverse())
        {
            // SetCameraLayoutAsync: the scene's new layout, saved through SaveVideoEditAsync.
            var scenes = state.CameraScenes ?? RecordingCameraScenes.Original(30);
            var updated = state with { CameraScenes = scenes.SetLayout(scenes.Items[0].Id, layout) };
            await RecordingTrimStore.SaveStateAsync(recording, 30, state, updated, canEdit);
            state = RecordingTrimStore.Load(recording);
            Assert.Equal(layout, Assert.Single(state.CameraScenes.Items).Layout);
        }
    }

    [Fact]
    public void SplitScreenExampleDrawsBothHalves()
    {
        using var bitmap = new SKBitmap(RecordingCameraExample.Width, RecordingCameraExample.Height);
        using (var canvas = new SKCanvas(bitmap))
            RecordingCameraExample.Draw(canvas, bitmap.Width, bitmap.Height, RecordingCameraLayout.SplitScreen, 0);
        // The background shows only in the gap between the screen and the studio.
        var background = bitmap.GetPixel(RecordingCameraExample.Width / 2, RecordingCameraExample.Height / 2);
        Assert.NotEqual(background, bitmap.GetPixel(RecordingCameraExample.Width / 4, RecordingCameraExample.Height / 2));
        Assert.NotEqual(background, bitmap.GetPixel(RecordingCameraExample.Width * 3 / 4, RecordingCameraExample.Height / 2));
    }

    [Fact]
    public void KeystrokeBadgeIsPreviewedWhereItExports()
    {
        // UpdateVideoOverlay places the keystroke badge's left edge at the layout's anchor.
        var exported = VideoCaptionRenderer.RenderKeystroke("Ctrl+S", 1920, 1080, null, false)!;
        var preview = VideoCaptionRenderer.Layout(1920, 1080, true, false);
        Assert.Equal(exported.X, preview.AnchorX, 3);
        Assert.Equal(1080 - exported.Y - exported.Height, preview.Bottom, 3);
    }
}
