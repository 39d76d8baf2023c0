/*
 * Plans how background music is laid over a recording and reads an audio file's length. Music cues
 * are clipped to the trimmed recording and joined where they touch exactly. Those windows are then
 * combined with the segments that show no video to build the time map for the output. Each cue
 * part inside a window becomes a span that carries its output start time and optional fade-in and
 * fade-out ranges. The microphone gain drops as the music volume rises.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace ValteVik.Windows.Project;

/// <summary>
/// One normalized background-music file and the timeline periods that may hear it.
/// </summary>
public sealed record RecordingMusicMix(
    RecordingMediaFile AudioFile,
    double Volume,
    RecordingVideoTimeMap Timeline,
    RecordingVideoTimeMap Microphone,
    IReadOnlyList<RecordingMusicSpan> Spans)
{
    public string AudioPath => AudioFile.Path;
    public bool HasAudibleMusic => Volume > 0 && Spans.Count > 0;
    /// <summary>
    /// The microphone is lowered by half the music volume, but only while music can be heard. For
    /// example, a volume of 0.6 gives a gain of 0.7, and no audible music gives 1.
    /// </summary>
    public double MicrophoneGain => HasAudibleMusic ? 1 - (Volume * 0.5) : 1;

    public static RecordingMusicMix Build(
        string path,
        RecordingBackgroundAudio music,
        double duration,
        double audioDuration,
        RecordingTrim trim,
        RecordingVideoTimeMap pictureAndCamera,
        RecordingVideoTimeMap? sourceAudio = null) =>
        Build(RecordingMediaFile.Capture(path), music, duration, audioDuration, trim, pictureAndCamera, sourceAudio);

    public static RecordingMusicMix Build(
        RecordingMediaFile file,
        RecordingBackgroundAudio music,
        double duration,
        double audioDuration,
        RecordingTrim trim,
        RecordingVideoTimeMap pictureAndCamera,
        RecordingVideoTimeMap? sourceAudio = null)
    {
        // Audio shorter than a tenth of a second, or with a non-finite length, is rejected before
        // any cue is built.
        if (!music.Fits(duration) || !double.IsFinite(audioDuration) || audioDuration < .1)
            throw new InvalidDataException("The available background audio duration is invalid.");

        // Cues are limited to the shorter of the recording and the music file, so music never has
        // to play past its own end.
        var cues = music.Clips(Math.Min(duration, audioDuration));
        var trimmed = trim.Resolve(duration);
        var requested = new List<RecordingTimeRange>();
        foreach (var cue in cues)
        {
            var window = new RecordingTimeRange(Math.Max(cue.Start, trimmed.Start), Math.Min(cue.End, trimmed.End));
            if (window.Duration <= 0) continue;
            if (requested.Count > 0)
            {
                var previous = requested[^1];
                // Only windows that meet at exactly the same time are merged here; a gap of any
                // size keeps them as separate windows.
                if (previous.End == window.Start)
                {
                    requested[^1] = previous with { End = window.End };
                    continue;
                }
            }
            requested.Add(window);
        }

        // Frozen source segments and music windows are sorted by start and merged where they
        // overlap or touch. The result is the set of allowed ranges passed with the video segments
        // to the time map.
        var frozen = pictureAndCamera.Segments.Where(segment => !segment.ShowsVideo).Select(segment => segment.Source)
            .Concat(requested).OrderBy(span => span.Start);
        var allowed = new List<RecordingTimeRange>();
        foreach (var span in frozen)
        {
            if (allowed.Count > 0)
            {
                var previous = allowed[^1];
                if (previous.End >= span.Start)
                {
                    allowed[^1] = previous with { End = Math.Max(previous.End, span.End) };
                    continue;
                }
            }
            allowed.Add(span);
        }

        var video = new RecordingVideoTimeMap(pictureAndCamera.Segments.Where(segment => segment.ShowsVideo)
            .Select(segment => segment.Source), allowed);
        var result = new List<RecordingMusicSpan>();
        var nextCue = 0;
        foreach (var window in requested)
        {
            while (nextCue < cues.Count && cues[nextCue].End <= window.Start) nextCue++;
            int after;
            for (after = nextCue; after < cues.Count && cues[after].Start < window.End; after++)
            {
            }
            var end = cues[after - 1];
            // When the last overlapping cue has no fade of its own, the window fades out over its
            // final edge. Any cue without a fade takes this shared boundary.
            var boundary = end.Fade != RecordingAudioFade.None
                ? null as RecordingTimeRange?
                : new RecordingTimeRange(window.End - Edge(window), window.End);
            for (; nextCue < after; nextCue++)
            {
                var cue = cues[nextCue];
                var source = new RecordingTimeRange(Math.Max(cue.Start, window.Start), Math.Min(cue.End, window.End));
                var edge = Edge(cue.Range);
                var begin = cue.Fade is RecordingAudioFade.FadeIn or RecordingAudioFade.FadeInOut
                    ? new RecordingTimeRange(cue.Start, cue.Start + edge)
                    : null as RecordingTimeRange?;
                var finish = cue.Fade == RecordingAudioFade.None
                    ? boundary
                    : cue.Fade is RecordingAudioFade.FadeOut or RecordingAudioFade.FadeInOut
                        ? new RecordingTimeRange(cue.End - edge, cue.End)
                        : null as RecordingTimeRange?;
                // The output start comes from mapping the clipped source start through the
                // combined video time map.
                result.Add(new RecordingMusicSpan(source, video.OutputTimeFor(source.Start), begin, finish));
            }
        }
        return new RecordingMusicMix(file, music.Volume, video, sourceAudio ?? pictureAndCamera, result.AsReadOnly());
    }

    /// <summary>
    /// A fade lasts half the range but no more than 0.8 seconds. For example, a 1 second range
    /// gives 0.5 and a 3 second range gives 0.8.
    /// </summary>
    static double Edge(RecordingTimeRange range) => Math.Min(0.8, range.Duration / 2);

    internal static double ReadContainerDuration(string path, CancellationToken token)
    {
        // WAV files use the wave reader. Other files must have a moov box and pass the audio
        // probe.
        if (string.Equals(Path.GetExtension(path), ".wav", StringComparison.OrdinalIgnoreCase))
            return RecordingMusicWave.Duration(path);

        using var stream = File.OpenRead(path);
        var reader = new IsoMediaReader(stream, token);
        var moov = reader.Children(0, stream.Length).FirstOrDefault(box => box.Type == "moov");
        if (moov == default || RecordingAudioProbe.Verify(path, token) != RecordingAudioStatus.Present)
            throw new InvalidDataException("The background audio duration could not be read.");
        var header = reader.Require(moov, "mvhd");
        // The movie header's duration is divided by its time scale, so 90000 units at 1000 per
        // second give 90 seconds.
        return (double)reader.Duration(header) / reader.TimeScale(header);
    }
}
