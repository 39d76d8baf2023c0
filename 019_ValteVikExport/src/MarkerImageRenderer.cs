/*
 * Loads a screenshot file, cuts out the requested crop, draws a ring-and-dot marker at the marker
 * position and returns the result as PNG bytes. Crop and marker values are fractions of the full
 * image, which are converted to pixels here. A missing file, or one of the caught exception types
 * during decoding or drawing, gives null instead of throwing. The settings supply only the marker
 * scale.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValteVik.Core.Models;
using ValteVik.Core.Services;

namespace ValteVik.Export;

/// <summary>Renders a saved screenshot with its marker without depending on WPF controls.</summary>
public sealed class MarkerImageRenderer : IMarkerImageRenderer
{
    private readonly MarkerRenderSettings _settings;

    public MarkerImageRenderer(MarkerRenderSettings markerSettings)
    {
        _settings = markerSettings;
    }

    /// <inheritdoc />
    public byte[]? RenderPng(MarkerImageRenderRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.SourcePath) || !File.Exists(request.SourcePath))
        {
            return null;
        }

        try
        {
            // FileShare.ReadWrite lets the file be opened even while another process holds it open
            // for writing.
            using var stream = new FileStream(request.SourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // OnLoad decodes the whole image during Create, so the frame stays usable after the
            // stream is disposed.
            var frame = BitmapFrame.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            var crop = request.Crop.Normalize();
            // Fractions become pixels and are clamped inside the image: for a 1920-wide frame,
            // crop X 0.25 and Width 0.5 give pixelX 480 and pixelWidth 960, and the width is
            // always at least 1.
            var pixelX = Math.Clamp((int)Math.Round(crop.X * frame.PixelWidth), 0, frame.PixelWidth - 1);
            var pixelY = Math.Clamp((int)Math.Round(crop.Y * frame.PixelHeight), 0, frame.PixelHeight - 1);
            var pixelWidth = Math.Clamp((int)Math.Round(crop.Width * frame.PixelWidth), 1, frame.PixelWidth - pixelX);
            var pixelHeight = Math.Clamp((int)Math.Round(crop.Height * frame.PixelHeight), 1, frame.PixelHeight - pixelY);

            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                // Scaling by 96/DPI, together with a target bitmap at the source DPI, makes one
                // drawing unit equal one source pixel.
                context.PushTransform(new ScaleTransform(96.0 / frame.DpiX, 96.0 / frame.DpiY));
                // The negative offset moves the crop's corner to the origin, and the crop-sized
                // target bitmap cuts off everything outside it.
                context.DrawImage(frame, new Rect(-pixelX, -pixelY, frame.PixelWidth, frame.PixelHeight));
                DrawMarker(context, frame, request, pixelX, pixelY, pixelWidth, pixelHeight);
            }

            var target = new RenderTargetBitmap(pixelWidth, pixelHeight, frame.DpiX, frame.DpiY, PixelFormats.Pbgra32);
            target.Render(visual);
            var image = target;
            using MemoryStream output = new MemoryStream();
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            encoder.Save(output);
            return output.ToArray();
        }
        catch (Exception exception) when (exception is IOException or NotSupportedException or InvalidOperationException or ArgumentException)
        {
            Trace.TraceError("Marker image could not be rendered: {0}", exception);
            return null;
        }
    }

    private void DrawMarker(
        DrawingContext context,
        BitmapSource source,
        MarkerImageRenderRequest request,
        int cropX,
        int cropY,
        int cropWidth,
        int cropHeight)
    {
        // A hidden marker, or one whose fractions lie outside 0 to 1, is not drawn.
        if (!request.MarkerVisible ||
            request.MarkerX is < 0 or > 1 ||
            request.MarkerY is < 0 or > 1)
        {
            return;
        }

        // Converts the marker to pixels relative to the crop corner, so a marker outside the crop
        // is skipped below.
        var center = new Point(request.MarkerX * source.PixelWidth - cropX, request.MarkerY * source.PixelHeight - cropY);
        if (center.X < 0 || center.Y < 0 || center.X > cropWidth || center.Y > cropHeight)
        {
            return;
        }

        // Marker size grows with image width above 1280 pixels: 2560 wide gives factor 2, and
        // anything narrower stays at 1.
        var dpiScale = Math.Max(1, source.PixelWidth / 1280.0);
        var totalScale = _settings.Scale * dpiScale;
        var accent = new SolidColorBrush(Color.FromRgb(109, 142, 255));
        // Ring radius 12, pen width 2.2 and dot radius 3.5 are all multiplied by the combined
        // scale.
        context.DrawEllipse(null, new Pen(accent, 2.2 * totalScale), center, 12 * totalScale, 12 * totalScale);
        context.DrawEllipse(accent, null, center, 3.5 * totalScale, 3.5 * totalScale);
    }
}
