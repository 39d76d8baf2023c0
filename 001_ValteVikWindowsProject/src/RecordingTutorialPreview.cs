/*
 * Builds an immutable tutorial preview from audio, a time map, captions, canvas, focus clips and
 * placed media. Captions are assembled in source time and then projected onto the output timeline.
 * Caption edits return a new preview rather than changing this one. LoadCapturedAsync keeps the
 * captured edit state open while it loads, then confirms the source is still current. Two helpers
 * check JSON: one for audio fades per segment, one for a tutorial style without camera scenes.
 */
using System.IO;
using System.Text;
using System.Text.Json;
using ValteVik.Windows.Storage;

namespace ValteVik.Windows.Project;

public sealed partial class RecordingTutorialPreview
{
    /// <summary>
    /// Kept uncorrected so each later caption edit starts again from the raw speech.
    /// </summary>
    private readonly IReadOnlyList<RecordingCaption> _speech;
    /// <summary>
    /// Corrected speech merged with manual captions, still in source time; new manual captions are
    /// scheduled against these.
    /// </summary>
    private readonly IReadOnlyList<RecordingCaption> _sourceCaptions;
    private readonly RecordingCaptionCorrections _corrections;

    /// <summary>
    /// Defaults to 30 unless an initializer in this class sets it, since the setter is private.
    /// </summary>
    public int ExportFrameRate { get; private init; } = 30;

    private RecordingTutorialPreview(
        RecordingMediaFile audioFile,
        double volume,
        RecordingVideoTimeMap timeline,
        RecordingManualCaptions manual,
        RecordingCaptionCorrections corrections,
        IReadOnlyList<RecordingCaption> speech,
        RecordingCanvas canvas,
        RecordingFocusClips focus,
        IReadOnlyList<RecordingMediaRenderItem> media,
        CancellationToken cancellationToken)
    {
        AudioFile = audioFile;
        Volume = volume;
        Timeline = timeline;
        _speech = speech;
        _corrections = corrections;
        HasManualCaptions = manual.Items.Count > 0;
        // Corrections are applied to speech before manual captions are indexed over the result;
        // Captions then maps that list through the timeline.
        _sourceCaptions = manual.IndexedCaptions(corrections.Apply(speech)).Select(item => item.Cue).ToArray();
        Captions = RecordingCaptions.Project(_sourceCaptions, timeline, cancellationToken);
        Canvas = canvas;
        Focus = focus;
        PlacedMedia = media;
    }

    public RecordingTutorialPreview WithManualCaptions(RecordingManualCaptions manual) =>
        WithCaptionEdits(manual, _corrections);

    /// <summary>
    /// A null speech argument keeps the current speech, and a default token is passed, so this
    /// rebuild's projection cannot be cancelled.
    /// </summary>
    public RecordingTutorialPreview WithCaptionEdits(
        RecordingManualCaptions manual, RecordingCaptionCorrections corrections,
        IReadOnlyList<RecordingCaption>? speech = null) =>
        new(AudioFile, Volume, Timeline, manual, corrections, speech ?? _speech,
            Canvas, Focus, PlacedMedia, default);

    /// <summary>Places new caption text against the source captions of this opened project.</summary>
    public IReadOnlyList<RecordingCaption> ScheduleManualCaptions(
        string text, RecordingCaptionDraftMode mode, double start, RecordingTimeRange keep) =>
        RecordingCaptionDraft.Schedule(text, mode, start, Timeline.PictureRanges(keep),
            _sourceCaptions);

    /// <summary>True when the project holds manual captions.</summary>
    public bool HasManualCaptions { get; }
    /// <summary>The speech captions before corrections and manual captions are applied.</summary>
    public IReadOnlyList<RecordingCaption> SourceSpeechCaptions => _speech;
    public RecordingCanvas Canvas { get; }
    public RecordingFocusClips Focus { get; }
    public IReadOnlyList<RecordingMediaRenderItem> PlacedMedia { get; }
    public RecordingCanvasSize? ExportSize { get; private init; }
    public RecordingMediaFile AudioFile { get; }
    public string AudioPath => AudioFile.Path;
    public double Volume { get; }
    public RecordingVideoTimeMap Timeline { get; }
    public IReadOnlyList<RecordingCaption> Captions { get; }

