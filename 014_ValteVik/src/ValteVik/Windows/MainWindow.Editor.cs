/*
 * Draws the video timeline's clip overlays and handles the context-menu and delete actions on
 * video clips. DrawVideoClipMarkers rebuilds the marker canvas from the visible clips, the current
 * selection and any engaged lane move, and positions the resize handles for the selected clip.
 * Right-clicking finds a clip from the pointer's time and height, then builds a menu whose split
 * and delete items follow the toolbar buttons' enabled state. Deleting asks the clip list for an
 * updated list, saves the edited state, and only after a successful save clears the selection and
 * redraws the timeline.
 */
using Microsoft.UI;
using Microsoft.UI.Content;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Windows.Foundation;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    // Every clip after the start gets a thin cut line. The selected clip gets
    // an outline, and while it is being moved to another lane a dashed outline
    // marks the destination.
    private void DrawVideoClipMarkers()
    {
        // Markers are rebuilt from scratch on every call, so cut lines and outlines from an
        // earlier layout never linger.
        VideoTimelineClipMarkers.Children.Clear();

        // A zero or negative duration, or no visible clip list, leaves the canvas empty and hides
        // the resize handles.
        if (_videoTimelineViewport.Duration <= 0 || VisibleSourceClips() is not { } clips)
        {
            VideoClipResizeOverlay.Visibility = Visibility.Collapsed;
            return;
        }
        bool overlayVisible = false;
        foreach (var clip in clips.Items)
        {
            double itemTop = VideoTrackTop(clip.Lane, clip.Id);
            double left = _videoTimelineViewport.XAt(clip.Start);
            double right = _videoTimelineViewport.XAt(clip.End);
            if (clip.Start > 0)
            {
                var boundary = new Microsoft.UI.Xaml.Shapes.Rectangle { Width = 1 };
                boundary.Fill = _clipCut;
                AddClipMarker(boundary, left, itemTop);
            }
            if (clip.Id == _selectedVideoClipId)
            {
                // Math.Max keeps a zero-length clip visible as a 1-pixel outline; for example,
                // left 120 and right 120 still give a width of 1.
                var selected = new Microsoft.UI.Xaml.Shapes.Rectangle { Width = Math.Max(1, right - left) };
                selected.Stroke = App.AccentTextBrush; selected.StrokeThickness = 2;
                AddClipMarker(selected, left, itemTop);
                // While this clip is being dragged to another lane, a dashed copy is drawn at the
                // destination lane's top. The continue then skips the handles, so the resize
                // overlay stays hidden during the move.
                if (_videoTrackMove is { Engaged: true })
                {
                    if (_videoTrackMove.Clip.Id == clip.Id)
                    {
                        var source = new Microsoft.UI.Xaml.Shapes.Rectangle { Width = Math.Max(1, right - left) };
                        source.Stroke = App.AccentTextBrush; source.StrokeThickness = 1.5;
                        source.StrokeDashArray = [4, 3];
                        AddClipMarker(source, left, VideoTrackTop(_videoTrackMove.Destination));
                        continue;
                    }
                }
                // The handles count as shown only when the selected clip has a positive width;
                // right equal to left leaves the flag false, and the overlay is collapsed after
                // the loop.
                overlayVisible = right > left;
                PositionVideoClipHandles(left, right, itemTop);
                // The overlay's accessible name uses a one-based lane number, so lane 0 is
                // announced as 1, together with the formatted start and end.
                AutomationProperties.SetName(VideoClipResizeOverlay, LicenseText(
                    "VideoClipTrackItem", clip.Lane + 1,
                    FormatTrimBoundary(clip.Start), FormatTrimBoundary(clip.End)));
            }
        }
        if (!overlayVisible)
            VideoClipResizeOverlay.Visibility = Visibility.Collapsed;
    }

    private void AddClipMarker(Microsoft.UI.Xaml.Shapes.Rectangle marker, double left, double top)
    {
        // Every marker gets this fixed height and is placed by Canvas coordinates; callers set
        // only the width and the stroke or fill.
        marker.Height = 56;
        Canvas.SetLeft(marker, left);
        Canvas.SetTop(marker, top);
        VideoTimelineClipMarkers.Children.Add(marker);
    }

    // Right-clicking a video clip offers split, move to the other lane, and
    // delete, so moving a clip never depends on dragging it across.
    private void VideoTimelineContent_RightTapped(object sender, RightTappedRoutedEventArgs args)
    {
        Point point = args.GetPosition(VideoTimelineContent);
        // Because && binds tighter than ||, each track band blocks the menu only when that track
        // exists. Clicks that arrive during a resize or a lane move are also ignored.
        if (_videoClipResize is not null || _videoTrackMove is not null
            || point.Y >= CameraSceneTrackTop && CurrentCameraScenes() is not null
            || HasVideoMusicTrack && point.Y >= VideoMusicTrackTop)
            return;
        double time = _videoTimelineViewport.TimeAt(point.X);
        if (SelectVideoClipAt(time, point.Y) is not { } clip)
            return;

        var flyout = new MenuFlyout();
        var split = new MenuFlyoutItem { Text = LicenseText("VideoClipSplit") };
        split.IsEnabled = VideoTimelineSplitButton.IsEnabled;
        split.Click += async (_, _) => await SplitSelectedVideoClipAsync();
        var delete = new MenuFlyoutItem { Text = LicenseText("VideoClipDelete") };
        delete.IsEnabled = VideoTimelineDeleteButton.IsEnabled;
        delete.Click += async (_, _) => await DeleteSelectedVideoClipAsync();
        var move = new MenuFlyoutItem { Text = LicenseText("VideoClipMoveTrack") };
        // Move has no toolbar counterpart, so it checks its own conditions and is disabled while
        // an edit is saving, a recording preview load is pending, or a trim drag is active.
        move.IsEnabled = !_savingVideoEdit && _recordingPreviewLoad is null && _videoTrimDrag is null;
        // 1 - Lane toggles between the two lanes: lane 0 moves to 1, and lane 1 moves to 0.
        move.Click += async (_, _) => await MoveVideoClipAsync(clip.Id, 1 - clip.Lane);
        flyout.Items.Add(split);
        flyout.Items.Add(move);
        flyout.Items.Add(delete);
        flyout.ShowAt(VideoTimelineContent, point);
        // Marking the event handled keeps the tap from reaching handlers further up the element
        // tree.
        args.Handled = true;
    }

    private async void VideoTimelineDeleteButton_Click(object sender, RoutedEventArgs args)
        => await DeleteTimelineSelectionAsync();

    // The timeline's single delete command removes whatever is selected there,
    // preferring a placement over a music clip over a caption, then the video clip.
    private Task DeleteTimelineSelectionAsync()
        => HasVideoPlacementSelection ? RemoveSelectedVideoPlacementAsync()
            : HasVideoMusicSelection ? RemoveSelectedVideoMusicClipAsync()
            : HasCaptionSelection ? DeleteSelectedManualCaptionAsync()
            : DeleteSelectedVideoClipAsync();

    // Delete removes only the selected clip; an edit the clip list rejects is
    // reported before anything is saved.
    private async Task DeleteSelectedVideoClipAsync()
    {
        // Re-checking the button's enabled state here means that a call arriving while the button
        // is disabled, or during a lane move, does nothing.
        if (_windowClosed || !ShowingProjectVideo || ProjectPanel.Visibility != Visibility.Visible
            || !VideoTimelineDeleteButton.IsEnabled || _videoTrackMove is not null)
            return;
        if (_selectedVideoClipId is not { } selected)
            return;
        var project = _openedProject;
        if (project?.RecordingPath is null || _videoTrimState is not { } state || state.Clips is not { } clips)
            return;
        if (!await RequireVideoEditingAccessAsync()) return;
        double original = OriginalVideoDuration();
        // Delete receives the original duration, the trim, the camera scenes, the camera track end
        // (0 without camera info) and the placements. It returns null when it rejects the edit.
        var updated = clips.Delete(selected, original, state.Trim, state.CameraScenes, _playbackCameraInfo?.TrackEnd ?? 0,
            state.Placements);
        if (updated is null)
        {
            StatusText.Text = LicenseText("VideoClipDeleteInvalid");
            return;
        }
        // The state record is copied with only Clips replaced; if the save fails, the selection
        // and the timeline are left as they were.
        if (!await SaveVideoEditAsync(project, state with { Clips = updated },
                "VideoClipDeleteFailed"))
            return;
        _selectedVideoClipId = null;
        UpdateVideoTimeline();
        EnsureCutPreview();
    }

    /// <summary>
    /// Splitting goes through the timeline-wide selection handler rather than straight to the video
    /// clip.
    /// </summary>
    private async void VideoTimelineSplitButton_Click(object sender, RoutedEventArgs args)
        => await SplitTimelineSelectionAsync();
}
