/*
 * Drives video focus editing in the main window. It enables or disables the focus buttons on the
 * timeline and in the inspector from the current playback, trim and pick state, and draws one tile
 * per focus clip span on the focus track. It also handles selecting, picking, removing, rescaling
 * and auto-generating focus clips. A pick keeps the project, trim state and playback session it
 * began with, and IsCurrentVideoFocusPick compares those references to drop a pick whose context
 * has changed. Each command builds a new focus collection from the current one and hands it to
 * SaveVideoFocusAsync together with the project and trim state it captured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using ValteVik.Contracts;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    // MARK: Inspector
    private void UpdateVideoFocusInspector()
    {
        // Stops once the window has closed, so no control is touched after that.
        if (_windowClosed) return;
        // The timeline focus buttons need the shown project video, a focus collection that fits
        // the original duration, and no generation, save or playback transition in progress.
        var focusAvailable = ShowingProjectVideo && _videoTrimState?.Focus?.Fits(OriginalVideoDuration()) == true
            && !_generatingVideoFocus && !_savingVideoEdit && !VideoPlaybackTransitionPending;
        VideoTimelineFocusAdd.IsEnabled = focusAvailable && _playbackSession is { CanSeek: true };
        // Auto-generation also needs a cursor track and at least half a second of source video,
        // and it stays off while a pick runs.
        VideoTimelineFocusAuto.IsEnabled = focusAvailable && _videoFocusPick is null
            && _playbackCursor is not null && OriginalVideoDuration() >= 0.5;
        ToolTipService.SetToolTip(VideoTimelineFocusAuto, LicenseText(_playbackCursor is not null
            ? "VideoFocusAuto" : "VideoFocusFollowHelp"));
        // The timeline buttons above are refreshed on every call, but the rest only applies while
        // the focus inspector is showing.
        if (_videoInspector != VideoInspector.Focus) return;
        var editable = CanEditVideo();
        var usable = CanUseVideoFocus && editable;
        // A pick is cancelled here if editing is no longer usable or if its project, trim state or
        // session has been replaced, so a later click cannot write into stale state.
        if (_videoFocusPick is { } displayedPick && (!usable || !IsCurrentVideoFocusPick(displayedPick))) CancelVideoFocusPick();
        if (!usable) CancelVideoFocusResize();
        VideoFocusAccessNotice.Visibility = VideoFocusUnlockButton.Visibility = editable ? Visibility.Collapsed : Visibility.Visible;
        var selected = SelectedVideoFocus;
        VideoFocusPickButton.IsEnabled = usable && !VideoPlaybackTransitionPending && _playbackSession is { CanSeek: true };
        // The same button starts and cancels a pick, and BeginVideoFocusPickAsync cancels first
        // when a pick exists, so the caption follows _videoFocusPick.
        VideoFocusPickButton.Content = LicenseText(_videoFocusPick is null ? "VideoFocusAdd" : "LibraryCancel");
        VideoFocusAutoButton.IsEnabled = usable && !VideoPlaybackTransitionPending && _videoFocusPick is null
            && _playbackCursor is not null && OriginalVideoDuration() >= 0.5;
        ToolTipService.SetToolTip(VideoFocusAutoButton, LicenseText(_playbackCursor is not null
            ? "VideoFocusAutoHelp" : "VideoFocusFollowHelp"));
        VideoFocusProperties.Visibility = selected is null ? Visibility.Collapsed : Visibility.Visible;
        // Every property editor is locked while a pick is running.
        VideoFocusApplyButton.IsEnabled = VideoFocusDeleteButton.IsEnabled = VideoFocusChangeButton.IsEnabled
            = VideoFocusAmount.IsEnabled = VideoFocusLength.IsEnabled = VideoFocusTransition.IsEnabled = usable && _videoFocusPick is null;
        // A null Focus makes the comparison false, so apply-all needs at least two existing clips.
        VideoFocusApplyAllButton.IsEnabled = VideoFocusApplyButton.IsEnabled && _videoTrimState?.Focus?.Items.Count >= 2;
        VideoFocusFollowsCursor.IsEnabled = VideoFocusApplyButton.IsEnabled && _playbackCursor is not null;
        ToolTipService.SetToolTip(VideoFocusFollowsCursor, _playbackCursor is null
            ? LicenseText("VideoFocusFollowHelp") : null);
        PositionVideoFocusHandles();
        // Slider values are written only when the selection changes, so a refresh with the same
        // clip keeps values the user has typed but not yet applied.
        if (_displayedFocusProperties == selected) return;
        _displayedFocusProperties = selected;
        if (selected is { } focus)
        {
            VideoFocusAmount.Value = focus.Magnification;
            VideoFocusLength.Value = focus.End - focus.Start;
            // Clips without a stored transition show 0.62 seconds.
            VideoFocusTransition.Value = focus.TransitionDuration ?? 0.62;
            VideoFocusFollowsCursor.IsOn = focus.FollowsCursor == true;
        }
    }

    private void AddVideoFocusTrackHeader()
    {
        var button = new Button { Width = 59, Height = VideoFocusTileHeight, Padding = new Thickness(0), Content = new FontIcon { Glyph = "\uE7B5", FontSize = 12 } };
        SetAccessibleLabel(button, "VideoFocusTrack");
        button.Click += VideoInspectorFocus_Click;
        Canvas.SetTop(button, VideoFocusTrackTop);
        VideoTimelineTrackLabels.Children.Add(button);
    }
    private void DrawVideoFocusTrack()
    {
        // The track is rebuilt from scratch on each call, so the old tiles are removed first.
        VideoTimelineFocusClips.Children.Clear();
        // Without a focus track, with a zero-length viewport or with no focus collection, the
        // resize overlay is hidden as well.
        if (!HasVideoFocusTrack || _videoTimelineViewport.Duration <= 0 || _videoTrimState?.Focus is not { } focus)
        { VideoFocusResizeOverlay.Visibility = Visibility.Collapsed; return; }
        DrawTimelineRectangle(14, VideoFocusTrackTop, _videoTimelineViewport.ContentWidth - 28, VideoFocusTileHeight,
            _timelineLaneFill, VideoTimelineFocusClips);
        var timeMap = BrowserPlaybackTimeline;
        // Picture segments are collected once and reused by every clip's TrackSpans call, and null
        // is passed when there is no timeline map.
        var pictureSegments = timeMap?.PictureSegments().ToArray();
        foreach (var clip in focus.Items)
        {
            // One clip can produce several spans, and each span gets its own tile.
            foreach (var span in clip.TrackSpans(pictureSegments))
            {
                var left = _videoTimelineViewport.XAt(span.Start);
                var right = _videoTimelineViewport.XAt(span.End);
                // Spans that map to zero or negative width are not drawn.
                if (right <= left) continue;
                var caption = LicenseText(clip.Automatic ? "VideoFocusAutoAt" : "VideoFocusAt", FormatTime(clip.Start));
                var tile = new Button
                {
                    MinWidth = 0,
                    Width = right - left,
                    Height = VideoFocusTileHeight,
                    Padding = new Thickness(3, 0, 3, 0),
                    BorderThickness = new Thickness(0),
                    Background = clip.Id == _selectedVideoFocusId
                        ? App.AccentSelectionBrush : _timelineVideoFill,
                    Content = right - left > 52
                        ? new TextBlock { Text = $"{clip.Magnification:P0}", FontSize = 11 }
                        : new FontIcon { Glyph = "\uE7B5", FontSize = 11 }
                };
                AutomationProperties.SetName(tile, $"{caption} · {clip.Magnification:P0}");
                ToolTipService.SetToolTip(tile, caption);
                tile.Click += (_, _) =>
                {
                    // The click target is the clip's start plus fade, mapped to output time and
                    // clamped into this span. The upper bound steps back by the smaller of 1 ms
                    // and half the span, so for a span of 10.0–10.4 it is 10.399. The result is
                    // then mapped back to source time, and it is null without a timeline map.
                    var time = timeMap?.SourceTimeFor(Math.Clamp(
                        timeMap.OutputTimeFor(clip.Start + clip.FadeDuration),
                        span.Start, span.End - Math.Min(0.001, span.Duration / 2)));
                    SelectVideoFocus(clip.Id, time);
                };
                Canvas.SetLeft(tile, left); Canvas.SetTop(tile, VideoFocusTrackTop);
                VideoTimelineFocusClips.Children.Add(tile);
            }
        }
        PositionVideoFocusHandles();
    }

    /// <summary>
    /// Makes the focus clip the only selected timeline item by clearing the music, placement and
    /// video clip selections. It then redraws the tracks and seeks to the clip's preview time.
    /// </summary>
    private void SelectVideoFocus(Guid id, double? preferredTime = null)
    {
        CancelVideoFocusPick();
        CancelVideoFocusResize();
        // For an unknown id, only the pick and resize cancellations above take effect.
        if (_videoTrimState?.Focus?.Find(id) is not { } clip) return;
        _selectedVideoMusicClip = null;
        _selectedVideoPlacement = null;
        SetSelectedVideoClip(null);
        _selectedVideoFocusId = clip.Id;
        VideoFocusFeedback.Visibility = Visibility.Collapsed;
        SetVideoInspector(VideoInspector.Focus);
        UpdateVideoFocusInspector();
        DrawVideoFocusTrack();
        DrawVideoMusicTrack();
        DrawVideoPlacementPreview(_playbackSession);
        if (clip.PreviewTime(PlaybackTimeline, preferredTime) is { } time)
            SeekSourceVideoTimeline(time, false, false);
        else ShowVideoFocusMessage("VideoFocusPictureUnavailable");
    }

    // MARK: Picking
    private async Task BeginVideoFocusPickAsync(bool forSelected)
    {
        // Calling this while a pick is active works as a cancel toggle.
        if (CancelVideoFocusPick()) return;
        if (!CanUseVideoFocus || EditingRecordingStep || VideoPlaybackTransitionPending
            || _openedProject is not { RecordingPath: { } path } project
            || _videoTrimState is not { Focus: { } focus } state || _playbackSession is not { CanSeek: true, NaturalVideoWidth: > 0, NaturalVideoHeight: not 0 } session
            || !await RequireVideoEditingAccessAsync()) return;
        // The access check awaits, so the project, trim state and session are checked again
        // afterwards, and the pick stops if any of them was replaced meanwhile.
        var playbackPosition = session.Position;
        if (EditingRecordingStep || VideoPlaybackTransitionPending || !IsCurrentRecordingExportProject(project)
            || !ReferenceEquals(_videoTrimState, state) || !ReferenceEquals(_playbackSession, session)) return;
        // There is no screen picture to click on when only the camera shows or the screen scene is
        // fully transparent.
        if (IsCameraOnlyPlayback(playbackPosition) || PlaybackScreenScene.Opacity <= 0)
        {
            ShowVideoFocusMessage("VideoFocusPictureUnavailable"); return;
        }
        var position = SourcePositionForPlayback(playbackPosition).TotalSeconds;
        // Picking either changes the selected clip or the clip at the playhead; if there is none,
        // a new clip is created.
        RecordingFocusClip? changed = forSelected ? SelectedVideoFocus : focus.At(position);
        // The trial clip centred at (0.5, 0.5) only checks that a new clip fits at this position,
        // and its value is discarded.
        if (changed is null && focus.NewAt(position, OriginalVideoDuration(), new LogicalPoint(0.5, 0.5)) is null)
        {
            ShowVideoFocusMessage("VideoFocusInvalid");
            return;
        }
        // The media file is captured before the pick begins, and on a handled error the pick never
        // starts.
        if (CaptureVideoFocusInput(path) is not { } capturedInput) return;
        // Playback is paused and trim playback stopped, so the point is chosen on a still frame.
        ProjectPlayer.MediaPlayer?.Pause();
        CancelVideoTrimPlayback();
        _videoFocusPick = new VideoFocusPick(project, state, changed?.Id, position, session, capturedInput);
        UpdateVideoFocusPickOverlays();
        ClearCameraFrame();
        ShowVideoFocusMessage("VideoFocusChoosePoint");
        UpdateVideoFocusInspector();
        UpdateVideoCanvasLayout();
        UpdateVideoFrameStepControls();
    }
    /// <summary>
    /// Returns whether a pick was active, which lets BeginVideoFocusPickAsync use a second press as
    /// cancel.
    /// </summary>
    private bool CancelVideoFocusPick()
    {
        if (_videoFocusPick is null) return false;
        _videoFocusPick = null;
        UpdateVideoFocusPickOverlays();
        VideoFocusPickLayer.Visibility = VideoFocusFeedback.Visibility = Visibility.Collapsed;
        if (!_windowClosed) { UpdateVideoFocusInspector(); UpdateVideoCanvasLayout(); UpdateVideoFrameStepControls(); }
        return true;
    }
    private void UpdateVideoFocusPickOverlays()
    {
        // Cursor, key, caption and media overlays are hidden during a pick and shown again
        // afterwards.
        var opacity = _videoFocusPick is null ? 1.0 : 0.0;
        PlaybackCursorOverlay.Opacity = PlaybackKeyBadge.Opacity = PlaybackCaptionBadge.Opacity
            = PlaybackMediaOverlay.Opacity = opacity;
    }
    private bool IsCurrentVideoFocusPick(VideoFocusPick pick) =>
        IsCurrentRecordingExportProject(pick.Project) && ReferenceEquals(_videoTrimState, pick.State)
        && ReferenceEquals(_playbackSession, pick.Session) && !VideoPlaybackTransitionPending;
    private RecordingMediaFile? CaptureVideoFocusInput(string path)
    {
        // Only errors that IsVideoEditError accepts become a message, and any other error
        // propagates.
        try { return RecordingMediaFile.Capture(path); }
        catch (Exception error) when (IsVideoEditError(error))
        {
            ShowVideoFocusMessage("VideoMediaSourceChanged");
            return null;
        }
    }

    // MARK: Commands
    private async Task RemoveSelectedVideoFocusAsync()
    {
        if (!CanUseVideoFocus || _openedProject is not { } project || _videoTrimState is not { Focus: { } focus } state
            || SelectedVideoFocus is not { } selected) return;
        await SaveVideoFocusAsync(project, state, focus.Remove(selected.Id));
    }
    private async Task ApplyVideoFocusScaleAsync()
    {
        if (!CanUseVideoFocus || _openedProject is not { } project || _videoTrimState is not { Focus: { } focus } state
            || SelectedVideoFocus is null) return;
        await SaveVideoFocusAsync(project, state, focus.SetMagnification(VideoFocusAmount.Value));
    }
    private async Task GenerateVideoFocusAsync()
    {
        if (!CanUseVideoFocus || VideoPlaybackTransitionPending || _videoFocusPick is not null
            || _playbackCursor is not { } cursor || _openedProject is not { RecordingPath: { } path } project
            || _videoTrimState is not { Focus: { } focus } state
            || CaptureVideoFocusInput(path) is not { } input) return;
        // Duration, playhead position and click times are read on the UI thread before the
        // background work starts.
        var duration = OriginalVideoDuration();
        var position = SourcePositionForPlayback(_playbackSession?.Position ?? TimeSpan.Zero).TotalSeconds;
        // Uses the recording times of left and right clicks that were not skipped, and OfType
        // drops steps that have no time.
        var clicks = project.Manifest.Steps.Where(step => !step.IsSkipped && step.Kind is ActionKind.LeftClick or ActionKind.RightClick)
            .Select(step => step.RecordingTime).OfType<double>().ToArray();
        var lifetime = _lifetimeCancellation.Token;
        // The flag disables the auto buttons through UpdateVideoFocusInspector, and the finally
        // block clears it even after failure or cancellation.
        _generatingVideoFocus = true;
        UpdateVideoFocusInspector();
        RecordingFocusClips? result;
        try { result = await Task.Run(() => focus.Generate(cursor, clicks, position, duration, lifetime), lifetime); }
        catch (OperationCanceledException) when (lifetime.IsCancellationRequested) { return; }
        catch (Exception error) when (IsVideoEditError(error))
        { if (IsCurrentRecordingExportProject(project)) ShowVideoFocusMessage("VideoFocusSaveFailed", error.Message); return; }
        finally { _generatingVideoFocus = false; UpdateVideoFocusInspector(); }
        // The result is discarded if the project, access or trim state changed while generation
        // ran.
        if (!IsCurrentRecordingExportProject(project) || !CanUseVideoFocus || !ReferenceEquals(state, _videoTrimState)) return;
        if (result is null)
        {
            ShowVideoFocusMessage("VideoFocusAutoNoSpace"); return;
        }
        if (await SaveVideoFocusAsync(project, state, result, input))
        {
            // After a successful save, the auto clip whose start plus fade lies nearest the
            // playhead is selected: with starts 2.0 and 7.0, fade 0.5 and position 6, the
            // distances are 3.5 and 1.5, so the second clip wins.
            var created = result.Items.Where(clip => clip.Automatic)
                .MinBy(clip => Math.Abs(clip.Start + clip.FadeDuration - position));
            SelectVideoFocus(created.Id);
        }
    }
    private void ShowVideoFocusMessage(string key, params object[] args)
    {
        // SelectVideoFocus and CancelVideoFocusPick hide this text again.
        VideoFocusFeedback.Text = LicenseText(key, args);
        VideoFocusFeedback.Visibility = Visibility.Visible;
    }
}