    public string? CaptionAt(TimeSpan outputTime) => RecordingCaptions.CaptionAt(Captions, outputTime);

    public static Task<RecordingTutorialPreview?> LoadAsync(
        string original,
        double duration,
        CancellationToken cancellationToken = default,
        bool includeTrim = false,
        RecordingVideoExportSettings? exportSettings = null) =>
        LoadCoreAsync(original, duration, cancellationToken, includeTrim, exportSettings, readSpeech: true);

    /// <summary>Reads the captured export state while it is held open, then confirms that
    /// the source is still current.</summary>
    public static async Task<RecordingTutorialPreview?> LoadCapturedAsync(
        RecordingExportSource source, double duration, CancellationToken token = default,
        bool includeTrim = false)
    {
        // The using declaration keeps the captured edit state open until the method returns, so it
        // stays held through loading and the currency check.
        using var inputs = await source.OpenCapturedEditStateAsync(token).ConfigureAwait(false);
        var preview = await LoadCoreAsync(source.Path, duration, token, includeTrim, null,
            readSpeech: source.HasCapturedSpeech).ConfigureAwait(false);
        // Checked after loading so a change during the load is caught; if this throws, the preview
        // is discarded.
        source.RequireCurrent();
        return preview;
    }

    /// <summary>Every segment must own exactly one fade pair.</summary>
    private static bool HasMatchingAudioFades(JsonElement audio, JsonElement segments)
    {
        // There must be exactly two fade entries per segment: for example, 3 segments need 6
        // entries.
        if (!audio.TryGetProperty("fades", out var fades) || fades.ValueKind != JsonValueKind.Array ||
            fades.GetArrayLength() != segments.GetArrayLength() * 2) return false;
        var identifiers = new HashSet<Guid>();
        foreach (var segment in segments.EnumerateArray())
        {
            // Every segment must be an object with a GUID string id, and a duplicate id fails the
            // check.
            if (segment.ValueKind != JsonValueKind.Object || !segment.TryGetProperty("id", out var id) ||
                id.ValueKind != JsonValueKind.String || !id.TryGetGuid(out var guid) || !identifiers.Add(guid)) return false;
        }
        // Entries are read in pairs: an owner GUID at the even index and a fade string other than
        // "none" after it. Removing the owner's id makes a repeated owner fail.
        for (var index = 0; index < fades.GetArrayLength(); index += 2)
        {
            var owner = fades[index];
            if (owner.ValueKind != JsonValueKind.String || !owner.TryGetGuid(out var guid) ||
                !identifiers.Remove(guid) || fades[index + 1].ValueKind != JsonValueKind.String ||
                fades[index + 1].GetString() == "none") return false;
        }
        // An empty set confirms that every segment id was claimed by a fade pair.
        return identifiers.Count == 0;
    }

    /// <summary>
    /// Tutorial style is allowed only when cameraScenes is missing, null or an empty array.
    /// </summary>
    private static bool SupportsTutorialStyle(JsonElement root) =>
        !root.TryGetProperty("cameraScenes", out var cameraScenes) ||
        cameraScenes.ValueKind == JsonValueKind.Null || cameraScenes.ValueKind == JsonValueKind.Array && cameraScenes.GetArrayLength() == 0;
}

/// <summary>
/// Lane defaults to 0; Range builds a time range from Start and End.
/// </summary>
public readonly record struct RecordingVideoClip(Guid Id, double Start, double End, int Lane = 0)
{
    public RecordingTimeRange Range => new(Start, End);
}
