using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using ValteVik.Windows.Project;
using Windows.Storage;
using Windows.Storage.FileProperties;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Pending step text is saved before a canvas change; a failed save stops the change. This
    /// version has no find and replace to cancel.
    /// </summary>
    private async Task<bool> ConfirmDiscardUnsavedChangesAsync(bool cancelFindReplace) =>
        !HasPendingDocumentText || _openedProject is { } project && await SavePendingProjectEditsAsync(project);

    /// <summary>
    /// Sizes the canvas from the playing video, or from the recording file while nothing plays.
    /// </summary>
    private async Task<TutorialVideoCanvasSizing> LoadTutorialVideoCanvasSizingAsync()
    {
        var canvas = _videoTrimState?.Canvas ?? default;
        uint width = _playbackSession?.NaturalVideoWidth ?? 0, height = _playbackSession?.NaturalVideoHeight ?? 0;
        if ((width == 0 || height == 0) && _openedProject?.RecordingPath is { } path)
        {
            try
            {
                var file = await StorageFile.GetFileFromPathAsync(path);
                var video = await file.Properties.GetVideoPropertiesAsync();
                (width, height) = (video.Width, video.Height);
            }
            catch (Exception error) when (IsVideoEditError(error)) { }
        }
        return TutorialVideoCanvasSizing.For(canvas, width, height);
    }

}
