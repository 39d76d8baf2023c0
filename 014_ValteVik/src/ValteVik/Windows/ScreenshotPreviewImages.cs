/*
 * Renders screenshot previews off the UI thread, decodes the resulting PNG bytes into a
 * BitmapImage and assigns it to an Image only while that control still shows the same DataContext
 * it had when the request began. The three public loaders differ in which renderer they call and
 * which guards they add, and all funnel into LoadPreviewAsync. Live thumbnails and cards share a
 * two-slot semaphore, so at most two of those renders run at once. Render or decode failures of
 * the caught kinds clear the image instead of propagating.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace ValteVik.Windows;

// Decodes a finished screenshot's PNG bytes straight into memory for an
// <Image> control.
internal static class ScreenshotPreviewImages
{
    /// <summary>
    /// Only LoadLiveThumbnailAsync and LoadCardAsync take a slot; LoadThumbnailAsync renders
    /// without waiting.
    /// </summary>
    private static readonly SemaphoreSlim CardRenderSlots = new(2);

    public static Task LoadThumbnailAsync(
        Image image,
        string path,
        CaptureStep step,
        ScreenshotReplyStyle? style = null,
        string projectDirectory = "")
    {
        // A null style falls back to ScreenshotReplyStyle.Default. No loaded check or isCurrent is
        // passed, so the result is published whenever the DataContext is unchanged.
        return LoadPreviewAsync(image, async () =>
            (await ScreenshotPngExporter.RenderStyledAsync(
                path, step, style ?? ScreenshotReplyStyle.Default, projectDirectory, false, default, 480)
                .ConfigureAwait(false)).Bytes);
    }

    public static async Task LoadLiveThumbnailAsync(
        Image image,
        string path,
        CaptureStep step,
        CancellationToken token)
    {
        // Captured before queuing for a slot, so a card that was rebound while it waited is caught
        // by the check below.
        object? owner = image.DataContext;
        // This sits outside the try, so a cancellation thrown while waiting never reaches Release
        // for a slot that was not taken.
        await CardRenderSlots.WaitAsync(token);
        try
        {
            if (token.IsCancellationRequested || !image.IsLoaded || !ReferenceEquals(image.DataContext, owner))
            {
                return;
            }

            // The isCurrent callback repeats the cancellation and owner checks, both before
            // rendering and again before publishing.
            await LoadPreviewAsync(image, async () =>
                (await ScreenshotPngExporter.RenderAsync(path, step, false, token, 720).ConfigureAwait(false)).Bytes,
                true,
                () => !token.IsCancellationRequested && ReferenceEquals(image.DataContext, owner));
        }
        finally
        {
            CardRenderSlots.Release();
        }
    }

    public static async Task LoadCardAsync(
        Image image,
        ScreenshotReplyPreviewSource source,
        double width,
        double height)
    {
        // There is no token here, so this waits for a slot however long it takes.
        await CardRenderSlots.WaitAsync();
        try
        {
            if (!image.IsLoaded || source.Path is null)
            {
                return;
            }

            // This converts the size from view units to physical pixels, rounding up: 300.2 x 200
            // at scale 1.5 gives 451 x 300. Max keeps zero or negative sizes at 1 pixel.
            double scale = image.XamlRoot?.RasterizationScale ?? 1;
            int pixelWidth = Math.Max(1, (int)Math.Ceiling(width * scale));
            int pixelHeight = Math.Max(1, (int)Math.Ceiling(height * scale));
            await LoadPreviewAsync(
                image,
                () => source.RenderAsync(pixelWidth, pixelHeight),
                true,
                () => source.IsCurrent);
        }
        finally
        {
            CardRenderSlots.Release();
        }
    }

    private static async Task LoadPreviewAsync(
        Image image,
        Func<Task<byte[]>> render,
        bool requireLoaded = false,
        Func<bool>? isCurrent = null)
    {
        // The owner is captured before the first await and compared after each await, because the
        // control may be rebound meanwhile.
        object? owner = image.DataContext;
        try
        {
            // A request that is already stale clears the image and skips the render entirely.
            if (isCurrent?.Invoke() == false)
            {
                image.Source = null;
                return;
            }
            // Task.Run keeps the render off the calling thread, and the continuation resumes on
            // the captured context.
            byte[] bytes = await Task.Run(render);
            // Renders run for seconds; a card can unload meanwhile and
            // would be left holding the finished image forever.
            if (requireLoaded && !image.IsLoaded)
            {
                return;
            }
            // Rebinding recycles the card, so publishing an old render would
            // show the prior ownership snapshot's image.
            var result = await DecodeAsync(bytes, true);
            if ((!requireLoaded || image.IsLoaded) && ReferenceEquals(image.DataContext, owner))
            {
                // isCurrent is asked again because it can change during the render and decode. A
                // stale result clears the image instead.
                image.Source = isCurrent?.Invoke() == false ? null : result;
            }
        }
        catch (Exception exception) when (exception is IOException or InvalidDataException
            or UnauthorizedAccessException or ExternalException)
        {
            if ((!requireLoaded || image.IsLoaded) && ReferenceEquals(image.DataContext, owner))
            {
                image.Source = null;
            }
        }
    }

    // Decodes already-encoded PNG bytes into a displayable image.
    // BitmapImage.SetSourceAsync must be called on the UI thread, so the
    // awaits simply resume there; preserveRasterSize pins the decode width
    // to the PNG's own width.
    public static async Task<BitmapImage> DecodeAsync(
        byte[] bytes,
        bool preserveRasterSize = false)
    {
        using var stream = await OpenPngStreamAsync(bytes);
        var image = new BitmapImage();
        if (preserveRasterSize && BrandLogoPng.TryReadDimensions(bytes, out uint width, out _))
        {
            // checked throws OverflowException for widths above int.MaxValue. If the dimensions
            // cannot be read, the default decode size is used.
            image.DecodePixelWidth = checked((int)width);
        }
        await image.SetSourceAsync(stream);
        return image;
    }

    // Copies the bytes into an in-memory stream so the caller can
    // hand it to whatever consumes it.
    public static async Task<InMemoryRandomAccessStream> OpenPngStreamAsync(byte[] bytes)
    {
        var stream = new InMemoryRandomAccessStream();
        try
        {
            var writer = new DataWriter(stream);
            try
            {
                writer.WriteBytes(bytes);
                await writer.StoreAsync();
                // Detaching first keeps the writer's Dispose from closing the stream that is
                // returned.
                writer.DetachStream();
                // This rewinds the stream so the consumer reads from the first byte.
                stream.Seek(0);
                return stream;
            }
            finally
            {
                writer.Dispose();
            }
        }
        catch
        {
            // The stream is disposed only on failure. On success, ownership passes to the caller.
            stream.Dispose();
            throw;
        }
    }
}
