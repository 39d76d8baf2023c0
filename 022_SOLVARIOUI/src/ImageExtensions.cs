using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;
using ImageProcessor.Imaging.Formats;

namespace SOLVARIO.UI
{
    /// <summary>
    /// Bitmap bytes (PNG) and the encoders that go with a System.Drawing image format.
    /// </summary>
    public static class ImageExtensions
    {
        public static byte[] ToBytes(this BitmapSource source)
        {
            // Null gives null. The bytes are always PNG.
            if (source == null) return null;
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        public static BitmapSource ToBitmapSource(this byte[] bytes)
        {
            // Null or empty bytes give null instead of a failed load.
            if (bytes == null || bytes.Length == 0) return null;
            var image = new BitmapImage();
            image.BeginInit();
            // OnLoad reads the whole stream in EndInit. Freeze makes the image usable from other
            // threads.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = new MemoryStream(bytes);
            image.EndInit();
            image.Freeze();
            return image;
        }

        /// <summary>
        /// Any format not listed, such as Png or Icon, gets a PNG encoder.
        /// </summary>
        public static BitmapEncoder ToBitmapEncoder(this ImageFormat format)
        {
            if (Equals(format, ImageFormat.Jpeg)) return new JpegBitmapEncoder();
            if (Equals(format, ImageFormat.Bmp)) return new BmpBitmapEncoder();
            if (Equals(format, ImageFormat.Gif)) return new GifBitmapEncoder();
            if (Equals(format, ImageFormat.Tiff)) return new TiffBitmapEncoder();
            return new PngBitmapEncoder();
        }

        /// <summary>
        /// Formats not listed fall back to PNG, as in ToBitmapEncoder.
        /// </summary>
        public static ISupportedImageFormat ToIPFormat(this ImageFormat format)
        {
            if (Equals(format, ImageFormat.Jpeg)) return new JpegFormat();
            if (Equals(format, ImageFormat.Bmp)) return new BitmapFormat();
            if (Equals(format, ImageFormat.Gif)) return new GifFormat();
            if (Equals(format, ImageFormat.Tiff)) return new TiffFormat();
            return new PngFormat();
        }
    }
}
