/*
 * Builds Windows.Media.Editing compositions from a screen recording and renders them to MP4
 * staging files. The factories lay down the main clip track from timeline segments:
 * CreateBrowserAsync uses a decoded narration, and CreateMainTrackAsync uses the recording's own
 * audio. RenderAsync then swaps in a canvas, camera or motion scene, and adds music, placed media,
 * captions and keystroke badges. Last, EncodeOutputAsync encodes, trying HEVC before H.264, and
 * validates the result. Each instance owns a temporary workspace directory that holds the
 * intermediate PNG and WAV files the composition reads. Dispose deletes that directory, so
 * rendering must finish before disposal.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using ValteVik.Windows.VideoCompositing;
using System.Text.Json;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Media.Editing;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;
using Windows.Media.Transcoding;
using Windows.Storage;
using Windows.Storage.Streams;

namespace ValteVik.Windows;

internal sealed class RecordingMp4Composition : IDisposable
{
    /// <summary>
    /// Lets a requested range end up to 100 ms past the media's real duration before it is
    /// rejected. For a 10.00 s source, an end of 10.08 s passes, and RemainingTime then clamps the
    /// end trim to zero.
    /// </summary>
    private static readonly TimeSpan MediaDurationTolerance = TimeSpan.FromMilliseconds(100);
    /// <summary>
    /// Temporary directory owned by this instance. Backdrop, caption, asset, music, narration and
    /// camera files are written here, and Dispose deletes it recursively.
    /// </summary>
    private readonly string _workspace;
    /// <summary>
    /// HRESULT values that IsCodecFailure matches, along with InvalidDataException, to decide
    /// whether a failed HEVC encode may be retried as H.264.
    /// </summary>
    const int MfInvalidMediaType = unchecked((int)0xC00D36B4);
    const int MfCodecNotFound = unchecked((int)0xC00D5212);

    /// <summary>
    /// Private, so only the factories create instances. Each instance then owns the workspace that
    /// its composition's files live in.
    /// </summary>
    RecordingMp4Composition(MediaComposition media, VideoEncodingProperties sourceVideo, string workspace)
    {
        Media = media;
        SourceVideo = sourceVideo;
        _workspace = workspace;
    }

    /// <summary>
    /// The composition that every Apply and Add method mutates in place. The canvas and scene
    /// methods replace its clip track, so they must run before anything that reads Media.Duration.
    /// </summary>
    public MediaComposition Media { get; }
    /// <summary>
    /// Encoding properties of the opened recording. Used for the size comparison in RenderAsync,
    /// for source crops, and as the bitrate baseline in ExportBitrate.
    /// </summary>
    public VideoEncodingProperties SourceVideo { get; }
    /// <summary>
    /// Stays null unless AddBackgroundMusicAsync is called with includeWaveform set and the music
    /// mix has spans.
    /// </summary>
    internal RecordingMusicWaveform? MusicWaveform { get; private set; }

    /// <summary>
    /// Opens the recording, rejects zero dimensions, transcodes the narration into the workspace
    /// and composes video with narration via Compose. RequireCurrent on the plan's audio file runs
    /// before and after the decode, so it brackets the awaited work. If anything throws, the catch
    /// deletes the workspace, because no instance exists yet to own it.
    /// </summary>
    public static async Task<RecordingMp4Composition> CreateBrowserAsync(string originalPath, RecordingTutorialPreview plan, CancellationToken token)
    {
        // Created before the try so that the catch can always reach the directory to delete it.
        string workspace = Directory.CreateTempSubdirectory("ValteVikVideo-").FullName;
        try
        {
            MediaClip video = await MediaClip.CreateFromFileAsync(
                await StorageFile.GetFileFromPathAsync(originalPath).AsTask(token).ConfigureAwait(false)).AsTask(token).ConfigureAwait(false);
            VideoEncodingProperties format = video.GetVideoEncodingProperties();
            if (format.Width == 0 || format.Height == 0) throw new InvalidDataException("The tutorial recording has no video dimensions.");
            StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(workspace).AsTask(token).ConfigureAwait(false);
            plan.AudioFile.RequireCurrent();
            BackgroundAudioTrack audio = await BackgroundAudioTrack.CreateFromFileAsync(await DecodeNarrationAsync(
                plan.AudioPath, folder, token).ConfigureAwait(false)).AsTask(token).ConfigureAwait(false);
            plan.AudioFile.RequireCurrent();
            // From here the instance owns the workspace, and its Dispose removes the directory.
            return new RecordingMp4Composition(Compose(plan, video, audio, token), format, workspace);
        }
        catch
        {
            DeleteWorkspace(workspace);
            throw;
        }
    }

    /// <summary>
    /// Renders a tutorial preview. Click highlights are read only when clicks are requested and the
    /// plan has manual captions, and presses near skipped steps are dropped. A SourceScene, which
    /// routes rendering through the motion compositor, is built only when there is a cursor, a
    /// remaining click, focus clips or background frames. Otherwise the plain composed track is
    /// encoded. Captions are passed as an empty list when they are hidden.
    /// </summary>
    public static async Task RenderBrowserMp4Async(string originalPath, RecordingTutorialPreview plan, string stagingPath,
        string language, bool captionsVisible, CancellationToken token, bool includeCursor = false, bool includeClicks = false,
        bool includeKeystrokes = false, IReadOnlyList<double>? skippedSteps = null)
    {
        using RecordingMp4Composition render = await CreateBrowserAsync(
            originalPath, plan, token).ConfigureAwait(false);
        RecordingInputPresentation inputs = RecordingInputTracks.Read(
            originalPath, includeCursor, includeKeystrokes,
            includeClicks && plan.HasManualCaptions, token);
        IReadOnlyList<RecordingPointerPress>? presses = inputs.PointerActivity?
            .ExcludingPressesNear(skippedSteps ?? []).Presses;
        bool cursor = inputs.EditableCursor is not null;
        SourceScene? scene = null;
        if (cursor || presses is { Count: > 0 } || plan.Focus.HasClips || plan.Timeline.HasBackgroundFrames)
        {
            // Segments[^1] requires a non-empty timeline. The motion's scene range ends at the
            // last segment's source end.
            var last = plan.Timeline.Segments[^1]; var range = last.Source;
            RecordingCameraScenes scenes = RecordingCameraScenes.Original(range.End);
            // KeepsNarration stops ApplySceneMotionAsync from rebuilding the background audio, so
            // the narration tracks that Compose added remain.
            scene = new SourceScene(originalPath, plan.Timeline, null,
                new RecordingCameraMotion(scenes, plan.Timeline), cursor)
            { Clicks = presses, KeepsNarration = true, Focus = plan.Focus };
        }
        IReadOnlyList<RecordingCaption>? keystrokes =
            inputs.Keystrokes?.Project(plan.Timeline, token);
        // The audio flag is true when any segment shows video, because Compose attaches narration
        // only to video segments.
        await render.RenderAsync(stagingPath, captionsVisible ? plan.Captions : [],
            language, plan.Timeline.Segments.Any(segment => segment.ShowsVideo),
            plan.Canvas, token, scene, keystrokes, null, plan.PlacedMedia, plan.ExportSize,
            plan.ExportFrameRate).ConfigureAwait(false);
    }

    /// <summary>
    /// Renders a trimmed export from a main track built with the recording's audio. Because
    /// &amp;&amp; binds tighter than ||, a motion is created when there is a cursor, when there are
    /// focus clips, or when there are background frames together with music or placed media. That
    /// happens only if the camera plan did not already supply one. The scene is null only when
    /// there is no motion and the camera is absent or has layout None.
    /// </summary>
    public static async Task RenderTrimmedMp4Async(string originalPath, TrimmedRecordingExportPlan plan,
        string stagingPath, string language, CancellationToken token, bool includeCursor = false,
        bool includeKeystrokes = false)
    {
        using RecordingMp4Composition render = await CreateMainTrackAsync(
            originalPath, plan.Timeline, plan.IncludesAudio, token, plan.Music,
            plan.SourceAudio).ConfigureAwait(false);
        RecordingInputPresentation inputs = RecordingInputTracks.Read(originalPath, includeCursor,
            includeKeystrokes, false, token);
        bool cursor = inputs.EditableCursor is not null;
        RecordingCameraMotion? motion = plan.Camera?.Motion;
        if (cursor || plan.Focus.HasClips || plan.Timeline.HasBackgroundFrames
            && (plan.Music is not null || plan.PlacedMedia.Count > 0))
            motion ??= new RecordingCameraMotion(plan.CameraScenes
                ?? RecordingCameraScenes.Original(plan.Timeline.Segments[^1].Source.End),
                plan.Timeline);
        SourceScene? scene = motion is null
            && plan.Camera is null or { Layout: RecordingCameraLayout.None }
            ? null
            : new SourceScene(originalPath, plan.Timeline, plan.Camera, motion, cursor)
            {
                Focus = plan.Focus,
                SourceAudio = plan.SourceAudio,
            };
        IReadOnlyList<RecordingCaption>? keystrokes =
            inputs.Keystrokes?.Project(plan.Timeline, token);
        try
        {
            await render.RenderAsync(stagingPath, plan.Captions, language, plan.IncludesAudio,
                plan.Canvas, token, scene, keystrokes, plan.Music, plan.PlacedMedia,
                plan.ExportSize, plan.ExportFrameRate).ConfigureAwait(false);
        }
        finally
        {
            // Clears the overlay layers after rendering, whether it succeeded or not. The warning
            // text ties this to releasing the camera decoder input. A COMException here is only
            // traced, so it never masks the render's own outcome.
            if (scene is not null) try { render.Media.OverlayLayers.Clear(); }
            catch (COMException exception) { Trace.TraceWarning(
                "Could not release the camera decoder input: {0}", exception.Message); }
        }
    }

    /// <summary>
    /// Lays the segments end to end. Video segments become trimmed source clips, with their volume
    /// set to the microphone gain when there is a music mix. Non-video segments become black clips
    /// of the source duration, and the recording's audio under them is added as background tracks.
    /// When a microphone or source-audio map exists, only its non-video spans intersected with the
    /// segment are added. For example, segment 10–20 s with span 15–30 s gives 15–20 s, placed at
    /// OutputTimeFor(15).
    /// </summary>
    public static async Task<RecordingMp4Composition> CreateMainTrackAsync(string originalPath,
        RecordingVideoTimeMap timeline, bool requireSourceAudio, CancellationToken token,
        RecordingMusicMix? music = null, RecordingVideoTimeMap? sourceAudio = null)
    {
        MediaClip source = await OpenScreenClipAsync(originalPath, requireSourceAudio, token).ConfigureAwait(false);
        VideoEncodingProperties format = source.GetVideoEncodingProperties();
        if (format.Width == 0 || format.Height == 0) throw new InvalidDataException("The recording has no video dimensions.");
        MediaComposition media = new();
        BackgroundAudioTrack? microphone = null;
        foreach (RecordingVideoSegment segment in timeline.Segments)
        {
            token.ThrowIfCancellationRequested();
            if (segment.ShowsVideo)
            {
                MediaClip clip = SelectSourceClip(source, segment.Source);
                if (music is not null) clip.Volume = music.MicrophoneGain;
                media.Clips.Add(clip);
                continue;
            }
            TimeSpan duration = TimeSpan.FromSeconds(segment.Source.Duration);
            // A zero or negative duration adds neither a black clip nor audio.
            if (duration <= TimeSpan.Zero) continue;
            media.Clips.Add(MediaClip.CreateFromColor(global::Windows.UI.Color.FromArgb(255, 0, 0, 0), duration));
            if (source.EmbeddedAudioTracks.Count == 0) continue;
            // One track is built lazily from the first embedded audio track, and AddMicrophoneSpan
            // clones it for each span.
            microphone ??= BackgroundAudioTrack.CreateFromEmbeddedAudioTrack(source.EmbeddedAudioTracks[0]);
            RecordingVideoTimeMap? audio = music?.Microphone ?? sourceAudio;
            if (audio is null)
            {
                // Without an audio map, the whole segment range is placed at the segment's output
                // start with gain 1.
                AddMicrophoneSpan(media, microphone,
                    segment.Source, segment.OutputStart);
                continue;
            }
            foreach (RecordingVideoSegment span in audio.Segments.Where(span => !span.ShowsVideo))
            {
                RecordingTimeRange range = new(
                    Math.Max(segment.Source.Start, span.Source.Start),
                    Math.Min(segment.Source.End, span.Source.End));
                if (range.Duration <= 0) continue;
                AddMicrophoneSpan(media, microphone, range,
                    timeline.OutputTimeFor(range.Start), music?.MicrophoneGain ?? 1);
            }
        }
        // The workspace is created only after composing succeeds, so a failure before this point
        // leaves no directory behind.
        string workspace = Directory.CreateTempSubdirectory("ValteVikVideo-").FullName;
        return new RecordingMp4Composition(media, format, workspace);
    }

    /// <summary>
    /// When source audio is required, exactly one embedded audio track must exist, or
    /// InvalidDataException is thrown. Otherwise the first track is selected if there is any, and
    /// silent recordings are accepted.
    /// </summary>
    static async Task<MediaClip> OpenScreenClipAsync(string path, bool requireSourceAudio, CancellationToken token)
    {
        MediaClip source = await MediaClip.CreateFromFileAsync(
            await StorageFile.GetFileFromPathAsync(path).AsTask(token).ConfigureAwait(false)).AsTask(token).ConfigureAwait(false);
        if (requireSourceAudio && source.EmbeddedAudioTracks.Count != 1)
            throw new InvalidDataException("The recording's audio track could not be loaded.");
        if (source.EmbeddedAudioTracks.Count > 0) source.SelectedEmbeddedAudioTrackIndex = 0;
        return source;
    }

    /// <summary>
    /// Adds one clone of the track, trimmed to the source range and delayed to the output time in
    /// seconds. A range starting at or after the track's end adds nothing. For a 60 s track, range
    /// 10–25 s and output 4 s: trim start 10 s, trim end 35 s, delay 4 s. An end past 60 s gives
    /// trim end 0.
    /// </summary>
    static void AddMicrophoneSpan(MediaComposition media, BackgroundAudioTrack source, RecordingTimeRange range,
        double output, double gain = 1)
    {
        TimeSpan start = TimeSpan.FromSeconds(range.Start), end = TimeSpan.FromSeconds(range.End);
        if (start >= source.OriginalDuration) return;
        BackgroundAudioTrack microphone = source.Clone();
        microphone.TrimTimeFromStart = start;
        microphone.TrimTimeFromEnd = RemainingTime(microphone.OriginalDuration, end);
        microphone.Delay = TimeSpan.FromSeconds(output);
        microphone.Volume = gain;
        media.BackgroundAudioTracks.Add(microphone);
    }

    /// <summary>
    /// The order is fixed. Canvas or scene handling replaces the clip track. The camera overlay is
    /// added only when no motion compositor handles the camera. Music and placed media follow, and
    /// captions come last because AddTextBadgesAsync clips badges to Media.Duration. The size comes
    /// from exportSize, or else canvas.Resolve.
    /// </summary>
    async Task RenderAsync(string stagingPath, IReadOnlyList<RecordingCaption> captions,
        string language, bool includesAudio, RecordingCanvas canvas, CancellationToken token,
        SourceScene? scene = null, IReadOnlyList<RecordingCaption>? keystrokes = null,
        RecordingMusicMix? music = null,
        IReadOnlyList<RecordingMediaRenderItem>? placedMedia = null,
        RecordingCanvasSize? exportSize = null,
        int exportFrameRate = 30)
    {
        RecordingCanvasSize size = exportSize ?? canvas.Resolve(SourceVideo.Width, SourceVideo.Height);
        bool changesSize = size.Width != SourceVideo.Width || size.Height != SourceVideo.Height;
        // hasCanvas is true for any scene, for an explicit export size that differs from the
        // source, or for a non-original canvas with any visible change. When it is false, the clip
        // track is encoded unchanged.
        bool hasCanvas = scene is not null || exportSize is not null && changesSize ||
            !canvas.IsOriginal && (changesSize || canvas.Inset > 0 || canvas.CornerRadius > 0 ||
                canvas.Background != RecordingCanvasBackground.Original || canvas.Shadow > 0 ||
                canvas.ResolvedScale != 1);
        if (hasCanvas)
        {
            if (scene?.Motion is { } motion) await ApplySceneMotionAsync(
                scene, motion, canvas, size, includesAudio, token, music).ConfigureAwait(false);
            else if (scene?.Camera is { } motionCamera) await ApplyCameraCanvasAsync(
                scene.Original, motionCamera, scene.Timeline, canvas, size, includesAudio, token,
                music, scene.SourceAudio).ConfigureAwait(false);
            else await ApplyCanvasAsync(canvas, size, includesAudio, token)
                .ConfigureAwait(false);
        }
        if (scene?.Motion is null && scene?.Camera is {Spans.Count: > 0} camera)
            await AddCameraOverlayAsync(scene.Original, camera, canvas, size, token)
                .ConfigureAwait(false);
        await AddBackgroundMusicAsync(music, token).ConfigureAwait(false);
        bool hasPlacedMediaAudio = await AddPlacedMediaAsync(placedMedia, size, token)
            .ConfigureAwait(false);
        // Audio is kept in the profile when the timeline includes it, when the music is audible,
        // or when any placed video contributed a sound span.
        bool hasAudio = includesAudio || music?.HasAudibleMusic == true || hasPlacedMediaAudio;
        bool portrait = canvas.IsPortrait;
        if (captions.Count > 0) await AddTextBadgesAsync(captions, size, language, token, false, portrait)
            .ConfigureAwait(false);
        if (keystrokes is { Count: > 0 }) await AddTextBadgesAsync(keystrokes, size, language,
            token, true, portrait).ConfigureAwait(false);
        // Square pixels are forced only when a canvas was applied. Full validation runs only for
        // an explicit export size. A written-size check runs for a scene or a non-original canvas.
        await EncodeOutputAsync(stagingPath, SourceVideo, size, exportFrameRate, hasAudio, hasCanvas,
            exportSize is not null, scene is not null || !canvas.IsOriginal, (staging, profile) =>
            {
                return Media.RenderToFileAsync(staging, MediaTrimmingPreference.Precise, profile)
                    .AsTask(token);
            }, token).ConfigureAwait(false);
    }

    /// <summary>
    /// Extracts the camera input and places it inside the canvas scene bounds. It returns without
    /// an overlay when the placed frame does not intersect the output. Cover computes a viewport at
    /// the camera's aspect that fills the frame, shifted by the frame origin, and SourceCrop maps
    /// the visible part back to camera pixels. Each span adds a trimmed, cropped clip, delayed to
    /// its output start, with audio off.
    /// </summary>
    async Task AddCameraOverlayAsync(string original, RecordingCameraMp4Plan plan, RecordingCanvas canvas,
        RecordingCanvasSize size, CancellationToken token)
    {
        MediaClip camera = await OpenCameraClipAsync(original, token).ConfigureAwait(false);
        VideoEncodingProperties format = camera.GetVideoEncodingProperties();
        LogicalRect output = new(0, 0, size.Width, size.Height);
        RecordingCameraPlacement? placed = RecordingCameraPlacement.Place(
            canvas.SceneBounds(size.Width, size.Height), format.Width, format.Height,
            plan.Layout, null);
        if (placed is not { } draw) throw new InvalidDataException(
            "The camera has no usable frame geometry.");
        LogicalRect frame = draw.Camera;
        if (RecordingVideoViewport.Intersect(frame, output) is not { } visible) return;
        if (RecordingVideoViewport.Cover(frame.Width, frame.Height,
            format.Width, format.Height) is not { } view)
            throw new InvalidDataException("The camera frame cannot fill the output canvas.");
        LogicalRect viewport = view with { X = view.X + frame.X, Y = view.Y + frame.Y };
        LogicalRect source = RecordingVideoViewport.SourceCrop(viewport,
            visible, format.Width, format.Height);
        // A rounded frame uses RoundedCameraCompositor, given the radius and the unclipped frame
        // rectangle as mask bounds. Otherwise the layer has no compositor.
        var overlays = draw.Radius > 0
            ? new MediaOverlayLayer(new VideoCompositorDefinition(
                typeof(RoundedCameraCompositor).FullName!, new global::Windows.Foundation.Collections.PropertySet
                {
                    ["CornerRadius"] = draw.Radius,
                    ["MaskBounds"] = ToRect(frame),
                }))
            : new MediaOverlayLayer();
        foreach (RecordingCameraMp4Span cut in plan.Spans)
        {
            token.ThrowIfCancellationRequested();
            MediaClip clip = SelectSourceClip(camera, cut.Source);
            ApplySourceCrop(clip, format, source, visible);
            overlays.Overlays.Add(new MediaOverlay(clip, ToRect(visible), 1)
            { Delay = TimeSpan.FromSeconds(cut.OutputStart), AudioEnabled = false });
        }
        Media.OverlayLayers.Add(overlays);
    }

    async Task<MediaClip> OpenCameraClipAsync(string original, CancellationToken token)
    {
        // The extracted file keeps the original's extension and has a fixed name inside this
        // workspace.
        string input = Path.Combine(_workspace, "camera-input" + Path.GetExtension(original));
        await CameraRecordingExtractor.ExtractAsync(original, input, token).ConfigureAwait(false);
        return await MediaClip.CreateFromFileAsync(await StorageFile.GetFileFromPathAsync(
            input).AsTask(token).ConfigureAwait(continueOnCapturedContext: false))
            .AsTask(token).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Scene inputs for RenderAsync. With a Motion, ApplySceneMotionAsync draws everything through
    /// the motion compositor. With only a Camera, ApplyCameraCanvasAsync and the camera overlay are
    /// used. Focus defaults to the empty set, so HasClips is false unless one is supplied.
    /// </summary>
    sealed record SourceScene(string Original, RecordingVideoTimeMap Timeline,
        RecordingCameraMp4Plan? Camera, RecordingCameraMotion? Motion, bool IncludeCursor)
    {
        public IReadOnlyList<RecordingPointerPress>? Clicks { get; init; }
        public bool KeepsNarration { get; init; }
        public RecordingFocusClips Focus { get; init; } = RecordingFocusClips.Empty;
        public RecordingVideoTimeMap? SourceAudio { get; init; }
    }

    /// <summary>
    /// Replaces the clip track with one canvas backdrop image lasting the whole timeline. All
    /// screen and camera video then enters as overlays on a single layer driven by
    /// CameraSceneCompositor, configured through the property set. Overlay X positions follow the
    /// input number: 0 for screen segments, 1 for camera spans and 2 for the backdrop clone.
    /// </summary>
    async Task ApplySceneMotionAsync(SourceScene scene, RecordingCameraMotion motion,
        RecordingCanvas canvas, RecordingCanvasSize size, bool includesAudio,
        CancellationToken token, RecordingMusicMix? music)
    {
        AfterglowFrame frame = default;
        frame.size = size;
        RecordingVideoTimeMap timeline = scene.Timeline;
        // Source audio is required only when audio is included and the narration is not kept. The
        // browser path keeps its narration, so a silent recording is accepted there.
        MediaClip source = await OpenScreenClipAsync(scene.Original, includesAudio && !scene.KeepsNarration, token).ConfigureAwait(false);
        MediaClip screen = await CreateBackdropClipAsync(
            "canvas.png", VideoCanvasBackdrop.Render(canvas, size, null, false, null),
            TimeSpan.FromSeconds(timeline.Duration), token).ConfigureAwait(false);
        Media.Clips.Clear(); Media.Clips.Add(screen);
        // AddMicrophoneTrack clears all background tracks, so it is skipped when narration must
        // survive.
        if (!scene.KeepsNarration)
            AddMicrophoneTrack(source, timeline, includesAudio, token, music, scene.SourceAudio);
        var properties = new global::Windows.Foundation.Collections.PropertySet
        {
            ["Motion"] = motion.Serialize(),
            ["CanvasStyle"] = JsonSerializer.Serialize(canvas with { BackgroundImage = null }),
        };
        if (scene.Focus.HasClips) properties["Focus"] = scene.Focus.Serialize();
        // The cursor source path is passed when either the cursor is drawn or focus uses the
        // cursor. DrawCursor tells the two cases apart.
        if (scene.IncludeCursor || scene.Focus.UsesCursor)
        {
            properties["CursorSource"] = scene.Original;
            properties["DrawCursor"] = scene.IncludeCursor;
        }
        IReadOnlyList<RecordingPointerPress>? clicks = scene.Clicks;
        if (clicks is {Count: > 0})
            properties["ClickHighlights"] = JsonSerializer.Serialize(clicks);
        frame.overlays = new MediaOverlayLayer(new VideoCompositorDefinition(
            typeof(CameraSceneCompositor).FullName!, properties));
        if (canvas.Background != RecordingCanvasBackground.Original)
            frame.overlays.Overlays.Add(new MediaOverlay(screen.Clone(), ViewportRect(2, ref frame), 1));
        foreach (RecordingVideoSegment segment in timeline.Segments)
        {
            token.ThrowIfCancellationRequested();
            if (segment.ShowsVideo) AddSourceOverlay(source, segment.Source,
                segment.OutputStart, 0, ref frame);
        }
        IReadOnlyList<RecordingCameraMp4Span>? hidden = scene.Camera?.Spans;
        if (hidden is {Count: > 0})
        {
            MediaClip camera = await OpenCameraClipAsync(scene.Original, token).ConfigureAwait(false);
            foreach (RecordingCameraMp4Span span in hidden)
            {
                token.ThrowIfCancellationRequested();
                AddSourceOverlay(camera, span.Source, span.OutputStart, 1, ref frame);
            }
        }
        // The layer is added only when it holds at least one overlay.
        if (frame.overlays.Overlays.Count > 0) Media.OverlayLayers.Add(frame.overlays);
    }

    /// <summary>
    /// For each canvas span, the backdrop images are cached by (left pane, shows video), rendered
    /// at full timeline length once per key, and then trimmed per span. Backdrops are appended back
    /// to back to the clip track, so their timing follows the order and durations of CanvasSpans,
    /// while insets and corner overlays use OutputStart. Corner images sit on a layer added after
    /// the inset layer. Microphone audio is rebuilt at the end.
    /// </summary>
    async Task ApplyCameraCanvasAsync(string original, RecordingCameraMp4Plan plan,
        RecordingVideoTimeMap timeline, RecordingCanvas canvas,
        RecordingCanvasSize size, bool includesAudio,
        CancellationToken token, RecordingMusicMix? music,
        RecordingVideoTimeMap? sourceAudio = null)
    {
        MediaClip source = await OpenScreenClipAsync(original, includesAudio, token)
            .ConfigureAwait(false);
        var scenes = new MediaOverlayLayer();
        var backgrounds = new MediaOverlayLayer();
        TimeSpan duration = TimeSpan.FromSeconds(timeline.Duration);
        Rect visible = new(0, 0, size.Width, size.Height);
        var clips = new Dictionary<(bool Pane, bool Video),
            (MediaClip Screen, MediaClip? Background, RecordingCanvasLayout? Layout)>();
        Media.Clips.Clear();
        foreach (RecordingCameraCanvasSpan span in plan.CanvasSpans)
        {
            token.ThrowIfCancellationRequested();
            var key = (span.InLeftPane, span.ShowsVideo);
            if (!clips.TryGetValue(key, out var clip))
            {
                var portion = RecordingCameraMp4Plan.ScreenBounds(size, canvas, span.InLeftPane);
                RecordingCanvasLayout? layout = span.ShowsVideo
                    ? canvas.Place(size.Width, size.Height, SourceVideo.Width,
                        SourceVideo.Height, portion)
                    : null;
                // A viewport is passed only for left-pane spans at scale 1. Other spans render the
                // backdrop over the full canvas.
                LogicalRect? viewport = span.InLeftPane && canvas.ResolvedScale == 1 ? portion : null;
                // The cache size at insertion numbers the files, so each key writes distinct scene
                // PNGs.
                int clipIndex = clips.Count;
                MediaClip screen = await CreateBackdropClipAsync(
                    $"scene-{clipIndex}.png", VideoCanvasBackdrop.Render(canvas, size,
                    layout, false, viewport), duration, token).ConfigureAwait(false);
                MediaClip? cornered = layout is { CornerRadius: > 0 }
                    ? await CreateBackdropClipAsync(
                        $"scene-corners-{clipIndex}.png", VideoCanvasBackdrop.Render(
                            canvas, size, layout, true, viewport), duration, token)
                        .ConfigureAwait(false)
                    : null;
                clip = (screen, cornered, layout);
                clips.Add(key, clip);
            }
            TimeSpan durationSpan = TimeSpan.FromSeconds(span.Source.Duration);
            TimeSpan outputStart = TimeSpan.FromSeconds(span.OutputStart);
            Media.Clips.Add(TrimBackdrop(clip.Screen, durationSpan));
            if (clip.Layout is { } spanLayout)
            {
                MediaClip inset = SelectSourceClip(source, span.Source);
                ApplySourceCrop(inset, SourceVideo, spanLayout.SourceCrop,
                    spanLayout.VisibleCard);
                scenes.Overlays.Add(new MediaOverlay(inset,
                    ToRect(spanLayout.VisibleCard), 1)
                { Delay = outputStart, AudioEnabled = false });
            }
            if (clip.Background is { } background)
                backgrounds.Overlays.Add(new MediaOverlay(TrimBackdrop(background, durationSpan),
                    visible, 1) { Delay = outputStart });
        }
        if (scenes.Overlays.Count > 0) Media.OverlayLayers.Add(scenes);
        if (backgrounds.Overlays.Count > 0) Media.OverlayLayers.Add(backgrounds);
        AddMicrophoneTrack(source, timeline, includesAudio, token, music, sourceAudio);
    }

    /// <summary>
    /// Clears every background track, then, only if audio is included, rebuilds microphone audio
    /// from the first embedded track. Segments come from the music mix's microphone map, else
    /// sourceAudio, else the timeline. Runs of segments whose next start exactly equals the current
    /// end merge into one track. For example, 0–5, 5–9 and 12–15 s become 0–9 and 12–15 s, each
    /// placed at OutputTimeFor(start).
    /// </summary>
    void AddMicrophoneTrack(MediaClip video, RecordingVideoTimeMap timeline,
        bool includesAudio, CancellationToken token, RecordingMusicMix? music,
        RecordingVideoTimeMap? sourceAudio = null)
    {
        Media.BackgroundAudioTracks.Clear();
        if (!includesAudio) return;
        // Callers open the clip with source audio required whenever includesAudio reaches this
        // point, so index 0 exists here.
        BackgroundAudioTrack microphone = BackgroundAudioTrack.CreateFromEmbeddedAudioTrack(video.EmbeddedAudioTracks[0]);
        IReadOnlyList<RecordingVideoSegment> audio = music?.Microphone.Segments
            ?? sourceAudio?.Segments ?? timeline.Segments;
        for (int index = 0; index < audio.Count; index++)
        {
            token.ThrowIfCancellationRequested();
            RecordingVideoSegment segment = audio[index];
            RecordingTimeRange range = segment.Source;
            while (index + 1 < audio.Count && audio[index + 1].Source.Start == range.End)
            {
                range = range with { End = audio[++index].Source.End };
            }
            AddMicrophoneSpan(Media, microphone, range,
                timeline.OutputTimeFor(range.Start), music?.MicrophoneGain ?? 1);
        }
    }

    /// <summary>
    /// Returns early when there is no mix, when the mix has no spans, or when it is inaudible and
    /// no waveform is wanted. The decode is followed by reads of background-source.wav in the
    /// workspace. The waveform is read up to the last span's source end. Audible music is rendered
    /// to a mixed WAV and added as one background track.
    /// </summary>
    internal async Task AddBackgroundMusicAsync(RecordingMusicMix? music, CancellationToken token,
        bool includeWaveform = false)
    {
        if (music is null || (!music.HasAudibleMusic && !includeWaveform) || music.Spans.Count == 0)
            return;
        await RecordingMusicInput.DecodeAsync(
            music.AudioFile, _workspace, token).ConfigureAwait(false);
        string source = Path.Combine(_workspace, "background-source.wav");
        if (includeWaveform)
            MusicWaveform = RecordingMusicWave.ReadWaveform(source,
                music.Spans[^1].Source.End, token);
        if (!music.HasAudibleMusic) return;
        string mixed = Path.Combine(_workspace, "background-mixed.wav");
        RecordingMusicWave.Render(source, mixed, music, token);
        // Checked again after the awaited decode and render, before the mixed file is attached.
        music.AudioFile.RequireCurrent();
        StorageFile file = await StorageFile.GetFileFromPathAsync(mixed).AsTask(token).ConfigureAwait(false);
        Media.BackgroundAudioTracks.Add(await BackgroundAudioTrack.CreateFromFileAsync(file).AsTask(token).ConfigureAwait(false));
    }

    /// <summary>
    /// Clones the still clip and trims its end so it lasts for the given duration. A duration at or
    /// beyond the original length leaves it untrimmed.
    /// </summary>
    static MediaClip TrimBackdrop(MediaClip source, TimeSpan duration)
    {
        MediaClip clip = source.Clone();
        clip.TrimTimeFromEnd = RemainingTime(clip.OriginalDuration, duration);
        return clip;
    }

    static Rect ToRect(LogicalRect rect) => new(rect.X, rect.Y, rect.Width, rect.Height);

    /// <summary>
    /// Adds a transform only when the crop is smaller than the full frame by more than 0.0001 px.
    /// The output size rounds each half to the nearest integer, with ties to even, then doubles it,
    /// with a minimum of 2. A target of 301.4×169 gives 302×168.
    /// </summary>
    static void ApplySourceCrop(MediaClip clip, VideoEncodingProperties format,
        LogicalRect crop, LogicalRect target)
    {
        if (crop.Width < format.Width - .0001 || crop.Height < format.Height - .0001)
            clip.VideoEffectDefinitions.Add(new VideoTransformEffectDefinition
            {
                CropRectangle = ToRect(crop),
                OutputSize = new global::Windows.Foundation.Size(Math.Max(2, Math.Round(target.Width / 2) * 2),
                    Math.Max(2, Math.Round(target.Height / 2) * 2)),
            });
    }

    /// <summary>
    /// Turns the existing clip track into overlays inside the canvas card. Each clone is delayed by
    /// the running sum of trimmed durations, so the sequence keeps its timing. Overlay audio is
    /// enabled only when audio is included and the clip has embedded tracks. For clips of 3 s, 0.5
    /// s and 4 s, the delays are 0, 3 and 3.5 s, and the backdrop lasts 7.5 s.
    /// </summary>
    async Task ApplyCanvasAsync(RecordingCanvas canvas, RecordingCanvasSize size,
        bool includesAudio, CancellationToken token)
    {
        RecordingCanvasLayout layout = canvas.Place(size.Width, size.Height,
            SourceVideo.Width, SourceVideo.Height) ?? throw new InvalidDataException(
                "The original frame could not be placed on the recording canvas.");
        LogicalRect card = layout.VisibleCard;
        Rect destination = ToRect(card);
        MediaOverlayLayer overlays = new();
        TimeSpan duration = TimeSpan.Zero;
        foreach (MediaClip source in Media.Clips)
        {
            token.ThrowIfCancellationRequested();
            MediaClip clip = source.Clone();
            ApplySourceCrop(clip, SourceVideo, layout.SourceCrop, card);
            overlays.Overlays.Add(new MediaOverlay(clip, destination, 1)
            {
                Delay = duration,
                AudioEnabled = includesAudio && source.EmbeddedAudioTracks.Count > 0,
            });
            duration += source.TrimmedDuration;
        }
        MediaClip screen = await CreateBackdropClipAsync(
            "canvas.png", VideoCanvasBackdrop.Render(canvas, size, layout),
            duration, token).ConfigureAwait(false);
        // The backdrop becomes the only main clip, so its duration sets the composition length.
        // Background audio tracks are left in place.
        Media.Clips.Clear(); Media.Clips.Add(screen);
        Media.OverlayLayers.Add(overlays);
        // Rounded cards get a full-canvas corner image on a later layer.
        if (layout.CornerRadius > 0)
        {
            MediaClip corners = await CreateBackdropClipAsync(
                "canvas-corners.png", VideoCanvasBackdrop.Render(
                    canvas, size, layout, true), duration, token)
                .ConfigureAwait(false);
            var cornerOverlays = new MediaOverlayLayer();
            cornerOverlays.Overlays.Add(new MediaOverlay(corners,
                new(0, 0, size.Width, size.Height), 1));
            Media.OverlayLayers.Add(cornerOverlays);
        }
    }

    /// <summary>
    /// Writes the PNG into the workspace under the given name, replacing any earlier file, and
    /// returns a still clip of that duration. Callers use distinct names within one render.
    /// </summary>
    async Task<MediaClip> CreateBackdropClipAsync(string name, byte[] png,
        TimeSpan duration, CancellationToken token)
    {
        string path = Path.Combine(_workspace, name);
        await File.WriteAllBytesAsync(path, png, token).ConfigureAwait(false);
        StorageFile file = await StorageFile.GetFileFromPathAsync(path).AsTask(token)
            .ConfigureAwait(false);
        return await MediaClip.CreateFromImageFileAsync(file, duration).AsTask(token)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Each badge ends at the earlier of its own end and the next caption's start, and then no
    /// later than Media.Duration. For caption 2–6 s followed by one at 5 s, it shows 2–5 s; in a 4
    /// s composition, 2–4 s. A badge whose end falls at or before its start, including when the
    /// next caption starts earlier, is skipped.
    /// </summary>
    async Task AddTextBadgesAsync(IReadOnlyList<RecordingCaption> captions, RecordingCanvasSize size, string language, CancellationToken token, bool keystrokes = false, bool portrait = false)
    {
        MediaOverlayLayer overlays = new();
        TimeSpan duration = Media.Duration;
        for (int index = 0; index < captions.Count; index++)
        {
            token.ThrowIfCancellationRequested();
            RecordingCaption caption = captions[index];
            TimeSpan start = TimeSpan.FromSeconds(caption.Start);
            double end = index + 1 < captions.Count ? Math.Min(caption.End, captions[index + 1].Start) : caption.End;
            TimeSpan visible = TimeSpan.FromSeconds(end);
            if (visible > duration) visible = duration;
            if (visible <= start) continue;
            var image = keystrokes
                ? VideoCaptionRenderer.RenderKeystroke(caption.Text, (int)size.Width, (int)size.Height, language, portrait)
                : VideoCaptionRenderer.Render(caption.Text, (int)size.Width, (int)size.Height, language, portrait);
            // The renderer may return null. Then no badge is drawn for that caption.
            if (image is null) continue;
            string workspace = _workspace;
            // The kind prefix and index keep caption and keystroke files from overwriting each
            // other.
            string path = Path.Combine(workspace, $"{(keystrokes ? "key" : "caption")}-{index}.png");
            await File.WriteAllBytesAsync(path, image.Png, token).ConfigureAwait(false);
            StorageFile file = await StorageFile.GetFileFromPathAsync(path).AsTask(token).ConfigureAwait(false);
            MediaClip clip = await MediaClip.CreateFromImageFileAsync(file, visible - start).AsTask(token).ConfigureAwait(false);
            overlays.Overlays.Add(new MediaOverlay(clip, new Rect(image.X, image.Y, image.Width, image.Height), 1)
            { Delay = start });
        }
        if (overlays.Overlays.Count > 0) Media.OverlayLayers.Add(overlays);
    }

    /// <summary>
    /// Builds the preview track. Non-video segments become black clips. Each video segment gets a
    /// trimmed recording clip plus a narration clone trimmed to the same source start. The
    /// narration runs for the clip's trimmed length and is delayed to the clip's composition start
    /// at plan.Volume, so narration and recording share one time axis. The narration must cover
    /// each video segment's range within the tolerance.
    /// </summary>
    static MediaComposition Compose(RecordingTutorialPreview plan, MediaClip video, BackgroundAudioTrack narration, CancellationToken token)
    {
        MediaComposition media = new();
        foreach (RecordingVideoSegment segment in plan.Timeline.Segments)
        {
            token.ThrowIfCancellationRequested();
            if (!segment.ShowsVideo)
            {
                media.Clips.Add(MediaClip.CreateFromColor(global::Windows.UI.Color.FromArgb(255, 0, 0, 0),
                    TimeSpan.FromSeconds(segment.Source.Duration)));
                continue;
            }
            TimeSpan start = TimeSpan.FromSeconds(segment.Source.Start), end = TimeSpan.FromSeconds(segment.Source.End);
            if (start >= narration.OriginalDuration || end - narration.OriginalDuration > MediaDurationTolerance)
                throw new InvalidDataException("The tutorial timeline exceeds the available narration.");
            MediaClip clip = SelectSourceClip(video, segment.Source);
            media.Clips.Add(clip);
            BackgroundAudioTrack background = narration.Clone();
            background.TrimTimeFromStart = start;
            // The end trim comes from the clip's own trimmed length, so the audio never outlasts
            // its video clip.
            background.TrimTimeFromEnd = RemainingTime(narration.OriginalDuration, start + clip.TrimmedDuration);
            // Read after the clip has been added to media, so it reflects the clip's position in
            // this composition.
            background.Delay = clip.StartTimeInComposition;
            background.Volume = plan.Volume;
            media.BackgroundAudioTracks.Add(background);
        }
        return media;
    }

    /// <summary>
    /// Rejects ranges starting at or after the media's end, or ending more than the tolerance past
    /// it, then trims a clone. For a 30 s source and range 12.5–20 s: trim start 12.5 s, trim end
    /// 10 s.
    /// </summary>
    static MediaClip SelectSourceClip(MediaClip source, RecordingTimeRange range)
    {
        TimeSpan start = TimeSpan.FromSeconds(range.Start), end = TimeSpan.FromSeconds(range.End);
        if (start >= source.OriginalDuration || end - source.OriginalDuration > MediaDurationTolerance)
            throw new InvalidDataException("The video timeline exceeds the source recording.");
        MediaClip clip = source.Clone();
        clip.TrimTimeFromStart = start;
        clip.TrimTimeFromEnd = RemainingTime(source.OriginalDuration, end);
        return clip;
    }

    /// <summary>
    /// Time left after end, clamped at zero when end reaches or passes the duration.
    /// </summary>
    static TimeSpan RemainingTime(TimeSpan duration, TimeSpan end) => end < duration ? duration - end : TimeSpan.Zero;

    /// <summary>
    /// Transcodes the narration, always re-encoding, to a 44.1 kHz mono 16-bit PCM WAV without
    /// video. FailIfExists allows one narration.wav per workspace. An unsupported input throws with
    /// the transcoder's failure reason.
    /// </summary>
    static async Task<StorageFile> DecodeNarrationAsync(string path, StorageFolder folder, CancellationToken token)
    {
        StorageFile input = await StorageFile.GetFileFromPathAsync(path).AsTask(token).ConfigureAwait(false);
        StorageFile wave = await folder.CreateFileAsync("narration.wav", CreationCollisionOption.FailIfExists).AsTask(token).ConfigureAwait(false);
        MediaEncodingProfile profile = MediaEncodingProfile.CreateWav(AudioEncodingQuality.Medium);
        profile.Audio = AudioEncodingProperties.CreatePcm(44_100, 1, 16);
        profile.Video = null;
        PrepareTranscodeResult prepared = await new MediaTranscoder { AlwaysReencode = true }
            .PrepareFileTranscodeAsync(input, wave, profile).AsTask(token).ConfigureAwait(false);
        if (!prepared.CanTranscode)
            throw new InvalidDataException($"Could not decode the tutorial narration ({prepared.FailureReason}).");
        await prepared.TranscodeAsync().AsTask(token).ConfigureAwait(false);
        return wave;
    }

    /// <summary>
    /// Removes the workspace and every intermediate file that Media references.
    /// </summary>
    public void Dispose() => DeleteWorkspace(_workspace);

    /// <summary>
    /// IO and access errors, including an already-missing directory, are only traced. Other
    /// exceptions propagate.
    /// </summary>
    static void DeleteWorkspace(string workspace)
    {
        try { Directory.Delete(workspace, recursive: true); }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            Trace.TraceWarning("Could not delete temporary video composition files: {0}", error.Message);
        }
    }

    /// <summary>
    /// Re-encodes the whole recording to the given size and frame rate, without a composition,
    /// through a stream transcode. Square pixels, full validation and the size check are all on.
    /// Failures to prepare are returned as a reason, so EncodeOutputAsync raises its own error. An
    /// unsuccessful flush throws. Both streams are disposed before validation reads the file.
    /// </summary>
    internal static async Task RenderOriginalAsync(string sourcePath, string stagingPath,
        RecordingCanvasSize size, int frameRate, CancellationToken token)
    {
        StorageFile source = await StorageFile.GetFileFromPathAsync(sourcePath).AsTask(token).ConfigureAwait(false);
        MediaEncodingProfile profile = await MediaEncodingProfile.CreateFromFileAsync(source).AsTask(token).ConfigureAwait(false);
        VideoEncodingProperties? video = profile.Video;
        if (video is null || video.Width == 0 || video.Height == 0)
            throw new InvalidDataException("The recording has no video profile.");
        await EncodeOutputAsync(stagingPath, video, size, frameRate, profile.Audio is not null,
            true, true, true, async (staging, encoding) =>
            {
                IRandomAccessStream input = await source.OpenAsync(FileAccessMode.Read).AsTask(token).ConfigureAwait(false);
                using (input)
                using (IRandomAccessStream output = await staging.OpenAsync(FileAccessMode.ReadWrite).AsTask(token).ConfigureAwait(false))
                {
                    var prepared = await new MediaTranscoder { AlwaysReencode = true }
                        .PrepareStreamTranscodeAsync(input, output, encoding).AsTask(token).ConfigureAwait(false);
                    if (!prepared.CanTranscode) return prepared.FailureReason;
                    await prepared.TranscodeAsync().AsTask(token).ConfigureAwait(false);
                    if (!await output.FlushAsync().AsTask(token).ConfigureAwait(false))
                        throw new IOException("The MP4 recording could not be flushed.");
                }
                return TranscodeFailureReason.None;
            }, token).ConfigureAwait(false);
    }

    /// <summary>
    /// Creates the staging file with FailIfExists, so the path must not already exist. The profile
    /// is set to the requested size and integer frame rate. Configured exports are checked for
    /// codec, display canvas and exactly one video track, plus one audio track only when there is
    /// audio. Others, when asked, are checked for written dimensions. HEVC is tried first when
    /// configured and preferred for the size and rate.
    /// </summary>
    static async Task EncodeOutputAsync(string stagingPath, VideoEncodingProperties source,
        RecordingCanvasSize size, int frameRate, bool hasAudio, bool squarePixels, bool configured,
        bool confirmSize, Func<StorageFile, MediaEncodingProfile, Task<TranscodeFailureReason>> encode,
        CancellationToken token)
    {
        StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(Path.GetDirectoryName(stagingPath)!)
            .AsTask(token).ConfigureAwait(false);
        string name = Path.GetFileName(stagingPath);
        async Task EncodeWithProfileAsync(bool hevc)
        {
            MediaEncodingProfile profile = hevc
                ? MediaEncodingProfile.CreateHevc(VideoEncodingQuality.Auto)
                : MediaEncodingProfile.CreateMp4(VideoEncodingQuality.Auto);
            profile.Video!.Width = size.Width;
            profile.Video.Height = size.Height;
            profile.Video.FrameRate.Numerator = (uint)frameRate;
            profile.Video.FrameRate.Denominator = 1;
            if (squarePixels)
            {
                profile.Video.PixelAspectRatio.Numerator = 1;
                profile.Video.PixelAspectRatio.Denominator = 1;
            }
            if (!hasAudio) profile.Audio = null;
            // A bitrate is set only when the source reports one; otherwise the profile's Auto
            // quality decides.
            if (source.Bitrate > 0) profile.Video.Bitrate = ExportBitrate(source, size, frameRate, configured);
            StorageFile file = await folder.CreateFileAsync(name, CreationCollisionOption.FailIfExists).AsTask(token).ConfigureAwait(false);
            TranscodeFailureReason result = await encode(file, profile).ConfigureAwait(false);
            if (result != TranscodeFailureReason.None)
                throw new InvalidDataException($"The video could not be encoded ({result}).");
            if (configured)
            {
                RecordingVideoOutput.Validate(stagingPath, new RecordingVideoExportSettings(
                    RecordingVideoExportFormat.Mp4, RecordingVideoExportResolution.Original, frameRate),
                    token, hevc ? RecordingVideoCodec.Hevc : RecordingVideoCodec.H264);
                RecordingTrackInventory tracks = RecordingTrackInventory.Read(
                    stagingPath, token, true);
                if (tracks.DisplayCanvas != size || tracks.Video != 1
                    || tracks.Audio != (hasAudio ? 1 : 0))
                    throw new InvalidDataException(
                        "The video does not have the requested canvas size and tracks.");
            }
            else if (confirmSize)
            {
                MediaEncodingProfile written = await MediaEncodingProfile.CreateFromFileAsync(file).AsTask(token).ConfigureAwait(false);
                if (written.Video is not { } output || output.Width != size.Width || output.Height != size.Height)
                    throw new InvalidDataException("The video does not have the requested canvas size.");
            }
        }
        if (configured && RecordingVideoExportSettings.PrefersHevc(size, frameRate))
        {
            try
            {
                await EncodeWithProfileAsync(hevc: true).ConfigureAwait(
                    continueOnCapturedContext: false);
                return;
            }
            catch (Exception exception) when (
                RecordingVideoExportSettings.FitsH264Canvas(size)
                && IsCodecFailure(exception))
            {
                // A pending cancellation ends here instead of starting a second encode.
                token.ThrowIfCancellationRequested();
                Trace.TraceInformation(
                    "HEVC video export failed at {0}×{1}/{2} fps. Trying H.264 at the same settings. {3}",
                    size.Width, size.Height, frameRate, exception.Message);
                // The failed output is deleted because the retry creates the same file with
                // FailIfExists.
                File.Delete(stagingPath);
            }
        }
        await EncodeWithProfileAsync(hevc: false).ConfigureAwait(
            continueOnCapturedContext: false);
    }

    /// <summary>
    /// True for InvalidDataException or for either HRESULT above. Anything else stops the H.264
    /// fallback.
    /// </summary>
    static bool IsCodecFailure(Exception error) => error is InvalidDataException
        || error.HResult is MfInvalidMediaType or MfCodecNotFound;


    /// <summary>
    /// Unconfigured exports keep the source bitrate. Configured ones scale it by the pixel-area
    /// ratio and the frame-rate ratio, with a 30 fps default when the source rate has a zero part,
    /// clamped to 256 kbps–100 Mbps. For 8 Mbps at 1920×1080, 30 fps, exported at 1280×720, 60 fps:
    /// 8e6 × 0.444 × 2 ≈ 7,111,111 bps.
    /// </summary>
    static uint ExportBitrate(VideoEncodingProperties source, RecordingCanvasSize size, int frameRate, bool configured)
    {
        if (!configured) return source.Bitrate;
        double sourceRate = source.FrameRate.Denominator == 0 || source.FrameRate.Numerator == 0
            ? 30 : (double)source.FrameRate.Numerator / source.FrameRate.Denominator;
        double area = (double)size.Width * size.Height / ((double)source.Width * source.Height);
        return (uint)Math.Clamp(source.Bitrate * area * frameRate / sourceRate, 256_000d, 100_000_000d);
    }

    /// <summary>
    /// Returns true as soon as a video asset has an embedded audio track whose length exceeds the
    /// start of any of its spans. That is the same test AddPlacedMediaAsync uses before adding
    /// sound. Image assets are not opened.
    /// </summary>
    internal static async Task<bool> HasPlacedMediaAudioAsync(
        IReadOnlyList<RecordingMediaRenderItem> items, CancellationToken token)
    {
        foreach (RecordingMediaRenderItem item in items.Where(item => item.Asset.IsVideo))
        {
            token.ThrowIfCancellationRequested();
            item.File.RequireCurrent();
            MediaClip clip = await MediaClip.CreateFromFileAsync(
                await StorageFile.GetFileFromPathAsync(item.Path)
                    .AsTask(token).ConfigureAwait(false)).AsTask(token)
                .ConfigureAwait(false);
            item.File.RequireCurrent();
            foreach (var track in clip.EmbeddedAudioTracks)
            {
                double total = BackgroundAudioTrack.CreateFromEmbeddedAudioTrack(track)
                    .OriginalDuration.TotalSeconds;
                if (item.Spans.Any(span => span.AssetRange.Start < total)) return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Adds placed assets. Audio from video assets is always added as background tracks, while
    /// overlays are built only when a size is given. Clips and encoded PNGs are cached by asset Id,
    /// so repeated assets are opened once. Overlay audio is off, because sound comes only from the
    /// background tracks. Returns whether any audio span was added.
    /// </summary>
    internal async Task<bool> AddPlacedMediaAsync(IReadOnlyList<RecordingMediaRenderItem>? items,
        RecordingCanvasSize? size, CancellationToken token)
    {
        if (items is not {Count: > 0}) return false;
        MediaOverlayLayer? layer = size is null ? null : new();
        Dictionary<Guid, MediaClip> movies = [];
        Dictionary<Guid, StorageFile> images = [];
        bool hasSound = false;
        foreach (RecordingMediaRenderItem item in items)
        {
            token.ThrowIfCancellationRequested();
            item.File.RequireCurrent();
            MediaClip? movie = null; StorageFile? image = null;
            if (item.Asset.IsVideo)
            {
                if (!movies.TryGetValue(item.Asset.Id, out movie))
                {
                    movie = await MediaClip.CreateFromFileAsync(
                        await StorageFile.GetFileFromPathAsync(item.Path)
                            .AsTask(token).ConfigureAwait(false)).AsTask(token)
                        .ConfigureAwait(false);
                    movies.Add(item.Asset.Id, movie);
                }
                foreach (var audio in movie.EmbeddedAudioTracks)
                {
                    BackgroundAudioTrack track = BackgroundAudioTrack.CreateFromEmbeddedAudioTrack(audio);
                    foreach (RecordingMediaSpan span in item.Spans)
                    {
                        // Only spans starting inside the track add audio. AddMicrophoneSpan
                        // applies the same start check and trims ends that run past the track.
                        if (TimeSpan.FromSeconds(span.AssetRange.Start)
                            < track.OriginalDuration)
                        {
                            AddMicrophoneSpan(Media, track, span.AssetRange,
                                span.OutputStart);
                            hasSound = true;
                        }
                    }
                }
            }
            else if (layer is not null && !images.TryGetValue(
                item.Asset.Id, out image))
            {
                using SoftwareBitmap bitmap = await LocalImageFile.ReadBitmapAsync(
                    await StorageFile.GetFileFromPathAsync(item.Path)
                        .AsTask(token).ConfigureAwait(false), 4096,
                    BitmapAlphaMode.Premultiplied, token).ConfigureAwait(false);
                byte[] png = await LocalImageFile.EncodeAsync(bitmap,
                    BitmapEncoder.PngEncoderId, 96 << 20, token)
                    .ConfigureAwait(false);
                string path = Path.Combine(_workspace, $"asset-{item.Asset.Id:N}.png");
                await File.WriteAllBytesAsync(path, png, token).ConfigureAwait(false);
                image = await StorageFile.GetFileFromPathAsync(path)
                    .AsTask(token).ConfigureAwait(false);
                images.Add(item.Asset.Id, image);
            }
            if (layer is not null && size is { } targetSize)
            {
                // Fit yields a card in fractions of the canvas. A card (0.5, 0.25, 0.25, 0.5) on
                // 1920×1080 becomes the rectangle (960, 270, 480, 540).
                LogicalRect card = item.Placement.Fit(targetSize.Width,
                    targetSize.Height, item.Asset);
                if (card.Width <= 0 || card.Height <= 0)
                    throw new InvalidDataException(
                        "The overlay cannot be placed within the rendered canvas.");
                var rect = new Rect(card.X * targetSize.Width,
                    card.Y * targetSize.Height, card.Width * targetSize.Width,
                    card.Height * targetSize.Height);
                foreach (RecordingMediaSpan span in item.Spans)
                {
                    token.ThrowIfCancellationRequested();
                    // Video spans are trimmed with SelectSourceClip, which throws past the asset's
                    // end. Images become still clips of the span's duration.
                    MediaClip clip = movie is not null
                        ? SelectSourceClip(movie, span.AssetRange)
                        : await MediaClip.CreateFromImageFileAsync(image!,
                            TimeSpan.FromSeconds(span.AssetRange.Duration))
                            .AsTask(token).ConfigureAwait(false);
                    layer.Overlays.Add(new MediaOverlay(clip, rect, 1)
                    {
                        Delay = TimeSpan.FromSeconds(span.OutputStart),
                        AudioEnabled = false,
                    });
                }
                // Reset so the next item starts without this item's movie or image.
                movie = null; image = null;
            }
        }
        // Each distinct file is rechecked after all awaited loading, before the layer is
        // committed.
        foreach (RecordingMediaFile file in items.Select(
            item => item.File).Distinct()) file.RequireCurrent();
        if (layer?.Overlays is {Count: > 0}) Media.OverlayLayers.Add(layer);
        return hasSound;
    }

    /// <summary>
    /// Trims the range from the clip and places it on the shared layer at the input's viewport
    /// rectangle, delayed to start seconds, with audio off.
    /// </summary>
    static void AddSourceOverlay(MediaClip clip, RecordingTimeRange source,
        double start, double input, ref AfterglowFrame frame) =>
        frame.overlays.Overlays.Add(new MediaOverlay(SelectSourceClip(clip, source),
            ViewportRect(input, ref frame), 1) { Delay = TimeSpan.FromSeconds(start),
                AudioEnabled = false });

    /// <summary>
    /// The X offset equals the input number and the width shrinks by the same amount. On 1920×1080,
    /// input 1 gives (1, 0, 1919, 1080).
    /// </summary>
    static Rect ViewportRect(double input, ref AfterglowFrame frame) =>
        new(input, 0, frame.size.Width - input, frame.size.Height);

    /// <summary>
    /// The layer and canvas size that ApplySceneMotionAsync passes by ref to AddSourceOverlay and
    /// ViewportRect.
    /// </summary>
    struct AfterglowFrame
    {
        public MediaOverlayLayer overlays;
        public RecordingCanvasSize size;
    }
}
