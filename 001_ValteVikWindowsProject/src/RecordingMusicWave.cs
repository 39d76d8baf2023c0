/*
 * Reads the header of a 16-bit PCM WAV file (mono or stereo) with Read, which walks the RIFF
 * chunks and returns the rate, channel count, data offset and data size. The public methods then
 * seek straight into the sample data. Duration divides the frame count by the rate. ReadWaveform
 * builds a 256-bucket peak overview. Render writes a new WAV sized to the mix timeline and copies
 * each span's source frames into it, scaled by volume and gain; Frame turns seconds into rounded
 * frame counts for all three.
 */
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace ValteVik.Windows.Project;

/// <summary>Bounded CPU access to normalized PCM WAV data.</summary>
public static class RecordingMusicWave
{
    public static double Duration(string path)
    {
        using var file = File.OpenRead(path);
        var wave = Read(file);
        return (double)wave.Frames / wave.Rate;
    }

    public static RecordingMusicWaveform ReadWaveform(string path, double maximumDuration, CancellationToken token)
    {
        using var file = File.OpenRead(path);
        var wave = Read(file);
        var (rate, _, dataOffset, _) = wave;
        var frameBytes = wave.FrameBytes;
        // Caps the overview at maximumDuration, so at 44100 Hz a 10 s limit keeps at most 441000
        // frames even when the file is longer.
        var frames = Math.Min(
            wave.Frames,
            Frame(maximumDuration, rate));
        if (frames <= 0) return new(0, Array.Empty<double>());
        var buckets = new double[256];
        var bytes = new byte[256 * frameBytes];
        for (var index = 0; index < buckets.Length; index++)
        {
            token.ThrowIfCancellationRequested();
            // Integer division splits the frames into 256 nearly equal slices; with 441000 frames,
            // bucket 0 covers frames 0 to 1722.
            var first = frames * index / buckets.Length;
            var last = frames * (index + 1) / buckets.Length;
            var count = (int)Math.Min(256, last - first);
            if (count == 0) continue;
            // Reads at most 256 frames centred in the slice; for 0..1722 the read starts at frame
            // (1722 - 256) / 2 = 733, which bounds I/O per bucket.
            file.Position = dataOffset + (first + ((last - first) - count) / 2) * frameBytes;
            var raw = bytes.AsSpan(0, count * frameBytes);
            file.ReadExactly(raw);
            var peak = 0;
            // Steps over every 16-bit sample of both channels, so the peak is the loudest channel;
            // the int cast keeps Math.Abs(-32768) from overflowing.
            for (var offset = 0; offset < raw.Length; offset += 2)
                peak = Math.Max(peak, Math.Abs((int)BinaryPrimitives.ReadInt16LittleEndian(raw[offset..])));
            // Scales the peak to 0..1, where full scale gives exactly 1.
            buckets[index] = peak / 32768d;
        }

        // The reported duration matches the capped frame count, not the whole file.
        return new(frames / (double)rate, Array.AsReadOnly(buckets));
    }

    public static void Render(
        string decodedPath,
        string destination,
        RecordingMusicMix mix,
        CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        using var input = File.OpenRead(decodedPath);
        var wave = Read(input);
        var (rate, channels, dataOffset, _) = wave;
        // Output length comes from the timeline alone; source frames outside the spans are not
        // copied.
        var totalFrames = Frame(mix.Timeline.Duration, rate);
        var dataSize = checked(totalFrames * channels * 2);
        // The 36 extra header bytes count toward the RIFF size field, so the data must leave room
        // for them within a uint.
        if (dataSize <= 0 || dataSize > uint.MaxValue - 36) throw new InvalidDataException("The mixed background audio exceeds the WAV container size.");
        using (var output = new FileStream(destination, FileMode.CreateNew, FileAccess.Write, FileShare.None))
        using (var writer = new BinaryWriter(output, Encoding.UTF8, true))
        {
            writer.Write("RIFF"u8);
            writer.Write((uint)dataSize + 36);
            writer.Write("WAVEfmt "u8);
            writer.Write(16u);
            writer.Write((ushort)1);
            writer.Write(channels);
            writer.Write(rate);
            writer.Write(rate * (uint)(channels * 2));
            writer.Write((ushort)(channels * 2));
            writer.Write((ushort)16);
            writer.Write("data"u8);
            writer.Write((uint)dataSize);
            // Sizes the file to header plus data up front so each span can be written at its own
            // output position.
            output.SetLength(44 + dataSize);

            const int chunk = 4096;
            var buffer = new byte[chunk * channels * 2];
            var written = 0L;
            foreach (var span in mix.Spans)
            {
                token.ThrowIfCancellationRequested();
                var sourceFrame = Math.Min(wave.Frames, Frame(span.Source.Start, rate));
                var outputFrame = Frame(span.OutputStart, rate);
                var outputEnd = Frame(span.OutputStart + span.Source.Duration, rate);
                // Spans are handled in order, and written marks where the previous span ended; a
                // span that starts earlier is trimmed at its front, so if the previous span ended
                // at frame 1000 and this one starts at 900, both source and output advance by 100.
                if (outputFrame < written)
                {
                    sourceFrame += written - outputFrame;
                    outputFrame = written;
                }
                // The copy stops at whichever comes first: the span's end, the timeline's end or
                // the end of the source data.
                var frames = Math.Min(Math.Min(outputEnd, totalFrames) - outputFrame, wave.Frames - sourceFrame);
                if (frames <= 0) continue;
                input.Position = dataOffset + sourceFrame * channels * 2;
                output.Position = 44 + outputFrame * channels * 2;
                var copied = 0L;
                while (copied < frames)
                {
                    token.ThrowIfCancellationRequested();
                    var count = (int)Math.Min(chunk, frames - copied);
                    var raw = buffer.AsSpan(0, count * channels * 2);
                    input.ReadExactly(raw);
                    for (var frame = 0; frame < count; frame++)
                    {
                        // Gain is looked up at the frame's source time, and both channels of a
                        // frame share one level.
                        var level = mix.Volume * span.GainAt((sourceFrame + copied + frame) / (double)rate);
                        for (var channel = 0; channel < channels; channel++)
                        {
                            var slice = raw.Slice(frame * channels * 2 + channel * 2, 2);
                            var value = BinaryPrimitives.ReadInt16LittleEndian(slice);
                            BinaryPrimitives.WriteInt16LittleEndian(slice, (short)Math.Round(value * level));
                        }
                    }
                    output.Write(raw);
                    copied += count;
                }
                // The next span's overlap check is measured from this span's last written frame.
                written = outputFrame + frames;
            }
        }
    }

