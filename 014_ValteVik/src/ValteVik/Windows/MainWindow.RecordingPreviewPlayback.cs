/*
 * Shows the input, caption and clip overlays over project video playback, and swaps the plain
 * recording for composed cut or browser-tutorial previews. UpdatePlaybackOverlays works out which
 * overlays apply, rebuilds the edited caption cues and starts or stops the overlay timer.
 * RefreshPlaybackOverlays maps the session position back to recording time and draws the pointer
 * and click ring through ShowPlaybackInput. EnsureCutPreview and ShowBrowserTutorialPreviewAsync
 * hand composition builders to ObserveRecordingPreviewAsync, and a CutPreviewRevision stops an
 * unchanged cut from being rebuilt. VerifyPlaybackMedia checks the recording, bound music and
 * placed media at most once a second and falls back to the original recording when a check fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ValteVik.Contracts;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.Storage;
using ValteVik.Windows.VideoCompositing;
using SkiaSharp;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.Graphics.Canvas;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Windowing;
using WinRT.Interop;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Graphics.Capture;
using Windows.Graphics.Display;
using Windows.Graphics.Imaging;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Graphics.DirectX;
using Windows.Graphics.DirectX.Direct3D11;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Reads the recording's captured speech captions on a thread-pool task and returns null when
    /// the recording changed underneath it.
    /// </summary>
    private static Task<RecordingCaptions?> ReadPlaybackSpeechAsync(OpenedRecordingFile recording,
        CancellationToken token) => Task.Run(async () =>
    {
        try
        {
            return await RecordingExportSource.CaptureOriginal(recording, true)
                .ReadCapturedSpeechAsync(token).ConfigureAwait(false);
        }
        catch (RecordingExportSourceChangedException)
        {
            // A changed source means no captions rather than an error; any other exception still
            // reaches the awaiting caller.
            return null;
        }
    }, token);

    /// <summary>
    /// Ends with RefreshPlaybackOverlays, so the new visibility and timer state are drawn at once
    /// rather than on the next tick.
    /// </summary>
    private void UpdatePlaybackOverlays()
    {
        // Every flag below is ANDed with this, so a closed window or hidden project video turns
        // off all overlays.
        var showing = !_windowClosed && ShowingProjectVideo;
        var clicksAvailable = showing && _playbackKeys is not null;
        // Cursor drawing applies only when the cursor data reports that the pointer is not already
        // baked into the video.
        var playbackCursor = showing && _playbackCursor is { HasBakedPointer: false };
        PlaybackKeysToggle.Visibility = clicksAvailable ? Visibility.Visible : Visibility.Collapsed;
        // Click presses come only from tutorial previews with manual captions. Presses near the
        // recording time of any skipped step are dropped, and steps with no recording time fall
        // out through OfType<double>. In every other case the list is empty, so its Count of 0
        // takes no part in the checks below.
        _playbackClickPresses = showing && _activeRecordingPreview?.Tutorial?.HasManualCaptions == true
            && _playbackPointer is not null && _openedProject is not null
            ? _playbackPointer.ExcludingPressesNear(_openedProject.Manifest.Steps.Where(step => step.IsSkipped)
                .Select(step => step.RecordingTime).OfType<double>().ToArray()).Presses
            : Array.Empty<RecordingPointerPress>();
        PlaybackCursorToggle.Visibility = playbackCursor || _playbackClickPresses.Count > 0
            ? Visibility.Visible : Visibility.Collapsed;
        var shouldResolveCursor = (playbackCursor || _playbackClickPresses.Count > 0) && PlaybackCursorToggle.IsOn;
        // This is reset on each call so that edited cues from an earlier state do not outlive the
        // conditions below.
        _ordinaryEditedPlaybackCaptions = null;
        if (showing && !HasBrowserTutorial(_openedProject) && _videoTrimState is { } playbackTrim
            && (playbackTrim.HasCaptionEdits || PlaybackTimeline is not null))
        {
            var source = OriginalSpeechCues();
            // Caption corrections are applied over the original speech cues, and the originals are
            // used unchanged when there are no corrections.
            var effective = playbackTrim.CaptionCorrections?.Apply(source) ?? source;
            // Manual captions are merged in by index, with the Empty set standing in when there
            // are none.
            var sourceCues = (playbackTrim.ManualCaptions ?? RecordingManualCaptions.Empty)
                .IndexedCaptions(effective).Select(item => item.Cue).ToArray();
            // With an active timeline the cues are projected into output time; without one they
            // stay in recording time.
            _ordinaryEditedPlaybackCaptions = PlaybackTimeline is { } playbackTimeline
                ? RecordingCaptions.Project(sourceCues, playbackTimeline) : sourceCues;
        }
        var captionsAvailable = showing && HasPlaybackCaptions() && PlaybackCaptionToggle.IsChecked;
        var clipsAvailable = showing && _videoTrimState?.Focus?.HasClips == true;
        var mediaAvailable = showing && _activeRecordingPreview?.HasPlacedMedia == true;
        UpdateVideoFocusInspector();
        UpdateOriginalCaptionExport();
        // Any active preview keeps the timer wanted even with every toggle off, because placement
        // and focus drawing also run on it.
        var want = (clicksAvailable && PlaybackKeysToggle.IsOn) || shouldResolveCursor || captionsAvailable
            || clipsAvailable || (showing && _activeRecordingPreview is not null);
        if (want && _playbackSession is not null && ProjectPanel.Visibility == Visibility.Visible)
        {
            // 33 ms gives about 30 refreshes a second for moving content such as the cursor, clips
            // or placed media; 50 ms gives 20 a second for text badges only.
            _playbackOverlayTimer.Interval = TimeSpan.FromMilliseconds(shouldResolveCursor || clipsAvailable || mediaAvailable ? 33 : 50);
            if (!_playbackOverlayTimer.IsRunning) _playbackOverlayTimer.Start();
        }
        else _playbackOverlayTimer.Stop();
        RefreshPlaybackOverlays();
    }

    private void RefreshPlaybackOverlays()
    {
        // A stopped timer yields a null session. The cursor bounds are then hidden and the badges
        // refresh with no key label.
        var session = _playbackOverlayTimer.IsRunning ? _playbackSession : null;
        // A failed media check has already restored the original recording, so nothing more is
        // drawn here.
        if (session is not null && _activeRecordingPreview is { } currentPreview
            && !VerifyPlaybackMedia(currentPreview)) return;
        var position = session?.Position;
        // Source time is null while a playback transition is pending or inside camera-only
        // segments, which blanks the key label, pointer and click ring there.
        TimeSpan? sourcePosition = position is { } playbackPosition && !VideoPlaybackTransitionPending
            && !IsCameraOnlyPlayback(playbackPosition) ? SourcePositionForPlayback(playbackPosition) : null;
        UpdateVideoFocusPreview(sourcePosition);
        DrawVideoPlacementPreview(session);
        var caption = PlaybackKeysToggle.IsOn && sourcePosition is { } playbackTime
            ? _playbackKeys?.LabelAt(playbackTime) : null;
        // Pointer and click lookups both use recording time, since the key, cursor and press data
        // are indexed by the original recording.
        LogicalPoint? cursor = PlaybackCursorToggle.IsOn && sourcePosition is { } clickTime && _playbackCursor is { HasBakedPointer: false }
            ? _playbackCursor.PointAt(clickTime) : null;
        RecordingPointerHighlight? click = PlaybackCursorToggle.IsOn && sourcePosition is { } pressTime
            ? RecordingPointerActivity.HighlightAt(_playbackClickPresses, pressTime.TotalSeconds) : null;
        // Input is drawn only while playing or paused and only when there is a pointer or a click
        // to show; otherwise the whole bounds element is hidden.
        if (session?.PlaybackState is MediaPlaybackState.Playing or MediaPlaybackState.Paused
            && (click is not null || cursor is not null)) ShowPlaybackInput(session, cursor, click);
        else PlaybackCursorVideoBounds.Visibility = Visibility.Collapsed;
        RefreshPlaybackTextBadges(session, caption);
    }

    private void ShowPlaybackInput(MediaPlaybackSession session, LogicalPoint? point, RecordingPointerHighlight? click)
    {
        var videoWidth = session.NaturalVideoWidth;
        var videoHeight = session.NaturalVideoHeight;
        // The video rectangle comes from the focused picture first, then the canvas layout's
        // screen rect, and last from fitting the natural video size into the overlay.
        LogicalRect? picture = _focusedVideoPicture ?? (_videoCanvasLayout is { } layout
            ? layout.Screen
            : RecordingVideoViewport.Fit(PlaybackCursorOverlay.ActualWidth, PlaybackCursorOverlay.ActualHeight,
                videoWidth, videoHeight));
        if (picture is not { } bounds)
        {
            PlaybackCursorVideoBounds.Visibility = Visibility.Collapsed;
            return;
        }
        // Position, size and clip are written only when the rectangle changes, not on each timer
        // tick.
        if (_playbackCursorBounds != bounds)
        {
            Canvas.SetLeft(PlaybackCursorVideoBounds, bounds.X);
            Canvas.SetTop(PlaybackCursorVideoBounds, bounds.Y);
            PlaybackCursorVideoBounds.Width = bounds.Width;
            PlaybackCursorVideoBounds.Height = bounds.Height;
            // The clip keeps the pointer and ring from drawing outside the video rectangle.
            PlaybackCursorClip.Rect = new Rect(0, 0, bounds.Width, bounds.Height);
            _playbackCursorBounds = bounds;
        }
        PlaybackCursorPointer.Visibility = point.HasValue ? Visibility.Visible : Visibility.Collapsed;
        if (point is { } pointer)
        {
            // Pointer bounds are scaled from the video's pixel size to the on-screen rectangle.
            var pointerBounds = RecordingCursor.PointerBounds(bounds, videoWidth, videoHeight, pointer);
            PlaybackCursorPointer.Width = pointerBounds.Width;
            PlaybackCursorPointer.Height = pointerBounds.Height;
            PlaybackCursorOffset.X = pointerBounds.X;
            PlaybackCursorOffset.Y = pointerBounds.Y;
        }
        PlaybackClickRing.Visibility = click.HasValue ? Visibility.Visible : Visibility.Collapsed;
        // The width check guards the division by videoWidth below.
        if (click is { } highlight && videoWidth > 0)
        {
            // Math.Clamp throws if CaptionTrackHeight exceeds 60. Example: a 4096×3000 video gives
            // 3000×0.026 = 78, which is clamped to 60. With SizeMultiplier 1 and a 1024-wide
            // rectangle, scale = 60×1024/4096/72 ≈ 0.208, so the ring is 64×0.208 ≈ 13.3 px.
            var scale = Math.Clamp(Math.Min(videoWidth, videoHeight) * 0.026, CaptionTrackHeight, 60)
                * highlight.SizeMultiplier * bounds.Width / videoWidth / 72;
            var ringSize = 64 * scale;
            PlaybackClickRing.Width = PlaybackClickRing.Height = ringSize;
            PlaybackClickRing.Opacity = highlight.Opacity;
            // Highlight points are fractions of the video rectangle, and subtracting half the ring
            // size centres the ring on the click.
            Canvas.SetLeft(PlaybackClickRing, highlight.Point.X * bounds.Width - ringSize / 2);
            Canvas.SetTop(PlaybackClickRing, highlight.Point.Y * bounds.Height - ringSize / 2);
            // Stroke widths and inset grow with the same scale so the ring keeps its proportions
            // at any size.
            PlaybackClickOutline.StrokeThickness = 8 * scale;
            PlaybackClickAccent.StrokeThickness = 4.5 * scale;
            PlaybackClickAccent.Margin = new Thickness(1.75 * scale);
        }
        PlaybackCursorVideoBounds.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Null while the original recording plays.
    /// </summary>
    private RecordingVideoTimeMap? PlaybackTimeline => _activeRecordingPreview?.Timeline;

    /// <summary>
    /// Yields a timeline only for browser-tutorial previews, never for cut previews.
    /// </summary>
    private RecordingVideoTimeMap? BrowserPlaybackTimeline => _activeRecordingPreview?.Tutorial is not null
        ? _activeRecordingPreview.Timeline : null;

    private bool ShowingCutPreview => _activeRecordingPreview is { Tutorial: null };

    /// <summary>
    /// Works as a toggle: an active tutorial preview goes back to the original, otherwise a
    /// tutorial preview is built.
    /// </summary>
    private async void BrowserTutorialPreviewButton_Click(object sender, RoutedEventArgs args)
    {
        if (_activeRecordingPreview is { Tutorial: not null } preview)
        {
            RestoreOriginalRecording(preview);
            return;
        }
        if (_openedProject is { } project) await ShowBrowserTutorialPreviewAsync(project);
    }
    private Task ShowBrowserTutorialPreviewAsync(OpenedProject project, bool play = true, bool refresh = false)
    {
        // Without refresh, an existing preview of either kind blocks a new one.
        if (!refresh && _activeRecordingPreview is not null) return Task.CompletedTask;
        if (!TryGetCurrentProject(project, out project) || project is null) return Task.CompletedTask;
        if (project.Manifest is not { Mode: CaptureMode.Browser } || project.RecordingPath is null
            || _videoTrimState is not { } edits || !edits.HasBrowserTutorial) return Task.CompletedTask;
        // The narration task is captured now, so the builder waits on the narration accepted at
        // the time of the call.
        var acceptedNarration = _editorBrowserNarration;
        return ObserveRecordingPreviewAsync(async (original, token) =>
        {
            BrowserNarrationSource? narration;
            if (BrowserNarrationSource.IsUnavailable(project, edits)) throw new BrowserNarrationUnavailableException();
            // A missing narration task or a null result is reported as a changed source instead of
            // building with no narration.
            if (acceptedNarration is null || ReferenceEquals(narration = await acceptedNarration.WaitAsync(token).ConfigureAwait(false), null))
                throw new BrowserNarrationSourceChangedException();
            // Passing the narration ties the captured edited source to it, so RequireCurrent below
            // can detect a later change.
            var source = RecordingExportSource.CaptureEdited(project, original, edits, token, expectedNarration: narration);
            var duration = source.ReadDuration(token);
            // A project whose edits yield no tutorial preview fails with InvalidDataException
            // rather than showing a blank preview.
            var preview = await RecordingTutorialPreview.LoadCapturedAsync(source, duration, token)
                .ConfigureAwait(false) ?? throw new InvalidDataException("The project does not contain supported browser tutorial edits.");
            var composition = await RecordingCompositionPlayback.CreateTutorialAsync(
                original, duration, preview, narration, token).ConfigureAwait(false);
            // If the source changed while the composition was being built, the composition is
            // disposed here and the exception rethrown, so no stale composition is handed on.
            try { source.RequireCurrent(); return composition; }
            catch { composition.Dispose(); throw; }
        }, project, play, null);
    }

    private void EnsureCutPreview()
    {
        // This exits quietly while preparation is blocked, the camera is loading, the project is a
        // browser tutorial or has no recording, no media has opened yet (no preview and no
        // positive session duration), there is no trim state, or a music retry is pending.
        if (!CanPrepareRecordingPreview() || _playbackCameraLoad is not null
            || HasBrowserTutorial(_openedProject) || _openedProject is not { RecordingPath: { } path } project
            || (_activeRecordingPreview is null && _playbackSession is not { NaturalDuration.Ticks: > 0 })
            || _videoTrimState is not { } state || _videoMusicPreviewNeedsRetry && state.Music is not null) return;
        // A recording that changed on disk invalidates the preview instead of composing over it.
        if (_editorRecordingFile is { } recording && !recording.IsCurrent)
        { InvalidateChangedRecordingPreview(); return; }
        var hasMedia = state.Placements?.HasItems == true;
        // With no clips, music or placed media there is nothing to compose, so an active cut
        // preview falls back to the original.
        if (state.Clips is null && state.Music is null && !hasMedia)
        {
            _clipPreviewRevision = null;
            if (_activeRecordingPreview is { Tutorial: null } original)
                RestoreOriginalRecording(original);
            return;
        }
        var requested = CurrentCutPreviewRevision();
        // Equal revisions mean the current preview already matches these edits.
        if (Equals(_clipPreviewRevision, requested)) return;
        var duration = OriginalVideoDuration();
        // Missing clips stand for one clip covering the whole recording.
        var clips = state.Clips ?? RecordingVideoClips.Original(duration);
        // A duration mismatch returns without storing the revision, so a later call tries again.
        if (!clips.MatchesDuration(duration)) return;
        var timeline = clips.Timeline(duration, cameraScenes: state.CameraScenes, cameraTrackEnd: _playbackCameraInfo?.TrackEnd ?? 0);
        // The timeline before placements and music is kept as the source audio layout.
        var sourceAudio = timeline;
        if (hasMedia) timeline = state.Placements!.RetainIn(timeline, new(0, duration));
        RecordingMusicMix? music = null;
        if (state.Music is { } backgroundAudio)
        {
            var musicPath = backgroundAudio.PathBeside(path);
            // If the music duration cannot be read, the call returns without a revision, so the
            // music is tried again later.
            if (!TryGetVideoMusicDuration(musicPath, out var trackDuration, out var musicFile)) return;
            // A zero-length music track adds no mix and leaves the timeline unchanged.
            if (trackDuration > 0)
            {
                music = RecordingMusicMix.Build(
                    musicFile, backgroundAudio, duration, trackDuration,
                    default, timeline, sourceAudio: sourceAudio);
                timeline = music.Timeline;
            }
        }
        // When no media or music is involved before or after and the segments match what is
        // playing, only the revision is recorded.
        if (!hasMedia && _activeRecordingPreview?.HasPlacedMedia != true && music is null
            && _activeRecordingPreview?.Music is null
            && PlaybackTimeline is { } current && current.Segments.SequenceEqual(timeline.Segments))
        { _clipPreviewRevision = requested; return; }
        // One video segment spanning the whole recording, for example Source (0, 42) for a
        // 42-second recording, equals the original, so the original is restored instead of
        // composing.
        if (!hasMedia && music is null && timeline.Segments is [{ } segment] && segment.ShowsVideo
            && segment.Source == new RecordingTimeRange(0, duration))
            { _clipPreviewRevision = requested; if (_activeRecordingPreview is { Tutorial: null } activeOriginal) RestoreOriginalRecording(activeOriginal); return; }
        // The task is discarded because ObserveRecordingPreviewAsync observes it. The preview is
        // not auto-played, and the requested revision is passed along with it.
        _ = ObserveRecordingPreviewAsync((original, token) => RecordingCompositionPlayback.CreateMainTrackAsync(
            original, duration, timeline, token, music: music,
            placedMedia: state.Placements?.RenderItems(state.MediaLibrary, path, timeline, token),
            sourceAudio: hasMedia ? sourceAudio : null),
            project, false, requested);
    }

    /// <summary>
    /// Returns null when there are no clip, music or media edits or no recording path, which
    /// matches the "nothing to compose" case in EnsureCutPreview.
    /// </summary>
    private CutPreviewRevision? CurrentCutPreviewRevision()
    {
        if (_videoTrimState is not { } state || (state.Clips is null && state.Music is null
            && state.Placements?.HasItems != true) || _openedProject?.RecordingPath is not { } path)
            return null;
        // The music file's version read from disk is part of the revision, so a replaced music
        // file can compare unequal even when the edits are the same.
        return new(state.Clips, state.CameraScenes, _playbackCameraInfo, state.Music,
            state.Placements, state.Music?.PathBeside(path) is { } musicPath
                ? ReadMusicVersion(musicPath) : null);
    }

    private bool CanPrepareRecordingPreview() => !_windowClosed && ShowingProjectVideo
        && ProjectPanel.Visibility == Visibility.Visible && _recordingPreviewLoad is null
        && !_savingVideoEdit && !_recordingPreviewSourceChanged;

    /// <summary>
    /// False when no timeline is active, because the original recording always shows video.
    /// </summary>
    private bool IsCameraOnlyPlayback(TimeSpan position) =>
        PlaybackTimeline?.SegmentAtOutputTime(position.TotalSeconds) is { ShowsVideo: false };

    private bool VerifyPlaybackMedia(RecordingCompositionPlayback preview, bool force = false)
    {
        // Checks run at most once per 1000 ms of TickCount64 unless forced; skipped checks count
        // as passing.
        var now = Environment.TickCount64;
        if (!force && now < _nextPlaybackMediaCheck) return true;
        _nextPlaybackMediaCheck = now + 1000;
        var original = preview.OriginalFile;
        if (!original.IsCurrent)
        {
            InvalidateChangedRecordingPreview();
            return false;
        }
        // The error key starts as music and switches to media only after the audio check passes,
        // so it names whichever check failed or threw. Exceptions that are not video-edit errors
        // propagate.
        var error = "VideoMusicSourceChanged";
        try
        {
            // A preview with no bound audio passes the music check.
            if (preview.BoundAudio is not { } boundAudio || boundAudio.IsCurrent)
            {
                error = "VideoMediaSourceChanged";
                if (preview.PlacedMediaIsCurrent()) return true;
            }
        }
        catch (Exception exception) when (IsVideoEditError(exception))
        { Trace.TraceWarning("Could not verify project media during playback: {0}", exception.Message); }
        // Clearing the music asset and flagging a retry (cut previews only) lets EnsureCutPreview
        // rebuild once the music is readable again.
        if (error == "VideoMusicSourceChanged")
        {
            _videoMusicAsset = null;
            _videoMusicPreviewNeedsRetry = preview.Tutorial is null;
        }
        // The failure text goes both to the restored original and to the status line.
        RestoreOriginalRecording(preview, failure: LicenseText(error));
        StatusText.Text = LicenseText(error);
        if (error == "VideoMusicSourceChanged")
        {
            ShowVideoMusicMessage(error);
            UpdateVideoMusicInspector();
        }
        else ShowVideoMediaMessage(error);
        return false;
    }
}
