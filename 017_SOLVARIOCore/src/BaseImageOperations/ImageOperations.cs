using System.Windows.Media.Imaging;

namespace SOLVARIO.Core.BaseImageOperations
{
    /// <summary>One Bgra32 pixel.</summary>
    public struct PixelData
    {
        public byte Blue;
        public byte Green;
        public byte Red;
        public byte Alpha;
    }

    /// <summary>An image step; it may replace the image and returns whether it succeeded.</summary>
    public interface IBitmapSourceOperation
    {
        bool Process(ref BitmapSource image);
    }

    public enum ImageSaveFormat
    {
        Png,
        Jpg,
        Bmp,
        Gif
    }
}
