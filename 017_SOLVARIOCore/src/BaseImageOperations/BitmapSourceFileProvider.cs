/*
 * Loads bitmaps from files, reads image dimensions, and writes bitmaps with a WPF encoder chosen
 * from ImageSaveFormat. Both public SaveImage overloads lead to one private method. That method
 * logs any exception and reports the failure as false instead of throwing.
 */
using System;
using SOLVARIO.Controls;
using SOLVARIO.Common.Logging;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows;

namespace SOLVARIO.Core.BaseImageOperations
{
  public static class BitmapSourceFileProvider
  {
    public static BitmapSource LoadImage(string filePath)
    {
      SystemLog.Instance.DebugFormat("BitmapSourceFileProvider::LoadImage. File path: {0}", filePath);
      return new BitmapImage(new Uri(filePath));
    }

    public static Size GetImageSize(string filePath)
    {
      SystemLog.Instance.DebugFormat("BitmapSourceFileProvider::LoadImage. File path: {0}", filePath);
      using (FileStream stream = new FileStream(filePath, FileMode.Open))
      {
        // Only the first frame's dimensions are returned, and the stream is closed as soon as they
        // are read.
        var decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.None);
        return new Size(decoder.Frames[0].PixelWidth, decoder.Frames[0].PixelHeight);
      }
    }

    /// <summary>
    /// Сохраняет графический объект в файл
    /// </summary>    
    /// <param name="imageToSave">Сохраняемый объект</param>
    /// <returns>Успешность сохранения</returns>
    public static bool SaveImage(string filePath, BitmapSource imageToSave)
    {
      // Defaults to PNG. The quality of 100 is ignored, because only the JPEG branch uses it.
      return SaveImage(filePath, imageToSave, ImageSaveFormat.Png, 100);
    }

    public static bool SaveImage(string filePath, BitmapSource imageToSave, ImageSaveFormat format, long quality)
    {
      SystemLog.Instance.DebugFormat("BitmapSourceFileProvider::SaveImage. Image size: {0}, file path: {1}, Format: {2}", new Size(imageToSave.PixelWidth, imageToSave.PixelHeight), filePath, format);
      BitmapEncoder encoder;
      switch (format)
      {
        case ImageSaveFormat.Jpg:
          // The quality value goes straight into JpegBitmapEncoder.QualityLevel, which accepts 1
          // to 100.
          encoder = new JpegBitmapEncoder() { QualityLevel = (int)quality };
          break;
        case ImageSaveFormat.Bmp:
          encoder = new BmpBitmapEncoder();
          break;
        case ImageSaveFormat.Gif:
          encoder = new GifBitmapEncoder();
          break;
        // Png and any other format value are saved as PNG.
        default:
          encoder = new PngBitmapEncoder();
          break;
      }
      return SaveImage(filePath, imageToSave, encoder);
    }

    private static bool SaveImage(string filePath, BitmapSource imageToSave, BitmapEncoder encoder)
    {
      try
      {
        // FileMode.Create overwrites an existing file of the same name.
        var stream = new FileStream(filePath, FileMode.Create);
        encoder.Frames.Add(BitmapFrame.Create(imageToSave));
        encoder.Save(stream);
        stream.Close();
        return true;
      }
      catch (Exception ex)
      {
        SystemLog.Instance.Error("BitmapSourceFileProvider.SaveImage()");
        SystemLog.Instance.Error(ex);
        return false;
      }
    }
  }
}
