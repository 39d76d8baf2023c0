/*
 * Builds and owns a preview playback of an edited recording. CreateTutorialAsync and
 * CreateMainTrackAsync each build a RecordingMp4Composition with its audio and placed media, then
 * pass it to Create, which derives a reduced-size preview stream and wraps it in a MediaSource.
 * The constructor turns that source into the Item a player consumes. Once constructed, the
 * instance owns the composition, the source and any narration or retained original stream, and
 * Dispose releases them. Before that point, each factory releases what it created if a step fails.
 * Caption edits can later replace the Tutorial preview while the composition stays the same.
 */
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

internal sealed class RecordingCompositionPlayback : IDisposable
{
    private readonly RecordingMp4Composition _composition;
    private readonly global::Windows.Media.Core.MediaSource _source;
    private readonly Dictionary<Guid, RecordingMediaRenderItem> _placements;
    private readonly RecordingMediaFile[] _files;
    /// <summary>
    /// Verified narration stream handed over by CreateTutorialAsync, kept open for the playback's
    /// lifetime.
    /// </summary>
    private readonly FileStream? _narration;
    private FileStream? _verifiedOriginal;

    private RecordingCompositionPlayback(
        RecordingMediaFile original,
        double sourceDuration,
        RecordingVideoTimeMap timeline,
        RecordingTutorialPreview? tutorial,
        RecordingMp4Composition composition,
        global::Windows.Media.Core.MediaSource source,
        RecordingMusicMix? music,
        IReadOnlyList<RecordingMediaRenderItem>? placedMedia,
        FileStream? narration
    )
    {
        OriginalFile = original;
        SourceDuration = sourceDuration;
        Timeline = timeline;
        Tutorial = tutorial;
        Music = music;
        // Keyed by placement Id; ToDictionary throws if two items share an Id.
        _placements = (placedMedia ?? [])
            .ToDictionary(item => item.Placement.Id);
        // Each distinct file appears once, so a file used by several placements is checked once by
        // PlacedMediaIsCurrent.
        _files = _placements.Values.Select(item => item.File).Distinct().ToArray();
        _narration = narration;
        _composition = composition;
        _source = source;
        Item = new global::Windows.Media.Playback.MediaPlaybackItem(source);
    }

    public RecordingMediaFile OriginalFile { get; }
    public string OriginalPath => OriginalFile.Path;
    public double SourceDuration { get; }
    public RecordingVideoTimeMap Timeline { get; }
    public RecordingTutorialPreview? Tutorial { get; private set; }
    public RecordingMusicMix? Music { get; }
    public bool HasPlacedMedia => _placements.Count > 0;
    /// <summary>
    /// Music's audio file takes precedence; the tutorial's applies only without music, and the
    /// result is null when neither exists.
    /// </summary>
    public RecordingMediaFile? BoundAudio => Music?.AudioFile ?? Tutorial?.AudioFile;

    /// <summary>
    /// True when there are no placements, since All over an empty array is true.
    /// </summary>
    public bool PlacedMediaIsCurrent() => _files.All(static file => file.IsCurrent);

    /// <summary>
    /// Returns the prepared file only when the stored placement and asset both compare equal (==)
    /// to the ones given, so a placement or asset that no longer matches yields null.
    /// </summary>
    public RecordingMediaFile? FileFor(
        RecordingMediaPlacement placement,
        RecordingMediaAsset asset
    ) =>
        _placements.TryGetValue(placement.Id, out var item) &&
        item.Placement == placement &&
        item.Asset == asset
            ? item.File
            : null;

    public RecordingMusicWaveform? MusicWaveform => _composition.MusicWaveform;

    public void UpdateCaptionEdits(
        RecordingManualCaptions manual,
        RecordingCaptionCorrections corrections,
        IReadOnlyList<RecordingCaption>? speech = null
    )
    {
        // A main-track playback has no Tutorial, so the edits are ignored.
        if (Tutorial is { } tutorial)
            Tutorial = tutorial.WithCaptionEdits(manual, corrections, speech);
    }

    public global::Windows.Media.Playback.MediaPlaybackItem Item { get; }

    /// <summary>
    /// The stream stays open until Dispose closes it.
    /// </summary>
    public void RetainOriginal(FileStream verifiedOriginal) =>
        _verifiedOriginal = verifiedOriginal;

    /// <summary>
    /// Accepted only when a tutorial already exists and the preview was built on this exact
    /// timeline instance; any other preview is ignored.
    /// </summary>
    public void ApplyCaptionPreview(RecordingTutorialPreview captions)
    {
        // The preview player is deliberately disposable. The final playback
        // record keeps the same composition and changes only its sampled
        // text, so already-selected audio/original sources cannot be lost.
        if (
            Tutorial is not null &&
            ReferenceEquals(captions.Timeline, Timeline)
        )
            Tutorial = captions;
    }

