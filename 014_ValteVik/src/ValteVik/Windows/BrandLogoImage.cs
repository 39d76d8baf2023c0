using Windows.Graphics.Imaging;

namespace ValteVik.Windows;

internal static class BrandLogoImage
{
    const uint MaximumLogoSide = 1024;

    public static async Task<byte[]> ReadPngAsync(
        global::Windows.Storage.StorageFile source,
        CancellationToken cancellationToken)
    {
        // Caps the longest side at 1024 pixels and keeps straight alpha so transparent logo edges
        // stay unpremultiplied in the PNG.
        using var bitmap = await LocalImageFile.ReadBitmapAsync(
            source,
            MaximumLogoSide,
            BitmapAlphaMode.Straight,
            cancellationToken).ConfigureAwait(false);
        return await LocalImageFile.EncodeAsync(
            bitmap,
            BitmapEncoder.PngEncoderId,
            5 * 1024 * 1024,
            cancellationToken).ConfigureAwait(false);
    }
}
