using System.IO;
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
    }
}
