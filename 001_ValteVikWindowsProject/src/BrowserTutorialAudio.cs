/*
 * Turns narration text and WAV takes into one mono 16-bit WAV track at 44.1 kHz. WithVoiceFallback
 * wraps two voice sources so that quiet takes switch all later calls to the fallback.
 * ReadSpeechWave parses a 16-bit PCM take and resamples it to mono short samples. NormalizeSpeech
 * trims that take and scales it to floats. WriteWaveAsync then streams the floats, one per beat
 * and indexed by the draft's lines, into a file. It adds silence for the gaps, fades at caption
 * edges and an optional ducked backing loop.
 */
using System.Buffers.Binary;

namespace ValteVik.Windows.Project;

/// <summary>
/// Builds the narration track of a browser tutorial as a 44.1kHz mono WAV.
/// </summary>
public static class BrowserTutorialAudio
{
    public const int SampleRate = 44_100;
    /// <summary>
    /// The limit is the largest data block ReadSpeechWave accepts (45 times the highest accepted
    /// rate, times a 4-byte stereo frame) plus 4096 bytes of slack for the header and other chunks.
    /// </summary>
    public const int MaximumSpeechWaveBytes = 45 * 96_000 * 4 + 4096;
    private const double VoiceThreshold = 196.608;
    private const int BufferFrames = 4096;

    /// <summary>
    /// Prefers the primary voice but treats a take with no sample above the
    /// voice threshold as a failed provider; from then on every take comes
    /// from the fallback voice.
    /// </summary>
    public static Func<string, CancellationToken, Task<short[]>>
        WithVoiceFallback(
            Func<string, CancellationToken, Task<short[]>> tryPrimary,
            Func<string, CancellationToken, Task<short[]>> fallback)
    {
        // Captured by the returned delegate and shared by all its calls; once it is false it is
        // never set back.
        var usePrimary = true;

        return async (text, token) =>
        {
            token.ThrowIfCancellationRequested();

            if (usePrimary)
            {
                var primary = await tryPrimary(text, token).ConfigureAwait(false);
                token.ThrowIfCancellationRequested();

                // A take counts as voiced when any sample's magnitude exceeds VoiceThreshold. An
                // all-quiet primary take is discarded and this text is spoken again by the
                // fallback.
                if (primary.Any(sample => Math.Abs((int)sample) > VoiceThreshold))
                    return primary;

                usePrimary = false;
            }

            var voiced = await fallback(text, token).ConfigureAwait(false);
            token.ThrowIfCancellationRequested();
            return voiced;
        };
    }

