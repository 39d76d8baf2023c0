/*
 * Builds an immutable export description of an edited recording from its saved trim state, caption
 * data and side assets, without touching the video. All public loaders except LoadOriginalAsync go
 * through ReadAsync; LoadOriginalAsync ignores saved edits and maps the whole source duration.
 * ReadAsync checks the duration, loads the saved state, derives a timeline from clips and trim,
 * then lets camera scenes, placed media and background music each replace that timeline in turn.
 * The camera plan and captions are derived last, against the final timeline.
 */
using System;
using ValteVik.Intelligence;
using ValteVik.Windows.Storage;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ValteVik.Windows.Project;

/// <summary>
/// Describes recording edits without changing the recording source. Trim,
/// cuts, captions, and corrections remain metadata, so a later edit
/// replaces this description instead of mutating the original.
/// </summary>
public sealed record TrimmedRecordingExportPlan(
    RecordingVideoTimeMap Timeline,
    IReadOnlyList<RecordingCaption> Captions)
{
    public RecordingCanvas Canvas { get; init; }

    public bool IncludesAudio { get; init; }

    public RecordingCameraMp4Plan? Camera { get; init; }

    public RecordingCameraScenes? CameraScenes { get; init; }

    /// <summary>
    /// Defaults to the empty focus set rather than null, so consumers need no null check.
    /// </summary>
    public RecordingFocusClips Focus { get; init; } = RecordingFocusClips.Empty;

    public RecordingMusicMix? Music { get; init; }

    public RecordingVideoTimeMap? SourceAudio { get; init; }

    /// <summary>
    /// Defaults to an empty list; ReadAsync fills it only when visual edits are checked.
    /// </summary>
    public IReadOnlyList<RecordingMediaRenderItem> PlacedMedia { get; init; } =
        Array.Empty<RecordingMediaRenderItem>();

    public string? MusicCredit { get; init; }

    public RecordingCanvasSize? ExportSize { get; init; }

    /// <summary>
    /// Frames per second for export; 30 unless an initializer sets another value.
    /// </summary>
    public int ExportFrameRate { get; init; } = 30;

    /// <summary>Reads this recording's edit description without copying
    /// video. <paramref name="token"/> is honored before potentially large
    /// streams are opened.</summary>
    public static Task<TrimmedRecordingExportPlan> LoadAsync(
        string original, double sourceDuration, bool includeCaptions,
        CancellationToken token = default,
        Func<string, CancellationToken, Task<double>>? audioDuration = null,
        bool allowUnedited = false, bool useStandardCanvasWhenUnsaved = false) =>
        ReadAsync(original, sourceDuration, includeCaptions, true, token,
            audioDuration, allowUnedited, useStandardCanvasWhenUnsaved);

    /// <summary>Reads caption cues through the edit map and the user's
    /// caption corrections.</summary>
    public static async Task<IReadOnlyList<RecordingCaption>>
        LoadCaptionsAsync(
            string original, double sourceDuration,
            CancellationToken token = default,
            Func<string, CancellationToken, Task<double>>? audioDuration =
                null,
            bool useStandardCanvasWhenUnsaved = false)
    {
        // Passing false for checkVisualEdits skips focus validation, track inventory and
        // placed-media rendering, so only the timeline and captions are fully resolved here.
        var plan = await ReadAsync(original, sourceDuration, true, false,
            token, audioDuration, useStandardCanvasWhenUnsaved,
            useStandardCanvasWhenUnsaved)
            .ConfigureAwait(false);
        return plan.Captions;
    }

    /// <summary>Describes the original recording without any saved edits.
    /// A second video track is used as the camera scene when its preview
    /// can be loaded.</summary>
    public static async Task<TrimmedRecordingExportPlan> LoadOriginalAsync(
        string original, double duration, int videoTracks,
        bool includeCaptions, CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        // Rejects NaN, infinities, zero, negatives and any value at or above the largest TimeSpan
        // in seconds.
        if (!double.IsFinite(duration) || duration <= 0 ||
            duration >= TimeSpan.MaxValue.TotalSeconds)
        {
            throw new InvalidDataException(
                "The source recording duration is unavailable.");
        }

        // A single clip spanning the whole source, with default trim, no camera scenes and a
        // camera track end of 0.
        var timeline = RecordingVideoClips.Original(duration)
            .Timeline(duration, default, null, 0);
        RecordingCameraScenes? scenes = null;
        RecordingCameraMp4Plan? camera = null;
        // A camera scene is attached only when the file has exactly two video tracks and the
        // camera preview loads; otherwise both stay null.
        if (videoTracks == 2) {
            var independent =
                RecordingCameraPreview.Load(original, token);
            if (independent is not null) {
                scenes = RecordingCameraScenes.Original(duration);
                camera = RecordingCameraMp4Plan.Build(
                    scenes, independent, timeline);
            }
        }

        // Captions are dropped when not requested or when the loader returns null, leaving an
        // empty list.
        var captions = includeCaptions
            ? await RecordingCaptions.LoadAsync(original, token)
                .ConfigureAwait(false)
            : null;
        return new TrimmedRecordingExportPlan(
                timeline, captions?.SourceCues(duration) ?? Array.Empty<RecordingCaption>())
        {
            Camera = camera,
            CameraScenes = scenes,
        };
    }

    static async Task<TrimmedRecordingExportPlan> ReadAsync(
        string original, double sourceDuration, bool includeCaptions,
        bool checkVisualEdits, CancellationToken token,
        Func<string, CancellationToken, Task<double>>? audioDuration,
        bool allowUnedited,
        bool useStandardCanvasWhenUnsaved)
    {
        token.ThrowIfCancellationRequested();
        if (!double.IsFinite(sourceDuration) || sourceDuration <= 0 ||
            sourceDuration >= TimeSpan.MaxValue.TotalSeconds)
        {
            throw new InvalidDataException(
                "The source recording duration is unavailable.");
        }

        // Same duration range check as LoadOriginalAsync, repeated because ReadAsync is the shared
        // path for the other loaders.
        var state = RecordingTrimStore.LoadForExport(
            original, checkVisualEdits,
            includeCaptions, allowUnedited,
            useStandardCanvasWhenUnsaved);
        if (checkVisualEdits) {
            // A null focus state fails this test just like one that does not fit, so visual checks
            // require saved focus clips.
            if (state.Focus?.Fits(sourceDuration) != true) {
                throw new InvalidDataException(
        "The recording focus clips extend outside the source.");
      }
        }

        var trim = state.Trim;
        var scenes = state.CameraScenes;
        // Without saved clips the whole source becomes one clip.
        var clips = state.Clips ?? RecordingVideoClips.Original(sourceDuration);
        var timeline = clips.Timeline(sourceDuration, trim, null, 0);
        RecordingCameraPreview? camera = null;
        if (checkVisualEdits) {
            var independent =
                RecordingTrackInventory.Read(original, token, allowUnedited);
            // Scenes are required when scenes were saved or the file has exactly two video tracks;
            // saved scenes without two tracks or without a loadable preview raise
            // NotSupportedException, while two tracks without saved scenes fall back to the
            // original scene layout.
            if (scenes is not null || independent.Video == 2) {
                if (independent.Video != 2 ||
                    RecordingCameraPreview.Load(original, token) is not
                        { } independentCamera) {
                    throw new NotSupportedException(
                        "Edited camera scenes require a usable independent camera recording.");
                }
                scenes ??= RecordingCameraScenes.Original(sourceDuration);
                // Rebuilt with scenes and the camera track end so the timeline respects where the
                // camera recording stops.
                timeline = clips.Timeline(
                    sourceDuration, trim, scenes, independentCamera.TrackEnd);
                camera = independentCamera;
            }
        } else if (state.Clips is not null &&
            timeline.Duration < trim.Resolve(sourceDuration).Duration &&
            RecordingCameraPreview.Load(original, token) is { } retainedCamera) {
            timeline = clips.Timeline(
                sourceDuration, trim, scenes, retainedCamera.TrackEnd);
        }

        RecordingMusicMix? music = null;
        // Keeps the timeline as it stands before placements and music replace it; it is exposed as
        // SourceAudio only when placements have items.
        var sourceAudio = timeline;
        var placements = state.Placements;
        if (placements is not null && placements.HasItems) {
            if (!placements.Fits(state.MediaLibrary, sourceDuration)) {
                throw new InvalidDataException(
                    "The recording has media outside the source duration.");
            }
            // Placement validation runs first, so RetainIn only sees media that fits the source
            // duration.
            timeline = placements.RetainIn(timeline, trim.Resolve(sourceDuration));
        }

        var background = state.Music;
        if (background is not null) {
            var path = background.PathBeside(original);
            // The attachment is captured before the duration is read and RequireCurrent runs after
            // the await, so its check spans the whole read.
            var media = RecordingEditMedia.CaptureTimelineAttachment(path);
            RecordingBackgroundAudio.ValidateAsset(path);
            // This duration comes from container metadata, not decoded samples.
            var backgroundDuration = audioDuration is null
                ? RecordingMusicMix.ReadContainerDuration(path, token)
                : await audioDuration(path, token).ConfigureAwait(false);
            media.RequireCurrent();
            music = RecordingMusicMix.Build(
                media, background, sourceDuration, backgroundDuration,
                trim, timeline, sourceAudio);
            // Music can reshape the timeline, so the empty check below comes after it.
            timeline = music.Timeline;
        }

        if (timeline.Segments.Count == 0) {
            throw new InvalidDataException(
                "The recording has no retained edit timeline.");
        }
        // Built from the final timeline so camera timing follows trim, placements and music.
        var cameraPlan = camera is not null && scenes is not null
            ? RecordingCameraMp4Plan.Build(scenes, camera, timeline)
            : null;
        // Cues are loaded in source time, corrected, merged with manual captions by
        // IndexedCaptions, then projected onto the final timeline by Project.
        var captions = includeCaptions
            ? (await RecordingCaptions.LoadAsync(original, token)
                .ConfigureAwait(false))?.SourceCues()
                ?? Array.Empty<RecordingCaption>()
            : Array.Empty<RecordingCaption>();
        var corrected = state.CaptionCorrections.Apply(captions);
        var exportedCaptions = RecordingCaptions.Project(
            state.ManualCaptions.IndexedCaptions(corrected)
                .Select(item => item.Cue).ToArray(),
            timeline, token);
        return new TrimmedRecordingExportPlan(timeline, exportedCaptions)
        {
            Canvas = state.Canvas,
            Camera = cameraPlan,
            CameraScenes = scenes,
            Focus = state.Focus ?? RecordingFocusClips.Empty,
            Music = music,
            MusicCredit = RecordingMusicCatalog.Find(state.Music?.CatalogId)?.Credit,
            SourceAudio = state.Placements?.HasItems == true
                ? sourceAudio
                : null,
            PlacedMedia = checkVisualEdits
                ? state.Placements?.RenderItems(
                    state.MediaLibrary, original, timeline, token)
                    ?? Array.Empty<RecordingMediaRenderItem>()
                : Array.Empty<RecordingMediaRenderItem>(),
        };
    }
}
