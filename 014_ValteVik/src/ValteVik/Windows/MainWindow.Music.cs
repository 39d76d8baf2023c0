/*
 * Sets up the music inspector: localized labels, one fade option per fade value, and click
 * handlers that route to the music edit, split, clip and import methods. CanEditVideoMusic gathers
 * the conditions music edits need, and VideoMusicTrackTop places the music track on the timeline.
 * Selection state is cleared separately through ResetVideoMusicSelection.
 */
using ValteVik.Windows.Project;
using ValteVik.Contracts;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;
using Windows.Media.Core;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;
using Microsoft.UI;
using SkiaSharp;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Controls;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// The music track sits 62 units lower when camera scenes are present, so it stays below the
    /// camera scene track.
    /// </summary>
    private double VideoMusicTrackTop =>
        CameraSceneTrackTop + (CurrentCameraScenes() is null ? 0 : 62);

    private bool HasVideoMusicTrack => _videoTrimState?.Music is not null;

    /// <summary>
    /// Editing requires a project video with the Music tab and project panel visible, no save, exit
    /// or license dialog in progress, no tutorial or unreadable music in the state, and a positive
    /// duration.
    /// </summary>
    private bool CanEditVideoMusic => !_windowClosed && !_savingVideoEdit
        && !_applicationExitInProgress && !_licenseDialogOpen && ShowingProjectVideo
        && ProjectPanel.Visibility == Visibility.Visible
        && _videoInspector == VideoInspector.Music
        && _videoTrimState is { } state
        && !state.HasBrowserTutorial && !state.HasUnreadableMusic
        && OriginalVideoDuration() > 0;

    private void InitializeVideoMusic()
    {
        SetAccessibleLabel(VideoInspectorMusicButton, "VideoMusicHeading");
        ToolTipService.SetPlacement(VideoInspectorMusicButton, PlacementMode.Right);
        VideoMusicHeading.Text = LicenseText("VideoMusicHeading");
        VideoMusicUnlock.Content = LicenseText("VideoInspectorUnlock");
        VideoMusicImport.Content = LicenseText("VideoMusicImportAction");
        InitializeVideoMusicCatalog();
        VideoMusicVolume.Header = LicenseText("VideoMusicVolumeLabel");
        VideoMusicSetVolume.Content = LicenseText("VideoCanvasApply");
        VideoMusicStart.Header = LicenseText("VideoMusicStartTime");
        VideoMusicEnd.Header = LicenseText("VideoMusicEndTime");
        VideoMusicFade.Header = LicenseText("VideoMusicFadeLabel");
        // Each fade value gets an item whose Tag holds the value, so the selection can be read
        // back without parsing text.
        foreach (var fade in Enum.GetValues<RecordingAudioFade>())
            VideoMusicFade.Items.Add(new ComboBoxItem
            {
                Content = MusicFadeText(fade), Tag = fade
            });
        VideoMusicApplyClip.Content = LicenseText("VideoMusicApplyClip");
        VideoMusicSplit.Content = LicenseText("VideoMusicSplitClip");
        VideoMusicRemoveClip.Content = LicenseText("VideoFocusRemove");
        VideoMusicRemoveTrack.Content = LicenseText("VideoMusicRemove");
        VideoMusicUnlock.Click += async (_, _) => await RequireVideoEditingAccessAsync();
        VideoMusicImport.Click += async (_, _) => await ImportVideoMusicAsync(null);
        VideoMusicRetryPreview.Content = LicenseText("VideoMediaRetryPreview");
        VideoMusicRetryPreview.Click += (_, _) => RetryVideoMusicPreview();
        // After the cancel request, the refresh disables the cancel control straight away.
        VideoMusicCancelImport.Click += (_, _) =>
        {
            _videoMusicImport?.Cancel();
            UpdateVideoMusicInspector();
        };
        // The slider is in percent and the stored volume is a fraction; 80 becomes 0.8.
        VideoMusicSetVolume.Click += async (_, _) => await EditVideoMusicAsync(
            music => music with { Volume = VideoMusicVolume.Value / 100 });
        VideoMusicApplyClip.Click += async (_, _) => await ApplyVideoMusicClipAsync();
        VideoMusicSplit.Click += async (_, _) => await SplitVideoMusicAsync();
        VideoMusicRemoveClip.Click += async (_, _) =>
            await RemoveSelectedVideoMusicClipAsync();
        // Returning null from the edit removes the whole music track.
        VideoMusicRemoveTrack.Click += async (_, _) => await EditVideoMusicAsync(_ => null);
    }

    private void VideoInspectorMusic_Click(
        object sender, RoutedEventArgs args)
    {
        // A stored music asset whose third element is 0 is cleared together with the clip preview
        // revision before the tab switches.
        if (_videoMusicAsset is (_, _, 0))
        {
            _videoMusicAsset = null;
            _clipPreviewRevision = null;
        }
        SetVideoInspector(VideoInspector.Music);
        EnsureCutPreview();
    }

    /// <summary>
    /// The key appends the enum member name, giving one resource per fade value.
    /// </summary>
    private string MusicFadeText(RecordingAudioFade fade) =>
        LicenseText("VideoMusicFade" + fade);

    private void ResetVideoMusicSelection()
    {
        _selectedVideoMusicClip = null;
        _displayedVideoMusic = null;
        VideoMusicFeedback.Visibility = Visibility.Collapsed;
    }
}
