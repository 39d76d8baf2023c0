namespace ValteVik.Contracts;

/// <summary>Reads the PNG header (signature and IHDR chunk, 33 bytes) without decoding the image.</summary>
public static class BrandLogoPng
{
    /// <summary>8192 × 4096 pixels, the largest image the app decodes.</summary>
    public const ulong MaximumDecodedPixels = 8_192UL * 4_096UL;

    private static ReadOnlySpan<byte> Signature => [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A];

    public static bool HasPngSignature(ReadOnlySpan<byte> data) => data.StartsWith(Signature);

    /// <summary>
    /// True when the data starts with a PNG signature and a well-formed IHDR chunk (length 13, matching CRC)
    /// whose width and height lie in 1..2^31-1.
    /// </summary>
    public static bool TryReadDimensions(ReadOnlySpan<byte> data, out uint width, out uint height)
    {
        width = height = 0;
        if (data.Length < 33 || !HasPngSignature(data) || ReadUInt32(data[8..]) != 13 || !data[12..16].SequenceEqual("IHDR"u8)
            || Crc32(data[12..29]) != ReadUInt32(data[29..]))
            return false;
        uint w = ReadUInt32(data[16..]), h = ReadUInt32(data[20..]);
        if (w is 0 or > int.MaxValue || h is 0 or > int.MaxValue) return false;
        (width, height) = (w, h);
        return true;
    }

    public static bool HasSupportedDecodeSize(ReadOnlySpan<byte> data) =>
        TryReadDimensions(data, out var width, out var height) && (ulong)width * height <= MaximumDecodedPixels;

    private static uint ReadUInt32(ReadOnlySpan<byte> data) => System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(data);

    private static uint Crc32(ReadOnlySpan<byte> data)
    {
        uint crc = 0xFFFFFFFF;
        foreach (var value in data)
        {
            crc ^= value;
            for (var bit = 0; bit < 8; bit++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
        }
        return ~crc;
    }
}
