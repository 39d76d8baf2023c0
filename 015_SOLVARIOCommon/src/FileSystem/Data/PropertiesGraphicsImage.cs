/*
 * An annotation shape that carries a bitmap as Base64 PNG text, with helpers that convert between
 * that text and a WPF BitmapSource.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace SOLVARIO.Common.FileSystem.Data
{
    public class PropertiesGraphicsImage : PropertiesGraphicsRectangleBase
    {
        public string ImageString { get; set; }

        public static string BitmapSourceToString(BitmapSource image)
        {   
            // The bitmap is encoded as a single PNG frame and then turned into Base64 text.
            var inStream = new MemoryStream();
            var cacheEncoder = new PngBitmapEncoder();
            cacheEncoder.Frames.Add(BitmapFrame.Create(image));
            cacheEncoder.Save(inStream);
            
            return Convert.ToBase64String(inStream.GetBuffer());            
        }

        public static BitmapSource StringToBitmapSource(string image)
        {
            var i = new BitmapImage();
            var stream = new MemoryStream(Convert.FromBase64String(image));
            i.BeginInit();
            // OnLoad decodes the whole image during EndInit, so the result no longer reads from
            // the stream.
            i.CacheOption = BitmapCacheOption.OnLoad;
            i.StreamSource = stream;
            i.EndInit();
            return i;
        }
    }
}
