using SkiaSharp;
using ValteVik.Windows;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;

namespace ValteVik.Tests.AppVideo;

/// <summary>The camera layouts the inspector cards and scene menu offer, and the layout examples.</summary>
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
}
