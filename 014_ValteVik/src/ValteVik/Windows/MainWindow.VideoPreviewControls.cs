/*
 * Wires up the inline video preview's transport and zoom controls and keeps them in step with
 * playback, window width and the zoom scale. The zoom scale is held between 0.5 and 3.
 * UpdateVideoPreviewViewport sizes the scrollable surface for that scale and restores the pan
 * position through an anchor. Scrolling to the anchor waits on the dispatcher queue, because
 * offsets are only valid after layout. A version counter makes every queued scroll from an earlier
 * layout pass do nothing. Full screen and focus-pick mode force a fitted, centered view and
 * disable zoom. Leaving them brings back the inline pan position.
 */
using System;
using System.Globalization;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using ValteVik.Contracts;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private void InitializeVideoPreviewControls()
    {
        SetAccessibleLabel(VideoPreviewStart, "VideoPreviewJumpStart");
        SetAccessibleLabel(VideoPreviewEnd, "VideoPreviewJumpEnd");
        SetAccessibleLabel(VideoPreviewPlay, "VideoWorkspacePlay");
        SetAccessibleLabel(VideoPreviewZoomOut, "VideoPreviewZoomOut");
        SetAccessibleLabel(VideoPreviewZoom, "VideoPreviewZoom");
        SetAccessibleLabel(VideoPreviewZoomIn, "VideoPreviewZoomIn");
        SetAccessibleLabel(VideoPreviewFit, "VideoPreviewFit");

        VideoPreviewStart.Click += (_, _) => SeekSourceVideoTimeline(0);
        // Seeks slightly before the end, never below zero. A 10 s source lands at 9.967 s, while a
        // source shorter than the offset lands at 0.
        VideoPreviewEnd.Click += (_, _) => SeekSourceVideoTimeline(Math.Max(0, OriginalVideoDuration() - 0.033));
        VideoPreviewPlay.Click += (_, _) => ToggleVideoPlayback();
        VideoPreviewZoomOut.Click += (_, _) => SetVideoPreviewScale(_videoPreviewScale - 0.25);
        VideoPreviewZoomIn.Click += (_, _) => SetVideoPreviewScale(_videoPreviewScale + 0.25);
        // Setting the slider from code re-enters here with the same value, which
        // SetVideoPreviewScale then treats as a no-op.
        VideoPreviewZoom.ValueChanged += (_, args) => SetVideoPreviewScale(args.NewValue);
        // Fit resets the scale to 1 and also recenters, even when the scale is already 1.
        VideoPreviewFit.Click += (_, _) => SetVideoPreviewScale(1, true);
        VideoPreviewControls.SizeChanged += (_, args) => ApplyVideoPreviewTransportLayout(args.NewSize.Width);
        VideoTimelineToolbar.SizeChanged += (_, args) =>
            VideoTimelineZoom.Visibility = args.NewSize.Width < 660
                ? Visibility.Collapsed
                : Visibility.Visible;
    }

    private void ApplyVideoPreviewTransportLayout(double width)
    {
        // Stacked implies compact, since 245 is below 310. At 240 px the slider is hidden and the
        // zoom group moves to row 1, spanning all three columns. At 300 px the slider is hidden
        // and the group stays in column 2.
        var compact = width < 310;
        var stacked = width < 245;
        VideoPreviewZoom.Visibility = compact ? Visibility.Collapsed : Visibility.Visible;
        VideoPreviewControls.ColumnDefinitions[2].Width = compact
            ? GridLength.Auto
            : new GridLength(1, GridUnitType.Star);
        Microsoft.UI.Xaml.Controls.Grid.SetRow(VideoPreviewZoomControls, stacked ? 1 : 0);
        Microsoft.UI.Xaml.Controls.Grid.SetColumn(VideoPreviewZoomControls, stacked ? 0 : 2);
        Microsoft.UI.Xaml.Controls.Grid.SetColumnSpan(VideoPreviewZoomControls, stacked ? 3 : 1);
    }

    private void SetVideoPreviewScale(double value, bool center = false)
    {
        // Zoom is frozen in full screen and focus-pick mode, and NaN or infinite slider values are
        // dropped.
        if (_windowClosed || VideoIsFullScreen || _videoFocusPick is not null || !double.IsFinite(value))
            return;
        // Button steps are clamped too. Zooming in from 2.9 gives 3.15, which becomes 3.
        var clamped = Math.Clamp(value, 0.5, 3);
        if (clamped == _videoPreviewScale && !center)
            return;
        _videoPreviewScale = clamped;
        // A centering request is stored as a pending anchor, which UpdateVideoPreviewViewport
        // consumes on the next layout pass.
        if (center) _pendingVideoPreviewAnchor = RecordingPreviewViewport.Center;
        if (VideoPreviewZoom.Value != clamped) VideoPreviewZoom.Value = clamped;
        UpdateVideoCanvasLayout();
    }

    private void RefreshVideoPreviewControls()
    {
        if (_windowClosed)
            return;
        var active = ShowingProjectVideo && _playbackSession is not null;
        VideoPreviewControls.Visibility = active ? Visibility.Visible : Visibility.Collapsed;
        var inline = active && !VideoIsFullScreen && _videoFocusPick is null;
        VideoPreviewZoomControls.Visibility = VideoIsFullScreen
            ? Visibility.Collapsed
            : Visibility.Visible;
        // Transport buttons work only inline, with a positive duration and a seekable session.
        // Zoom out and zoom in are also disabled at the 0.5 and 3 limits.
        var transport = inline && PlaybackDuration() > 0 && _playbackSession?.CanSeek == true;
        VideoPreviewStart.IsEnabled = VideoPreviewEnd.IsEnabled = transport;
        VideoPreviewPlay.IsEnabled = transport;
        VideoPreviewZoomOut.IsEnabled = transport && _videoPreviewScale > 0.5;
        VideoPreviewZoomIn.IsEnabled = transport && _videoPreviewScale < 3;
        VideoPreviewZoom.IsEnabled = VideoPreviewFit.IsEnabled = transport;
        var playing = VideoPlaybackRequested;
        VideoPreviewPlayIcon.Glyph = playing ? "\uE769" : "\uE768";
        SetAccessibleLabel(VideoPreviewPlay, playing ? "VideoWorkspacePause" : "VideoWorkspacePlay");
        // The percent format follows the current culture, so a scale of 1.25 shows as 125 percent
        // on the Fit button and in its automation status.
        var label = _videoPreviewScale.ToString("P0", CultureInfo.CurrentCulture);
        VideoPreviewFit.Content = label;
        AutomationProperties.SetItemStatus(VideoPreviewFit, label);
        RefreshVideoPreviewClock(_playbackSession?.Position ?? TimeSpan.Zero);
    }

    private void RefreshVideoPreviewClock(TimeSpan position)
    {
        var text = $"{FormatTrimBoundary(position.TotalSeconds)} / " +
                   FormatTrimBoundary(PlaybackDuration());
        // The text is assigned only when it changes, because this runs on every layout refresh.
        if (text != VideoPreviewClock.Text) VideoPreviewClock.Text = text;
    }

    /// <summary>
    /// Returns the canvas rectangle inside the scaled surface, or null while the video's aspect is
    /// unknown. The anchor comes from a pending request first, then from the current scroll
    /// offsets, then from the center.
    /// </summary>
    private LogicalRect? UpdateVideoPreviewViewport(
        double width,
        double height,
        RecordingCanvasSize size,
        bool knowsAspect)
    {
        var fitFullScreen = VideoIsFullScreen || _videoFocusPick is not null;
        var requestedScale = fitFullScreen ? 1 : _videoPreviewScale;
        var previous = _videoPreviewViewport;
        var anchor = _pendingVideoPreviewAnchor ?? (previous is { } old
            ? old.AnchorAt(VideoPreviewScroll.HorizontalOffset, VideoPreviewScroll.VerticalOffset)
            : RecordingPreviewViewport.Center);

        // Full screen always opens centered. Leaving it restores the inline pan position.
        if (fitFullScreen != _videoPreviewFitActive)
        {
            // The inline anchor read from the live scroll offsets is kept here before fit mode
            // replaces it with the center.
            if (fitFullScreen) _windowedVideoPreviewAnchor = anchor;
            anchor = fitFullScreen
                ? RecordingPreviewViewport.Center
                : _windowedVideoPreviewAnchor ?? RecordingPreviewViewport.Center;
            if (!fitFullScreen) _windowedVideoPreviewAnchor = null;
            _videoPreviewFitActive = fitFullScreen;
            _pendingVideoPreviewAnchor = anchor;
        }

        // Without a known aspect there is no viewport, so the surface simply fills the given width
        // and height.
        var viewport = knowsAspect
            ? RecordingPreviewViewport.Create(width, height, size.Width, size.Height,
                requestedScale, VideoIsFullScreen)
            : null;
        _videoPreviewViewport = viewport;
        VideoPreviewSurface.Width = Math.Max(0, viewport?.ContentWidth ?? width);
        VideoPreviewSurface.Height = Math.Max(0, viewport?.ContentHeight ??
            height);
        // Scrolling is enabled only when the content exceeds the visible size by more than .01 in
        // that direction.
        var horizontal = viewport is { } v1 && v1.ContentWidth > v1.Width + .01;
        var vertical = viewport is { } v2 && v2.ContentHeight > v2.Height + .01;
        VideoPreviewScroll.HorizontalScrollMode = horizontal
            ? ScrollMode.Enabled : ScrollMode.Disabled;
        VideoPreviewScroll.VerticalScrollMode = vertical ? ScrollMode.Enabled : ScrollMode.Disabled;
        VideoPreviewScroll.HorizontalScrollBarVisibility = horizontal
            ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
        VideoPreviewScroll.VerticalScrollBarVisibility = vertical
            ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;

        if (viewport is { } actual)
        {
            // A scroll is queued when the viewport changed, or when an anchor is pending and no
            // scroll is queued yet.
            if (actual != previous || _pendingVideoPreviewAnchor is not null && !_videoPreviewScrollQueued)
            {
                _pendingVideoPreviewAnchor = anchor;
                // Bumping the version voids any scroll still queued from an earlier pass.
                var version = ++_videoPreviewLayoutVersion;
                // If TryEnqueue fails, the flag stays false, so the next layout pass tries again.
                _videoPreviewScrollQueued = DispatcherQueue.TryEnqueue(() =>
                {
                    if (_windowClosed || version != _videoPreviewLayoutVersion)
                        return;
                    // UpdateLayout can run layout handlers that bump the version again, so the
                    // version is checked once more before scrolling.
                    VideoPreviewScroll.UpdateLayout();
                    if (version != _videoPreviewLayoutVersion)
                        return;
                    // The pending anchor is read when the callback runs, so a newer request made
                    // in the meantime wins over the captured one.
                    var offset = actual.OffsetFor(_pendingVideoPreviewAnchor ?? anchor);
                    VideoPreviewScroll.ChangeView(offset.X, offset.Y, null, true);
                    if (version == _videoPreviewLayoutVersion)
                    {
                        _pendingVideoPreviewAnchor = null;
                        _videoPreviewScrollQueued = false;
                    }
                });
            }
        }
        else if (viewport is null && previous is not null)
        {
            _pendingVideoPreviewAnchor = anchor;
            _videoPreviewScrollQueued = false;
            _videoPreviewLayoutVersion++;
        }
        RefreshVideoPreviewControls();
        return viewport?.Canvas;
    }

    private void ResetVideoPreviewScale()
    {
        // Resets to 100 percent, centered on the next layout pass. The slider assignment re-enters
        // SetVideoPreviewScale with 1, which returns early because the scale already matches.
        _videoPreviewScale = 1;
        _videoPreviewViewport = null;
        _windowedVideoPreviewAnchor = null;
        _pendingVideoPreviewAnchor = RecordingPreviewViewport.Center;
        _videoPreviewFitActive = false;
        _videoPreviewScrollQueued = false;
        _videoPreviewLayoutVersion++;
        VideoPreviewZoom.Value = 1;
        // Jumps to the top-left without animation, so no stale offset stays in place until the
        // queued recenter runs.
        VideoPreviewScroll.ChangeView(0, 0, null, true);
    }
}
