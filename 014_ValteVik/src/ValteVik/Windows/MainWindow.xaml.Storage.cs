/*
 * Drives the playback preview for a project recording: a muted second MediaPlayer shows the
 * recording's camera track over the screen video, and the overlay toggles are reset per recording.
 * Selecting a recording resets per-file state and starts a cancellable background load of camera
 * scene data. UpdatePlaybackCamera builds or releases the camera player. SynchronizePlaybackCamera
 * keeps the camera's position, rate and play state in step with the main timeline, and
 * UpdateCameraFrame places it, optionally with a cutout. Failures never stop screen playback; they
 * mark the camera or cutout unavailable and release it. After a recording is finalized, evidence
 * is analysed on a worker thread and merged into the editor if that capture is still open.
 */
using ValteVik.Contracts;
using ValteVik.Windows.Project;
using ValteVik.Windows.Services;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using WindowsFileAttributes = Windows.Storage.FileAttributes;
using Windows.Storage;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Graphics.Imaging;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Media.Transcoding;

namespace ValteVik.Windows;
public sealed partial class MainWindow
{
    /// <summary>
    /// Wraps a media source so that a recording with several video tracks keeps the first track
    /// selected, whatever the player chooses when tracks change.
    /// </summary>
    static MediaPlaybackItem CreateProjectRecordingSource(MediaSource media)
    {
        var item = new MediaPlaybackItem(media);
        item.VideoTracksChanged += (source, _) =>
        {
            try
            {
                // Only corrects the selection when there is a second track and it is not already
                // on index 0. Errors matched by IsOptionalPlaybackError are ignored so a track
                // change never ends playback.
                if (source.VideoTracks.Count > 1 &&
                    source.VideoTracks.SelectedIndex != 0)
                    source.VideoTracks.SelectedIndex = 0;
            }
            catch (Exception error) when (IsOptionalPlaybackError(error))
            {
            }
        };
        return item;
    }
    /// <summary>
    /// Switching to the same path, compared case-insensitively, is a no-op, so repeated selection
    /// keeps the running player and loaded scenes.
    /// </summary>
    void SetPlaybackCameraSource(string? path)
    {
        if (string.Equals(_playbackCameraPath, path,
            StringComparison.OrdinalIgnoreCase))
            return;
        // Cancels any load still running for the previous path before clearing its results, so a
        // late result cannot land on the new recording.
        _playbackCameraLoad?.Cancel();
        _playbackCameraLoad = null;
        _playbackCameraPath = path;
        _selectedCameraSceneId = null;
        _playbackCameraInfo = null;
        _playbackCameraUnavailable = false;
        _playbackCutoutUnavailable = false;
        // The toggle default is per recording; never carry one file’s visible,
        // hidden-without-scene, or disabled state into the next one.
        PlaybackCameraToggle.IsOn = true;
        UpdatePlaybackCamera();
        if (path is null) return;
        // The load token is linked to the window lifetime, so closing the window also cancels it.
        // Storing the source in _playbackCameraLoad lets the load tell whether it is still
        // current.
        var load = CancellationTokenSource
            .CreateLinkedTokenSource(_lifetimeCancellation.Token);
        _playbackCameraLoad = load;
        _ = LoadPlaybackCameraAsync(path, load);
    }

