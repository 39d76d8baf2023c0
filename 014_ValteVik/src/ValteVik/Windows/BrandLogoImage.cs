/*
 * Turns a picked image file into PNG bytes and decodes a stored base64 PNG logo into an owned
 * SkiaSharp bitmap for preview. ReadPngAsync passes a 1024 side limit and a 5 MiB byte limit to
 * the LocalImageFile helpers. Decode returns an instance that must be disposed to free its bitmap,
 * and DecodePixels exposes that bitmap's bytes.
 */
using Windows.Graphics.Imaging;

namespace ValteVik.Windows;

internal sealed class BrandLogoImage : IDisposable
{
    const uint MaximumLogoSide = 1024;

    public static async Task<byte[]> ReadPngAsync(
        global::Windows.Storage.StorageFile source,
        CancellationToken cancellationToken)
    {
        // using disposes the intermediate bitmap once the PNG bytes have been produced.
        using var bitmap = await LocalImageFile.ReadBitmapAsync(
            source,
            MaximumLogoSide,
            BitmapAlphaMode.Straight,
            cancellationToken).ConfigureAwait(false);
        // 5 * 1024 * 1024 is 5,242,880 bytes, the size limit handed to the encoder helper.
        return await LocalImageFile.EncodeAsync(
            bitmap,
            BitmapEncoder.PngEncoderId,
            5 * 1024 * 1024,
            cancellationToken).ConfigureAwait(false);
    }

    /// <summary>96 DPI: the preview shows one bitmap pixel per logical pixel.</summary>
    public const double LogicalSize = 96;
    readonly SkiaSharp.SKBitmap _bitmap;
    BrandLogoImage(SkiaSharp.SKBitmap bitmap) => _bitmap = bitmap;
    public SkiaSharp.SKSizeI BitmapSize => new(_bitmap.Width, _bitmap.Height);

    /// <summary>Decodes a stored base64 PNG logo; unreadable or oversized data throws InvalidDataException.</summary>
    public static BrandLogoImage Decode(string encoded)
    {
        var png = Convert.FromBase64String(encoded);
        // The size check runs on the raw bytes before Skia decodes them, so unsupported sizes
        // never reach the decoder.
        if (!ValteVik.Contracts.BrandLogoPng.HasSupportedDecodeSize(png)) throw new InvalidDataException("The brand logo size is unsupported.");
        using var decoded = SkiaSharp.SKBitmap.Decode(png) ?? throw new InvalidDataException("The brand logo is not a readable PNG.");
        // Copying into a fixed Bgra8888 unpremultiplied bitmap normalizes whatever layout Skia
        // decoded, matching the straight-alpha rows DecodePixels promises.
        var bitmap = new SkiaSharp.SKBitmap(new SkiaSharp.SKImageInfo(decoded.Width, decoded.Height, SkiaSharp.SKColorType.Bgra8888, SkiaSharp.SKAlphaType.Unpremul));
        // On a failed copy the new bitmap is disposed before throwing, since no instance will own
        // it.
        if (!decoded.CopyTo(bitmap, SkiaSharp.SKColorType.Bgra8888)) { bitmap.Dispose(); throw new InvalidDataException("The brand logo is not a readable PNG."); }
        return new BrandLogoImage(bitmap);
    }

    /// <summary>Straight-alpha BGRA8 rows, as BitmapEncoder.SetPixelData takes them.</summary>
    public byte[] DecodePixels() => _bitmap.Bytes;

    public void Dispose() => _bitmap.Dispose();
}