    /// <summary>
    /// Reads a 16-bit PCM mono or stereo WAV and resamples it to mono at
    /// <see cref="SampleRate"/> with linear interpolation.
    /// </summary>
    public static short[] ReadSpeechWave(ReadOnlySpan<byte> wave)
    {
        var length = wave.Length;
        // The RIFF size field must equal the exact total length minus 8, so truncated files and
        // files with trailing bytes are both rejected.
        if (length < 12 || length > MaximumSpeechWaveBytes ||
            !wave[..4].SequenceEqual("RIFF"u8) ||
            BinaryPrimitives.ReadUInt32LittleEndian(wave[4..]) != wave.Length - 8 ||
            !wave.Slice(8, 4).SequenceEqual("WAVE"u8))
            throw new InvalidDataException("The system narration voice did not return a valid WAV.");

        var format = default(ReadOnlySpan<byte>);
        var data = default(ReadOnlySpan<byte>);
        var chunks = wave[12..];
        while (!chunks.IsEmpty)
        {
            if (chunks.Length < 8)
                throw new InvalidDataException("The narration WAV has an incomplete chunk.");

            var declared = BinaryPrimitives.ReadUInt32LittleEndian(chunks[4..]);
            // RIFF chunks are padded to even length, so a declared size of 5 occupies 6 bytes. An
            // odd final chunk that lacks its pad byte fails the bounds check.
            var padded = (long)declared + (declared & 1u);
            if (padded > chunks.Length - 8)
                throw new InvalidDataException("The narration WAV chunk exceeds the stream.");

            var contents = chunks.Slice(8, (int)declared);
            // Unknown chunks are skipped, and if a chunk id repeats, the later chunk wins.
            if (chunks[..4].SequenceEqual("fmt "u8)) format = contents;
            else if (chunks[..4].SequenceEqual("data"u8)) data = contents;
            chunks = chunks[(int)(8 + padded)..];
        }

        // Requires format tag 1 (integer PCM) and 16 bits per sample, read from offsets 0 and 14
        // of the fmt chunk.
        if (format.Length < 16 ||
            BinaryPrimitives.ReadUInt16LittleEndian(format) != 1 ||
            BinaryPrimitives.ReadUInt16LittleEndian(format[14..]) != 16)
            throw new InvalidDataException("The narration WAV must use 16-bit PCM.");

        var channelCount = BinaryPrimitives.ReadUInt16LittleEndian(format[2..]);
        var sourceRate = (int)BinaryPrimitives.ReadUInt32LittleEndian(format[4..]);
        var frameBytes = channelCount * 2;
        if (channelCount is < 1 or > 2 || sourceRate is < 8000 or > 96000 ||
            BinaryPrimitives.ReadUInt16LittleEndian(format[12..]) != frameBytes ||
            data.IsEmpty || data.Length % frameBytes != 0 || data.Length / frameBytes > 45 * sourceRate)
            throw new InvalidDataException("The narration WAV has unsupported audio dimensions.");

        const int targetRate = SampleRate;
        var sourceFrames = data.Length / frameBytes;
        // Rounds up, so 10 frames at 22050 Hz give 20 frames at 44100 Hz, and 3 frames at 32000 Hz
        // give 5.
        var targetFrames = checked((int)(((long)sourceFrames * targetRate + sourceRate - 1) / sourceRate));
        var result = new short[targetFrames];

        for (var targetFrame = 0; targetFrame < targetFrames; targetFrame++)
        {
            // At 22050 Hz, target frame 3 gives position 66150, which is source frame 1 with
            // remainder 22050. The output therefore lies halfway between source frames 1 and 2.
            var sourcePosition = (long)targetFrame * sourceRate;
            var first = (int)(sourcePosition / targetRate);
            var current = ReadMono(data[(first * frameBytes)..], channelCount);
            // Clamping to the last source frame keeps the final target frames from reading past
            // the data.
            var next = ReadMono(data[(Math.Min(first + 1, sourceFrames - 1) * frameBytes)..], channelCount);
            result[targetFrame] = (short)(current +
                (next - current) * (sourcePosition % targetRate) / targetRate);
        }
        return result;
    }

    /// <summary>
    /// Stereo is down-mixed by averaging the two channels with integer division; mono returns the
    /// left sample unchanged.
    /// </summary>
    private static int ReadMono(ReadOnlySpan<byte> frame, int channels)
    {
        var left = BinaryPrimitives.ReadInt16LittleEndian(frame);
        return channels == 1
            ? left
            : (left + BinaryPrimitives.ReadInt16LittleEndian(frame[2..])) / 2;
    }

    /// <summary>
    /// Trims the silence before and after the voice, keeping a short margin on
    /// each side, and scales the take so its peak reaches 0.8 of full scale
    /// with at most double gain.
    /// </summary>
    public static float[] NormalizeSpeech(ReadOnlySpan<short> pcm)
    {
        var first = 0;
        while (first < pcm.Length && Math.Abs((int)pcm[first]) <= VoiceThreshold) first++;
        // A take with no sample above the threshold returns an empty array, which WriteWaveAsync
        // then rejects as a missing recording.
        if (first == pcm.Length) return [];

        var last = pcm.Length - 1;
        while (Math.Abs((int)pcm[last]) <= VoiceThreshold) last--;

        // Keep 20 ms before the first voiced sample and 50 ms after the last.
        var editStart = Math.Max(0, first - SampleRate / 50);
        // At 44.1 kHz the margins are 882 samples before and 2205 after, clamped to the buffer
        // ends.
        var editEnd = Math.Min(pcm.Length, last + 1 + SampleRate / 20);
        var edited = pcm[editStart..editEnd];

        var peak = 0;
        foreach (var sample in edited)
            peak = Math.Max(peak, Math.Abs((int)sample));
        const double PeakCeiling = 26_214.4; // 0.8 of full scale
        const double MaximumNarrationGain = 2d;
        // The peak is above the threshold, so it is never zero here. A peak of 10000 gives 2.62,
        // capped to 2, and the division by 32768 also maps the shorts into floats.
        var gain = Math.Min(MaximumNarrationGain, PeakCeiling / peak) / 32_768d;

        var result = new float[edited.Length];
        for (var index = 0; index < edited.Length; index++)
            result[index] = (float)(edited[index] * gain);
        return result;
    }

