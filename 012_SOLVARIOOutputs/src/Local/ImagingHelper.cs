using System;
using System.IO;
using System.Windows.Media;
using ImageFormat = System.Drawing.Imaging.ImageFormat;
using System.Windows;
using System.Windows.Media.Imaging;

namespace SOLVARIO.Outputs.Local
{
    /// <summary>
    /// Image file helpers for exporters.
    /// </summary>
    public static class ImagingHelper
    {
        /// <summary>
        /// Pixel size of an image file, read from its header without decoding the pixels.
        /// </summary>
        public static Size GetImageSize(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                var frame = BitmapFrame.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                return new Size(frame.PixelWidth, frame.PixelHeight);
            }
        }

        /// <summary>Loads the imaging codecs once, so the first capture or export does not pay for it.</summary>
        public static void Init()
        {
            var pixel = BitmapSource.Create(1, 1, 96, 96, PixelFormats.Bgra32, null, new byte[4], 4);
            using (var stream = new MemoryStream()) Save(stream, pixel, ImageFormat.Png);
        }

        /// <summary>Loads an image file fully into memory (the file is not kept open).</summary>
        public static BitmapSource LoadImage(string path)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.UriSource = new Uri(Path.GetFullPath(path));
            image.EndInit();
            image.Freeze();
            return image;
        }

        public static void Save(string path, ImageSource image, ImageFormat format)
        {
            using (var stream = File.Create(path)) Save(stream, image, format);
        }

        /// <summary>Re-encodes an image file in the given format.</summary>
        public static void Copy(string source, string target, ImageFormat format)
        {
            Save(target, LoadImage(source), format);
        }

        private static void Save(Stream stream, ImageSource image, ImageFormat format)
        {
            BitmapEncoder encoder = format.Equals(ImageFormat.Jpeg) ? new JpegBitmapEncoder()
                : format.Equals(ImageFormat.Bmp) ? new BmpBitmapEncoder()
                : format.Equals(ImageFormat.Gif) ? (BitmapEncoder)new GifBitmapEncoder() : new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create((BitmapSource)image));
            encoder.Save(stream);
        }
    }
}
