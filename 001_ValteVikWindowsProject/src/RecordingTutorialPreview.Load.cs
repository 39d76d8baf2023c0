using System.Text.Json;

namespace ValteVik.Windows.Project;

public sealed partial class RecordingTutorialPreview
{
    /// <summary>
    /// Builds the preview of a browser tutorial from the recording's saved edits: the generated
    /// narration, the kept clips (inside the trim when asked), captions, canvas, focus and placed
    /// media. Null when the recording holds no supported tutorial edits.
    /// </summary>
    private static async Task<RecordingTutorialPreview?> LoadCoreAsync(string original, double duration,
        CancellationToken cancellationToken, bool includeTrim, RecordingVideoExportSettings? exportSettings, bool readSpeech)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var sidecar = RecordingEditMedia.SidecarPath(original);
        // Without a sidecar there is nothing to preview.
        if (!File.Exists(sidecar)) return null;
        // The parsed sidecar only gates support and is disposed before the saved state is loaded.
        using (var document = JsonDocument.Parse(await File.ReadAllBytesAsync(sidecar, cancellationToken).ConfigureAwait(false)))
            if (document.RootElement.ValueKind != JsonValueKind.Object || !SupportsTutorialStyle(document.RootElement)) return null;
        var state = RecordingTrimStore.Load(original, browserRecording: true);
        // A preview needs both the narration data and the name of its audio file.
        if (!state.HasBrowserTutorial || state.BrowserNarration is not { } narration || state.BrowserNarrationName is not { } name)
            return null;
        // The narration audio is resolved beside the recording.
        var audioFile = RecordingMediaFile.Capture(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(original))!, name));
        using var audio = JsonDocument.Parse(narration);
        var volume = RecordingEditMedia.ReadNumber(audio.RootElement, "volume");
        var bounds = includeTrim ? state.Trim.Resolve(duration) : new RecordingTimeRange(0, duration);
        // Narration spans that no kept clip covers show background frames.
        var speechRanges = audio.RootElement.GetProperty("segments").EnumerateArray()
            .Select(segment => new RecordingTimeRange(
                Math.Max(bounds.Start, RecordingEditMedia.ReadNumber(segment, "start")),
                Math.Min(bounds.End, RecordingEditMedia.ReadNumber(segment, "end"))))
            .Where(range => range.End > range.Start).OrderBy(range => range.Start).ToArray();
        // Without saved clips the whole recording is used. The trim applies only when includeTrim
        // is set.
        var pictures = (state.Clips ?? RecordingVideoClips.Original(duration))
            .Timeline(duration, includeTrim ? state.Trim : default).PictureRanges(bounds);
        var timeline = new RecordingVideoTimeMap(pictures, speechRanges);
        // Spoken captions are read only on request. Missing captions give an empty list.
        IReadOnlyList<RecordingCaption> speech = readSpeech
            ? (await RecordingCaptions.LoadAsync(original, cancellationToken).ConfigureAwait(false))?.SourceCues() ?? []
            : [];
        var media = state.Placements?.RenderItems(state.MediaLibrary, original, timeline, cancellationToken)
            ?? Array.Empty<RecordingMediaRenderItem>();
        RecordingCanvasSize? size = null;
        if (exportSettings is not null)
        {
            // A size that cannot be resolved leaves ExportSize null instead of failing the
            // preview.
            try { size = exportSettings.Resolve(state.Canvas, null); }
            catch (InvalidDataException) { }
        }
        return new RecordingTutorialPreview(audioFile, volume, timeline,
            state.ManualCaptions ?? RecordingManualCaptions.Empty,
            state.CaptionCorrections ?? RecordingCaptionCorrections.Empty,
            speech, state.Canvas, state.Focus ?? RecordingFocusClips.Empty, media, cancellationToken)
        {
            ExportFrameRate = exportSettings?.FrameRate ?? 30,
            ExportSize = size,
        };
    }
}