    /// <summary>
    /// Writes a mono WAV spanning the whole source timeline: gaps before the
    /// retained ranges are silent, and within them each caption's take plays
    /// with a short fade over an optional backing loop that ducks under speech.
    /// </summary>
    public static async Task WriteWaveAsync(
        string destination,
        BrowserTutorialDraft plan,
        IReadOnlyList<float[]> takes,
        bool includesMusic,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Empty ranges or lines are rejected before anything is created, so no file is left
        // behind.
        if (plan.Ranges.Count == 0 || plan.Lines.Count == 0)
            throw new InvalidDataException("The browser tutorial needs timed narration.");
        _ = new RecordingVideoTimeMap(plan.Ranges);

        var ranges = plan.Ranges.Select(range => (Frame(range.Start), Frame(range.End))).ToArray();
        var lines = plan.Lines.Select(line =>
        {
            // The unsigned cast also rejects a negative BeatIndex. Lines that share a beat reuse
            // the same take.
            if ((uint)line.BeatIndex >= takes.Count || takes[line.BeatIndex].Length == 0 ||
                !RecordingCaptions.IsValid(line.Caption))
                throw new InvalidDataException("A browser tutorial caption is missing its voice recording.");
            return (Frame(line.Caption.Start), Frame(line.Caption.End), takes[line.BeatIndex]);
        }).ToArray();

        var retainedFrames = ranges.Sum(range => range.Item2 - range.Item1);
        // The output covers source frame 0 up to the end of the last range, so ranges are expected
        // in ascending order.
        var totalFrames = ranges[^1].Item2;
        var bed = includesMusic ? BackingLoop() : [];
        var bytes = new byte[BufferFrames * 2];
        var silence = new byte[BufferFrames * 2];

        await using var output = new FileStream(destination, FileMode.CreateNew, FileAccess.Write,
            FileShare.None, 81920, FileOptions.Asynchronous);
        // Frame caps every frame at (uint.MaxValue - 36) / 2, so this size and the header's 36 +
        // size both fit in uint.
        WriteHeader(output, checked((uint)(totalFrames * 2)));

        long sourceFrame = 0, editedFrame = 0;
        var lineIndex = 0;
        foreach (var (rangeStart, rangeEnd) in ranges)
        {
            while (sourceFrame < rangeStart)
            {
                var count = (int)Math.Min(BufferFrames, rangeStart - sourceFrame);
                await output.WriteAsync(silence.AsMemory(0, count * 2), cancellationToken)
                    .ConfigureAwait(false);
                sourceFrame += count;
            }

            var cursor = rangeStart;
            while (cursor < rangeEnd)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var count = (int)Math.Min(BufferFrames, rangeEnd - cursor);
                for (var index = 0; index < count; index++)
                {
                    var absolute = cursor + index;
                    // Lines are consumed in order. Each sample uses the first line whose caption
                    // end lies past it, so lines are expected in ascending order by end.
                    while (lineIndex < lines.Length && lines[lineIndex].Item2 <= absolute)
                        lineIndex++;

                    var voice = 0f;
                    var duck = 1f;
                    if (lineIndex < lines.Length)
                    {
                        var (lineStart, lineEnd, pcm) = lines[lineIndex];
                        var voiceIndex = absolute - lineStart;
                        if (voiceIndex >= 0 && voiceIndex < pcm.Length)
                        {
                            // The cue ramp spans 1102.5 samples. Speech fades in from the caption
                            // start and fades out toward both the caption end and the end of the
                            // take.
                            const double cueSamples = SampleRate / 40d;
                            var cue = (float)Math.Min(1, Math.Min(
                                Math.Min(voiceIndex, lineEnd - absolute),
                                pcm.Length - voiceIndex) / cueSamples);
                            voice = pcm[voiceIndex] * cue;
                            // Under full-strength speech the music drops to 0.32 of its level.
                            duck = 1 - 0.68f * cue;
                        }
                    }

                    const int fadeSamples = 18_522;
                    // The fade and the loop position follow the retained timeline, so cut gaps
                    // neither restart the music nor add to its fade.
                    var edited = editedFrame + index;
                    var fade = (float)Math.Min(1,
                        Math.Min(edited, retainedFrames - edited) / (double)fadeSamples);
                    var musicValue = bed.Length == 0
                        ? 0
                        : bed[edited % bed.Length] * fade * duck;
                    // Clamping to ±0.96 before scaling by 32767 keeps mixed peaks from wrapping
                    // when cast to short.
                    var mixed = Math.Clamp(voice + musicValue, -0.96f, 0.96f);
                    BinaryPrimitives.WriteInt16LittleEndian(bytes.AsSpan(index * 2, 2),
                        (short)Math.Round(mixed * short.MaxValue));
                }

                await output.WriteAsync(bytes.AsMemory(0, count * 2), cancellationToken)
                    .ConfigureAwait(false);
                cursor += count;
                editedFrame += count;
            }
            // Setting sourceFrame here lets the next range's silence start exactly where this
            // range ended.
            sourceFrame = rangeEnd;
        }

