/*
 * Edits the trim of the open recording from the main window: loading the stored trim, enabling the
 * trim menu items, and drawing shaded regions and drag handles on the timeline. Handle drags build
 * a draft trim that the overlay shows before anything is saved. SaveVideoEditAsync writes each
 * edit through RecordingComposition on a background task. While it runs it holds the
 * _savingVideoEdit flag, which disables the controls, and afterwards it either applies the new
 * state or reconciles with what is on disk. A preview plays only the retained range, and
 * AdvanceVideoTrimPlayback pauses playback at the trim end.
 */
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using Windows.Media.Playback;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Throws a different exception for an editor change and for a missing source, so the catch in
    /// SaveVideoEditAsync can treat a ProjectFileContentChangedException as a changed original.
    /// </summary>
    OpenedRecordingFile ReadEditorRecording(OpenedProject project, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        if (!IsCurrentRecordingExportProject(project)) throw new RecordingExportEditorChangedException();
        var source = _editorRecording?.Original;
        return source ?? throw new ProjectFileContentChangedException();
    }
    /// <summary>
    /// Returns null when the project has no recording or when loading fails with a video edit
    /// error, which is only traced. An unset workspace-editing flag counts as false.
    /// </summary>
    private RecordingTrimState? ReadVideoTrim(OpenedProject project)
    {
        var path = project.RecordingPath;
        if (path is null) return null;
        try { return RecordingTrimStore.Load(path, project.Manifest.Mode == CaptureMode.Browser, _videoWorkspaceOpenedWithEditing.GetValueOrDefault()); }
        catch (Exception ex) when (IsVideoEditError(ex)) { Trace.TraceWarning("Could not read the recording trim: {0}", ex.Message); return null; }
    }

    private void UpdateVideoTrimControls()
    {
        // A trim needs at least 0.2 s of original video. Setting a start or end point also needs a
        // session that can seek and no pending playback transition.
        bool available = _videoTrimState is not null && OriginalVideoDuration() >= 0.2 && !_savingVideoEdit, seekable = available && !VideoPlaybackTransitionPending && _playbackSession is { CanSeek: true };
        VideoTrimMenu.IsEnabled = available; SetVideoTrimStartItem.IsEnabled = seekable; SetVideoTrimEndItem.IsEnabled = seekable;
        ClearVideoTrimItem.IsEnabled = available && _videoTrimState?.Trim.IsActive == true; PreviewVideoTrimItem.IsEnabled = seekable && _videoTrimState?.Trim.IsActive == true;
        // Every trim refresh also refreshes the canvas, clip, history and inspector controls, so
        // the saving flag reaches all of them through this single call.
        UpdateVideoCanvasControls(); UpdateVideoClipControls(); UpdateVideoHistoryControls(); UpdateCameraInspector(); UpdateVideoCaptionInspector(); UpdateVideoFocusInspector(); UpdateVideoMusicInspector(); UpdateVideoMediaInspector();
    }

    private void UpdateVideoTrimOverlay()
    {
        var duration = OriginalVideoDuration();
        // XAt is meaningless without a positive viewport duration, so the overlay and its label
        // are hidden instead.
        if (_videoTrimState is null || duration < 0.2 || _videoTimelineViewport.Duration <= 0)
        {
            VideoTimelineTrimOverlay.Visibility = VideoTrimRangeText.Visibility = Visibility.Collapsed;
            return;
        }

        Canvas.SetTop(VideoTrimBeforeShade, VideoTimelineTrackTop);
        Canvas.SetTop(VideoTrimAfterShade, VideoTimelineTrackTop);
        Canvas.SetTop(VideoTrimStartHandle, VideoTimelineTrackTop); Canvas.SetTop(VideoTrimEndHandle, VideoTimelineTrackTop); Canvas.SetTop(VideoTrimSecondBeforeShade, VideoTimelineTrackTop + 62d); Canvas.SetTop(VideoTrimSecondAfterShade, VideoTimelineTrackTop + 62d);
        // During a drag the draft trim is drawn instead of the saved one, so the shades follow the
        // pointer before any save.
        var trim = _videoTrimDrag?.Draft ?? _videoTrimState.Trim; var range = trim.ResolvePlayback(duration, BrowserPlaybackTimeline);
        var left = _videoTimelineViewport.XAt(0);
        var start = _videoTimelineViewport.XAt(range.Start);
        var end = _videoTimelineViewport.XAt(range.End);
        var right = _videoTimelineViewport.XAt(_videoTimelineViewport.Duration);
        // Math.Max keeps widths at zero when a boundary lies at or beyond the viewport edge.
        VideoTrimBeforeShade.Width = Math.Max(0, start - left); Canvas.SetLeft(VideoTrimBeforeShade, left);
        VideoTrimAfterShade.Width = Math.Max(0, right - end); Canvas.SetLeft(VideoTrimAfterShade, end);
        VideoTrimSecondBeforeShade.Width = VideoTrimBeforeShade.Width; VideoTrimSecondAfterShade.Width = VideoTrimAfterShade.Width; Canvas.SetLeft(VideoTrimSecondBeforeShade, left); Canvas.SetLeft(VideoTrimSecondAfterShade, end);
        VideoTrimSecondBeforeShade.Visibility = VideoTrimSecondAfterShade.Visibility = _videoTrackRows.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        // The handles are hidden while a track move is engaged, so both gestures cannot compete
        // for the pointer.
        VideoTrimStartHandle.Visibility = VideoTrimEndHandle.Visibility = (_videoTrackMove?.Engaged ?? false) ? Visibility.Collapsed : Visibility.Visible;
        // Handles are centred on their boundary by shifting left by half their width.
        Canvas.SetLeft(VideoTrimStartHandle, start - VideoTrimStartHandle.Width / 2);
        Canvas.SetLeft(VideoTrimEndHandle, end - VideoTrimEndHandle.Width / 2);
        VideoTimelineTrimOverlay.Visibility = Visibility.Visible;
        VideoTrimRangeText.Visibility = trim.IsActive ? Visibility.Visible : Visibility.Collapsed;
        // The label uses Resolve without the browser timeline, while the shades use
        // ResolvePlayback, so the text shows unmapped times.
        var resolved = trim.Resolve(duration); VideoTrimRangeText.Text = $"{FormatTrimBoundary(resolved.Start)} – {FormatTrimBoundary(resolved.End)}";
    }

    /// <summary>
    /// Rounds to tenths of a second after clamping to 0..1e8 s. For example, 3725.46 gives whole
    /// 37255 and "1:02:05.5", and 65.04 gives 650 and "01:05.0". Hours are cast from TotalHours, so
    /// they do not wrap at 24.
    /// </summary>
    static string FormatTrimBoundary(double seconds)
    {
        var whole = (long)Math.Round(Math.Clamp(seconds, 0, 1e8) * 10, MidpointRounding.AwayFromZero);
        var time = TimeSpan.FromMilliseconds(whole * 100);
        return time.TotalHours >= 1
            ? string.Create(CultureInfo.InvariantCulture, $"{(long)time.TotalHours}:{time.Minutes:00}:{time.Seconds:00}.{whole % 10}")
            : string.Create(CultureInfo.InvariantCulture, $"{time.Minutes:00}:{time.Seconds:00}.{whole % 10}");
    }

    private async void SetVideoTrimStart_Click(object sender, RoutedEventArgs e) => await SetVideoTrimBoundaryAsync(true);
    private async void SetVideoTrimEnd_Click(object sender, RoutedEventArgs e) => await SetVideoTrimBoundaryAsync(false);
    /// <summary>
    /// Clearing saves the default RecordingTrim value through the same path as any other trim
    /// change.
    /// </summary>
    private async void ClearVideoTrim_Click(object sender, RoutedEventArgs e) => await SaveVideoTrimAsync(default);

    private async Task SaveVideoTrimAsync(RecordingTrim next)
    {
        if (_windowClosed || !ShowingProjectVideo || _savingVideoEdit || _videoTrimState is not { } state || _openedProject is not { RecordingPath: not null } project) return;
        // A user without editing entitlement sees the license prompt here, and the save stops.
        if (!await RequireVideoEditingAccessAsync()) return;
        // This is checked after the awaited access check, because the project may have changed
        // during the await. Saving an unchanged trim is skipped.
        if (next == state.Trim || !IsCurrentRecordingExportProject(project)) return;

        await SaveVideoEditAsync(project, state with { Trim = next }, "VideoTrimSaveFailed");
    }

    /// <summary>
    /// Central save for every video edit. It returns true only when the composition update finished
    /// and the same project and edit history are still current. All other outcomes return false,
    /// and the failure message goes to the status text and to reportFailure.
    /// </summary>
    private async Task<bool> SaveVideoEditAsync(
        OpenedProject project, RecordingTrimState updated, string failureKey, bool recordHistory = true,
        bool showAccessPrompt = true, Action<string?>? reportFailure = null, string? stagedMusic = null,
        IReadOnlyDictionary<Guid, string>? stagedAssets = null, Action? authorizePublish = null,
        CancellationToken cancellationToken = default)
    {
        // Refuses a second concurrent save, saves while camera examples are open, and updates that
        // change no edits.
        if (_savingVideoEdit || _cameraExamplesOpen || _videoTrimState is not { } before || project.RecordingPath is not { } path || !IsCurrentRecordingExportProject(project) || before.HasSameEdits(updated)) return false;
        var original = _editorRecordingFile;
        // A recording file that is no longer current cannot be composed, so the stale preview is
        // invalidated instead.
        if (original?.IsCurrent == false) { InvalidateChangedRecordingPreview(); return false; }
        var duration = OriginalVideoDuration();
        updated = updated.AsSaved();
        // The history object is captured so later checks can tell whether a different history
        // replaced it while the save awaited.
        var history = _videoEditHistory;
        var changedMedia = !RecordingMediaPlacements.Same(before.Placements, updated.Placements);
        // Decided before saving: the browser tutorial preview is reloaded in the finally block
        // only if _videoTrimState is still this exact object by then.
        var refreshTutorial = (changedMedia && _activeRecordingPreview?.Tutorial is not null) || (HasBrowserTutorial(project) && _recordingPreviewLoad is not null) ? updated : null;
        // Setting the flag before refreshing the controls makes them disabled, because
        // availability requires no save in progress.
        _savingVideoEdit = true;
        ProjectPlayer.MediaPlayer?.Pause();
        CancelVideoTrimPlayback();
        UpdateVideoTrimControls();
        // Without a cancellable caller token, the window's lifetime token bounds the save.
        var token = cancellationToken.CanBeCanceled ? cancellationToken : _lifetimeCancellation.Token;
        try
        {
            // Value 1 marks a missing access right, so the access prompt can be shown after error
            // handling, and only if the project is still current.
            byte failure = 0;
            try
            {
                // Focus, music and corrections count as changed by reference identity, not by
                // content.
                var recording = ReadEditorRecording(project, token); var changedCaptions = before.ManualCaptions != updated.ManualCaptions || !ReferenceEquals(before.CaptionCorrections, updated.CaptionCorrections); var changedFocus = !ReferenceEquals(before.Focus, updated.Focus); var changedMusic = !ReferenceEquals(before.Music, updated.Music);
                // The caption preview is built from the current tutorial before the background
                // work, so it can be applied without reloading if the tutorial is still the same
                // afterwards.
                var originalCaptionPreview = _activeRecordingPreview?.Tutorial; RecordingTutorialPreview? captionPreview = null; if (changedCaptions && updated is { ManualCaptions: { } manual, CaptionCorrections: { } corrections }) captionPreview = originalCaptionPreview?.WithCaptionEdits(manual, corrections);
                // Published output is updated when music is staged or when the caption or music
                // text differs between the old and new state.
                await Task.Run(async () =>
                {
                    await RecordingComposition.UpdateAsync(new(path, duration, before, updated, CanEditVideo), recording, token, stagedMusic, stagedAssets,
                        updatePublished: stagedMusic is not null ||
                            !RecordingTrimStore.SameText(RecordingComposition.CaptionText(before.ManualCaptions, before.CaptionCorrections), RecordingComposition.CaptionText(updated.ManualCaptions, updated.CaptionCorrections)) ||
                            !RecordingTrimStore.SameText(RecordingComposition.MusicText(before.Music), RecordingComposition.MusicText(updated.Music)),
                        authorizePublish: authorizePublish);
                }, token);
                // If the project or history changed during the await, this result is dropped
                // without touching state.
                if (!IsCurrentRecordingExportProject(project) || _videoEditHistory != history) return false;
                _videoTrimState = updated;
                ReconcileVideoEditSelection();
                // The prepared caption preview is applied only when the preview still holds the
                // same tutorial snapshot. Otherwise speech is rebuilt.
                if (changedCaptions) { if (captionPreview is not null) { if (ReferenceEquals(_activeRecordingPreview?.Tutorial, originalCaptionPreview)) _activeRecordingPreview?.ApplyCaptionPreview(captionPreview); else UpdateRecordingSpeech(false); } UpdatePlaybackOverlays(); DrawTimelineCaptions(); }
                if (changedFocus) { UpdatePlaybackOverlays(); UpdateVideoTimeline(); }
                if (changedMusic) UpdateVideoTimeline();
                if (changedMedia) { UpdateVideoCanvasLayout(); UpdatePlaybackOverlays(); UpdateVideoTimeline(); }
                // Undo history receives the before and after pair only when recordHistory is set.
                if (recordHistory) history.Record(before, updated); return true;
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested) { }
            catch (RecordingEditAccessException) { failure = 1; }
            catch (Exception exception) when (IsVideoEditError(exception))
            {
                // Another save may have completed changes while this one could
                // not read its tutorial snapshot. In that case the old source
                // token is expected to be stale and must not undo the later
                // state, restart playback, or invalidate the newer preview.
                if (IsCurrentRecordingExportProject(project) && _videoEditHistory == history)
                {
                    // A changed original or a missing editor source cannot be reconciled, so the
                    // preview is invalidated and the user is told the source changed.
                    if (original?.IsCurrent == false || exception is ProjectFileContentChangedException)
                    {
                        InvalidateChangedRecordingPreview();
                        reportFailure?.Invoke(LicenseText("VideoOriginalSourceChanged"));
                        return false;
                    }
                    // The trim is reloaded from disk. If the history no longer matches it,
                    // DiscardIfDiverged drops the history, and that choice selects the
                    // history-changed message below.
                    var current = ReadVideoTrim(project);
                    var discarded = history.DiscardIfDiverged(current);
                    // When the disk state differs from the pre-save state, the editor adopts the
                    // disk state rather than keeping a value that may never have been written.
                    if (current is null || current.HasBrowserTutorial != before.HasBrowserTutorial || current.UsesUnsavedStandardCanvas != before.UsesUnsavedStandardCanvas || !current.HasSameEdits(before))
                    {
                        CancelRecordingPreviewLoad();
                        _videoTrimState = current;
                        ReconcileVideoEditSelection();
                        if (_activeRecordingPreview is { } preview)
                        {
                            // With no trim state, or a tutorial preview that the project no longer
                            // supports, the original recording is restored. Otherwise the tutorial
                            // is refreshed for the reloaded state.
                            if (current is null || (preview.Tutorial is not null && !HasBrowserTutorial(project)))
                                RestoreOriginalRecording(preview, false);
                            else if (preview.Tutorial is not null) refreshTutorial = current;
                        }
                        UpdatePlaybackOverlays(); UpdateVideoTimeline();
                    }

                    var key = current is null ? "VideoTrimLoadFailed" : discarded ? "VideoEditHistoryChanged" : exception switch { RecordingMediaChangedException => "VideoMediaSourceChanged", RecordingExportSourceChangedException => "VideoCaptionSourceChanged", _ => null };
                    var message = key is null ? exception.Message : LicenseText(key);
                    // Errors without a specific key are shown as the exception message inside the
                    // caller's failure text.
                    StatusText.Text = key is null ? LicenseText(failureKey, message) : message;
                    reportFailure?.Invoke(message);
                }
            }
            if (failure == 1 && showAccessPrompt && IsCurrentRecordingExportProject(project) && _videoEditHistory == history) await RequireVideoEditingAccessAsync();
        }
        finally
        {
            // Always clears the saving flag. UI refresh is skipped once the window has closed.
            _savingVideoEdit = false;
            if (!_windowClosed)
            {
                UpdateVideoTrimControls(); UpdateVideoTrimOverlay();
                UpdateOriginalVideoExport();
                UpdateOriginalCaptionExport();
                // Either the browser tutorial preview is reloaded, when the saved state still
                // stands, or the cut preview is ensured.
                if (refreshTutorial is not null && ReferenceEquals(_videoTrimState, refreshTutorial)) { CancelRecordingPreviewLoad(); _ = ShowBrowserTutorialPreviewAsync(project, false, true); }
                else EnsureCutPreview();
            }
        }
        // Reached after cancellation, an access failure or any handled edit error.
        return false;
    }

    private bool CanEditVideo() => ExportEntitlementPolicy.AllowsVideoEditing(CurrentExportEntitlement());

    /// <summary>
    /// Returns true only when already entitled. After the license center closes it still returns
    /// false, so the caller must retry the action.
    /// </summary>
    private async Task<bool> RequireVideoEditingAccessAsync()
    {
        if (CanEditVideo()) return true;
        ProjectPlayer.MediaPlayer?.Pause(); CancelVideoTrimPlayback();
        var message = LicenseText("ExportEditedVideoRequiresPro"); StatusText.Text = message;
        try { await ShowLicenseCenterAsync(message); }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested) { }
        catch (Exception error) when (IsVideoEditError(error)) { if (!_windowClosed) StatusText.Text = LicenseText("VideoTrimSaveFailed", error.Message); }
        return false;
    }

    private void PreviewVideoTrim_Click(object sender, RoutedEventArgs e)
    {
        // Preview needs an active trim, a seekable session and an existing media player.
        if (VideoPlaybackTransitionPending || _videoTrimState is not { Trim.IsActive: true } state || _playbackSession is not { CanSeek: true } session || ProjectPlayer.MediaPlayer is not { } player) return;
        // Uses PlaybackTimeline, so the seek and stop times are in playback output positions.
        var retained = state.Trim.ResolvePlayback(OriginalVideoDuration(), PlaybackTimeline);
        if (retained.Duration <= 0)
        {
            StatusText.Text = LicenseText("VideoTrimNoRetainedVideo");
            return;
        }

        try
        {
            CancelVideoTrimPlayback();
            // The retained window is stored before seeking. The timer starts only if
            // QueueVideoSeek left that window in place.
            _videoTrimPlayback = new VideoTrimPlayback(session, TimeSpan.FromSeconds(retained.Start), TimeSpan.FromSeconds(retained.End));
            QueueVideoSeek(RecordingPlaybackSeek.FromOutput(retained.Start, PlaybackTimeline, true));
            if (_videoTrimPlayback is not null) _videoTrimTimer?.Start();
        }
        catch (Exception error) when (IsVideoEditError(error))
        {
            CancelVideoTrimPlayback();
            StatusText.Text = LicenseText("VideoTrimPreviewFailed");
        }
    }

    /// <summary>
    /// Stops the trim preview once playback reaches the trim end, and abandons it when the view or
    /// session changes.
    /// </summary>
    private void AdvanceVideoTrimPlayback()
    {
        if (_videoTrimPlayback is not { } trim) return;
        // A replaced session, hidden panel or other workspace ends the preview, because its times
        // belong to the old session.
        if (_windowClosed || !ShowingProjectVideo || ProjectPanel.Visibility != Visibility.Visible || trim.Session != _playbackSession || ProjectPlayer.MediaPlayer is not { } player)
        {
            CancelVideoTrimPlayback();
            return;
        }

        // Waiting through a pending transition keeps the preview alive until the position is
        // meaningful again.
        if (VideoPlaybackTransitionPending) return;

        try
        {
            var position = trim.Session.Position;
            // A position more than 40 ms before the start means playback was moved away, so the
            // preview ends without pausing.
            if (position < trim.Start - TimeSpan.FromMilliseconds(40))
            {
                CancelVideoTrimPlayback();
                return;
            }

            if (position < trim.End && trim.Session.PlaybackState != MediaPlaybackState.None)
                return;

            CancelVideoTrimPlayback();
            player.Pause();
            // The paused playhead is moved to the trim end only when that end lies before the end
            // of playback.
            if (trim.End.TotalSeconds < PlaybackDuration())
                QueueVideoSeek(RecordingPlaybackSeek.FromOutput(trim.End.TotalSeconds, PlaybackTimeline, false));
        }
        catch (Exception error) when (IsVideoEditError(error))
        {
            CancelVideoTrimPlayback();
            StatusText.Text = LicenseText("VideoTrimPreviewFailed");
        }
    }

    private void CancelVideoTrimPlayback()
    {
        _videoTrimPlayback = null;
        _videoTrimTimer?.Stop();
    }

    private async void VideoTrimHandle_PointerPressed(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
    {
        if (_savingVideoEdit || _videoTrackMove is not null || _videoClipResize is not null || _videoTrimState is not { } state || _videoTrimDrag is not null || sender is not FrameworkElement handle || !e.GetCurrentPoint(handle).Properties.IsLeftButtonPressed) return;
        e.Handled = true;
        if (!CanEditVideo()) { await RequireVideoEditingAccessAsync(); return; }
        // Without pointer capture, the drag would lose moves outside the handle, so it is not
        // started.
        if (!handle.CapturePointer(e.Pointer)) return;
        CancelVideoTrimPlayback();
        ProjectPlayer.MediaPlayer?.Pause();
        var start = ReferenceEquals(handle, VideoTrimStartHandle);
        var range = state.Trim.ResolvePlayback(OriginalVideoDuration(), BrowserPlaybackTimeline);
        var origin = e.GetCurrentPoint(VideoTimelineContent).Position.X;
        // The offset keeps the boundary from jumping to the pointer. If the pointer is pressed at
        // x 105 on a boundary at 100, the offset is 5, and moving to 205 maps the time at x 200.
        var boundaryX = _videoTimelineViewport.XAt(start ? range.Start : range.End);
        _videoTrimDrag = new VideoTrimDrag(e.Pointer.PointerId, start, origin, origin - boundaryX, state.Trim);
    }

    private void VideoTrimHandle_PointerMoved(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
    {
        if (_videoTrimDrag is not { } drag || drag.PointerId != e.Pointer.PointerId || _videoTrimState is not { } state) return;
        e.Handled = true;
        var x = e.GetCurrentPoint(VideoTimelineContent).Position.X;
        // Moves under 2 units count as jitter and reset the draft to the saved trim.
        if (Math.Abs(x - drag.Origin) < 2)
        {
            _videoTrimDrag = drag with { Draft = state.Trim };
            UpdateVideoTrimOverlay();
            return;
        }
        var editorTime = _videoTimelineViewport.TimeAt(x - drag.Offset);
        // The editor time is mapped back to source time through the browser timeline, because
        // TrySetBoundary works on the original video.
        var input = BrowserPlaybackTimeline?.SourceTimeFor(editorTime) ?? editorTime;
        // A rejected boundary leaves the previous draft in place.
        if (state.Trim.TrySetBoundary(OriginalVideoDuration(), input, drag.Start, out var next))
        {
            _videoTrimDrag = drag with { Draft = next };
            UpdateVideoTrimOverlay();
        }
    }

    private void VideoTrimHandle_PointerCanceled(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
    {
        if (_videoTrimDrag?.PointerId != e.Pointer.PointerId) return;
        CancelVideoTrimDrag();
        e.Handled = true;
    }

    /// <summary>
    /// Capture is released on whichever handle started the drag, and the overlay falls back to the
    /// saved trim.
    /// </summary>
    private void CancelVideoTrimDrag()
    {
        if (_videoTrimDrag is not { } drag) return;
        _videoTrimDrag = null;
        (drag.Start ? VideoTrimStartHandle : VideoTrimEndHandle).ReleasePointerCaptures();
        UpdateVideoTrimOverlay();
    }

    /// <summary>
    /// Lists the exception types treated as recoverable edit failures. Any other exception
    /// propagates from the handlers that use this filter.
    /// </summary>
    private static bool IsVideoEditError(Exception error) => error is IOException or InvalidDataException or UnauthorizedAccessException or System.Text.Json.JsonException or COMException or ArgumentException or InvalidOperationException;
    private bool ShowingProjectVideo => _projectWorkspace == ProjectEditorWorkspace.Video;
}
