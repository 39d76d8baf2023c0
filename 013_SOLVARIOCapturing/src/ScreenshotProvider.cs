using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media.Imaging;

namespace SOLVARIO.Capturing
{
    /// <summary>Captures screen areas with GDI+ (CopyFromScreen) into frozen PNG screenshots.</summary>
    public class ScreenshotProvider : IScreenshotProvider
    {
        public Screenshot CaptureFullscreen(ScreenshotConfig config)
        {
            return Capture(CaptureHelpers.GetScreenBounds(), config);
        }

        public Screenshot CaptureActiveMonitor(ScreenshotConfig config)
        {
            // Uses the monitor under the mouse cursor, which need not be the one with the focused
            // window.
            return Capture(System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Cursor.Position).Bounds.ToWpf(), config);
        }

        public Screenshot CaptureActiveWindow(ScreenshotConfig config)
        {
            return CaptureWindow(NativeMethods.GetForegroundWindow(), config);
        }

        public Screenshot CaptureWindow(IntPtr windowHandle, ScreenshotConfig config)
        {
            // A window without a usable rectangle yields null rather than an empty image.
            var rect = OSWindowManager.GetRect(windowHandle);
            if (rect.IsEmpty) return null;
            // EdgeOffset is applied on every side. For example, 5 adds 10 to both the width and
            // the height, and a negative value shrinks the rect.
            if (config != null && config.EdgeOffset != 0) rect.Inflate(config.EdgeOffset, config.EdgeOffset);
            return Capture(rect, config);
        }

        public Screenshot CaptureRegion(Rect rect, ScreenshotConfig config)
        {
            return Capture(rect, config);
        }

        public Screenshot CaptureRegion(BitmapSource source, Rect rect, ScreenshotConfig config)
        {
            // The rect is in the source's pixel space. Any part outside the bitmap is cut off, and
            // no overlap leaves it empty.
            rect.Intersect(new Rect(0, 0, source.PixelWidth, source.PixelHeight));
            if (rect.IsEmpty || rect.Width < 1 || rect.Height < 1) return null;
            var cropped = new CroppedBitmap(source, new Int32Rect((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height));
            // Freezing makes the image usable from threads other than the one that made it.
            cropped.Freeze();
            return new Screenshot(rect, cropped, ImageFormat.Png);
        }

        private static Screenshot Capture(Rect rect, ScreenshotConfig config)
        {
            // Parts beyond the virtual screen are cut only when RemoveOutsideScreenArea is set.
            if (config != null && config.RemoveOutsideScreenArea) rect.Intersect(CaptureHelpers.GetScreenBounds());
            var area = rect.ToWinForms();
            // This also catches a rect emptied by the intersection, which ToWinForms turns into
            // Rectangle.Empty.
            if (area.Width < 1 || area.Height < 1) return null;
            using (var bitmap = new Bitmap(area.Width, area.Height, PixelFormat.Format32bppArgb))
            {
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.CopyFromScreen(area.Location, System.Drawing.Point.Empty, area.Size, CopyPixelOperation.SourceCopy);
                    if (config != null && config.CaptureCursor)
                    {
                        var cursor = CursorInfo.GetCursorInfo(rect);
                        if (cursor != null)
                            using (var icon = ToBitmap((BitmapSource)cursor.ImageSource))
                                g.DrawImage(icon, (float)cursor.Position.X, (float)cursor.Position.Y);
                    }
                }
                var image = bitmap.ToImageSource();
                image.Freeze();
                // The screenshot keeps the rect after clipping, not the one that was asked for.
                return new Screenshot(rect, image, ImageFormat.Png);
            }
        }

        private static Bitmap ToBitmap(BitmapSource source)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(source));
                encoder.Save(stream);
                // A Bitmap built from a stream needs that stream for its whole life. Copying it
                // lets both the stream and the first bitmap be disposed.
                using (var bitmap = new Bitmap(stream)) return new Bitmap(bitmap);
            }
        }
    }
}
