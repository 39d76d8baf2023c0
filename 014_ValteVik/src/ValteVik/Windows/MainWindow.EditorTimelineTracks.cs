/*
 * Drives the video editor's timeline tracks. It decodes filmstrip thumbnails into timeline image
 * cells in the background, builds and highlights the track-label rail, turns vertical pointer
 * drags into clip moves between lanes, and loads or releases the editor recording and its browser
 * narration. The loader and the stop path share each filmstrip session through its Loading flag
 * and the two active-session fields, so whichever finishes last disposes it. Track moves stay in
 * _videoTrackMove from pointer handling until they engage or are cancelled, and rows sit 62 pixels
 * apart from VideoTimelineTrackTop. LoadVideoTrim resets this state for each opened project and
 * starts a narration capture task that ReadEditorNarrationAsync later awaits and revalidates.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using ValteVik.Windows.Project;
using ValteVik.Windows.Services;
using Windows.Storage.Streams;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Decodes the pending filmstrip thumbnails of a session, one at a time,
    /// from the live-camera reader or the source video reader.
    /// </summary>
    private async Task LoadVideoFilmstripAsync(FilmstripSession session)
    {
        // Stopping the session cancels this token. It is checked before each frame and again after
        // decoding, so the results of a stopped session are not stored into its cleared Pending
        // and Frames.
        CancellationToken token = session.Cancellation.Token;
        // Each kind of session queues on its own semaphore, so a camera session does not wait
        // behind a source-video session.
        SemaphoreSlim decoder = session.Camera is null ? _filmstripDecoder : _cameraFilmstripDecoder;
        try
        {
            // If cancellation happens during this wait, no slot was taken and the Release in the
            // inner finally is never reached.
            await decoder.WaitAsync(token);
            try
            {
                if (session.Camera is { } camera)
                {
                    // The ??= reuses a camera reader already opened on this session instead of
                    // opening another.
                    session.CameraReader ??= await CameraFilmstripFrameReader.OpenAsync(camera, token);
                    while (session.Pending.Count > 0)
                    {
                        token.ThrowIfCancellationRequested();
                        // Pending maps each requested time to the image cells waiting on it. The
                        // first key is taken on each pass and removed below, so the loop ends once
                        // every request is served or the dictionary is cleared.
                        TimeSpan time = session.Pending.Keys.First();
                        BitmapImage? bitmap = null;
                        try
                        {
                            CameraFilmstripFrameReader reader = session.CameraReader!;
                            using IRandomAccessStream? frame = await reader.ReadAsync(time, session.Tolerance, token);
                            if (frame is not null)
                            {
                                // Rewinding makes the bitmap read the frame from its first byte,
                                // whatever position the reader left the stream at.
                                frame.Seek(0);
                                bitmap = new();
                                await bitmap.SetSourceAsync(frame).AsTask(token);
                            }
                        }
                        catch (Exception error) when (IsFilmstripMediaError(error))
                        {
                            // A frame that fails to read or decode is logged and left as a null
                            // bitmap, so one bad time does not stop the rest of the strip.
                            Trace.TraceWarning("Could not read a timeline thumbnail: {0}", error.Message);
                        }
                        token.ThrowIfCancellationRequested();
                        // The result, null included, is stored and handed to every waiting cell,
                        // and the time leaves Pending either way, so this loop does not retry a
                        // failed frame.
                        session.Store(time, bitmap);
                        if (session.Pending.Remove(time, out List<Image>? cells))
                            foreach (Image element in cells)
                                element.Source = bitmap;
                        bitmap = null;
                    }
                    return;
                }
                // Non-camera sessions read from the source file, but a camera reader already on
                // the session is still preferred below.
                session.Reader ??= await VideoFilmstripFrameReader.OpenAsync(session.SourcePath, token);
                while (session.Pending.Count > 0)
                {
                    token.ThrowIfCancellationRequested();
                    TimeSpan time = session.Pending.Keys.First();
                    BitmapImage? bitmap = null;
                    try
                    {
                        CameraFilmstripFrameReader? cameraReader = session.CameraReader;
                        using IRandomAccessStream? frame = cameraReader is null
                            ? await session.Reader!.ReadAsync(time, token)
                            : await cameraReader.ReadAsync(time, session.Tolerance, token);
                        if (frame is not null)
                        {
                            frame.Seek(0);
                            bitmap = new();
                            await bitmap.SetSourceAsync(frame).AsTask(token);
                        }
                    }
                    catch (Exception error) when (IsFilmstripMediaError(error))
                    {
                        Trace.TraceWarning("Could not read a timeline thumbnail: {0}", error.Message);
                    }
                    token.ThrowIfCancellationRequested();
                    session.Store(time, bitmap);
                    if (session.Pending.Remove(time, out List<Image>? cells))
                        foreach (Image element in cells)
                            element.Source = bitmap;
                    bitmap = null;
                }
            }
            finally
            {
                decoder.Release();
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
        catch (Exception error) when (IsFilmstripMediaError(error))
        {
            // Errors outside the per-frame try, such as failing to open the reader, mark the whole
            // session unavailable and drop all its pending requests.
            Trace.TraceWarning("Could not open the timeline filmstrip: {0}", error.Message);
            session.Unavailable = true;
            session.Pending.Clear();
        }
        finally
        {
            // Loading is cleared before the ownership check. A session stopped or replaced while
            // loading was left undisposed by StopFilmstrip, so it is disposed here once it is
            // neither active session.
            session.Loading = false;
            if (!ReferenceEquals(_videoFilmstrip, session) &&
                !ReferenceEquals(_cameraFilmstrip, session))
                DisposeFilmstrip(session);
        }
    }

    /// <summary>
    /// Exception types treated as recoverable media failures. Subclasses match too, so
    /// ObjectDisposedException counts through InvalidOperationException and ArgumentNullException
    /// through ArgumentException. Anything else escapes the loader.
    /// </summary>
    private static bool IsFilmstripMediaError(Exception error) =>
        error is COMException or IOException or UnauthorizedAccessException
            or InvalidDataException or InvalidOperationException
            or NotSupportedException or ArgumentException
            or TypeLoadException or NotImplementedException;

    private void StopVideoFilmstrip()
    {
        StopFilmstrip(ref _videoFilmstrip, VideoTimelineFilmstrip);
        StopFilmstrip(ref _cameraFilmstrip, VideoTimelineCameraFilmstrip);
    }

    private static void StopFilmstrip(ref FilmstripSession? active, Canvas canvas)
    {
        if (active is not { } session) return;
        // The field is cleared first so that a running loader's finally sees the session as
        // inactive and disposes it itself.
        active = null;
        session.Cancellation.Cancel();
        session.Pending.Clear();
        session.Frames.Clear();
        canvas.Children.Clear();
        // A session that is still loading keeps using its token and readers, so its disposal is
        // left to LoadVideoFilmstripAsync.
        if (!session.Loading)
            DisposeFilmstrip(session);
    }

    private static void DisposeFilmstrip(FilmstripSession session)
    {
        session.Cancellation.Dispose();
        if (session.CameraReader is { } reader)
            _ = Task.Run(reader.Dispose);
        session.Reader = null;
    }

    /// <summary>
    /// Pauses follow-the-playhead scrolling while the user owns the viewport.
    /// </summary>
    private void VideoTimelineScroll_ViewChanged(object sender, ScrollViewerViewChangedEventArgs args)
    {
        // An offset within 1 pixel of the one last set by code counts as the app's own scroll and
        // keeps following on. Any other change is the user's: following stays paused while the
        // gesture is intermediate and for 1400 ms of TickCount64 time after it.
        double offset = ((ScrollViewer)sender).HorizontalOffset;
        if (_videoTimelineProgrammaticOffset is { } programmaticOffset &&
            Math.Abs(offset - programmaticOffset) < 1)
            _videoTimelineUserScrolling = false;
        else
        {
            _videoTimelineUserScrolling = args.IsIntermediate;
            _nextVideoTimelineFollow = Environment.TickCount64 + 1400;
        }
        // The programmatic marker lasts until the view settles, so the intermediate steps of an
        // animated scroll still match it.
        if (!args.IsIntermediate)
            _videoTimelineProgrammaticOffset = null;
        UpdateVideoFilmstrip();
    }

    /// <summary>
    /// Background for the highlighted track label.
    /// </summary>
    private static SolidColorBrush VideoTrackDropFill => App.AccentSelectionBrush;

    /// <summary>
    /// Lays out the track rows and highlights the track of the selected or
    /// moving clip. The rail is rebuilt only when its layout changed.
    /// </summary>
    private void UpdateVideoTrackRows()
    {
        RecordingVideoClips? clips = VisibleSourceClips();
        bool moving = _videoTrackMove is { Engaged: true };
        VideoTrackRows rows = VideoTrackRows.Resolve(clips, moving);
        _videoTrackRows = rows;
        bool hasCamera = clips is not null;
        bool hasSceneTrack = CurrentCameraScenes() is not null;
        // Lane to highlight. It is -1, the camera button's tag, when a scene is selected; the drop
        // destination during an engaged move; otherwise the selected clip's lane, or null so
        // nothing lights up.
        int? target = hasSceneTrack && _selectedCameraSceneId is not null ? -1
            : moving ? _videoTrackMove!.Destination
            : clips?.Items.Where(clip => clip.Id == _selectedVideoClipId)
                .Select(clip => (int?)clip.Lane).FirstOrDefault();
        bool hasCaptions = HasTimelineCaptions;
        bool hasFocus = HasVideoFocusTrack;
        bool hasMusic = HasVideoMusicTrack;
        var drawn = (rows, hasCamera, target, hasSceneTrack, hasCaptions, hasFocus, hasMusic);
        // drawn is a value tuple, so equality compares every field, and unchanged state skips all
        // work.
        if (_drawnTrackLabels == drawn) return;
        // The rail is rebuilt when nothing was drawn yet or any field other than the target
        // changed. A target-only change, such as moving the highlight from lane 0 to lane 1, just
        // recolors the existing buttons below.
        bool layout = _drawnTrackLabels is not var (drawnRows, drawnCamera, _,
            drawnScenes, drawnCaptions, drawnFocus, drawnMusic) ||
            drawnRows != rows || drawnCamera != hasCamera ||
            drawnScenes != hasSceneTrack ||
            drawnCaptions != hasCaptions ||
            drawnFocus != hasFocus || drawnMusic != hasMusic;
        _drawnTrackLabels = drawn;
        // The caller's hasCamera (source clips exist) arrives as the visible parameter, and
        // hasSceneTrack arrives as hasCamera.
        if (layout) UpdateVideoTrackRail(
            rows, hasCamera, hasSceneTrack, hasCaptions, hasFocus, hasMusic);
        foreach (Button track in VideoTimelineTrackLabels.Children.OfType<Button>())
        {
            // A label lights up only if its Tag is an int equal to target. Clip lanes and the
            // camera's -1 are the tags set in this file.
            bool hot = track.Tag is int lane && lane == target;
            track.Background = hot ? VideoTrackDropFill : null;
        }
    }

    private void UpdateVideoTrackRail(
        VideoTrackRows rows,
        bool visible,
        bool hasCamera,
        bool hasCaptions,
        bool hasFocus,
        bool hasMusic)
    {
        // The first clip row fits in the base heights of 128 and 112. Each further clip row and
        // the camera row add 62, and captions and focus add 28 each. Example: two rows, a camera
        // row and captions give (2 - 1 + 1) * 62 + 28 = 152, so the track row becomes 280 and the
        // content 264.
        double railHeight = (rows.Count - 1 + (hasCamera ? 1 : 0)) * 62d +
                            (hasCaptions ? 28d : 0) +
                            (hasFocus ? 28d : 0) +
                            (hasMusic ? VideoMusicTrackPitch : 0);
        VideoTimelineTrackRow.Height = new GridLength(128 + railHeight);
        VideoTimelineContent.Height = 112 + railHeight;
        VideoTimelineTrackRail.Visibility =
            visible || hasCamera || hasCaptions || hasFocus || hasMusic
            ? Visibility.Visible : Visibility.Collapsed;
        ToolTipService.SetToolTip(
            VideoTimelineContent, visible ? LicenseText("VideoClipMoveTrackHelp") : null);
        // Labels are rebuilt from scratch and appended in order: captions, clip rows, camera,
        // focus, then music.
        VideoTimelineTrackLabels.Children.Clear();
        if (hasCaptions)
            AddCaptionTrackHeader();
        for (int row = 0; visible && row < rows.Count; row++)
        {
            // Row 0 shows FirstLane and every later row shows SecondLane, which must then have a
            // value.
            int lane = row == 0 ? rows.FirstLane : rows.SecondLane!.Value;
            string label = LicenseText("VideoTrackLabel", lane + 1);
            var labelContent = new StackPanel {
                Orientation = Orientation.Horizontal, Spacing = 4
            };
            labelContent.Children.Add(new FontIcon()
            {
                Glyph = "\uE768", FontSize = 11,
            });
            // Lane numbers appear only when there is more than one row; a single track shows just
            // the icon.
            if (rows.Count > 1)
                labelContent.Children.Add(new TextBlock()
                {
                    Text = (lane + 1).ToString(), FontSize = 10,
                });
            var track = new Button
            {
                Width = 59, Height = 56, Content = labelContent,
                Tag = lane, HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                BorderThickness = default, Padding = default,
            };
            track.Click += (_, _) => SelectVideoTrack(lane);
            AutomationProperties.SetName(track, label);
            ToolTipService.SetToolTip(track, label);
            // Each row sits 62 pixels below the one before it, the same pitch VideoTrackTop uses.
            Canvas.SetTop(track, VideoTimelineTrackTop + row * 62d);
            VideoTimelineTrackLabels.Children.Add(track);
        }
        if (hasCamera)
        {
            // The -1 tag matches target when a camera scene is selected, so this button takes the
            // highlight.
            var track = new Button
            {
                Width = 59, Height = 56, Tag = -1,
                Content = new FontIcon
                {
                    Glyph = "\uE714", FontSize = 11,
                },
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                BorderThickness = default, Padding = default,
            };
            track.Click += (_, _) => SelectCameraTrack();
            string label = LicenseText("VideoCameraTrack");
            AutomationProperties.SetName(track, label);
            ToolTipService.SetToolTip(track, label);
            Canvas.SetTop(track, CameraSceneTrackTop);
            VideoTimelineTrackLabels.Children.Add(track);
        }
        if (hasFocus)
            AddVideoFocusTrackHeader();
        if (hasMusic)
            AddVideoMusicTrackHeader();
    }

    /// <summary>
    /// Selects the lane's clip under the playhead, or else the lane's first clip.
    /// </summary>
    private void SelectVideoTrack(int lane)
    {
        // Clicking a track label does nothing while a track move or clip resize is in progress.
        if (_videoTrackMove is not null || _videoClipResize is not null) return;
        if (CurrentSourceClips() is not { } clips) return;
        RecordingVideoClip[] lanes = clips.Items
            .Where(clip => clip.Lane == lane).ToArray();
        // A lane that already holds the selection keeps it, so clicking its label again does not
        // jump to another clip.
        if (lanes.Length == 0 || lanes.Any(clip => clip.Id == _selectedVideoClipId))
            return;
        // The playback position is mapped to source time because clip ranges are in source
        // seconds. Without a playback session it starts from zero.
        double source = SourcePositionForPlayback(
            _playbackSession?.Position ?? TimeSpan.Zero).TotalSeconds;
        // Example: at 12 s, a lane with clips covering 0–10 and 15–20 has no clip containing 12,
        // so its first clip is selected.
        RecordingVideoClip clip = lanes.FirstOrDefault(
            clip => clip.Range.Contains(source), lanes[0]);
        SetSelectedVideoClip(clip);
    }

    private double VideoTrackTop(int lane, Guid? clipId = null)
    {
        // The clip being dragged follows the pointer's offset instead of its lane's row.
        if (_videoTrackMove is { Engaged: true } move &&
            move.Clip.Id == clipId)
            return VideoTimelineTrackTop + move.Offset;
        // RowFor results below zero are clamped to the top row. Row 1 lies 62 pixels below it.
        return VideoTimelineTrackTop +
               Math.Max(0, _videoTrackRows.RowFor(lane)) * 62d;
    }

    /// <summary>
    /// Engages a track move once the pointer has travelled further vertically
    /// than horizontally (and at least 4 pixels), then places the clip on the
    /// drop rows.
    /// </summary>
    private VideoTrackMove ResolveVideoTrackMove(VideoTrackMove move, global::Windows.Foundation.Point point)
    {
        double vertical = point.Y - move.Origin.Y;
        double horizontal = Math.Abs(point.X - move.Origin.X);
        // Until engaged, the drag must be mostly vertical and at least 4 pixels. 3 down and 1
        // across stays idle, 10 down and 6 across engages, and 5 down and 8 across does not. Once
        // engaged, it stays engaged.
        if (!move.Engaged && Math.Abs(vertical) < Math.Max(4, horizontal))
            return move;

        // PlaceMove turns the signed vertical distance from the clip's own lane into a drawing
        // offset and a destination lane.
        VideoTrackRows rows = move.DropRows;
        (double offset, int destination) = rows.PlaceMove(
            move.Clip.Lane, vertical);
        return move with {
            Engaged = true, Offset = offset, Destination = destination,
        };
    }

    /// <summary>
    /// Moves the grabbed clip between tracks with the pointer.
    /// Returns whether this pointer owns the gesture.
    /// </summary>
    private bool ContinueVideoTrackMove(PointerRoutedEventArgs args)
    {
        if (_videoTrackMove is not { } gesture) return false;
        global::Windows.Foundation.Point point = args.GetCurrentPoint(RootLayout).Position;
        VideoTrackMove move = ResolveVideoTrackMove(gesture, point);
        if (!move.Engaged)
        {
            // While the move is not engaged, sideways jitter under 4 pixels keeps the gesture
            // pending. Larger sideways motion drops it and returns false so the pointer is handled
            // elsewhere.
            if (Math.Abs(point.X - gesture.Origin.X) < 4) return true;
            _videoTrackMove = null;
            return false;
        }
        // Without editing access, the move is abandoned and access is requested without awaiting.
        if (!CanEditVideo())
        {
            CancelVideoTrackMove();
            _ = RequireVideoEditingAccessAsync();
            return true;
        }
        // Records compare by value, so an unchanged move skips the redraws.
        if (move == gesture) return true;
        // Stop trim playback and the player when the move first engages.
        if (!gesture.Engaged)
        {
            CancelVideoTrimPlayback();
            ProjectPlayer.MediaPlayer?.Pause();
        }
        _videoTrackMove = move;
        UpdateVideoClipControls();
        UpdateVideoHistoryControls();
        RedrawVideoTracks();
        return true;
    }

    private void CancelVideoTrackMove()
    {
        if (_videoTrackMove is not { } move) return;
        _videoTrackMove = null;
        _videoScrubPointer = null;
        // Releasing captures ends the pointer gesture together with the scrub pointer.
        VideoTimelineContent.ReleasePointerCaptures();
        // After the window closes, only state is reset and no controls are touched.
        if (_windowClosed) return;
        // Track rows need redrawing only if the clip was displaced, and only while the project
        // video panel is shown.
        if (move.Engaged && ShowingProjectVideo &&
            ProjectPanel.Visibility == Visibility.Visible)
            RedrawVideoTracks();
        UpdateVideoClipControls();
        UpdateVideoHistoryControls();
    }

    private async Task MoveVideoClipAsync(Guid id, int destination)
    {
        if (_windowClosed || !ShowingProjectVideo ||
            ProjectPanel.Visibility != Visibility.Visible)
            return;
        // A save in flight, a resize, move or trim drag, or a preview load blocks the move.
        if (_savingVideoEdit || _videoClipResize is not null || _videoTrackMove is not null ||
            _videoTrimDrag is not null || _recordingPreviewLoad is not null)
            return;
        // A null or identical result from Move means nothing changes. The access check comes last,
        // so the user is only asked when a real move exists.
        if (_openedProject is not { RecordingPath: not null } project ||
            _videoTrimState is not { } state ||
            CurrentSourceClips() is not { } clips ||
            clips.Move(id, destination) is not { } updated ||
            ReferenceEquals(clips, updated) ||
            !await RequireVideoEditingAccessAsync())
            return;

        // The moved clip is kept selected only when the save succeeds.
        if (await SaveVideoEditAsync(project, state with { Clips = updated }, "VideoEditSaveFailed"))
            _selectedVideoClipId = id;
        // The timeline is refreshed whether or not the save succeeded, as long as the window is
        // open and the project is still current.
        if (!_windowClosed && IsCurrentRecordingExportProject(project))
        {
            UpdateVideoTimeline();
            EnsureCutPreview();
        }
    }

    private RecordingMediaFile? _editorRecordingFile => _editorRecording?.Original.File;

    private void InitializeVideoTrim()
    {
        InitializeVideoCanvas();
        VideoTrimMenu.Content = LicenseText("VideoTrim");
        SetVideoTrimStartItem.Text = LicenseText("VideoTrimStart");
        SetVideoTrimEndItem.Text = LicenseText("VideoTrimEnd");
        PreviewVideoTrimItem.Text = LicenseText("VideoTrimPlay");
        ClearVideoTrimItem.Text = LicenseText("VideoTrimReset");
        SetAccessibleLabel(VideoTrimStartHandle, "VideoTrimStart");
        SetAccessibleLabel(VideoTrimEndHandle, "VideoTrimEnd");
        foreach (FrameworkElement handle in new FrameworkElement[] {
            VideoTrimBeforeShade, VideoTrimAfterShade, VideoTrimSecondBeforeShade,
            VideoTrimSecondAfterShade, VideoTrimStartHandle, VideoTrimEndHandle })
        {
            // Shades and handles match the 56-pixel height of a track label and start on the first
            // track row. The second shades are then moved one 62-pixel row down.
            handle.Height = 56;
            Canvas.SetTop(handle, VideoTimelineTrackTop);
        }
        Canvas.SetTop(VideoTrimSecondBeforeShade, VideoTimelineTrackTop + 62d);
        Canvas.SetTop(VideoTrimSecondAfterShade, VideoTimelineTrackTop + 62d);
        _videoTrimTimer = DispatcherQueue.CreateTimer();
        // A 16 ms tick, about 60 a second, advances trim playback.
        _videoTrimTimer.Interval = TimeSpan.FromMilliseconds(16);
        _videoTrimTimer.Tick += (_, _) => AdvanceVideoTrimPlayback();
    }

    /// <summary>
    /// Resets the editor state for a newly opened project and reads its trim
    /// edits; a browser tutorial also starts capturing its narration.
    /// </summary>
    private void LoadVideoTrim(
        OpenedProject project, EditorRecordingPlayback? verified)
    {
        // Per-project selection and drag state is reset before the new recording is taken over.
        _videoTrimDrag = null;
        _selectedVideoClipId = null;
        _selectedCameraSceneId = null;
        // The previous recording is released before verified replaces it.
        ClearEditorRecording();
        _editorRecording = verified;
        // Editing access is recorded only while the project video is showing; otherwise it is
        // null.
        _videoWorkspaceOpenedWithEditing =
            ShowingProjectVideo ? CanEditVideo() : null;
        _videoTrimState = ReadVideoTrim(project);
        // For browser tutorials, narration capture starts at once and is kept as a task, cancelled
        // by the recording's Closed token. ReadEditorNarrationAsync awaits it later.
        if (verified is { } accepted &&
            _videoTrimState is { HasBrowserTutorial: true } edits)
            _editorBrowserNarration = CaptureEditorNarrationAsync(
                project, edits, accepted.Original.Closed);
    }

    private void ClearEditorRecording()
    {
        // Both fields are cleared first, so nothing refers to the recording while it is released.
        EditorRecordingPlayback? released = _editorRecording;
        _editorRecording = null;
        _editorBrowserNarration = null;
        if (released is null)
            return;
        try
        {
            // The player drops the source before the recording is disposed, and the finally
            // disposes it even if detaching throws.
            ProjectPlayer.Source = null;
        }
        finally
        {
            released.Dispose();
        }
    }

    private static async Task<BrowserNarrationSource?> CaptureEditorNarrationAsync(
        OpenedProject project,
        RecordingTrimState edits,
        CancellationToken token)
    {
        try
        {
            // The continuation need not return to the UI thread, since it only returns the result.
            return await BrowserNarrationSource.CaptureAsync(
                project, edits, token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            // Cancellation through the token and the listed file errors give null. Any other
            // failure faults the task and surfaces when it is awaited.
            return null;
        }
        catch (Exception error)
            when (error is IOException or UnauthorizedAccessException or InvalidDataException)
        {
            Trace.TraceWarning(
                "Could not confirm the narration opened by the video editor " +
                "({0}).", error.GetType().Name);
            return null;
        }
    }

    private async Task<BrowserNarrationSource?> ReadEditorNarrationAsync(
        OpenedProject project,
        CancellationToken token,
        bool allowUnavailable = false)
    {
        // Only the current project with a browser tutorial has narration; anything else gives
        // null.
        if (!IsCurrentRecordingExportProject(project) ||
            _videoTrimState is not { HasBrowserTutorial: true } edits)
            return null;

        // Unavailable narration throws unless the caller accepts it, in which case the result is
        // null.
        if (BrowserNarrationSource.IsUnavailable(project, edits))
        {
            if (!allowUnavailable)
                throw new BrowserNarrationUnavailableException();
            return null;
        }

        // The task is read once. After awaiting, it must have produced a source, still be the
        // stored task, and the project must still be current, or the narration counts as changed
        // and the call throws. Cancelling token throws out of WaitAsync.
        Task<BrowserNarrationSource?>? accepted = _editorBrowserNarration;
        if (accepted is null ||
            await accepted.WaitAsync(token) is not { } source ||
            !ReferenceEquals(accepted, _editorBrowserNarration) ||
            !IsCurrentRecordingExportProject(project))
            throw new BrowserNarrationSourceChangedException();
        return source;
    }
}
