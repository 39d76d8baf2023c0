/*
 * Copies the second video track of an ISO base media recording into a new file that holds only
 * that track, moving its sample bytes without re-encoding. ExtractAsync writes the result to a
 * staging file beside the destination. It then reads the staged file back, requires exactly one
 * video track and no audio, and only then moves it into place. ExtractToStageAsync finds the
 * single moov and reads that track's chunk byte ranges from its sample tables. It writes ftyp, a
 * rebuilt moov containing only that trak, and one large-size mdat that holds the chunks back to
 * back, with chunk offsets rewritten as co64.
 */
using System.Buffers;
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>
/// Directly extracts the finalized independent camera track from a recording. It streams sample bytes
/// from the original file and indexes the separate track with the recording's local sample descriptions,
/// so the pixel data is copied without re-encoding.
/// </summary>
public static class CameraRecordingExtractor
{
    public static async Task ExtractAsync(string recordingPath, string cameraPath, CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        // Both paths are made absolute so that two spellings of the same file compare equal;
        // otherwise the output could replace the file still being read.
        string recording = Path.GetFullPath(recordingPath), destination = Path.GetFullPath(cameraPath);
        if (string.Equals(recording, destination, StringComparison.OrdinalIgnoreCase))
            throw new IOException("The camera decoder input must be separate from the recording.");
        IsoTrackAppender.ValidateRegularFile(new FileInfo(recording));
        // The staging file sits in the destination directory, so the final move is a rename there.
        // The 32-hex-digit Guid keeps concurrent extractions from colliding.
        string staging = Path.Combine(Path.GetDirectoryName(destination)!, $".camera-input-{Guid.NewGuid():N}.tmp");
        try
        {
            await ExtractToStageAsync(recording, staging, token).ConfigureAwait(false);
            var result = RecordingTrackInventory.Read(staging, token, false);
            if (result.Video != 1 || result.Audio != 0)
                throw new InvalidDataException("The isolated camera track could not be verified.");
            token.ThrowIfCancellationRequested();
            // With overwrite set to false, the move throws if the destination already exists, so
            // an existing file is never replaced.
            File.Move(staging, destination, false);
        }
        finally { if (File.Exists(staging)) File.Delete(staging); }
    }

