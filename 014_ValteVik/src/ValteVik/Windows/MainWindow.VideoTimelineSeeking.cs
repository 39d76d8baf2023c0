/*
 * Drives the project video timeline: keeping the playhead in view, zooming around the playhead,
 * keyboard transport, seeking and pointer scrubbing or clip moves. Every seek goes through
 * _pendingVideoSeek and ApplyPendingVideoSeek. It is either shown at once when the player already
 * sits at the target, or issued as a native seek tracked by _nativeVideoSeek and a three-second
 * timer. PlaybackSession_SeekCompleted confirms that seek on the dispatcher thread, and
 * FailNativeVideoSeek handles a missing confirmation or an error. Drag, zoom and scrub state
 * fields make automatic follow scrolling stand down while the user is acting on the timeline.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;
using System.Drawing.Imaging;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using ValteVik.Windows.VideoCompositing;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Stays idle during full screen, saving, user scrolling, a pending zoom or any drag or resize,
    /// so the view never jumps under the user's pointer or overrides a queued zoom offset.
    /// </summary>
    private void FollowVideoTimeline(TimeSpan position, bool seeking)
    {
        if (VideoIsFullScreen || _savingVideoEdit || _videoTimelineUserScrolling || _videoTimelineZoomRequest is not null ||
            _videoScrubPointer is not null || _videoTrimDrag is not null || _videoClipResize is not null || _videoTrackMove is not null ||
            _videoCaptionDrag is not null || _videoFocusResize is not null)
        {
            return;
        }
        // Follows during playback are throttled to one per 430 ms, while seeks bypass the
        // throttle. For example, a follow at tick 10000 sets the next allowed time to 10430: a
        // playback update at 10200 is ignored, but a seek at 10200 proceeds.
        var now = Environment.TickCount64;
        if (!seeking && now < _nextVideoTimelineFollow)
        {
            return;
        }
        var offset = _videoTimelineViewport.PlayheadFollowOffset(
            VideoTimelineTime(position), VideoTimelineScroll.HorizontalOffset, seeking);
        // A null offset from the viewport means the playhead is already placed well enough and no
        // scroll is needed.
        if (offset is not { } x)
        {
            return;
        }
        _nextVideoTimelineFollow = now + 430;
        ScrollVideoTimelineTo(x);
    }
    private void ScrollVideoTimelineTo(double offset)
    {
        // Changes under one pixel are skipped, so no programmatic offset is recorded for a scroll
        // that would not happen.
        if (Math.Abs(offset - VideoTimelineScroll.HorizontalOffset) < 1)
        {
            return;
        }
        // The target is recorded before ChangeView so scroll handlers can tell this move came from
        // code. It is cleared when ChangeView returns false, because then no view change will
        // arrive to consume it.
        _videoTimelineProgrammaticOffset = offset;
        if (!VideoTimelineScroll.ChangeView(offset, null, null, true))
        {
            _videoTimelineProgrammaticOffset = null;
        }
    }
    private void VideoTimelineScroll_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        UpdateVideoTimeline();
    }
    private void VideoTimelineZoom_ValueChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        // The slider value is rounded to a zoom stop index. An unchanged or out-of-range index is
        // ignored, so this handler can safely be re-entered when the slider value is set.
        var index = (int)Math.Round(e.NewValue);
        if (index == _videoTimelineZoomIndex ||
            index < 0 || index >= VideoTimelineViewport.ZoomStops.Count)
        {
            return;
        }
        // The playhead time is the zoom anchor, so the playhead keeps its on-screen position
        // across the zoom.
        var anchor = VideoTimelineTime(VideoTimelinePlayheadPosition());
        var previousViewport = _videoTimelineViewport;
        var navigation = _projectNavigationRevision;
        var playback = PlaybackTimeline;
        // If an earlier zoom request is still pending and was built on the same viewport,
        // navigation revision and playback timeline, its target offset is the base instead of the
        // scroller's current offset, which has not moved yet. This lets rapid zoom clicks compose
        // rather than each starting from a stale position.
        var offset = _videoTimelineZoomRequest is { } pending &&
            pending.Viewport == previousViewport &&
            pending.Navigation == navigation &&
            ReferenceEquals(pending.Playback, playback)
            ? pending.Offset : VideoTimelineScroll.HorizontalOffset;
        _videoTimelineZoomIndex = index;
        // UpdateVideoTimeline rebuilds _videoTimelineViewport from the new zoom index, and that
        // result is the viewport the offset is computed for.
        UpdateVideoTimeline();
        var nextViewport = _videoTimelineViewport;
        var request = new VideoTimelineZoomRequest(
            nextViewport,
            nextViewport.OffsetAfterZoom(previousViewport, offset, anchor),
            navigation,
            playback);
        _videoTimelineZoomRequest = request;
        // The scroll happens on a later dispatcher turn. A newer zoom replaces
        // _videoTimelineZoomRequest, so only the latest request scrolls, and it is dropped if the
        // window, project, viewport or playback changed meanwhile.
        _ = DispatcherQueue.TryEnqueue(() =>
        {
            if (!ReferenceEquals(_videoTimelineZoomRequest, request))
            {
                return;
            }
            _videoTimelineZoomRequest = null;
            if (!_windowClosed &&
                ShowingProjectVideo && ProjectPanel.Visibility == Visibility.Visible &&
                !_videoTimelineUserScrolling &&
                navigation == _projectNavigationRevision &&
                _videoTimelineViewport == nextViewport &&
                ReferenceEquals(playback, PlaybackTimeline))
            {
                // Playhead following is held off for 300 ms so a playback update does not
                // immediately undo the zoom's scroll position.
                _nextVideoTimelineFollow = Environment.TickCount64 + 300;
                ScrollVideoTimelineTo(request.Offset);
            }
        });
    }
    private void VideoTimelineZoomOut_Click(object sender, RoutedEventArgs e)
        => VideoTimelineZoom.Value -= 1;
    private void VideoTimelineZoomIn_Click(object sender, RoutedEventArgs e)
        => VideoTimelineZoom.Value += 1;
    /// <summary>
    /// Fit sets the slider to stop 3, which then goes through VideoTimelineZoom_ValueChanged like
    /// any other zoom change.
    /// </summary>
    private void VideoTimelineZoomFit_Click(object sender, RoutedEventArgs e)
        => VideoTimelineZoom.Value = 3;
    private void VideoTimelinePlayButton_Click(object sender, RoutedEventArgs e)
        => ToggleVideoPlayback();
    private async void VideoWorkspace_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        // The cancels are chained with ||, so one Escape press cancels only the first active
        // operation among focus pick, focus resize and placement drag, then redraws the placement
        // preview.
        if (e.Key == global::Windows.System.VirtualKey.Escape &&
            (CancelVideoFocusPick() || CancelVideoFocusResize() || CancelVideoPlacementDrag()))
        {
            DrawVideoPlacementPreview(_playbackSession);
            e.Handled = true;
            return;
        }
        // Handled is set before the await because routed event handling only sees it while the
        // handler runs synchronously.
        if (e.Key == global::Windows.System.VirtualKey.Delete &&
            HasVideoPlacementSelection && CanEditVideoPlacements && !FocusedControlAcceptsText())
        {
            e.Handled = true;
            await RemoveSelectedVideoPlacementAsync();
            return;
        }
        // Space is left to a focused text input, button or slider, and is also ignored while any
        // of the listed modifier keys is reported by IsProjectEditingKey.
        if (e.Key != global::Windows.System.VirtualKey.Space || FocusedControlAcceptsText() ||
            IsProjectEditingKey(global::Windows.System.VirtualKey.Control) ||
            IsProjectEditingKey(global::Windows.System.VirtualKey.Menu) ||
            IsProjectEditingKey(global::Windows.System.VirtualKey.Shift) ||
            IsProjectEditingKey(global::Windows.System.VirtualKey.LeftWindows) ||
            IsProjectEditingKey(global::Windows.System.VirtualKey.RightWindows) ||
            FocusManager.GetFocusedElement(RootLayout.XamlRoot) is ButtonBase or Slider)
        {
            return;
        }
        // Auto-repeat presses are consumed without toggling again. Otherwise the key counts as
        // handled only if ToggleVideoPlayback acted.
        e.Handled = e.KeyStatus.WasKeyDown || ToggleVideoPlayback();
    }
    /// <summary>
    /// Returns false when there is nothing to control; true means the input was consumed, even when
    /// verification blocked playback.
    /// </summary>
    private bool ToggleVideoPlayback()
    {
        if (_videoFocusPick is not null || !ShowingProjectVideo ||
            _playbackSession is not { } session || ProjectPlayer.MediaPlayer is not { } player)
        {
            return false;
        }
        if (_activeRecordingPreview is { } verifiedPlayback && !VerifyPlaybackMedia(verifiedPlayback, true))
        {
            return true;
        }
        // While a seek or preview load is in flight, the player state is not authoritative, so the
        // in-flight intent's Play flag is flipped and re-queued instead. A pending seek with Play
        // true becomes one with Play false, and trim playback is cancelled.
        if (VideoPlaybackTransitionPending)
        {
            var intent = CaptureVideoPlayback(player);
            if (intent.Play)
            {
                CancelVideoTrimPlayback();
            }
            QueueVideoSeek(intent with { Play = !intent.Play });
        }
        else if (session.PlaybackState == global::Windows.Media.Playback.MediaPlaybackState.Playing)
        {
            CancelVideoTrimPlayback();
            player.Pause();
        }
        else if (RecordingPlaybackSeek.IsAtEnd(session.Position.TotalSeconds, PlaybackDuration()))
        {
            SeekSourceVideoTimeline(0, true, false);
        }
        else
        {
            player.Play();
        }
        return true;
    }
    /// <summary>
    /// The user's intended play state: the pending seek's flag, else the native seek's flag, else
    /// whether the session is currently playing.
    /// </summary>
    private bool VideoPlaybackRequested => _pendingVideoSeek?.Play ??
        _nativeVideoSeek?.Request.Play ?? _playbackSession?.PlaybackState ==
        global::Windows.Media.Playback.MediaPlaybackState.Playing;
    private bool VideoPlaybackTransitionPending => _pendingVideoSeek is not null ||
        _nativeVideoSeek is not null || _videoSeekUnconfirmed ||
        _recordingPreviewLoad is not null || _recordingPreviewOpened is not null;
    /// <summary>
    /// Falls back to a request built from the current output position and play state, marked to
    /// preserve step selection so re-queueing it does not change the selected step.
    /// </summary>
    private RecordingPlaybackSeek CaptureVideoPlayback(global::Windows.Media.Playback.MediaPlayer player)
        => _pendingVideoSeek ?? _nativeVideoSeek?.Request ?? (RecordingPlaybackSeek.FromOutput(
            _playbackSession?.Position.TotalSeconds ?? 0, PlaybackTimeline,
            player.PlaybackSession.PlaybackState ==
                global::Windows.Media.Playback.MediaPlaybackState.Playing) with { PreserveStepSelection = true });
    private void SeekVideoStep(Guid stepId, double seconds, bool play = false)
    {
        // The step is selected first and the seek preserves that selection, so the position-based
        // step follow does not override it.
        SelectVideoStepFromPlayback(stepId);
        SeekSourceVideoTimeline(seconds, play, true);
    }
    private void SeekSourceVideoTimeline(double seconds, bool play = false,
        bool preserveStepSelection = false)
    {
        // Rejects NaN, infinite and negative times, and seeks when the window is closed or the
        // video panel is hidden.
        if (!double.IsFinite(seconds) || seconds < 0 || _windowClosed ||
            !ShowingProjectVideo || ProjectPanel.Visibility != Visibility.Visible)
        {
            return;
        }
        // In-progress focus edits and trim playback are cancelled so they cannot act against the
        // new position.
        CancelVideoFocusPick();
        CancelVideoFocusResize();
        CancelVideoTrimPlayback();
        QueueVideoSeek(new RecordingPlaybackSeek(seconds, play)
        {
            PreserveStepSelection = preserveStepSelection
        });
    }
    /// <summary>
    /// The newest request replaces any pending one. If it cannot be applied yet, it stays pending
    /// until ApplyPendingVideoSeek runs again, for example from SeekCompleted.
    /// </summary>
    private void QueueVideoSeek(RecordingPlaybackSeek request)
    {
        if (ProjectPlayer.MediaPlayer is { } player &&
            _playbackSession?.PlaybackState == global::Windows.Media.Playback.MediaPlaybackState.Playing)
        {
            player.Pause();
        }
        _pendingVideoSeek = request;
        ApplyPendingVideoSeek();
        UpdateVideoTimelineTransport();
    }
    private void ApplyPendingVideoSeek()
    {
        // The request stays pending while a native seek is outstanding, a preview is loading or
        // opening, or the session cannot seek.
        if (_pendingVideoSeek is not { } request || _windowClosed ||
            !ShowingProjectVideo || ProjectPanel.Visibility != Visibility.Visible ||
            _nativeVideoSeek is not null || _recordingPreviewOpened is not null || _recordingPreviewLoad is not null ||
            _playbackSession is not { CanSeek: true } session ||
            ProjectPlayer.MediaPlayer is not { } player)
        {
            return;
        }
        var duration = PlaybackDuration();
        if (!double.IsFinite(duration) || duration <= 0)
        {
            return;
        }
        if (_activeRecordingPreview is { } playbackProof && !VerifyPlaybackMedia(playbackProof, true))
        {
            return;
        }
        // The pending request is cleared only after every check passes, so a deferred attempt
        // keeps it for a later retry.
        _pendingVideoSeek = null;
        // OutputPosition maps the request into media time for the current playback timeline and
        // duration.
        var mediaSeconds = TimeSpan.FromSeconds(request.OutputPosition(PlaybackTimeline, duration));
        try
        {
            if (session.PlaybackState == global::Windows.Media.Playback.MediaPlaybackState.Playing)
            {
                player.Pause();
            }
            // When not in the unconfirmed state and already within 1 ms of the target, no native
            // seek is issued and the position is presented at once. For example, at 12.0005 s with
            // a 12.000 s target, the difference is 0.5 ms.
            if (!_videoSeekUnconfirmed &&
                Math.Abs((session.Position - mediaSeconds).TotalMilliseconds) <= 1)
            {
                PresentConfirmedVideoSeek(session.Position, request);
                if (request.Play)
                {
                    player.Play();
                }
                return;
            }
            // Tracking is set before assigning Position so the SeekCompleted raised by that
            // assignment finds this seek.
            _nativeVideoSeek = new VideoNativeSeek(session, request, mediaSeconds);
            session.Position = mediaSeconds;
            UpdateVideoTimelinePosition(mediaSeconds);
            // One non-repeating three-second timer is created lazily and restarted for each seek.
            // If no confirmation arrives in time, the seek fails with the unconfirmed message.
            if (_nativeVideoSeekTimer is null)
            {
                _nativeVideoSeekTimer = DispatcherQueue.CreateTimer();
                _nativeVideoSeekTimer.Interval = TimeSpan.FromSeconds(3);
                _nativeVideoSeekTimer.IsRepeating = false;
                _nativeVideoSeekTimer.Tick += (_, _) =>
                {
                    if (_nativeVideoSeek is { } pending)
                    {
                        FailNativeVideoSeek(pending.Request,
                            LicenseText("VideoSeekUnconfirmed"));
                    }
                };
            }
            _nativeVideoSeekTimer.Start();
        }
        catch (Exception exception) when (IsVideoEditError(exception))
        {
            FailNativeVideoSeek(request, exception.Message);
        }
    }
    private void PlaybackSession_SeekCompleted(
        global::Windows.Media.Playback.MediaPlaybackSession sender, object args)
    {
        // The field is read with Volatile.Read and the work is moved to the dispatcher, and
        // completions from any other session are ignored.
        var seek = Volatile.Read(ref _nativeVideoSeek);
        if (seek is null || !ReferenceEquals(seek.Session, sender))
        {
            return;
        }
        TimeSpan position;
        // If the position cannot be read, the event is dropped and the pending timer decides the
        // outcome.
        try { position = sender.Position; }
        catch (Exception exception) when (IsVideoEditError(exception)) { return; }
        _ = DispatcherQueue.TryEnqueue(() =>
        {
            // Checked again on the UI thread: the seek must still be current, the session
            // unchanged and the position matching the target. Otherwise the timer remains the
            // fallback.
            if (_windowClosed || !ShowingProjectVideo ||
                !ReferenceEquals(_nativeVideoSeek, seek) || !ReferenceEquals(_playbackSession, sender) ||
                !RecordingPlaybackSeek.PositionMatches(seek.Target, position))
            {
                return;
            }
            // The status is cleared only if it still shows the unconfirmed message, so other
            // status text is left alone.
            if (_videoSeekUnconfirmed && StatusText.Text == LicenseText("VideoSeekUnconfirmed"))
            {
                StatusText.Text = string.Empty;
            }
            ResetNativeVideoSeek();
            _lastVideoSourcePosition = SourcePositionForPlayback(position).TotalSeconds;
            try
            {
                // A request queued while the native seek ran wins: the confirmed position is not
                // presented and the newer seek is applied instead.
                if (_pendingVideoSeek is not null)
                {
                    ApplyPendingVideoSeek();
                }
                else
                {
                    PresentConfirmedVideoSeek(position, seek.Request);
                    if (seek.Request.Play)
                    {
                        ProjectPlayer.MediaPlayer?.Play();
                    }
                }
            }
            catch (Exception exception) when (IsVideoEditError(exception))
            {
                FailNativeVideoSeek(seek.Request, exception.Message);
                return;
            }
            UpdateVideoTimelineTransport();
        });
    }
    /// <summary>
    /// Updates the playhead and scrolls with seeking true to bypass the follow throttle. It records
    /// the source position and follows the step at that position unless the request preserves
    /// selection.
    /// </summary>
    private void PresentConfirmedVideoSeek(TimeSpan position, RecordingPlaybackSeek request)
    {
        UpdateVideoTimelinePosition(position);
        FollowVideoTimeline(position, true);
        var sourcePosition = SourcePositionForPlayback(position);
        _lastVideoSourcePosition = sourcePosition.TotalSeconds;
        if (!request.PreserveStepSelection && ProjectPanel.Visibility == Visibility.Visible)
        {
            FollowVideoStepAt(sourcePosition);
        }
    }
    /// <summary>
    /// With a recording preview active, the request is kept unless a newer one is pending, and the
    /// original recording is restored with the error. Otherwise the request is discarded, the seek
    /// is marked unconfirmed and the user sees the message.
    /// </summary>
    private void FailNativeVideoSeek(RecordingPlaybackSeek request, string error)
    {
        CancelVideoTrimPlayback();
        ResetNativeVideoSeek();
        if (_activeRecordingPreview is { } original)
        {
            _pendingVideoSeek ??= request;
            RestoreOriginalRecording(original, false, error);
            return;
        }
        Trace.TraceWarning("Could not seek within the original recording: {0}", error);
        _pendingVideoSeek = null;
        _videoSeekUnconfirmed = true;
        StatusText.Text = LicenseText("VideoSeekUnconfirmed");
        UpdateVideoTimelineTransport();
    }
    /// <summary>
    /// Clearing the unconfirmed flag lets the next ApplyPendingVideoSeek use the within-1-ms
    /// shortcut again.
    /// </summary>
    private void ResetNativeVideoSeek()
    {
        _nativeVideoSeek = null;
        _nativeVideoSeekTimer?.Stop();
        _videoSeekUnconfirmed = false;
    }
    private void PlaybackSession_DurationChanged(
        global::Windows.Media.Playback.MediaPlaybackSession sender, object args)
    {
        // A duration change also redraws the tracks, because their layout depends on duration; a
        // state change updates only the transport.
        QueueVideoTimelineUpdate(sender, true);
    }
    private void PlaybackSession_StateChanged(
        global::Windows.Media.Playback.MediaPlaybackSession sender, object args)
    {
        QueueVideoTimelineUpdate(sender, false);
    }
    private void QueueVideoTimelineUpdate(
        global::Windows.Media.Playback.MediaPlaybackSession session, bool layout)
    {
        // The transport updates only for the current session, while the track redraw happens
        // regardless unless the window is closed.
        _ = DispatcherQueue.TryEnqueue(() =>
        {
            if (ReferenceEquals(_playbackSession, session))
            {
                UpdateVideoTimelineTransport();
            }
            if (layout && !_windowClosed)
            {
                RedrawVideoTracks();
            }
        });
    }
    private void VideoTimelineContent_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        var point = e.GetCurrentPoint(VideoTimelineContent);
        // A press starts interaction only when no other drag is active, the left button is down,
        // the session can seek, the point is outside the camera scene area, duration is positive
        // and capture succeeds.
        if (_videoCaptionDrag is null && _videoClipResize is null &&
            _videoScrubPointer is null && point.Properties.IsLeftButtonPressed &&
            _playbackSession?.CanSeek == true &&
            (point.Position.Y < CameraSceneTrackTop || CurrentCameraScenes() is null ||
                HasVideoMusicTrack && point.Position.Y >= VideoMusicTrackTop) &&
            _videoTimelineViewport.Duration > 0 &&
            VideoTimelineContent.CapturePointer(e.Pointer))
        {
            _videoScrubPointer = e.Pointer.PointerId;
            _lastVideoScrub = Stopwatch.GetTimestamp();
            var clicked = _videoTimelineViewport.TimeAt(point.Position.X);
            // Pressing on a clip in a lane, when no save, load or trim is running, prepares a
            // not-yet-engaged clip move. Anywhere else, the press seeks immediately.
            if (_videoTrackRows.LaneAt(point.Position.Y - VideoTimelineTrackTop) is not null &&
                SelectVideoClipAt(clicked, point.Position.Y) is { } clip &&
                !_savingVideoEdit && _recordingPreviewLoad is null && _videoTrimDrag is null)
            {
                var rows = VideoTrackRows.Resolve(CurrentSourceClips(), true);
                _videoTrackMove = new VideoTrackMove(
                    clip, e.GetCurrentPoint(RootLayout).Position, rows, clip.Lane, false, 0);
            }
            else
            {
                SeekDisplayedVideoTimeline(clicked);
            }
            e.Handled = true;
        }
    }
    private void VideoTimelineContent_PointerMoved(object sender, PointerRoutedEventArgs e)
    {
        // Caption drags take precedence over scrubbing and clip moves.
        if (ContinueVideoCaptionDrag(e))
        {
            return;
        }
        if (_videoScrubPointer != e.Pointer.PointerId)
        {
            return;
        }
        if (ContinueVideoTrackMove(e))
        {
            e.Handled = true;
            return;
        }
        // Scrub seeks are throttled to one per 50 ms. Skipped moves are covered by the final seek
        // at the release position.
        if (Stopwatch.GetElapsedTime(_lastVideoScrub).TotalMilliseconds < 50)
        {
            return;
        }
        _lastVideoScrub = Stopwatch.GetTimestamp();
        SeekDisplayedVideoTimeline(_videoTimelineViewport.TimeAt(
            e.GetCurrentPoint(VideoTimelineContent).Position.X));
        e.Handled = true;
    }
    private async void VideoTimelineContent_PointerReleased(object sender, PointerRoutedEventArgs e)
    {
        if (_videoCaptionDrag?.PointerId == e.Pointer.PointerId)
        {
            await CompleteVideoCaptionDragAsync(e);
            return;
        }
        if (_videoScrubPointer != e.Pointer.PointerId)
        {
            return;
        }
        // The move is resolved from the release point before the drag state is cleared.
        var move = _videoTrackMove is { } active
            ? ResolveVideoTrackMove(active, e.GetCurrentPoint(RootLayout).Position)
            : null;
        _videoScrubPointer = null;
        _videoTrackMove = null;
        VideoTimelineContent.ReleasePointerCapture(e.Pointer);
        e.Handled = true;
        // Controls are redrawn before the move is awaited. A move that never engaged is treated as
        // a click or scrub end and seeks to the release point.
        if (move is { Engaged: true })
        {
            RedrawVideoTracks();
            UpdateVideoClipControls();
            UpdateVideoHistoryControls();
            await MoveVideoClipAsync(move.Clip.Id, move.Destination);
        }
        else
        {
            SeekDisplayedVideoTimeline(_videoTimelineViewport.TimeAt(
                e.GetCurrentPoint(VideoTimelineContent).Position.X));
        }
    }
    /// <summary>
    /// Unlike release, a cancel performs no final seek.
    /// </summary>
    private void VideoTimelineContent_PointerCanceled(object sender, PointerRoutedEventArgs e)
    {
        if (_videoCaptionDrag?.PointerId == e.Pointer.PointerId)
        {
            CancelVideoCaptionDrag();
            return;
        }
        if (_videoScrubPointer != e.Pointer.PointerId)
        {
            return;
        }
        if (_videoTrackMove is not null)
        {
            CancelVideoTrackMove();
            return;
        }
        _videoScrubPointer = null;
    }
}