    /// <summary>
    /// Reads camera scene data off the UI thread and publishes it only if this load is still the
    /// current one. The token is read inside the try because a load disposed by an earlier finally
    /// would throw there.
    /// </summary>
    async Task LoadPlaybackCameraAsync(string path, CancellationTokenSource load)
    {
        CancellationToken token;
        try
        {
            token = load.Token;
            var preview = await Task.Run(
                () => RecordingCameraPreview.Load(path, token), token);
            // After the await, a newer SetPlaybackCameraSource call may have replaced
            // _playbackCameraLoad; a stale load returns without touching shared state.
            if (_windowClosed || token.IsCancellationRequested ||
                !ReferenceEquals(_playbackCameraLoad, load))
                return;
            _playbackCameraInfo = preview;
            // Zero makes the next synchronization pass check the source files at once, not a
            // second later.
            _nextCameraFileCheck = 0;
            UpdatePlaybackCamera();
            UpdateVideoTimeline();
        }
        catch (Exception error) when (error is IOException or
            InvalidDataException or UnauthorizedAccessException or
            OperationCanceledException or OverflowException)
        {
            // Missing or unreadable camera data, or a replaced load: the
            // recording plays on without the camera picture.
        }
        finally
        {
            // Only the load that is still current clears the field. EnsureCutPreview runs only
            // when that load ran without being cancelled, whether or not it produced scene data.
            var changed = ReferenceEquals(_playbackCameraLoad, load);
            var cancelled = load.IsCancellationRequested;
            load.Dispose();
            if (changed)
            {
                _playbackCameraLoad = null;
                if (!cancelled) EnsureCutPreview();
            }
        }
    }
    /// <summary>
    /// Computes whether the camera toggle is offered and then either builds the camera player or
    /// releases it. Camera data is withheld for tutorial previews and after the camera was marked
    /// unavailable.
    /// </summary>
    void UpdatePlaybackCamera()
    {
        var visible = !_windowClosed && !_playbackCameraUnavailable &&
            ShowingProjectVideo && _playbackCameraInfo is not null &&
            _activeRecordingPreview?.Tutorial is null;
        PlaybackCameraToggle.Visibility = visible
            ? Visibility.Visible : Visibility.Collapsed;
        // Any missing condition, including the user switching the toggle off or the project panel
        // being hidden, releases the player and its streams.
        if (!visible || !PlaybackCameraToggle.IsOn ||
            _playbackSession is null ||
            ProjectPanel.Visibility != Visibility.Visible)
        {
            ReleasePlaybackCamera();
            return;
        }
        // Never builds a second player while one exists, and needs an editor recording to clone
        // the camera input from.
        if (_playbackCamera is not null || _editorRecording is not { } camera)
            return;
        try
        {
            var player = new MediaPlayer();
            // The field is set before the steps that can throw, so a later release can dispose a
            // partly built player.
            _playbackCamera = player;
            // A new player gets a fresh chance at the cutout, even if the previous one had failed.
            _playbackCutoutUnavailable = false;
            _cameraInspectorState = null;
            player.AutoPlay = false;
            player.IsMuted = true;
            // Disabling the command manager keeps this muted helper player out of the system media
            // controls.
            player.CommandManager.IsEnabled = false;
            player.MediaFailed += PlaybackCameraFailed;
            player.PlaybackSession.SeekCompleted += PlaybackCameraSeekCompleted;
            // The camera reads from its own clone of the recording input, so its seeks do not move
            // the screen player's stream.
            _playbackCameraInput = camera.CloneInput();
            _playbackCameraSource = MediaSource.CreateFromStream(
                _playbackCameraInput, camera.ContentType);
            var item = new MediaPlaybackItem(_playbackCameraSource);
            _playbackCameraItem = item;
            PlaybackCameraPlayer.SetMediaPlayer(player);
            player.Source = item;
            // Starting the timer arms the periodic camera work; ReleasePlaybackCamera stops it
            // again.
            _playbackCameraTimer.Start();
        }
        catch (ProjectFileContentChangedException)
        {
            // The recording's file content changed since it was opened, so the whole recording
            // preview is invalidated instead of only the camera.
            InvalidateChangedPlaybackCamera();
        }
        catch (Exception error) when (error is IOException or
            NotSupportedException || IsOptionalPlaybackError(error))
        {
            // Other failures just mark the camera unavailable; DisablePlaybackCamera calls back
            // into this method, which then releases the player.
            DisablePlaybackCamera();
        }
    }
    /// <summary>
    /// Media failures arrive off the UI thread; the check runs on the dispatcher and ignores a
    /// player that has already been replaced.
    /// </summary>
    void PlaybackCameraFailed(MediaPlayer source, MediaPlayerFailedEventArgs args)
    {
        _ = DispatcherQueue.TryEnqueue(() =>
        {
            if (ReferenceEquals(_playbackCamera, source)) DisablePlaybackCamera();
        });
    }
    void PlaybackCameraSeekCompleted(MediaPlaybackSession source, object args)
    {
        // WinRT raises this on a media thread; read pending seek state on the
        // window's dispatcher, not in the COM callback, then tolerate a player
        // disposed by a late queued delegate.
        _ = DispatcherQueue.TryEnqueue(() =>
        {
            try
            {
                // Ignores completions from a session that is no longer the current camera's
                // session.
                if (_playbackCamera?.PlaybackSession is not { } session ||
                    !ReferenceEquals(session, source)) return;
                // The pending seek is cleared only when the reached position matches the requested
                // one; otherwise SynchronizePlaybackCamera gives up on it after one second.
                if (_cameraSeek is { } seek &&
                    RecordingPlaybackSeek.PositionMatches(seek.Position,
                        session.Position))
                    _cameraSeek = null;
            }
            catch (Exception error) when (IsOptionalPlaybackError(error))
            {
            }
        });
    }
    /// <summary>
    /// Brings the camera player into line with the main timeline; each pass does at most one
    /// corrective step and returns. It needs a camera player, its item, the timeline session and
    /// loaded scene data.
    /// </summary>
    void SynchronizePlaybackCamera()
    {
        if (_playbackCamera is not { } camera ||
            _playbackCameraItem is not { } item ||
            _playbackSession is not { } timeline ||
            _playbackCameraInfo is not { } scenes)
            return;
        try
        {
            var now = Environment.TickCount64;
            // Throttles the file check. For example, a check at 5000 ms sets the next one to 6000
            // ms, and passes in between skip it.
            if (now >= _nextCameraFileCheck)
            {
                _nextCameraFileCheck = now + 1000;
                // Once a second, check that the camera source and the original
                // recording are still the files that were opened.
                var sourceFile = scenes.File;
                if (!sourceFile.IsCurrent)
                {
                    InvalidateChangedPlaybackCamera();
                    return;
                }
                // A ProjectFileContentChangedException raised here is handled by the catch below,
                // which invalidates the preview.
                _editorRecording?.Original.RequireCurrent();
            }
            // During a screen transition the camera is hidden and paused but the screen transform
            // is kept, and a fresh seek is forced once the transition ends.
            if (VideoPlaybackTransitionPending)
            {
                HideCameraPixels();
                SetCameraPlaying(camera, false);
                _cameraNeedsCue = true;
                return;
            }
            // The timeline position is mapped to a position in the source recording, which is what
            // the camera scenes and the camera stream use.
            var source = SourcePositionForPlayback(timeline.Position);
            var state = timeline.PlaybackState;
            var playing = state == MediaPlaybackState.Playing;
            // The camera shows only while the timeline is playing or paused
            // inside a visible camera scene.
            if ((!playing && state != MediaPlaybackState.Paused) ||
                !scenes.IsVisibleAt(source))
            {
                ClearCameraFrame();
                SetCameraPlaying(camera, false);
                _cameraNeedsCue = true;
                return;
            }
            // The camera needs a second video track and a seekable session; without them the pass
            // does nothing.
            if (item.VideoTracks.Count <= 1 || !camera.PlaybackSession.CanSeek)
                return;
            // The first pass only selects track 1 and returns, giving the player time to switch
            // before it is seeked.
            if (!_cameraTrackSelected)
            {
                item.VideoTracks.SelectedIndex = 1;
                _cameraTrackSelected = true;
                return;
            }
            // If track 1 is no longer selected later, the camera is given up rather than showing
            // the wrong track.
            if (item.VideoTracks.SelectedIndex != 1)
            {
                DisablePlaybackCamera();
                return;
            }
            var cameraSession = camera.PlaybackSession;
            // Follow the timeline's pause state and playback rate.
            if (!playing) SetCameraPlaying(camera, false);
            // Only positive timeline rates are copied to the camera.
            if (playing && timeline.PlaybackRate > 0 &&
                cameraSession.PlaybackRate != timeline.PlaybackRate)
                cameraSession.PlaybackRate = timeline.PlaybackRate;
            // A pending seek blocks further steps. For example, a seek requested at 5000 ms waits
            // at 5600 ms; at 6100 ms it is dropped and the camera is cued again if needed.
            if (_cameraSeek is { } seek)
            {
                // Wait for a pending seek to complete, for at most one second.
                if (now - seek.RequestedAt < 1000) return;
                _cameraSeek = null;
            }
            // Seek the camera to the source position when it needs a cue or
            // has drifted; otherwise show the frame and follow the play state.
            if (_cameraNeedsCue ||
                RecordingCameraPreview.NeedsSeek(source, cameraSession.Position, playing))
            {
                // While seeking, the layout and screen transform are still updated but the camera
                // pixels stay hidden, so no frame from the old position is shown.
                UpdateCameraFrame(timeline, cameraSession, source.TotalSeconds, false);
                SetCameraPlaying(camera, false);
                _cameraNeedsCue = false;
                // The request time lets the one-second wait above abandon a seek whose completion
                // never matches.
                _cameraSeek = (source, now);
                cameraSession.Position = source;
            }
            else
            {
                UpdateCameraFrame(timeline, cameraSession, source.TotalSeconds);
                SetCameraPlaying(camera, playing);
            }
        }
        catch (ProjectFileContentChangedException)
        {
            InvalidateChangedPlaybackCamera();
        }
        catch (Exception error) when (error is IOException ||
            IsOptionalPlaybackError(error))
        {
            DisablePlaybackCamera();
        }
    }
    // Without a cutout, cutout layouts are previewed as the default layout.
    static RecordingCameraLayout PreviewLayout(RecordingCameraLayout mode)
        => mode == RecordingCameraLayout.Cutout
            ? RecordingCameraLayout.Corner
            : mode;
    /// <summary>
    /// Places the camera frame and the possibly moved screen picture inside the overlay for the
    /// given source time. With showPixels false, only the screen placement is applied and the
    /// camera stays hidden.
    /// </summary>
    void UpdateCameraFrame(MediaPlaybackSession screen,
        MediaPlaybackSession camera, double sourceTime, bool showPixels = true)
    {
        // While a video focus point is being picked, the screen is shown unmoved and without the
        // camera.
        if (_videoFocusPick is not null)
        {
            ClearCameraFrame();
            return;
        }
        var width = PlaybackCameraOverlay.ActualWidth;
        var height = PlaybackCameraOverlay.ActualHeight;
        var scale = VisibleVideoCanvas.ResolvedScale;
        // With a canvas layout, the viewport is the overlay scaled around its centre. For example,
        // 1000 by 500 at scale 0.8 gives (100, 50, 800, 400). Otherwise the screen video's natural
        // size is fitted into the overlay.
        LogicalRect? fitted = _videoCanvasLayout is not null
            ? new LogicalRect((1 - scale) * width / 2, (1 - scale) * height / 2,
                scale * width, scale * height)
            : RecordingVideoViewport.Fit(width, height,
                screen.NaturalVideoWidth, screen.NaturalVideoHeight);
        // Use the current edit's camera scenes only while they match this
        // recording's duration.
        var scenes = _videoTrimState?.CameraScenes;
        if (scenes?.MatchesDuration(OriginalVideoDuration()) != true)
            scenes = null;
        // With no matching scenes, the camera is shown in the corner layout.
        var layout = scenes?.LayoutAt(sourceTime) ??
            RecordingCameraLayout.Corner;
        var transition = scenes?.TransitionAt(sourceTime, PlaybackTimeline);
        // Once the cutout has failed, every cutout layout and both ends of a transition are shown
        // as corner layouts.
        if (_playbackCutoutUnavailable)
        {
            layout = PreviewLayout(layout);
            if(transition is {} item)
                transition = item with { From=PreviewLayout(item.From), To=PreviewLayout(item.To) };
        }
        // Without a viewport, a placement plan, or with a plan that is fully transparent, both the
        // camera and the screen transform are cleared.
        if (fitted is not { } view ||
            RecordingCameraPlacement.Place(view, camera.NaturalVideoWidth,
                camera.NaturalVideoHeight, layout, transition) is not { } plan ||
            plan.Opacity <= 0)
        {
            ClearCameraFrame();
            return;
        }
        // The plan moved or shrank the screen, so the screen picture is scaled and shifted into
        // plan.Screen.
        if (plan.Screen != view)
        {
            _playbackScreenTransformed = true;
            var clip = plan.Screen;
            // The smaller ratio keeps the aspect ratio and centres the picture in the clip. For
            // example, view (0, 0, 1000, 500) and clip (500, 0, 500, 250) give zoom 0.5,
            // TranslateX 500 and TranslateY 0.
            var zoom = Math.Min(clip.Width / view.Width, clip.Height / view.Height);
            PlaybackScreenTransform.ScaleX = PlaybackScreenTransform.ScaleY = zoom;
            PlaybackScreenTransform.TranslateX = clip.X + (clip.Width - view.Width * zoom) / 2 -
                view.X * zoom;
            PlaybackScreenTransform.TranslateY = clip.Y + (clip.Height - view.Height * zoom) / 2 -
                view.Y * zoom;
            // A clip that ends at or left of the view's left edge hides the screen entirely.
            PlaybackScreenScene.Opacity = clip.X + clip.Width <= view.X ? 0 : 1;
            // At full canvas scale, fill behind the moved screen with the
            // canvas background.
            PlaybackScreenScene.Background = scale == 1
                ? ProjectVideoCanvas.Background : null;
            // Without a canvas layout, clip the moved screen to the video viewport.
            if (_videoCanvasLayout is null)
            {
                var clipRect = new global::Windows.Foundation.Rect(view.X, view.Y,
                    view.Width, view.Height);
                // The clip is only written when it changes, since this runs on every
                // synchronization pass.
                if (_playbackSceneClip.Rect != clipRect) _playbackSceneClip.Rect = clipRect;
                if (!ReferenceEquals(ProjectVideoCanvas.Clip, _playbackSceneClip))
                    ProjectVideoCanvas.Clip = _playbackSceneClip;
            }
        }
        else ResetPlaybackScreen();
        // Returning here keeps the screen placement while the camera is seeking.
        if (!showPixels)
        {
            HideCameraPixels();
            return;
        }
        var rect = plan.Camera;
        // The frame position and rounded composition clip are rebuilt only when the rectangle or
        // corner radius changes.
        if (_playbackCameraBounds != (rect, plan.Radius))
        {
            Canvas.SetLeft(PlaybackCameraFrame, rect.X);
            Canvas.SetTop(PlaybackCameraFrame, rect.Y);
            PlaybackCameraFrame.Width = rect.Width;
            PlaybackCameraFrame.Height = rect.Height;
            PlaybackCameraPlayer.Stretch = Stretch.UniformToFill;
            var visual=Microsoft.UI.Xaml.Hosting.ElementCompositionPreview.GetElementVisual(PlaybackCameraFrame);
            var geometry=visual.Compositor.CreateRoundedRectangleGeometry();
            geometry.Size=new System.Numerics.Vector2((float)rect.Width,(float)rect.Height);
            geometry.CornerRadius=new System.Numerics.Vector2((float)plan.Radius);
            visual.Clip=visual.Compositor.CreateGeometricClip(geometry);
            _playbackCameraBounds = (rect, plan.Radius);
        }
        UpdatePlaybackCutout(camera, plan.Cutout);
        PlaybackCameraFrame.Opacity = plan.Opacity;
        PlaybackCameraFrame.Visibility = Visibility.Visible;
    }
    /// <summary>
    /// Switches between the plain camera player and the cutout image, creating the cutout preview
    /// lazily on the first positive strength.
    /// </summary>
    void UpdatePlaybackCutout(MediaPlaybackSession camera, double strength)
    {
        if (_playbackCamera is null || _playbackCutoutUnavailable) return;
        try
        {
            var enabled = strength > 0;
            if (enabled)
                _playbackCutout ??= new CameraCutoutPreview(_playbackCamera,
                    PlaybackCameraCutoutImage, OnPlaybackCutoutFailed);
            _playbackCutout?.SetEnabled(enabled);
            // Exactly one of the player and the cutout image is visible, chosen by whether the
            // strength is positive.
            PlaybackCameraPlayer.Visibility =
                enabled ? Visibility.Collapsed : Visibility.Visible;
            PlaybackCameraCutoutImage.Visibility =
                enabled ? Visibility.Visible : Visibility.Collapsed;
            if (enabled)
                _playbackCutout?.Request(camera.NaturalVideoWidth,
                    camera.NaturalVideoHeight, strength);
        }
        catch (Exception error) when (CameraCutoutPreview.IsPreviewError(error))
        {
            // A failed or unavailable cutout must never hide the camera’s frame.
            DisablePlaybackCutout();
        }
    }
    /// <summary>
    /// Ignores failure callbacks from a cutout preview that has already been replaced.
    /// </summary>
    void OnPlaybackCutoutFailed(CameraCutoutPreview preview)
    {
        if (ReferenceEquals(_playbackCutout, preview)) DisablePlaybackCutout();
    }
    /// <summary>
    /// Marks the cutout unavailable for the current player, so later frames use corner layouts, and
    /// refreshes the inspector and timeline to reflect that.
    /// </summary>
    void DisablePlaybackCutout()
    {
        _playbackCutoutUnavailable = true;
        ReleasePlaybackCutout();
        _cameraInspectorState = null;
        UpdateCameraInspector(null);
        UpdateVideoTimeline();
    }
    /// <summary>
    /// Disposes the cutout preview and shows the plain player again; it does nothing when no cutout
    /// exists.
    /// </summary>
    void ReleasePlaybackCutout()
    {
        if (_playbackCutout is not {} cutout) return;
        _playbackCutout = null;
        cutout.Dispose();
        PlaybackCameraCutoutImage.Visibility = Visibility.Collapsed;
        PlaybackCameraPlayer.Visibility = Visibility.Visible;
    }
    void ClearCameraFrame()
    {
        HideCameraPixels();
        ResetPlaybackScreen();
    }
    void HideCameraPixels()
    {
        // Invalidate the cutout when hiding it so a stale frame is not shown
        // when the camera appears again.
        if (PlaybackCameraFrame.Visibility == Visibility.Visible)
            _playbackCutout?.Invalidate();
        PlaybackCameraFrame.Visibility = Visibility.Collapsed;
    }
    /// <summary>
    /// Undoes the screen transform applied by UpdateCameraFrame; the flag makes repeated calls
    /// cheap.
    /// </summary>
    void ResetPlaybackScreen()
    {
        if (!_playbackScreenTransformed) return;
        _playbackScreenTransformed = false;
        PlaybackScreenTransform.ScaleX = PlaybackScreenTransform.ScaleY = 1;
        PlaybackScreenTransform.TranslateX = PlaybackScreenTransform.TranslateY = 0;
        PlaybackScreenScene.Opacity = 1;
        PlaybackScreenScene.Background = null;
        // Remove the clip only if this preview set it.
        if (ReferenceEquals(ProjectVideoCanvas.Clip, _playbackSceneClip))
            ProjectVideoCanvas.Clip = null;
    }
    /// <summary>
    /// Caches the requested play state so each synchronization pass does not send Play or Pause
    /// again.
    /// </summary>
    void SetCameraPlaying(MediaPlayer camera, bool play)
    {
        if (_cameraPlayRequested == play) return;
        _cameraPlayRequested = play;
        if (play) camera.Play();
        else camera.Pause();
    }
    /// <summary>
    /// The flag persists until another recording is selected; UpdatePlaybackCamera then hides the
    /// toggle and releases the player.
    /// </summary>
    void DisablePlaybackCamera()
    {
        _playbackCameraUnavailable = true;
        UpdatePlaybackCamera();
    }
    /// <summary>
    /// Invalidates the whole recording preview and tells the user the camera source changed.
    /// </summary>
    void InvalidateChangedPlaybackCamera()
    {
        InvalidateChangedRecordingPreview();
        StatusText.Text = LicenseText("VideoCameraSourceChanged");
    }
    /// <summary>
    /// Tears down the camera player and resets all per-player state. It is safe to call repeatedly,
    /// and the timer, cutout and frame are cleared even without a player.
    /// </summary>
    void ReleasePlaybackCamera()
    {
        _playbackCameraTimer.Stop();
        ReleasePlaybackCutout();
        ClearCameraFrame();
        // Fields are cleared before disposal so code run during disposal sees no camera and a
        // later rebuild starts from a fresh cue and track selection.
        if (_playbackCamera is not { } camera) return;
        _playbackCamera = null;
        _playbackCameraItem = null;
        var input = _playbackCameraInput;
        var source = _playbackCameraSource;
        _playbackCameraInput = null;
        _playbackCameraSource = null;
        _cameraSeek = null;
        _cameraNeedsCue = true;
        _cameraTrackSelected = false;
        _cameraPlayRequested = false;
        // Event removal and detaching from the element may throw for a broken player; those errors
        // are ignored so disposal still runs.
        try
        {
            camera.MediaFailed -= PlaybackCameraFailed;
            camera.PlaybackSession.SeekCompleted -= PlaybackCameraSeekCompleted;
            PlaybackCameraPlayer.SetMediaPlayer(null);
        }
        catch (Exception error) when (IsOptionalPlaybackError(error))
        {
        }
        finally
        {
            // The nested finally blocks dispose the player, then the source, then the input
            // stream, even if an earlier dispose throws.
            try { camera.Dispose(); }
            finally
            {
                try { source?.Dispose(); }
                finally { input?.Dispose(); }
            }
        }
    }
    /// <summary>
    /// Error kinds treated as a failed optional playback feature rather than a fault of the
    /// preview.
    /// </summary>
    static bool IsOptionalPlaybackError(Exception error)
        => error is COMException or InvalidOperationException or
            ArgumentException or UnauthorizedAccessException;
    /// <summary>
    /// Analyses a finalized recording's evidence in the background and saves it into the manifest.
    /// Returns the saved manifest, or null when nothing was done or the analysis failed.
    /// </summary>
    async Task<SessionManifest?> AnalyzeFinalizedRecordingAsync(
        RecordingStopResult recording)
    {
        // Requires an open window, a recording fingerprint, a finalized manifest with at least one
        // step and a positive recording duration.
        if (_windowClosed || recording.RecordingFingerprint is not { } expected ||
            recording.FinalizedManifest is not { Steps.Count: > 0 } baseline ||
            baseline.RecordingDuration is not > 0)
            return null;
        var directory = Path.GetDirectoryName(recording.VideoPath)!;
        var token = _lifetimeCancellation.Token;
        try
        {
            // The batch begins against the finalized manifest and fingerprint, the updates are
            // prepared from it, and then they are applied to the stored manifest, all on a worker
            // thread.
            var saved = await Task.Run(async () =>
            {
                token.ThrowIfCancellationRequested();
                // The batch is checked against the finalized recording and is
                // disposed once its evidence has been applied.
                using var batch = await RecordingEvidenceBatch.BeginAsync(
                    directory, baseline, expected, token).ConfigureAwait(false);
                var updates = await RecordingEvidenceReader.PrepareAsync(
                    batch, token).ConfigureAwait(false);
                return await ProjectManifestStore.ApplyFinalizedRecordingEvidenceAsync(
                    batch, updates, token).ConfigureAwait(false);
            }, token);
            // Refresh the editor only while it still shows this capture.
            if (saved is not null && !_windowClosed &&
                CurrentEditorForCapture(directory, baseline) is not null)
                await RefreshRecordingEvidenceAsync(directory, baseline, token);
            // Returns the saved manifest even when the editor no longer shows this capture and so
            // was not refreshed.
            return saved;
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            return null;
        }
        catch (Exception error) when (error is IOException or
            InvalidDataException or UnauthorizedAccessException or
            JsonException or InvalidOperationException or
            ArgumentException or COMException)
        {
            // The video and typed manifest are already saved and openable.
            Trace.TraceWarning("Recording evidence skipped ({0}).",
                error.GetType().Name);
            return null;
        }
    }
    /// <summary>
    /// Reloads the saved capture and merges it into the open editor only if that is still safe.
    /// </summary>
    async Task RefreshRecordingEvidenceAsync(string directory,
        SessionManifest baseline, CancellationToken token)
    {
        var saved = await _projectLibrary.OpenSavedCaptureAsync(
            new SavedCaptureProject(
                Path.Combine(directory, "session.json"),
                baseline), token);
        // Skips the refresh if the editor moved to another capture, the saved manifest is not
        // newer, or a save, framing or privacy review is in progress, so a background reload does
        // not replace the editor mid-operation.
        if (_windowClosed || CurrentEditorForCapture(directory, baseline) is not { } current ||
            saved.Manifest.UpdatedAt <= current.Manifest.UpdatedAt ||
            _annotationCanvasSaving || _savingStepFraming ||
            _confirmingPrivacyReview || !SaveStepButton.IsEnabled ||
            !SaveProjectTagsButton.IsEnabled)
            return;
        // Take the reloaded screenshot and evidence paths and styles into the
        // open editor together with the newer manifest.
        var refreshed = current with
        {
            ScreenshotPaths = saved.ScreenshotPaths,
            EvidencePaths = saved.EvidencePaths,
            ScreenshotStyles = saved.ScreenshotStyles
        };
        UpdateEditorAfterBackgroundSave(refreshed, saved.Manifest);
    }
    /// <summary>
    /// Snapshot of the caption, cursor and key overlay toggles for the current recording.
    /// </summary>
    RecordingOverlaySelection SelectedRecordingOverlays() => new(
        PlaybackCaptionToggle.IsChecked, PlaybackCursorToggle.IsOn,
        PlaybackKeysToggle.IsOn);
    /// <summary>
    /// The overlay timer is created here but not started; its ticks refresh the overlays, and
    /// toggle changes update them.
    /// </summary>
    void InitializePlaybackOverlays()
    {
        InitializePlaybackCaptions();
        PlaybackKeysToggle.Header = LicenseText("CaptureShowKeys");
        PlaybackCursorToggle.Header = LicenseText("PlaybackSmoothCursor");
        _playbackOverlayTimer = DispatcherQueue.CreateTimer();
        _playbackOverlayTimer.Tick += (_, _) => RefreshPlaybackOverlays();
        PlaybackKeysToggle.Toggled += (_, _) => UpdatePlaybackOverlays();
        PlaybackCursorToggle.Toggled += (_, _) => UpdatePlaybackOverlays();
    }
    /// <summary>
    /// Mirrors SetPlaybackCameraSource: the same path is a no-op, and a new path cancels the
    /// previous load, clears loaded overlay data and shows all overlays again.
    /// </summary>
    void SetPlaybackOverlaySource(string? path)
    {
        if (string.Equals(_playbackOverlayPath, path,
            StringComparison.OrdinalIgnoreCase)) return;
        _playbackOverlayLoad?.Cancel();
        _playbackOverlayLoad = null;
        _playbackOverlayPath = path;
        _playbackKeys = null;
        _playbackCursor = null;
        _playbackPointer = null;
        _playbackCaptions = null;
        // Each newly selected recording starts with all overlays shown.
        PlaybackCaptionToggle.IsChecked = true;
        PlaybackKeysToggle.IsOn = true;
        PlaybackCursorToggle.IsOn = true;
        UpdatePlaybackOverlays();
        if (path is null) return;
        // The overlay load is linked to the window lifetime and kept in _playbackOverlayLoad so
        // that a later selection can cancel it.
        var load = CancellationTokenSource.CreateLinkedTokenSource(
            _lifetimeCancellation.Token);
        _playbackOverlayLoad = load;
        _ = LoadReplayPendingEffectsAsync(load);
    }
}