    /// <summary>
    /// Rounds to the nearest frame, so 1.5 s at 44100 Hz gives 66150; the checked conversion throws
    /// when the product is outside the range of long.
    /// </summary>
    private static long Frame(double seconds, uint rate) => checked((long)Math.Round(seconds * rate));

    private static Wave Read(Stream file)
    {
        // Leaves the caller's stream open; the public methods reuse it to seek into the data.
        using var reader = new BinaryReader(file, Encoding.UTF8, true);
        if (!"RIFF"u8.SequenceEqual(reader.ReadBytes(4))) throw new InvalidDataException("Background audio requires a decoded RIFF file.");
        // The RIFF size field excludes the 8-byte RIFF header, so adding 8 gives the file length
        // the chunks must fit in.
        var riff = reader.ReadUInt32() + 8L;
        if (riff < 44 || riff > file.Length || !"WAVE"u8.SequenceEqual(reader.ReadBytes(4))) throw new InvalidDataException("The decoded background audio header is invalid.");
        uint rate = 0, dataSize = 0;
        ushort channels = 0;
        long dataOffset = 0;
        while (file.Position + 8 <= riff)
        {
            var id = reader.ReadBytes(4);
            var size = reader.ReadUInt32();
            var next = file.Position;
            // Odd-sized chunks carry a pad byte, so the next chunk starts at an even offset.
            var end = next + size + (size & 1);
            if (end > riff) throw new InvalidDataException("The decoded background audio chunk is incomplete.");
            if ("fmt "u8.SequenceEqual(id))
            {
                // A nonzero rate means a fmt chunk was already read, so a second one is rejected.
                if (size < 16 || rate != 0) throw new InvalidDataException("The decoded background audio format is invalid.");
                var format = reader.ReadUInt16();
                channels = reader.ReadUInt16();
                rate = reader.ReadUInt32();
                var bytes = reader.ReadUInt32();
                var alignment = reader.ReadUInt16();
                var bits = reader.ReadUInt16();
                // For the extensible format tag, skips the extension fields and treats the file as
                // PCM only when the subformat GUID matches.
                if (format == 0xFFFE && size >= 40)
                {
                    reader.ReadUInt16();
                    reader.ReadUInt16();
                    reader.ReadUInt32();
                    if (new Guid(reader.ReadBytes(16)) == new Guid("00000001-0000-0010-8000-00aa00389b71")) format = 1;
                }
                if (format != 1 || channels is < 1 or > 2 || rate is < 8000 or > 192000 || bits != 16 || alignment != channels * 2 || bytes != rate * alignment)
                    throw new InvalidDataException("The decoded background audio is not 16-bit PCM.");
            }
            else if ("data"u8.SequenceEqual(id) && dataOffset == 0)
            {
                // Only the first data chunk is kept; later ones are skipped.
                dataOffset = next;
                dataSize = size;
            }
            file.Position = end;
        }
        // The data must hold whole frames, for example a multiple of 4 bytes in stereo.
        if (rate == 0 || dataOffset == 0 || dataSize == 0 || dataSize % (channels * 2) != 0)
            throw new InvalidDataException("The decoded background audio has no complete samples.");
        return new(rate, channels, dataOffset, dataSize);
    }

    /// <summary>
    /// Format values that the public methods read back; FrameBytes is 2 bytes per channel because
    /// only 16-bit samples pass Read, and Frames truncates DataSize by it.
    /// </summary>
    private readonly record struct Wave(uint Rate, ushort Channels, long DataOffset, uint DataSize)
    {
        public int FrameBytes => Channels * 2;

        public long Frames => DataSize / FrameBytes;
    }
}
