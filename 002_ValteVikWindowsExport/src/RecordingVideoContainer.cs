using System.Buffers.Binary;
using System.Text;
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Export;

/// <summary>
/// Rewrites an encoded MP4 into the chosen container without re-encoding: the ftyp brands are
/// replaced in place (same size) and a music credit is stored as a QuickTime ©cmt text atom in
/// moov/udta. Chunk offsets that point past a grown moov are shifted.
/// </summary>
internal static class RecordingVideoContainer
{
    private const long MaximumMovieBytes = 64 * 1048576;

    public static async Task WriteAsync(string encoded, string destination, RecordingVideoExportFormat format,
        string? musicCredit, CancellationToken token)
    {
        await using var input = new FileStream(encoded, FileMode.Open, FileAccess.Read, FileShare.Read, 65_536, true);
        var boxes = await ReadTopLevelAsync(input, token).ConfigureAwait(false);
        if (boxes.Count == 0 || boxes[0].Type != "ftyp" || boxes.Count(box => box.Type == "moov") != 1)
            throw new InvalidDataException("The encoded video is not an MP4 file.");
        var moov = boxes.Single(box => box.Type == "moov");
        if (moov.Size > MaximumMovieBytes) throw new InvalidDataException("The encoded video index is too large.");
        var movie = await ReadAsync(input, moov.Start, (int)moov.Size, token).ConfigureAwait(false);
        if (musicCredit is not null)
        {
            var grown = AppendCredit(movie, musicCredit);
            ShiftChunkOffsets(grown, moov.HeaderLength, grown.Length, moov.Start + moov.Size, grown.Length - movie.Length);
            movie = grown;
        }
        await using var output = new FileStream(destination, FileMode.CreateNew, FileAccess.Write, FileShare.None, 65_536, true);
        foreach (var box in boxes)
        {
            token.ThrowIfCancellationRequested();
            if (box.Type == "moov") await output.WriteAsync(movie, token).ConfigureAwait(false);
            else if (box.Type == "ftyp")
                await output.WriteAsync(Brand(await ReadAsync(input, box.Start, (int)box.Size, token).ConfigureAwait(false), format), token).ConfigureAwait(false);
            else
            {
                input.Position = box.Start;
                var buffer = new byte[65_536];
                for (var left = box.Size; left > 0;)
                {
                    var read = await input.ReadAsync(buffer.AsMemory(0, (int)Math.Min(buffer.Length, left)), token).ConfigureAwait(false);
                    if (read == 0) throw new EndOfStreamException("The encoded video ended early.");
                    await output.WriteAsync(buffer.AsMemory(0, read), token).ConfigureAwait(false);
                    left -= read;
                }
            }
        }
        await output.FlushAsync(token).ConfigureAwait(false);
        output.Flush(true);
    }

    private readonly record struct Box(string Type, long Start, long Size, int HeaderLength);

    private static async Task<List<Box>> ReadTopLevelAsync(FileStream input, CancellationToken token)
    {
        var boxes = new List<Box>();
        var header = new byte[16];
        for (long position = 0; position < input.Length;)
        {
            if (input.Length - position < 8) throw new InvalidDataException("The encoded video has a truncated box.");
            input.Position = position;
            await input.ReadExactlyAsync(header.AsMemory(0, 8), token).ConfigureAwait(false);
            long size = BinaryPrimitives.ReadUInt32BigEndian(header);
            var headerLength = 8;
            if (size == 1)
            {
                await input.ReadExactlyAsync(header.AsMemory(8, 8), token).ConfigureAwait(false);
                size = (long)BinaryPrimitives.ReadUInt64BigEndian(header.AsSpan(8));
                headerLength = 16;
            }
            else if (size == 0) size = input.Length - position;
            if (size < headerLength || size > input.Length - position)
                throw new InvalidDataException("The encoded video has an invalid box size.");
            boxes.Add(new Box(Encoding.ASCII.GetString(header, 4, 4), position, size, headerLength));
            position += size;
        }
        return boxes;
    }

    private static async Task<byte[]> ReadAsync(FileStream input, long start, int length, CancellationToken token)
    {
        var bytes = new byte[length];
        input.Position = start;
        await input.ReadExactlyAsync(bytes, token).ConfigureAwait(false);
        return bytes;
    }

    /// <summary>Same-size ftyp: MOV becomes "qt  ", M4V "M4V " with MP4 fallbacks; MP4 keeps its own.</summary>
    private static byte[] Brand(byte[] ftyp, RecordingVideoExportFormat format)
    {
        string[] brands = format switch
        {
            RecordingVideoExportFormat.Mov => ["qt  "],
            RecordingVideoExportFormat.M4v => ["M4V ", "mp42", "isom"],
            _ => [],
        };
        if (brands.Length == 0 || ftyp.Length < 16) return ftyp;
        Encoding.ASCII.GetBytes(brands[0], ftyp.AsSpan(8));
        for (int offset = 16, index = 0; offset + 4 <= ftyp.Length; offset += 4, index++)
            Encoding.ASCII.GetBytes(brands[index % brands.Length], ftyp.AsSpan(offset));
        return ftyp;
    }

