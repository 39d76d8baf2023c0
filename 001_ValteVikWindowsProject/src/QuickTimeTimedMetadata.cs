using System.Text;

namespace ValteVik.Windows.Project;

/// <summary>
/// Reads and appends QuickTime timed-metadata tracks ('meta' handler, 'mebx' sample entry whose
/// 'keys' hold one 'keyd' key: namespace plus key name, the identifier). Sample times are in
/// milliseconds; each sample is a box typed by the local key id holding the UTF-8 value.
/// </summary>
internal static class QuickTimeTimedMetadata
{
    /// <summary>
    /// Key id 1 numbers the single key in 'keys' and also types the box that holds each sample's
    /// value.
    /// </summary>
    private const uint LocalKey = 1;
    /// <summary>
    /// Media time is in milliseconds, so 1500 is 1.5 s.
    /// </summary>
    private const uint MediaScale = 1000;

    internal static IEnumerable<QuickTimeMetadataSample[]> ReadTracks(string path, byte[] identifier,
        int maxSamples, int maxSampleBytes, CancellationToken token)
    {
        using var input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 65536, FileOptions.RandomAccess);
        var reader = new IsoMediaReader(input, token);
        // Only the first 'moov' box is read.
        var movie = reader.Children(0, input.Length).FirstOrDefault(box => box.Type == "moov");
        if (movie == default) throw new InvalidDataException("The recording has no movie header.");
        var movieScale = reader.TimeScale(reader.Require(movie, "mvhd"));
        var result = new List<QuickTimeMetadataSample[]>();
        foreach (var track in reader.Children(movie.Payload, movie.End).Where(box => box.Type == "trak").ToArray())
        {
            var media = reader.Find(track, "mdia");
            var handler = reader.Find(media, "hdlr");
            // Tracks without a handler, or whose handler type is not 'meta', are skipped.
            if (handler == default || reader.FourCC(handler, 8) != "meta") continue;
            var table = reader.Require(reader.Require(media, "minf"), "stbl");
            if (!HasKey(reader, reader.Require(table, "stsd"), identifier)) continue;
            result.Add(ReadSamples(reader, track, reader.Require(media, "mdhd"), table, movieScale, maxSamples, maxSampleBytes));
        }
        return result;
    }

    private static bool HasKey(IsoMediaReader reader, IsoMediaBox description, byte[] identifier)
    {
        // The +8 skips the version/flags and entry count of 'stsd'. In the 'mebx' entry, the +8
        // skips six reserved bytes and the data reference index. In 'keys', the +4 skips
        // version/flags.
        foreach (var entry in reader.Children(description.Payload + 8, description.End).Where(box => box.Type == "mebx"))
        {
            var keys = reader.Children(entry.Payload + 8, entry.End).FirstOrDefault(box => box.Type == "keys");
            if (keys == default) continue;
            foreach (var key in reader.Children(keys.Payload + 4, keys.End).Where(box => box.RawType == LocalKey))
            {
                var definition = reader.Find(key, "keyd");
                // The key must equal the identifier byte for byte, so a length mismatch is
                // rejected without reading.
                if (definition.Length != identifier.Length) continue;
                var bytes = new byte[identifier.Length];
                reader.Read(definition, 0, bytes);
                if (bytes.AsSpan().SequenceEqual(identifier)) return true;
            }
        }
        return false;
    }

    private static QuickTimeMetadataSample[] ReadSamples(IsoMediaReader reader, IsoMediaBox track, IsoMediaBox mediaHeader,
        IsoMediaBox table, uint movieScale, int maxSamples, int maxSampleBytes)
    {
        var scale = reader.TimeScale(mediaHeader);
        // Leading empty edits delay the track; the first media edit names where its media starts.
        double offset = 0;
        foreach (var edit in reader.ReadTrackEdits(track) ?? [])
        {
            // Example: an empty edit of 600 at movie scale 600, then a media edit starting at 0,
            // puts the first sample at 1 s.
            if (edit.MediaStart == -1) { offset += (double)edit.Duration / movieScale; continue; }
            offset -= (double)edit.MediaStart / scale;
            break;
        }
        var sizes = reader.Require(table, "stsz");
        // A non-zero fixed size means every sample has that size and no per-sample table follows,
        // so the entry width is 0.
        var fixedSize = reader.UInt32(sizes, 4);
        var count = reader.Count(sizes, 8, 12, fixedSize == 0 ? 4 : 0, maxSamples);
        var times = reader.Require(table, "stts");
        var timeEntries = reader.Count(times, 4, 8, 8, maxSamples);
        // 'co64' gives 8-byte chunk offsets and takes precedence over the 4-byte 'stco'.
        var chunks = reader.Find(table, "co64");
        var width = chunks == default ? 4 : 8;
        if (width == 4) chunks = reader.Require(table, "stco");
        var chunkCount = reader.Count(chunks, 4, 8, width, maxSamples);
        var map = reader.Require(table, "stsc");
        var mapCount = reader.Count(map, 4, 8, 12, chunkCount);
        var samples = new QuickTimeMetadataSample[count];
        int sample = 0, timeIndex = 0;
        // The sample count of the first 'stts' entry. With no entries it stays 0, so the first
        // sample throws.
        uint left = timeEntries > 0 ? reader.UInt32(times, 8) : 0;
        ulong decode = 0;
        for (int chunk = 1, run = 0; chunk <= chunkCount && sample < count; chunk++)
        {
            // Each 'stsc' entry starts with its 1-based first chunk. The run advances when the
            // next entry begins at this chunk.
            if (run + 1 < mapCount && reader.UInt32(map, 8 + (run + 1) * 12) == chunk) run++;
            // With no 'stsc' entries no sample is read, and a non-zero count then fails at the
            // end.
            var perChunk = mapCount == 0 ? 0 : reader.UInt32(map, 12 + run * 12);
            var position = (long)IsoMediaRelocation.ReadUnsigned(reader, chunks, 8L + (long)(chunk - 1) * width, width);
            for (uint i = 0; i < perChunk && sample < count; i++, sample++)
            {
                var size = fixedSize != 0 ? fixedSize : reader.UInt32(sizes, 12 + sample * 4);
                // The size is checked before any sample bytes are read.
                if (size > maxSampleBytes) throw new InvalidDataException("A metadata sample is too large.");
                // This skips exhausted 'stts' entries, including entries that have a count of
                // zero.
                while (left == 0)
                {
                    if (++timeIndex >= timeEntries) throw new InvalidDataException("The metadata timing table is incomplete.");
                    left = reader.UInt32(times, 8 + timeIndex * 8);
                }
                samples[sample] = new QuickTimeMetadataSample(
                    TimeSpan.FromSeconds(Math.Max(0, offset + (double)decode / scale)),
                    ReadValue(reader, new IsoMediaBox(0, position, checked(position + size))));
                decode += reader.UInt32(times, 12 + timeIndex * 8);
                left--;
                // Samples within a chunk lie back to back.
                position += size;
            }
        }
        if (sample != count) throw new InvalidDataException("The metadata sample table is incomplete.");
        return samples;
    }

    private static string ReadValue(IsoMediaReader reader, IsoMediaBox sample)
    {
        foreach (var item in reader.Children(sample.Payload, sample.End))
        {
            if (item.RawType != LocalKey) continue;
            var bytes = new byte[checked((int)item.Length)];
            reader.Read(item, 0, bytes);
            return Encoding.UTF8.GetString(bytes);
        }
        // A sample with no value box reads as an empty string.
        return string.Empty;
    }

    /// <summary>Appends the tracks to a staged copy, verifies it, then replaces the recording.</summary>
    internal static Task<ProjectFileFingerprint> AppendAsync(string path, string stagingSuffix,
        IReadOnlyList<QuickTimeMetadataTrack> tracks, Func<string, CancellationToken, bool> verify,
        CancellationToken cancellationToken, ProjectFileFingerprint? original) =>
        IsoTrackAppender.PublishAsync(path, stagingSuffix,
            (source, staging, token) => WriteAsync(source, staging, tracks, token), verify, cancellationToken, original);

    private static async Task<bool> WriteAsync(FileStream source, string staging,
        IReadOnlyList<QuickTimeMetadataTrack> tracks, CancellationToken token)
    {
        // Nothing is written for an empty list. A track with no samples would fail in BuildTrack,
        // which reads the last time.
        if (tracks.Count == 0 || tracks.Any(track => track.Samples.Count == 0)) return false;
        var appender = new IsoTrackAppender(source, token);
        var samples = tracks.Select(track => track.Samples.Select(sample =>
            IsoMediaAtoms.Atom(LocalKey, Encoding.UTF8.GetBytes(sample.Value))).ToArray()).ToArray();
        byte[] Build(ulong mediaStart)
        {
            var parts = new List<byte[]>();
            for (int index = 0; index < tracks.Count; index++)
            {
                // Track ids follow one another, starting at the appender's next id.
                parts.Add(BuildTrack(tracks[index], samples[index], checked(appender.TrackID + (uint)index), appender.MovieScale, mediaStart));
                // Each track's samples follow the previous track's in 'mdat', in the same order
                // they are written below.
                mediaStart += (ulong)samples[index].Sum(bytes => (long)bytes.Length);
            }
            return parts.SelectMany(part => part).ToArray();
        }
        // The first pass measures the tracks, which fixes where the media lands; 16 skips the
        // large mdat header.
        var cue = Build(0);
        // The second pass keeps the same length, because 'co64' always holds an 8-byte offset
        // whatever its value.
        cue = Build(checked((ulong)appender.MediaPosition(cue.Length) + 16));
        await appender.WriteAsync(staging, cue, async (output, cancellation) =>
        {
            // The length counts the 16-byte header: a size of 1, the 'mdat' type, then a 64-bit
            // size.
            var length = checked((ulong)samples.Sum(track => track.Sum(bytes => (long)bytes.Length)) + 16);
            await output.WriteAsync(IsoMediaAtoms.U32(1, IsoMediaAtoms.FourCC("mdat")), cancellation).ConfigureAwait(false);
            await output.WriteAsync(IsoMediaAtoms.U64(length), cancellation).ConfigureAwait(false);
            foreach (var bytes in samples.SelectMany(track => track))
                await output.WriteAsync(bytes, cancellation).ConfigureAwait(false);
        }, token, (uint)tracks.Count).ConfigureAwait(false);
        return true;
    }

    private static byte[] BuildTrack(QuickTimeMetadataTrack track, byte[][] samples, uint id, uint movieScale, ulong mediaStart)
    {
        var times = track.Samples.Select(sample => sample.Time).ToArray();
        for (int index = 1; index < times.Length; index++)
            if (times[index] < times[index - 1]) throw new InvalidDataException("Metadata samples must be in time order.");
        // Example: times 0, 400, 1000 give deltas 400, 600, 1. The last sample lasts 1 ms.
        var deltas = times.Select((time, index) => index + 1 < times.Length ? times[index + 1] - time : 1UL).ToArray();
        // For the same times the duration is 1001 ms. Media time starts at the first sample, and
        // the edit list supplies the delay.
        var mediaDuration = times[^1] - times[0] + 1;
        // Example: at movie scale 600, 1500 ms becomes 900.
        ulong Movie(ulong milliseconds) => checked(milliseconds * movieScale / MediaScale);
        var delay = Movie(times[0]);
        // The version 1 edit list has 64-bit fields. A non-zero delay adds an empty edit whose
        // media time is all ones, which reads as -1. The rate 1<<16 is 1.0.
        var edits = delay == 0
            ? IsoMediaAtoms.Atom("elst", IsoMediaAtoms.U32(1 << 24, 1), IsoMediaAtoms.U64(Movie(mediaDuration), 0), IsoMediaAtoms.U32(1 << 16))
            : IsoMediaAtoms.Atom("elst", IsoMediaAtoms.U32(1 << 24, 2), IsoMediaAtoms.U64(delay, ulong.MaxValue), IsoMediaAtoms.U32(1 << 16),
                IsoMediaAtoms.U64(Movie(mediaDuration), 0), IsoMediaAtoms.U32(1 << 16));
        // The track header is version 0, so its duration is clamped to 32 bits.
        var total = checked((uint)Math.Min(uint.MaxValue, delay + Movie(mediaDuration)));
        var header = IsoMediaAtoms.Atom("tkhd", IsoMediaAtoms.U32(1, 0, 0, id, 0, total, 0, 0, 0, 0,
            0x10000, 0, 0, 0, 0x10000, 0, 0, 0, 0x40000000, 0, 0));
        var keys = IsoMediaAtoms.Atom("keys", IsoMediaAtoms.U32(0), IsoMediaAtoms.Atom(LocalKey, IsoMediaAtoms.Atom("keyd", track.Identifier)));
        var entry = IsoMediaAtoms.Atom("mebx", [0, 0, 0, 0, 0, 0, 0, 1], keys);
        // All samples form one chunk at mediaStart. A sample size of 0 in 'stsz' makes the
        // per-sample sizes apply.
        var table = IsoMediaAtoms.Atom("stbl",
            IsoMediaAtoms.Atom("stsd", IsoMediaAtoms.U32(0, 1), entry),
            IsoMediaAtoms.Atom("stts", IsoMediaAtoms.U32(0, (uint)deltas.Length),
                deltas.SelectMany(delta => IsoMediaAtoms.U32(1, checked((uint)delta))).ToArray()),
            IsoMediaAtoms.Atom("stsc", IsoMediaAtoms.U32(0, 1, 1, (uint)samples.Length, 1)),
            IsoMediaAtoms.Atom("stsz", IsoMediaAtoms.U32(0, 0, (uint)samples.Length),
                IsoMediaAtoms.U32(samples.Select(bytes => (uint)bytes.Length).ToArray())),
            IsoMediaAtoms.Atom("co64", IsoMediaAtoms.U32(0, 1), IsoMediaAtoms.U64(mediaStart)));
        var information = IsoMediaAtoms.Atom("minf",
            IsoMediaAtoms.Atom("nmhd", IsoMediaAtoms.U32(0)),
            IsoMediaAtoms.Atom("dinf", IsoMediaAtoms.Atom("dref", IsoMediaAtoms.U32(0, 1), IsoMediaAtoms.Atom("alis", IsoMediaAtoms.U32(1)))),
            table);
        var media = IsoMediaAtoms.Atom("mdia",
            IsoMediaAtoms.Atom("mdhd", IsoMediaAtoms.U32(0, 0, 0, MediaScale, checked((uint)mediaDuration), 0x55C40000)),
            IsoMediaAtoms.Atom("hdlr", IsoMediaAtoms.U32(0, IsoMediaAtoms.FourCC("mhlr"), IsoMediaAtoms.FourCC("meta"), 0, 0, 0), [0]),
            information);
        return IsoMediaAtoms.Atom("trak", header, IsoMediaAtoms.Atom("edts", edits), media);
    }
}
