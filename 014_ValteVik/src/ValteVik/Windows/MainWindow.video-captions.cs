/*
 * Authoring gestures on the video timeline: dragging and resizing caption cues, trimming source
 * clips with two edge handles, and the Split/Delete buttons and clip selection that go with them.
 * Each gesture follows the same path: a press checks that no other drag is active, captures the
 * pointer and stores a record in a field such as _videoCaptionDrag or _videoClipResize. Moves
 * re-resolve that record from the pixel offset and the viewport scale. A release or cancel clears
 * the field, releases the capture and refreshes the controls. Caption drags and clip resizes both
 * ignore small or mostly vertical motion until they engage, and they always compute from the
 * baseline stored at press time rather than adding up deltas.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SkiaSharp;
using ValteVik.Contracts;
using ValteVik.Windows;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Intelligence;
using Windows.Graphics.Imaging;
using Windows.Foundation.Collections;
using Windows.Graphics;
using Windows.Media.Playback;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI.Text;
using Window = Microsoft.UI.Xaml.Window;
using WinRT.Interop;

namespace ValteVik.Windows;

/// <summary>Video timeline — caption drag authoring, clip resize handles, the split/delete controls and clip selection. Part of <see cref="MainWindow"/>.</summary>
public sealed partial class MainWindow
{
    /// <summary>A draggable end handle on a caption clip.</summary>
    private void AddCaptionHandle(RecordingCaptionEntry entry, double x,
        double clipWidth, CaptionGesture handle, double displayedEdge)
    {
        // The grip is 65% of the clip's width, kept between 2 and 20 px: a 10-px clip gets 6.5 px,
        // a 100-px clip gets 20 px, and a 2-px clip gets 2 px.
        var width = Math.Min(20, Math.Max(2, clipWidth * 0.65));
        // The outer border has a Transparent rather than null background so it takes hits across
        // its full width. The visible accent thumb is at most 7 px wide and is not hit-testable,
        // so presses fall through to the grip.
        var grip = new Border
        {
            Background = new SolidColorBrush(Colors.Transparent), Width = width, Height = CaptionTrackHeight,
            Child = new Border
            {
                Width = Math.Min(width, 7), Height = 16, CornerRadius = new CornerRadius(2),
                Background = App.AccentTextBrush,
                // A centred dash marks the edge as a grip.
                Child = new Border
                {
                    Width = 1, Height = 8, Background = new SolidColorBrush(Microsoft.UI.Colors.White),
                },
                IsHitTestVisible = false,
            },
        };
        // Any gesture other than Start gets the end-resize label.
        SetAccessibleLabel(grip, handle == CaptionGesture.Start ? "VideoCaptionResizeStart" : "VideoCaptionResizeEnd");
        // The edge position as drawn is passed on, so the drag starts from where the user sees the
        // edge.
        grip.PointerPressed += (_, args) => BeginVideoCaptionDrag(entry, handle, args, displayedEdge);
        // Centres the grip on the clip edge at x.
        Canvas.SetLeft(grip, x - width / 2);
        Canvas.SetTop(grip, CaptionTrackTop);
        VideoTimelineCaptionClips.Children.Add(grip);
    }

    private void BeginVideoCaptionDrag(RecordingCaptionEntry entry, CaptionGesture gesture,
        PointerRoutedEventArgs args, double? displayedEdge = null)
    {
        var point = args.GetCurrentPoint(VideoTimelineContent);
        // Returns without marking the event handled when another timeline drag, resize or scrub
        // owns the pointer, when the button is not the left one, or when there are no manual
        // captions or no recording path.
        if (_windowClosed || !CanAuthorCaptions || _videoTrimDrag != null
            || _videoClipResize != null
            || _videoScrubPointer != null
            || !point.Properties.IsLeftButtonPressed
            || _videoTrimState is not { ManualCaptions: { } }
            || _openedProject is not { RecordingPath: { } recordingPath }) return;
        args.Handled = true;
        RecordingExportSource exportSource;
        try
        {
            // Snapshots the recording as an export source when the drag starts. If the snapshot
            // fails with a video-edit error, a status message is shown and no drag begins. Any
            // other exception propagates.
            exportSource = RecordingExportSource.Capture(recordingPath, false, true);
        }
        catch (Exception ex) when (IsVideoEditError(ex))
        {
            StatusText.Text = LicenseText("VideoCaptionSourceChanged");
            return;
        }
        // The event is already marked handled, so a failed capture simply leaves no drag behind.
        if (!VideoTimelineContent.CapturePointer(args.Pointer)) return;
        // The drag keeps the source speech cues it started from. These come from the playback
        // captions or else from the preview's tutorial, and may be null.
        var original = _playbackCaptions?.SourceCues() ?? _activeRecordingPreview?.Tutorial?.SourceSpeechCaptions;
        // The scale and map are taken at press time, so later zooming does not change how pixels
        // convert to seconds within this drag.
        _videoCaptionDrag = new VideoCaptionDrag(
            args.Pointer.PointerId, _openedProject, _videoTrimState, entry, gesture,
            point.Position,
            _videoTimelineViewport.Scale, BrowserPlaybackTimeline, displayedEdge, original, exportSource);
        SelectTimelineCaption(entry.Index);
        UpdateVideoHistoryControls();
    }

    /// <summary>Select a cue on the track: open the captions inspector and mirror
    /// the cue as the manual caption list's selection.</summary>
    private void SelectTimelineCaption(int index)
    {
        ClearSelectedCameraScene();
        SetVideoInspector(VideoInspector.Captions);
        UpdateVideoCaptionInspector();
        // The inspector is refreshed even when the cue is already selected; only the list sync is
        // skipped.
        if (SelectedCaption?.Index == index) return;
        // The flag is raised only around the programmatic SelectedItem assignment. If no item's
        // Tag matches the index, FirstOrDefault yields null and the list selection clears.
        _bindingManualCaptions = true;
        VideoManualCaptionList.SelectedItem = VideoManualCaptionList.Items.OfType<ListViewItem>()
            .FirstOrDefault(item => item.Tag is RecordingCaptionEntry e && e.Index == index);
        _bindingManualCaptions = false;
        ShowSelectedCaption();
    }

    private bool ContinueVideoCaptionDrag(PointerRoutedEventArgs args)
    {
        var drag = _videoCaptionDrag;
        // If no drag exists, drag?.PointerId is null and never equals the pointer id, so false
        // tells the caller the event was not consumed.
        if (drag?.PointerId != args.Pointer.PointerId) return false;
        args.Handled = true;
        var resolved = ResolveVideoCaptionDrag(drag, args.GetCurrentPoint(VideoTimelineContent).Position);
        _videoCaptionDrag = resolved;
        // The outline is redrawn only when the resolved range actually changed, not on every
        // pointer move.
        if (drag.Range != resolved.Range) DrawCaptionDragOutline();
        return true;
    }

    private VideoCaptionDrag ResolveVideoCaptionDrag(VideoCaptionDrag drag, global::Windows.Foundation.Point point)
    {
        var deltaX = point.X - drag.Origin.X;
        // A dead zone applies until the drag engages. A Move needs 4 px and a resize needs 2 px,
        // and either way the horizontal travel must beat the vertical. For example, deltaX 5 with
        // deltaY 6 stays idle because the larger of 4 and 6 is 6. A scale of zero or less never
        // resolves, which avoids dividing by it.
        var threshold = drag.Gesture == CaptionGesture.Move ? 4 : 2;
        if (drag.Scale <= 0 || (!drag.Engaged && Math.Abs(deltaX) < Math.Max(threshold, Math.Abs(point.Y - drag.Origin.Y)))) return drag;
        if (!drag.Engaged)
        {
            // Runs once, at engagement, to stop playback and trim preview before the cue is
            // edited.
            ProjectPlayer.MediaPlayer?.Pause();
            CancelVideoTrimPlayback();
        }
        // End drags anchor on the cue's end. Start and Move drags anchor on its start.
        var startTime = drag.Gesture == CaptionGesture.End ? drag.Caption.Cue.End : drag.Caption.Cue.Start;
        var map = drag.Map;
        // With a map, the offset is applied in output time: the drawn edge (or the mapped anchor)
        // plus deltaX/scale, clamped to the map's duration and then converted back to source time.
        // Without a map, at 100 px/s a 50-px drag adds 0.5 s to the anchor. A zero delta always
        // yields the anchor unchanged.
        var movedTime = map != null && deltaX != 0
            ? map.SourceTimeFor(Math.Clamp(
                (drag.DisplayedEdge ?? map.OutputTimeFor(startTime)) + deltaX / drag.Scale,
                0, map.Duration))
            : startTime + deltaX / drag.Scale;
        var total = OriginalVideoDuration();
        // Speech cues are cached on the drag after the first resolve. They are fetched only while
        // no overlay load is pending.
        var speech = drag.Speech ?? (_playbackOverlayLoad == null ? OriginalSpeechCues() : null);
        var manual = drag.State.ManualCaptions;
        // Stored caption corrections are applied on top of the original speech cues, when any
        // exist.
        var duration = speech is { } original ? drag.State.CaptionCorrections?.Apply(original) ?? original : null;
        return drag with
        {
            Range = duration != null && CanEditVideo()
                ? drag.Gesture == CaptionGesture.Move
                    ? manual.MovedRange(drag.Caption.Index, movedTime, total, duration)
                    : manual.ResizedRange(drag.Caption.Index, drag.Gesture == CaptionGesture.Start, movedTime, total, duration)
                : null,
            Speech = speech, Engaged = true,
        };
    }

    private void CancelVideoCaptionDrag()
    {
        // Safe to call repeatedly; only the first call releases captures and refreshes the UI.
        if (_videoCaptionDrag == null) return;
        _videoCaptionDrag = null;
        VideoTimelineContent.ReleasePointerCaptures();
        if (_windowClosed) return;
        // Redraws now that the drag is null, which removes the drag outline.
        DrawCaptionDragOutline();
        UpdateVideoHistoryControls();
        RefreshManualCaptionSave();
    }
    private void PositionVideoClipHandles(double left, double right, double top)
    {
        // Each handle is 45% of the clip span, capped at the music track pitch. When the span is
        // zero or inverted the handles are left as they were and the overlay's visibility is not
        // touched.
        var width = Math.Min(VideoMusicTrackPitch, (right - left) * 0.45);
        if (width <= 0) return;
        VideoClipLeadingHandle.Width = VideoClipTrailingHandle.Width = width;
        VideoClipLeadingThumb.Width = VideoClipTrailingThumb.Width = Math.Min(8, width);
        // Centres the handles vertically in a 56-px band. With the 28-px height set at
        // initialization, they sit 14 px below top.
        var y = top + (56 - VideoClipLeadingHandle.Height) / 2;
        Canvas.SetTop(VideoClipLeadingHandle, y); Canvas.SetTop(VideoClipTrailingHandle, y);
        Canvas.SetLeft(VideoClipLeadingHandle, left - width / 2);
        Canvas.SetLeft(VideoClipTrailingHandle, right - width / 2);
        VideoClipResizeOverlay.Visibility = Visibility.Visible;
    }
    private async void VideoClipHandle_PointerPressed(object sender, PointerRoutedEventArgs args)
    {
        if (_windowClosed || !ShowingProjectVideo || _savingVideoEdit || VideoPlaybackTransitionPending
            || _videoClipResize != null || _videoTrackMove != null || _videoTrimDrag != null
            || _videoScrubPointer != null
            || _selectedVideoClipId is not { } id || CurrentSourceClips() is not { } original
            || _videoTrimState is not { } state
            || sender is not FrameworkElement handle
            || !args.GetCurrentPoint(handle).Properties.IsLeftButtonPressed) return;
        args.Handled = true;
        // Without video-edit access the press only awaits the access prompt and starts no resize.
        if (!CanEditVideo()) { await RequireVideoEditingAccessAsync(); return; }
        if (!handle.CapturePointer(args.Pointer)) return;
        CancelVideoTrimPlayback();
        ProjectPlayer.MediaPlayer?.Pause();
        // Which handle was pressed decides whether the leading or the trailing edge moves. The
        // starting clip set is passed twice, and the release later compares the resolved Draft
        // against Original to detect a change.
        _videoClipResize = new VideoClipResize(args.Pointer.PointerId, handle, id,
            handle == VideoClipLeadingHandle, args.GetCurrentPoint(VideoTimelineContent).Position,
            _videoTimelineViewport, state, original, original);
        UpdateVideoClipControls();
        UpdateVideoHistoryControls();
    }

    private void VideoClipHandle_PointerMoved(object sender, PointerRoutedEventArgs args)
    {
        if (_videoClipResize is not { } drag || drag.PointerId != args.Pointer.PointerId) return;
        args.Handled = true;
        // A zoom or scroll during the drag invalidates the pixel origin, so the resize is
        // cancelled.
        if (drag.Viewport != _videoTimelineViewport) { CancelVideoClipResize(); return; }
        var resolved = ResolveClipResize(drag, args.GetCurrentPoint(VideoTimelineContent).Position);
        _videoClipResize = resolved;
        if (resolved.Draft != drag.Draft) RedrawVideoTracks();
    }

    private async void VideoClipHandle_PointerReleased(object sender, PointerRoutedEventArgs args)
    {
        if (_videoClipResize is not { } drag || drag.PointerId != args.Pointer.PointerId) return;
        args.Handled = true;
        // The final position is resolved before the state is cleared, and the resize record is
        // dropped before the asynchronous save begins.
        var resolved = ResolveClipResize(drag, args.GetCurrentPoint(VideoTimelineContent).Position);
        var edited = resolved.Draft;
        CancelVideoClipResize();
        // Nothing is saved if the draft is unchanged, a save is running, the viewport or trim
        // state was replaced during the drag, or the project has no recording.
        if (edited == drag.Original || _savingVideoEdit || drag.Viewport != _videoTimelineViewport
            || _videoTrimState != drag.State || _openedProject is not { RecordingPath: not null } project) return;
        var originalDuration = OriginalVideoDuration();
        // Refuses an edit that would leave no retained timeline, checked against trim, camera
        // scenes, camera track end and placements.
        if (!edited.HasRetainedTimeline(originalDuration, drag.State.Trim, drag.State.CameraScenes, _playbackCameraInfo?.TrackEnd ?? 0, drag.State.Placements))
        { StatusText.Text = LicenseText("VideoClipEmpty"); return; }
        await SaveVideoEditAsync(project, drag.State with { Clips = edited },
            "VideoEditSaveFailed", true, true);
        // After the await, the window may have closed or another project may be open, so the
        // timeline is refreshed only for the same project.
        if (!_windowClosed && IsCurrentRecordingExportProject(project))
        {
            UpdateVideoTimeline();
            EnsureCutPreview();
        }
    }

    private void VideoClipHandle_PointerCanceled(object sender, PointerRoutedEventArgs args)
    { if (_videoClipResize?.PointerId != args.Pointer.PointerId) return; args.Handled = true; CancelVideoClipResize(); }

    private void CancelVideoClipResize()
    {
        if (_videoClipResize is not { } drag) return;
        _videoClipResize = null;
        // The capture is released from the handle stored in the drag, which is the element that
        // captured it.
        drag.Handle.ReleasePointerCaptures();
        if (_windowClosed) return;
        // The tracks are redrawn only while the project video panel is showing.
        if (ShowingProjectVideo && ProjectPanel.Visibility == Visibility.Visible) RedrawVideoTracks();
        UpdateVideoClipControls();
        UpdateVideoHistoryControls();
    }

    private VideoClipResize ResolveClipResize(VideoClipResize drag, global::Windows.Foundation.Point position)
    {
        var deltaX = position.X - drag.Origin.X;
        var deltaY = Math.Abs(position.Y - drag.Origin.Y);
        // Uses a 2-px dead zone that the horizontal travel must also beat, until the resize
        // engages.
        if (drag.Viewport.Scale <= 0 || (!drag.Engaged && Math.Abs(deltaX) < Math.Max(2, deltaY))) return drag;
        // The offset is always applied to Original, so moves never accumulate rounding. At 50
        // px/s, -25 px becomes -0.5 s. A rejected resize (null) falls back to Original.
        var resized = drag.Original.Resize(
            drag.Id, drag.Leading, deltaX / drag.Viewport.Scale, OriginalVideoDuration());
        return drag with { Engaged = true, Draft = resized ?? drag.Original };
    }

    private void RedrawVideoTracks()
    {
        DrawVideoTimelineTracks();
        UpdateVideoFilmstrip();
        DrawVideoClipMarkers();
        DrawCameraSceneTrack();
        UpdateVideoTrimOverlay();
    }

    private void InitializeVideoClipControls()
    {
        VideoTimelineSplitButton.Content = LicenseText("VideoClipSplit");
        SetAccessibleLabel(VideoTimelineSplitButton, "VideoClipSplit");
        ToolTipService.SetToolTip(VideoTimelineSplitButton, LicenseText("VideoClipSplitHelp"));
        VideoTimelineDeleteButton.Content = LicenseText("VideoClipDelete");
        SetAccessibleLabel(VideoTimelineDeleteButton, "VideoClipDelete");
        SetAccessibleLabel(VideoClipLeadingHandle, "VideoClipTrimStart");
        SetAccessibleLabel(VideoClipTrailingHandle, "VideoClipTrimEnd");
        foreach (var handle in new[] { VideoClipLeadingHandle, VideoClipTrailingHandle })
        {
            // Fixes the handle height at 28 px, which PositionVideoClipHandles uses to centre
            // them.
            handle.Height = 28; Canvas.SetTop(handle, VideoTimelineTrackTop + 14);
        }
    }
    private RecordingVideoClips CurrentSourceClips()
    {
        // No source clips exist without trim state or for projects with a browser tutorial.
        if (_videoTrimState is not { } state || HasBrowserTutorial(_openedProject)) return null;
        var originalDuration = OriginalVideoDuration();
        // Absent stored clips, the original single clip spanning the whole recording is used.
        // Clips that fail MatchesDuration for the current length yield null.
        var clips = state.Clips ?? RecordingVideoClips.Original(originalDuration);
        return clips.MatchesDuration(originalDuration) ? clips : null;
    }
    /// <summary>
    /// While a resize is active, its draft is shown in place of the saved clips.
    /// </summary>
    private RecordingVideoClips VisibleSourceClips() => _videoClipResize?.Draft ?? CurrentSourceClips();

    private void UpdateVideoClipControls()
    {
        // A placement selection takes precedence, then a music selection, then caption, clip and
        // camera-scene selections.
        if (HasVideoPlacementSelection)
        {
            VideoTimelineSplitButton.Visibility = Visibility.Collapsed;
            VideoTimelineDeleteButton.Visibility = Visibility.Visible;
            VideoTimelineDeleteButton.IsEnabled = CanEditVideoPlacements;
            return;
        }
        if (HasVideoMusicSelection)
        {
            var available = CanEditVideoMusic && CanEditVideo() && _videoMusicImport == null
                && _recordingPreviewLoad == null;
            VideoTimelineSplitButton.Visibility = VideoTimelineDeleteButton.Visibility = Visibility.Visible;
            // Splitting music needs a loaded asset with a positive Item3 and a seekable session.
            VideoTimelineSplitButton.IsEnabled = available
                && !VideoPlaybackTransitionPending && _videoMusicAsset is { Item3: > 0 }
                && _playbackSession?.CanSeek == true;
            VideoTimelineDeleteButton.IsEnabled = available;
            return;
        }

        var clips = CurrentSourceClips();
        var hasPayload = clips == null ? Visibility.Collapsed : Visibility.Visible;
        var hasCameraScene = _selectedCameraSceneId != null && CurrentCameraScenes() != null;
        VideoTimelineSplitButton.Visibility = hasCameraScene ? Visibility.Visible : hasPayload;
        var captionSelected = HasCaptionSelection;
        // Delete is shown for a caption only when its Index is below zero.
        var captionSelectable = captionSelected && SelectedCaption?.Index < 0;
        VideoTimelineDeleteButton.Visibility = captionSelectable ? Visibility.Visible : hasPayload;
        // Idle means there is something to act on and no save, preview load, resize or engaged
        // track move is in progress.
        var idle = (clips != null || hasCameraScene) && !_savingVideoEdit && _recordingPreviewLoad == null
            && _videoClipResize == null && _videoTrackMove?.Engaged != true;
        // Split also needs a recording of at least 0.2 s and a seekable session.
        VideoTimelineSplitButton.IsEnabled = idle && !captionSelected
            && !VideoPlaybackTransitionPending && OriginalVideoDuration() >= 0.2
            && _playbackSession?.CanSeek == true;
        // Deleting a clip needs more than one clip and a selected id that still exists.
        VideoTimelineDeleteButton.IsEnabled = captionSelected ? captionSelectable && CanAuthorCaptions
            : idle && clips != null && clips.Items.Count > 1
                && _selectedVideoClipId is { } id && clips.Items.Any(clip => clip.Id == id);
    }

    private RecordingVideoClip? SelectVideoClipAt(double time, double y)
    {
        RecordingVideoClip? selected = null;
        // The lane is found from y relative to the track top. A miss, or no source clips, leaves
        // the selection null, so clicking empty space clears it.
        if (_videoTrackRows.LaneAt(y - VideoTimelineTrackTop) is { } lane
            && CurrentSourceClips() is { } clips)
        {
            var clip = clips.Items.FirstOrDefault(clip => clip.Lane == lane && clip.Range.Contains(time));
            // A zero-length match is never selected.
            if (clip.End > clip.Start) selected = clip;
        }
        SetSelectedVideoClip(selected);
        return selected;
    }

    private void SetSelectedVideoClip(RecordingVideoClip? selected)
    {
        // Selecting a clip drops any placement selection in the Media inspector. In the Music
        // inspector it drops the music clip and switches to Steps.
        if (selected != null && _videoInspector == VideoInspector.Media)
        {
            _selectedVideoPlacement = null;
            UpdateVideoMediaInspector();
            DrawVideoPlacementPreview(_playbackSession);
        }
        if (selected != null && _videoInspector == VideoInspector.Music)
        {
            _selectedVideoMusicClip = null;
            SetVideoInspector(VideoInspector.Steps);
            DrawVideoMusicTrack();
        }
        _selectedVideoClipId = selected?.Id;
        // Clip selection excludes camera-scene and caption selection, so both are cleared before
        // the tracks and controls redraw.
        ClearSelectedCameraScene();
        ClearCaptionSelection();
        UpdateVideoTrackRows();
        DrawVideoClipMarkers();
        UpdateVideoClipControls();
    }
}
