using System.Buffers.Binary;
using System.IO.Hashing;
using ValteVik.Contracts;

namespace ValteVik.Tests.Contracts;

public class BrandLogoPngTests
{
    // A real 1×1 RGBA PNG.
    private static byte[] OnePixel() => Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

    private static byte[] WithSize(uint width, uint height)
    {
        var png = OnePixel();
        // Width and height are big-endian at offsets 16 and 20, inside the IHDR chunk that follows
        // the 8-byte signature, chunk length and chunk type.
        BinaryPrimitives.WriteUInt32BigEndian(png.AsSpan(16), width);
        BinaryPrimitives.WriteUInt32BigEndian(png.AsSpan(20), height);
        // The chunk CRC covers the type and the 13 data bytes, 17 bytes from offset 12, and is
        // stored right after them at 29. Without it the new size would read as a corrupted header.
        BinaryPrimitives.WriteUInt32BigEndian(png.AsSpan(29), Crc32.HashToUInt32(png.AsSpan(12, 17)));
        return png;
    }

    [Fact]
    public void ReadsTheHeaderOfARealPng()
    {
        Assert.True(BrandLogoPng.HasPngSignature(OnePixel()));
        Assert.True(BrandLogoPng.TryReadDimensions(OnePixel(), out var width, out var height));
        Assert.Equal((1u, 1u), (width, height));
        Assert.True(BrandLogoPng.TryReadDimensions(WithSize(8192, 4096), out width, out height));
        Assert.Equal((8192u, 4096u), (width, height));
    }

    [Fact]
    public void RejectsBrokenHeadersAndOversizedImages()
    {
        var corrupted = OnePixel();
        // The width changes but the CRC does not, so the checksum must fail.
        corrupted[17] ^= 1;
        var jpeg = OnePixel();
        jpeg[0] = 0xFF;
        Assert.False(BrandLogoPng.TryReadDimensions(corrupted, out _, out _));
        // 32 bytes end one byte short of the header CRC.
        Assert.False(BrandLogoPng.TryReadDimensions(OnePixel().AsSpan(0, 32), out _, out _));
        Assert.False(BrandLogoPng.TryReadDimensions(WithSize(0, 1), out _, out _));
        Assert.False(BrandLogoPng.HasPngSignature(jpeg));
        Assert.True(BrandLogoPng.HasSupportedDecodeSize(WithSize(8192, 4096)));
        // One row more than 8192×4096 is already refused.
        Assert.False(BrandLogoPng.HasSupportedDecodeSize(WithSize(8192, 4097)));
    }
}