    public static async Task<RecordingCompositionPlayback> CreateTutorialAsync(
        RecordingMediaFile original,
        double sourceDuration,
        RecordingTutorialPreview plan,
        BrowserNarrationSource narration,
        CancellationToken token
    )
    {
        // Both the recording and the narration must still match the plan before anything is
        // opened; a changed narration file throws BrowserNarrationSourceChangedException.
        original.RequireCurrent();
        if (narration.File != plan.AudioFile)
            throw new BrowserNarrationSourceChangedException();
        FileStream verified = await narration
            .OpenVerifiedAsync(token)
            .ConfigureAwait(false);
        try
        {
            var composition = await RecordingMp4Composition.CreateBrowserAsync(
                    original.Path,
                    plan,
                    token
                )
                .ConfigureAwait(false);
            // No playback owns the composition yet, so it is disposed here if adding placed media
            // fails.
            try
            {
                await composition
                    .AddPlacedMediaAsync(plan.PlacedMedia, null, token)
                    .ConfigureAwait(false);
            }
            catch
            {
                composition.Dispose();
                throw;
            }
            var playback = Create(
                original,
                sourceDuration,
                plan.Timeline,
                plan,
                composition,
                null,
                plan.PlacedMedia,
                verified
            );
            // Ownership has passed to the playback, so clearing the local keeps the finally block
            // from closing it; if Create throws, the local is still set and the stream is closed
            // there.
            verified = null!;
            return playback;
        }
        finally
        {
            if (verified is not null)
                await verified.DisposeAsync().ConfigureAwait(false);
        }
    }

    public static async Task<RecordingCompositionPlayback> CreateMainTrackAsync(
        RecordingMediaFile original,
        double sourceDuration,
        RecordingVideoTimeMap timeline,
        CancellationToken token,
        RecordingMusicMix? music = null,
        IReadOnlyList<RecordingMediaRenderItem>? placedMedia = null,
        RecordingVideoTimeMap? sourceAudio = null
    )
    {
        original.RequireCurrent();
        var composition = await RecordingMp4Composition.CreateMainTrackAsync(
                original.Path,
                timeline,
                false,
                token,
                music,
                sourceAudio
            )
            .ConfigureAwait(false);
        // A failure while adding music or placed media disposes the composition before rethrowing;
        // a failure inside Create is cleaned up by Create itself.
        try
        {
            await composition
                .AddBackgroundMusicAsync(music, token, true)
                .ConfigureAwait(false);
            await composition
                .AddPlacedMediaAsync(placedMedia, null, token)
                .ConfigureAwait(false);
        }
        catch
        {
            composition.Dispose();
            throw;
        }
        return Create(
            original,
            sourceDuration,
            timeline,
            null,
            composition,
            music,
            placedMedia
        );
    }

    private static RecordingCompositionPlayback Create(
        RecordingMediaFile original,
        double sourceDuration,
        RecordingVideoTimeMap timeline,
        RecordingTutorialPreview? tutorial,
        RecordingMp4Composition composition,
        RecordingMusicMix? music = null,
        IReadOnlyList<RecordingMediaRenderItem>? placedMedia = null,
        FileStream? narration = null
    )
    {
        global::Windows.Media.Core.MediaSource? source = null;
        try
        {
            original.RequireCurrent();
            var video = composition.SourceVideo;
            // The embedded player is a review surface, not the export path.
            // Reusing the exporter's composition lets speed, captions, audio
            // and media placements share one ordering/validation model.
            double scale = Math.Min(1, 1280d / Math.Max(video.Width, video.Height));
            int previewWidth = Math.Max(2, (int)Math.Round(video.Width * scale / 2d) * 2);
            int previewHeight = Math.Max(2, (int)Math.Round(video.Height * scale / 2d) * 2);
            // A null preview stream becomes InvalidDataException, and the catch below then
            // releases the composition.
            var preview = composition.Media.GeneratePreviewMediaStreamSource(
                    previewWidth,
                    previewHeight
                )
                ?? throw new InvalidDataException(
                    "The edited recording could not produce a preview stream."
                );
            source = global::Windows.Media.Core.MediaSource.CreateFromMediaStreamSource(preview);
            // Checked again after the preview stream is generated, so a recording that changed
            // meanwhile is rejected before the playback is built.
            original.RequireCurrent();
            return new(
                original,
                sourceDuration,
                timeline,
                tutorial,
                composition,
                source,
                music,
                placedMedia,
                narration
            );
        }
        catch
        {
            // source is still null if the failure came before it was created; the composition is
            // released either way.
            Release(source, composition);
            throw;
        }
    }

    /// <summary>
    /// The narration and original streams are closed even if releasing the source or composition
    /// throws.
    /// </summary>
    public void Dispose()
    {
        try
        {
            Release(_source, _composition);
        }
        finally
        {
            _narration?.Dispose();
            _verifiedOriginal?.Dispose();
        }
    }

    private static void Release(
        global::Windows.Media.Core.MediaSource? source,
        RecordingMp4Composition composition
    )
    {
        // These are finalizable WinRT projections. Dispose them explicitly,
        // most dependent object first. Release failure is cleanup noise, not a
        // user-data loss or a replacement for the requested edit result.
        try
        {
            // Only a COMException from closing the source is caught and traced; other exceptions
            // propagate, but the finally still disposes the composition.
            source?.Dispose();
        }
        catch (System.Runtime.InteropServices.COMException exception)
        {
            System.Diagnostics.Trace.TraceWarning(
                "Could not close the edited recording source: {0}",
                exception.Message
            );
        }
        finally
        {
            composition.Dispose();
        }
    }
}