    private static byte[] AppendCredit(byte[] movie, string credit)
    {
        var text = Encoding.UTF8.GetBytes(credit);
        if (text.Length > ushort.MaxValue) text = text[..ushort.MaxValue];
        var comment = new byte[12 + text.Length];
        BinaryPrimitives.WriteUInt32BigEndian(comment, (uint)comment.Length);
        comment[4] = 0xA9; Encoding.ASCII.GetBytes("cmt", comment.AsSpan(5));
        BinaryPrimitives.WriteUInt16BigEndian(comment.AsSpan(8), (ushort)text.Length);
        BinaryPrimitives.WriteUInt16BigEndian(comment.AsSpan(10), 0x55C4); // language "und"
        text.CopyTo(comment, 12);
        var headerLength = BinaryPrimitives.ReadUInt32BigEndian(movie) == 1 ? 16 : 8;
        // An existing udta grows by the comment; otherwise a new udta is appended to moov.
        var udta = Children(movie, headerLength, movie.Length).FirstOrDefault(child => child.Type == "udta");
        byte[] insert;
        int at;
        if (udta.Type is null)
        {
            insert = new byte[8 + comment.Length];
            BinaryPrimitives.WriteUInt32BigEndian(insert, (uint)insert.Length);
            Encoding.ASCII.GetBytes("udta", insert.AsSpan(4));
            comment.CopyTo(insert, 8);
            at = movie.Length;
        }
        else
        {
            insert = comment;
            at = (int)(udta.Start + udta.Size);
            BinaryPrimitives.WriteUInt32BigEndian(movie.AsSpan((int)udta.Start), checked((uint)(udta.Size + insert.Length)));
        }
        var grown = new byte[movie.Length + insert.Length];
        movie.AsSpan(0, at).CopyTo(grown);
        insert.CopyTo(grown, at);
        movie.AsSpan(at).CopyTo(grown.AsSpan(at + insert.Length));
        if (headerLength == 16) BinaryPrimitives.WriteUInt64BigEndian(grown.AsSpan(8), (ulong)grown.Length);
        else BinaryPrimitives.WriteUInt32BigEndian(grown, checked((uint)grown.Length));
        return grown;
    }

    private static IEnumerable<Box> Children(byte[] bytes, long start, long end)
    {
        for (var position = start; position + 8 <= end;)
        {
            long size = BinaryPrimitives.ReadUInt32BigEndian(bytes.AsSpan((int)position));
            var headerLength = 8;
            if (size == 1) { size = (long)BinaryPrimitives.ReadUInt64BigEndian(bytes.AsSpan((int)position + 8)); headerLength = 16; }
            if (size < headerLength || position + size > end) throw new InvalidDataException("The encoded video index is damaged.");
            yield return new Box(Encoding.Latin1.GetString(bytes, (int)position + 4, 4), position, size, headerLength);
            position += size;
        }
    }

    /// <summary>Adds delta to every stco/co64 entry that points at or past the old end of moov.</summary>
    private static void ShiftChunkOffsets(byte[] bytes, long start, long end, long movieEnd, long delta)
    {
        foreach (var box in Children(bytes, start, end))
        {
            var payload = (int)(box.Start + box.HeaderLength);
            if (box.Type is "trak" or "mdia" or "minf" or "stbl")
                ShiftChunkOffsets(bytes, payload, box.Start + box.Size, movieEnd, delta);
            else if (box.Type is "stco" or "co64")
            {
                var wide = box.Type == "co64";
                var count = BinaryPrimitives.ReadUInt32BigEndian(bytes.AsSpan(payload + 4));
                for (long index = 0, entry = payload + 8; index < count; index++, entry += wide ? 8 : 4)
                {
                    if (entry + (wide ? 8 : 4) > box.Start + box.Size) throw new InvalidDataException("The encoded video index is damaged.");
                    var span = bytes.AsSpan((int)entry);
                    if (wide)
                    {
                        var value = BinaryPrimitives.ReadUInt64BigEndian(span);
                        if ((long)value >= movieEnd) BinaryPrimitives.WriteUInt64BigEndian(span, (ulong)((long)value + delta));
                    }
                    else
                    {
                        var value = BinaryPrimitives.ReadUInt32BigEndian(span);
                        if (value >= movieEnd) BinaryPrimitives.WriteUInt32BigEndian(span, checked((uint)(value + delta)));
                    }
                }
            }
        }
    }
}