    private static async Task ExtractToStageAsync(string original, string staging, CancellationToken token)
    {
        await using FileStream source = new(original, FileMode.Open, FileAccess.Read, FileShare.Read, 64 * 1024,
            FileOptions.Asynchronous);
        IsoMediaReader reader = new(source, token);
        // Reads the top-level boxes of the whole file once; the moov, moof, mdat and ftyp lookups
        // below all search this array.
        var children = reader.Children(0, source.Length).ToArray();
        var movies = children.Where(box => box.Type == "moov").ToArray();
        // Rejects files with zero or several moov boxes, and any moov larger than 32 MiB
        // (33,554,432 bytes).
        if (movies.Length != 1 || movies[0].Length > 32 * 1024 * 1024)
            throw new InvalidDataException("The recording movie index is missing, ambiguous or too large.");
        IsoMediaBox movie = movies[0];
        // The handler type sits at payload offset 8 of hdlr, after version/flags and pre_defined.
        // Skip(1) passes over the first video track, so the camera is the second trak whose
        // handler is vide.
        IsoMediaBox camera = reader.Children(movie.Payload, movie.End)
            .Where(box => box.Type == "trak").Where(track =>
                reader.FourCC(reader.Require(reader.Require(track, "mdia"), "hdlr"), 8) == "vide").Skip(1).FirstOrDefault();
        if (camera == default) throw new InvalidDataException("The recording has no independent camera track.");
        uint trackId = reader.TrackID(camera);
        // A matching tfhd track ID in any fragment means some samples live outside the stbl tables
        // that this extraction reads.
        if (trackId == 0 || HasFragments(reader, children, trackId))
            throw new InvalidDataException("The camera track must be finalized in the movie sample table.");
        IsoMediaBox media = reader.Require(camera, "mdia"), info = reader.Require(media, "minf");
        IsoMediaBox samples = reader.Require(info, "stbl");
        // Exactly one stco or co64 table must exist, because Build replaces that single box.
        var offsetTables = reader.Children(samples.Payload, samples.End)
            .Where(box => box.Type is "co64" or "stco").ToArray();
        if (offsetTables.Length != 1) throw new InvalidDataException("The camera track needs one chunk offset table.");
        int descriptions = ReadLocalDescriptions(reader, info, samples);
        CameraChunk[] chunks = ReadChunks(reader, samples, offsetTables[0], descriptions,
            children.Where(box => box.Type == "mdat").ToArray(), source.Length, out long payloadLength);
        IsoMediaBox fileType = children.FirstOrDefault(box => box.Type == "ftyp");
        byte[] prefix = fileType == default ? [] : IsoMediaRelocation.ReadBox(reader, fileType, false);
        byte[] header = CameraMovieHeader(reader, movie, camera, media);
        IsoMediaBox edits = reader.Find(camera, "edts");
        byte[] editBytes = edits == default ? [] :
            IsoMediaAtoms.Atom("edts", IsoMediaRelocation.ReadBox(reader, edits, true));
        byte[] trackHeader = IsoMediaRelocation.ReadBox(reader, reader.Require(camera, "tkhd"), true);
        // The first word of tkhd holds version and flags; ORing in 3 sets the track-enabled and
        // track-in-movie flag bits.
        IsoMediaRelocation.PutUInt32(trackHeader, 0,
            System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(trackHeader) | 3);
        byte[] trackBytes = IsoMediaAtoms.Atom("tkhd", trackHeader);

        // Lays the chunks out contiguously from dataStart and writes a co64 table with those
        // offsets. ReplaceBox is applied through stbl, minf and mdia so each enclosing box is
        // rebuilt around the new table.
        byte[] Build(ulong dataStart)
        {
            ulong[] offsets = new ulong[chunks.Length];
            for (int index = 0; index < offsets.Length; ++index)
            {
                token.ThrowIfCancellationRequested();
                offsets[index] = dataStart;
                dataStart = checked(dataStart + (ulong)chunks[index].Length);
            }
            byte[] table = IsoMediaAtoms.Atom("co64",
                [IsoMediaAtoms.U32(0, (uint)offsets.Length), IsoMediaAtoms.U64(offsets)]);
            table = IsoMediaRelocation.ReplaceBox(reader, samples, offsetTables[0], table);
            table = IsoMediaRelocation.ReplaceBox(reader, info, samples, table);
            table = IsoMediaRelocation.ReplaceBox(reader, media, info, table);
            return IsoMediaAtoms.Atom("moov", header,
                IsoMediaAtoms.Atom("trak", trackBytes, editBytes, table));
        }
        // Every co64 entry is 8 bytes, so the moov size does not depend on the offsets. The first
        // pass only measures it; the second places the data after ftyp, moov and the 16-byte mdat
        // header. For example, a 32-byte ftyp and a 2000-byte moov put the first chunk at 2048.
        byte[] firstMovie = Build(0);
        byte[] movieFile = Build(checked((ulong)prefix.Length + (ulong)firstMovie.Length + 16));
        await using FileStream output = new(staging, FileMode.CreateNew, FileAccess.Write, FileShare.None, 64 * 1024,
            FileOptions.SequentialScan | FileOptions.Asynchronous);
        await output.WriteAsync(prefix, token).ConfigureAwait(false);
        await output.WriteAsync(movieFile, token).ConfigureAwait(false);
        // A size field of 1 means the real size follows as 64 bits, and that size includes the
        // 16-byte header, so 1000 payload bytes give 1016.
        await output.WriteAsync(IsoMediaAtoms.U32(1u, IsoMediaAtoms.FourCC("mdat")), token).ConfigureAwait(false);
        await output.WriteAsync(IsoMediaAtoms.U64(checked((ulong)payloadLength + 16UL)), token).ConfigureAwait(false);
        byte[] scratch = ArrayPool<byte>.Shared.Rent(1024 * 1024);
        try
        {
            // Chunks are copied in table order, which is the order Build used to assign offsets.
            foreach (CameraChunk chunk in chunks)
                await IsoTrackAppender.CopyRangeAsync(source, output, chunk.Start,
                    checked(chunk.Start + chunk.Length), scratch, token).ConfigureAwait(false);
        }
        finally { ArrayPool<byte>.Shared.Return(scratch); }
        await output.FlushAsync(token).ConfigureAwait(false);
    }

