// Stand-in for the outside ImageProcessor library: the members SOLVARIO.UI calls (load a stream,
// set format and JPEG quality, resize, save), done with System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ImageProcessor.Imaging.Formats;

namespace ImageProcessor
{
    public class ImageFactory : IDisposable
    {
        private Image _image;
        private ISupportedImageFormat _format = new PngFormat();
        private int _quality = 90;

        /// <summary>
        /// This stub ignores preserveExifData, which the library honours.
        /// </summary>
        public ImageFactory(bool preserveExifData = false)
        {
        }

        public ImageFactory Load(Stream stream)
        {
            stream.Position = 0;
            using (var loaded = Image.FromStream(stream))
                _image = new Bitmap(loaded);
            return this;
        }

        public ImageFactory Format(ISupportedImageFormat format)
        {
            _format = format;
            return this;
        }

        public ImageFactory Quality(int percentage)
        {
            _quality = Math.Max(0, Math.Min(100, percentage));
            return this;
        }

        public ImageFactory Resize(Size size)
        {
            // A zero width or height leaves the image unchanged here; the library keeps the aspect
            // ratio by scaling the other side.
            if (size.Width <= 0 || size.Height <= 0 || size == _image.Size)
                return this;
            var resized = new Bitmap(size.Width, size.Height);
            using (var g = Graphics.FromImage(resized))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(_image, new Rectangle(Point.Empty, size));
            }
            _image.Dispose();
            _image = resized;
            return this;
        }

        public ImageFactory Save(Stream stream)
        {
            if (Equals(_format.ImageFormat, ImageFormat.Jpeg))
            {
                var codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                var parameters = new EncoderParameters(1);
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)_quality);
                _image.Save(stream, codec, parameters);
            }
            else
            {
                _image.Save(stream, _format.ImageFormat);
            }
            return this;
        }

        public void Dispose()
        {
            if (_image != null)
                _image.Dispose();
            _image = null;
        }
    }
}

namespace ImageProcessor.Imaging.Formats
{
    public interface ISupportedImageFormat
    {
        ImageFormat ImageFormat { get; }
    }

    public class JpegFormat : ISupportedImageFormat { public ImageFormat ImageFormat { get { return ImageFormat.Jpeg; } } }
    public class PngFormat : ISupportedImageFormat { public ImageFormat ImageFormat { get { return ImageFormat.Png; } } }
    public class BitmapFormat : ISupportedImageFormat { public ImageFormat ImageFormat { get { return ImageFormat.Bmp; } } }
    public class GifFormat : ISupportedImageFormat { public ImageFormat ImageFormat { get { return ImageFormat.Gif; } } }
    public class TiffFormat : ISupportedImageFormat { public ImageFormat ImageFormat { get { return ImageFormat.Tiff; } } }
}
