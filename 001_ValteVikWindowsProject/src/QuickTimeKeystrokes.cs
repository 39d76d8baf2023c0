/*
 * Reads and writes keystroke captions stored as a timed metadata track inside a QuickTime movie.
 * PrepareTrack turns ordered keystroke samples into millisecond-stamped entries, with "-" marking
 * a cleared label. AppendToRecordingAsync writes those entries and accepts the staged movie only
 * if Load can read it back. Load keeps the first track that yields a visible label, after dropping
 * out-of-order samples and any label DecodeLabel rejects. LabelAt and Project then read the
 * time-sorted samples, either for a live display or as captions mapped onto a video timeline.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;

namespace ValteVik.Windows.Project;

/// <summary>Shared keyboard events embedded in a QuickTime recording for Windows and Mac caption preparation.</summary>
public sealed class QuickTimeKeystrokes
{
    public const int MaximumRecordingSamples = 100_000; public const int MaximumKeyLabelLength = 24;
    private const int MaximumSampleBytes = 112;
    private static readonly TimeSpan DisplayDuration = TimeSpan.FromSeconds(1.35);
    private static readonly byte[] Identifier = "mdtaapp.valtevik.keystroke"u8.ToArray();
    private readonly Sample[] _samples;

    private QuickTimeKeystrokes(Sample[] samples) => _samples = samples;

    public static QuickTimeKeystrokes? Load(string path, CancellationToken cancellationToken = default)
    {
        IEnumerable<QuickTimeMetadataSample[]> tracks = QuickTimeTimedMetadata.ReadTracks(
            path,
            Identifier,
            MaximumRecordingSamples,
            MaximumSampleBytes,
            cancellationToken);
        foreach (QuickTimeMetadataSample[] metadataSamples in tracks)
        {
            var list = new List<Sample>(); foreach (QuickTimeMetadataSample raw in metadataSamples)
            {
                // A sample that is not strictly later than the last kept one is skipped, so
                // _samples stays strictly ascending, which the binary search in LabelAt relies on.
                if (list.Count != 0 && raw.Time <= list[^1].Time) continue;
                string? label = DecodeLabel(raw.Value); if (label != null) list.Add(new Sample(raw.Time, label));
            }
            // A track with only cleared entries is skipped, and null is returned when no track has
            // a visible label.
            if (list.Any(s => s.Label.Length > 0)) return new QuickTimeKeystrokes(list.ToArray());
        }
        return null;
    }

    public string? LabelAt(TimeSpan position)
    {
        // Binary search for the first sample later than position, so low - 1 is the last sample at
        // or before it; with times 1 s and 2 s, position 1.5 s ends with low = 1, which selects
        // the 1 s sample.
        int low = 0; int high = _samples.Length; while (low < high) { int mid = low + ((high - low) / 2); if (_samples[mid].Time <= position) low = mid + 1; else high = mid; }
        // A label shows only within DisplayDuration of its time, so a lone sample at 1 s hides at
        // 2.4 s because 1.4 s ≥ 1.35 s; an empty label also hides.
        if (low == 0) return null; var sample = _samples[low - 1]; return sample.Label.Length > 0 && position - sample.Time < DisplayDuration ? sample.Label : null;
    }

    public IReadOnlyList<RecordingCaption> Project(RecordingVideoTimeMap timeline, CancellationToken token = default)
    {
        var captions = new List<RecordingCaption>();
        for (int i = 0; i < _samples.Length; i++)
        {
            token.ThrowIfCancellationRequested(); Sample sample = _samples[i]; if (sample.Label.Length == 0) continue;
            double start = sample.Time.TotalSeconds;
            // A caption ends at the earlier of 1.35 s later or the next sample's time, so keys at
            // 2.0 s and 2.5 s give a caption from 2.0 to 2.5.
            double end = start + DisplayDuration.TotalSeconds; if (i + 1 < _samples.Length) end = Math.Min(end, _samples[i + 1].Time.TotalSeconds);
            captions.Add(new RecordingCaption(start, end, sample.Label));
        }
        return RecordingCaptions.Project(captions, timeline, token, int.MaxValue);
    }

    private static string? DecodeLabel(string label)
    {
        // "-" is the stored marker for a cleared label, and it decodes to an empty string.
        if (label == "-") return string.Empty;
        // Empty labels, labels longer than the limit counted in text elements, and labels
        // containing control, format or separator characters are rejected.
        if (label.Length == 0 || new StringInfo(label).LengthInTextElements > MaximumKeyLabelLength ||
            label.EnumerateRunes().Any(rune => Rune.GetUnicodeCategory(rune) is UnicodeCategory.LineSeparator or UnicodeCategory.ParagraphSeparator or UnicodeCategory.Control or UnicodeCategory.Format)) return null;
        if (IsWindowsKeyLabel(label)) return label;

        // Accept only macOS named, function or command-key captions here. Everyday keys
        // intentionally fail so the recording does not become a typing transcript.
        string key = label.TrimStart('⌃', '⌥', '⇧', '⌘');
        if (key.Length == 0) return null;
        bool named = key is "esc" or "←" or "↑" or "→" or "↓" or "↖" or
            "↘" or "↩" or "⇞" or "⇟" or "⇥" or "⌅" or "⌦" or "⌫";
        // Any other key passes only as F1–F20 or when the stripped prefix held ⌘ or ⌃.
        if (!named && (key[0] != 'F' || !int.TryParse(key.AsSpan(1), NumberStyles.None,
            CultureInfo.InvariantCulture, out int function) || function is < 1 or > 20) &&
            !label[..(label.Length - key.Length)].AsSpan().ContainsAny('⌘', '⌃')) return null;
        return label;
    }

    public static async Task AppendToRecordingAsync(
        string path, IReadOnlyList<RecordingKeystrokeSample> samples,
        TimeSpan recordingDuration, CancellationToken cancellationToken = default)
    {
        QuickTimeMetadataTrack? track = PrepareTrack(samples, recordingDuration);
        if (track is null) return;
        // Verify the fully parsed import path against the staged movie before the
        // original path is replaced.
        await QuickTimeTimedMetadata.AppendAsync(
            path, ".keystrokes", [track], (staged, token) => Load(staged, token) is not null,
            cancellationToken, null).ConfigureAwait(false);
    }

    internal static QuickTimeMetadataTrack? PrepareTrack(IReadOnlyList<RecordingKeystrokeSample> samples, TimeSpan duration)
    {
        ArgumentNullException.ThrowIfNull(samples);
        if (samples.Count > MaximumRecordingSamples) throw new InvalidDataException("The recording has too many keystroke samples.");
        var entries = new List<QuickTimeMetadataWriteSample>(samples.Count);
        foreach (RecordingKeystrokeSample sample in samples)
        {
            // Only Windows-style labels or empty clears can be written, and anything else throws
            // before any file is touched.
            if (sample.Label != string.Empty && !IsWindowsKeyLabel(sample.Label))
                throw new InvalidDataException("Only supported Windows command keys can be stored.");
            // Positions outside [0, duration) are dropped silently.
            if (sample.Position < TimeSpan.Zero || sample.Position >= duration) continue;
            // Rounding is away from zero, so 1234.5 ms becomes 1235, and checked makes an overflow
            // throw.
            ulong time = checked((ulong)Math.Round(sample.Position.TotalMilliseconds, MidpointRounding.AwayFromZero));
            if (entries.Count > 0 && time < entries[^1].Time) throw new InvalidDataException("Keystroke samples must be in recording order.");
            // Samples on the same millisecond replace the previous entry, so the last one wins.
            if (entries.Count > 0 && time == entries[^1].Time)
            { entries[^1] = new QuickTimeMetadataWriteSample(time, sample.Label.Length == 0 ? "-" : sample.Label); continue; }
            // A clear is skipped at the start or right after another clear, since nothing is
            // showing then.
            if (sample.Label.Length == 0 && (entries.Count == 0 || entries[^1].Value == "-")) continue;
            entries.Add(new QuickTimeMetadataWriteSample(time, sample.Label.Length == 0 ? "-" : sample.Label));
        }
        // Returns null when only clears remain, so AppendToRecordingAsync writes nothing.
        return entries.Any(key => key.Value != "-") ? new QuickTimeMetadataTrack(Identifier, entries) : null;
    }

    private static bool IsWindowsKeyLabel(string? label)
    {
        if (label is null || label.Length is < 1 or > MaximumKeyLabelLength) return false;
        // Every part but the last must be a modifier in the strict order Ctrl, Alt, Shift, Win,
        // each used at most once; an unknown or repeated part returns false.
        string[] parts = label.Split('+');
        int previousModifier = 0;
        bool hasOsModifier = false, hasAlt = false;
        foreach (string part in parts[..^1])
        {
            int modifier = part switch { "Ctrl" => 1, "Alt" => 2, "Shift" => 3, "Win" => 4, _ => 0 };
            if (modifier <= previousModifier) return false;
            previousModifier = modifier;
            hasAlt |= modifier == 2;
            hasOsModifier |= modifier is 1 or 4;
        }
        string key = parts[^1];
        // The key must be a named key, F1–F24 without a leading zero ("F05" fails the length
        // check), or a single letter or digit only with Ctrl or Win and without Alt; for example
        // "Ctrl+Shift+S" passes and "Shift+S" fails.
        return key is "Backspace" or "Tab" or "Esc" or "End" or "Enter" or "Right" or
            "PageUp" or "Delete" or "PageDown" or "Home" or "Left" or "Down" or "Up" ||
            key.StartsWith('F') && int.TryParse(key.AsSpan(1), NumberStyles.None, CultureInfo.InvariantCulture, out int function)
            && function is >= 1 and <= 24 && key.Length == (function < 10 ? 2 : 3) ||
            hasOsModifier && !hasAlt && key.Length == 1 && (key[0] is >= 'A' and <= 'Z' or >= '0' and <= '9');
    }

    private readonly record struct Sample(TimeSpan Time, string Label);
}

public readonly record struct RecordingKeystrokeSample(TimeSpan Position, string Label);