        await output.FlushAsync(cancellationToken).ConfigureAwait(false);
    }

    private static long Frame(double seconds)
    {
        // Rounds up, so 1.00001 s becomes frame 44101.
        var frame = Math.Ceiling(seconds * SampleRate);
        if (!double.IsFinite(frame) || frame < 0 || frame > (uint.MaxValue - 36u) / 2)
            throw new InvalidDataException("The browser tutorial audio exceeds the WAV format.");
        return (long)frame;
    }

    private static void WriteHeader(Stream output, uint dataBytes)
    {
        // leaveOpen keeps the file stream usable after the writer is disposed, which flushes the
        // 44-byte header into it.
        using var writer = new BinaryWriter(output, System.Text.Encoding.ASCII, leaveOpen: true);
        writer.Write("RIFF"u8);
        writer.Write(36u + dataBytes);
        writer.Write("WAVEfmt "u8);
        writer.Write(16);
        writer.Write((ushort)1);
        writer.Write((ushort)1);
        writer.Write(SampleRate);
        // The byte rate and block align (2) follow from one 16-bit channel.
        writer.Write(SampleRate * 2);
        writer.Write((ushort)2);
        writer.Write((ushort)16);
        writer.Write("data"u8);
        writer.Write(dataBytes);
    }

    private static float[] BackingLoop()
    {
        const double StepSeconds = 0.58d;
        double[][] chords =
        [
            [130.81, 196.00, 261.63],
            [110.00, 164.81, 220.00],
            [ 87.31, 130.81, 174.61],
            [ 98.00, 146.83, 196.00]
        ];
        var stepFrames = (int)Math.Round(StepSeconds * SampleRate);
        // stepFrames is 25578, and the loop holds 4 chords × 4 steps of that length, or 409248
        // frames.
        var loop = new float[stepFrames * chords.Length * 4];
        for (var chordIndex = 0; chordIndex < chords.Length; chordIndex++)
        {
            var root = chords[chordIndex];
            // Each chord plays its three notes and then the middle one again.
            double[] pattern = [root[0], root[1], root[2], root[1]];
            for (var stepIndex = 0; stepIndex < pattern.Length; stepIndex++)
            {
                var target = (chordIndex * 4 + stepIndex) * stepFrames;
                // Each note rings for two steps, so it overlaps the next step. The modulo wraps
                // the last note's tail onto the loop start, which lets the loop repeat without a
                // seam.
                for (var frame = 0; frame < stepFrames * 2; frame++)
                {
                    var time = frame / (double)SampleRate;
                    var phase = time * pattern[stepIndex] * 2 * Math.PI;
                    // A linear attack over 18 ms is followed by exponential decay. The second
                    // harmonic is added at 0.22 of the fundamental.
                    var envelope = Math.Min(1, time / 0.018) * Math.Exp(-time * 4.6);
                    var sample = (Math.Sin(phase) + 0.22 * Math.Sin(2 * phase)) * envelope * 0.021;
                    loop[(target + frame) % loop.Length] += (float)sample;
                }
            }
        }
        return loop;
    }
}