    /// <summary>
    /// The track ID is read at offset 4 of tfhd, after version/flags. A traf without tfhd makes
    /// Require throw instead of being skipped.
    /// </summary>
    private static bool HasFragments(IsoMediaReader reader, IEnumerable<IsoMediaBox> root, uint trackId)
    {
        foreach (IsoMediaBox fragment in root.Where(box => box.Type == "moof"))
            foreach (IsoMediaBox traf in reader.Children(fragment.Payload, fragment.End)
                         .Where(box => box.Type == "traf"))
                if (reader.UInt32(reader.Require(traf, "tfhd"), 4) == trackId) return true;
        return false;
    }
    private static int ReadLocalDescriptions(IsoMediaReader reader, IsoMediaBox info, IsoMediaBox samples)
    {
        reader.RequireLocalDataReference(info);
        IsoMediaBox description = reader.Require(samples, "stsd");
        // Sample entries begin 8 bytes into stsd, after version/flags and the entry count.
        var entries = reader.Children(description.Payload + 8, description.End).ToArray();
        // The low 16 bits of the word at offset 4 are the data reference index, which must be 1.
        // The child count must also match the declared entry count, and every entry must be an
        // H.264 or HEVC type.
        if (entries.Length == 0 || entries.Length != reader.UInt32(description, 4) ||
            entries.Any(entry => entry.Type is not ("avc1" or "avc3" or "hvc1" or "hev1") ||
                                ((reader.UInt32(entry, 4) & 0xFFFFu) != 1u)))
            throw new InvalidDataException("The camera track must have local H.264 or HEVC sample descriptions.");
        // The count bounds the description indices that ReadChunks accepts from stsc.
        return entries.Length;
    }
    private static CameraChunk[] ReadChunks(IsoMediaReader reader, IsoMediaBox samples, IsoMediaBox offsets,
        int descriptions, IsoMediaBox[] mediaData, long maximumBytes, out long total)
    {
        const int maximumChunks = 4 * 1024 * 1024;
        string offset = offsets.Type;
        int entrySize = offset == "co64" ? 8 : 4;
        int chunkCount = reader.Count(offsets, 4, 8, entrySize, maximumChunks);
        IsoMediaBox sample = reader.Require(samples, "stsz");
        uint uniformSize = reader.UInt32(sample, 4);
        // When stsz gives a nonzero uniform size, there are no per-sample entries, so the entry
        // size passed is 0.
        int sampleCount = reader.Count(sample, 8, 12, uniformSize == 0 ? 4 : 0, 4_000_000);
        IsoMediaBox table = reader.Require(samples, "stsc");
        // Each stsc run is 12 bytes, and there can be no more runs than chunks.
        int runCount = reader.Count(table, 4, 8, 12, chunkCount);
        if (runCount == 0 || reader.UInt32(table, 8) != 1 || sampleCount == 0)
            throw new InvalidDataException("The camera sample-to-chunk table is empty or invalid.");
        CameraChunk[] result = new CameraChunk[chunkCount];
        int sampleIndex = 0;
        uint firstChunk = 1;
        total = 0;
        for (int run = 0; run < runCount; ++run)
        {
            // Skips the 8-byte header, then reads the run's first chunk, samples per chunk and
            // description index.
            long row = 8 + checked((long)run * 12);
            uint samplesPerChunk = reader.UInt32(table, row + 4);
            uint description = reader.UInt32(table, row + 8);
            // A run ends where the next run begins; the last run ends after the final chunk. With
            // runs starting at chunks 1 and 4 and 10 chunks in total, they cover 1–3 and 4–10.
            uint endChunk = run + 1 < runCount ? reader.UInt32(table, row + 12) : checked((uint)(chunkCount + 1));
            if (samplesPerChunk == 0 || description < 1 || description > descriptions || endChunk <= firstChunk ||
                endChunk > chunkCount + 1L)
                throw new InvalidDataException("The camera sample-to-chunk table contains an invalid run.");
            for (uint chunk = firstChunk; chunk < endChunk; ++chunk)
            {
                reader.CancellationToken.ThrowIfCancellationRequested();
                if (samplesPerChunk > sampleCount - sampleIndex)
                    throw new InvalidDataException("The camera chunks exceed the sample count.");
                // With uniform size 0, sizes are summed from the stsz entries at 12 + 4 × index;
                // samples of 100, 200 and 300 bytes give a 600-byte chunk.
                long chunkSamples = (long)uniformSize * samplesPerChunk;
                if (uniformSize == 0)
                    for (int value = 0; value < samplesPerChunk; ++value)
                        chunkSamples += reader.UInt32(sample, 12 + checked(sampleIndex + value) * 4L);
                sampleIndex = checked(sampleIndex + (int)samplesPerChunk);
                ulong position = IsoMediaRelocation.ReadUnsigned(reader, offsets,
                    8 + checked(chunk - 1) * entrySize, entrySize);
                // Each chunk must start within the file, be non-empty, keep the running total
                // within the file length, and lie inside one mdat payload.
                if (position > (ulong)maximumBytes || chunkSamples <= 0 ||
                    (ulong)chunkSamples > (ulong)(maximumBytes - total) ||
                    !ContainsChunk(mediaData, checked((long)position), chunkSamples))
                    throw new InvalidDataException("A camera chunk exceeds the recorded media data.");
                result[chunk - 1] = new CameraChunk(checked((long)position), chunkSamples);
                checked { total += chunkSamples; }
            }
            firstChunk = endChunk;
        }
        // Runs that cover fewer samples than stsz lists are rejected, just as runs that exceed it
        // are rejected above.
        if (sampleIndex != sampleCount)
            throw new InvalidDataException("The camera chunks do not contain all indexed samples.");
        return result;
    }
    private static bool ContainsChunk(IsoMediaBox[] data, long start, long length)
    {
        // Media Data boxes are ordered. A chunk must lie entirely inside the last box whose payload begins at or
        // before the chunk start; byte ranges that cross a box boundary are rejected.
        int low = 0, high = data.Length;
        while (low < high)
        {
            int middle = low + (high - low) / 2;
            if (data[middle].Payload <= start) low = middle + 1; else high = middle;
        }
        // With mdat payloads at 40 and 5000 and a chunk starting at 100, the search ends at low 1,
        // so the chunk must end within box 0.
        return low > 0 && length <= data[low - 1].End - start;
    }
    private readonly record struct CameraChunk(long Start, long Length);
    private static byte[] CameraMovieHeader(IsoMediaReader reader, IsoMediaBox movie, IsoMediaBox camera,
        IsoMediaBox media)
    {
        IsoMediaBox movieHeader = reader.Require(movie, "mvhd"), mediaHeader = reader.Require(media, "mdhd");
        MediaTrackEdit[] edits = reader.ReadTrackEdits(camera);
        uint movieScale = reader.TimeScale(movieHeader);
        // With edits, the movie duration is the sum of the edit durations. Otherwise the media
        // duration is rescaled: 90000 ticks at 90000 per second with a movie scale of 1000 give
        // 1000.
        ulong movieDuration = edits != null
            ? edits.Aggregate(0UL, (total, edit) => checked(total + edit.Duration))
            : checked((ulong)Math.Round(reader.Duration(mediaHeader) * (double)movieScale /
                                        reader.TimeScale(mediaHeader)));
        if (movieDuration == 0)
            throw new InvalidDataException("The independent camera has no movie duration.");
        byte[] bytes = IsoMediaRelocation.ReadBox(reader, movieHeader, true);
        bool version1 = reader.Version(movieHeader) == 1;
        // The mvhd duration follows version/flags, both creation and modification times, and
        // timescale. It is at offset 24 and 8 bytes wide for version 1, or offset 16 and 4 bytes
        // wide otherwise.
        IsoMediaRelocation.PutOffset(bytes, version1 ? 24 : 16, version1 ? 8 : 4, movieDuration);
        return IsoMediaAtoms.Atom("mvhd", bytes);
    }
}
