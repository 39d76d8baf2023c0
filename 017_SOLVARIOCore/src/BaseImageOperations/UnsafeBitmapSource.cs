/*
 * Copies a bitmap's pixels into a column-major PixelData array for editing through an [x, y]
 * indexer. GetModifiedBitmapSource writes the edited array back, row by row, into a new frozen
 * bitmap. Pixel arrays and row buffers come from static caches matched by size. Instances of equal
 * dimensions therefore share storage.
 */
namespace SOLVARIO.Core.BaseImageOperations
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;
  using System.Windows;
  using System.Windows.Media;
  using System.Windows.Media.Imaging;
  using SOLVARIO.Common.Logging;

  public class UnsafeBitmapSource : IDisposable
  {
    /// <summary>
    /// Shared by all instances and never emptied. A cached array is handed out whenever a request
    /// matches its dimensions.
    /// </summary>
    private static List<PixelData[][]> _reservedPixelDataMemoryContainers = new List<PixelData[][]>();
    private static List<byte[]> _reservedByteMemoryContainers = new List<byte[]>();
    private PixelData[][] _bitmapData;
    private BitmapSource _originalImage;
    /// <summary>
    /// Caps each cache at five arrays. Arrays allocated beyond the limit are not kept.
    /// </summary>
    private const int maxNumberOfCachedArrays = 5;
    public UnsafeBitmapSource(BitmapSource source)
    {
      SystemLog.Instance.DebugFormat("UnsafeBitmapSource::ctor. Image size: {0}", new Size(source.PixelWidth, source.PixelHeight));
      Stopwatch sw = new Stopwatch();
      sw.Start();
      // Every later step reads four bytes per pixel in B, G, R, A order, so other formats are
      // converted first.
      if (source.Format != PixelFormats.Bgra32)
      {
        source = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
      }
      _originalImage = source;
      _bitmapData = copyPixels(source);
      sw.Stop();
      SystemLog.Instance.DebugFormat("UnsafeBitmapSource::ctor. Loaded in: {0} ms.", sw.ElapsedMilliseconds);
    }

    /// <summary>
    /// Indexed column first, as [x][y].
    /// </summary>
    public PixelData this[int x, int y]
    {
      get
      {
        return _bitmapData[x][y];
      }
      set
      {
        _bitmapData[x][y] = value;
      }
    }

    public BitmapSource GetModifiedBitmapSource()
    {
      Stopwatch sw = new Stopwatch();
      sw.Start();
      // Starts from a copy of the converted source so that size, DPI and format match, then
      // overwrites every row.
      WriteableBitmap bitmap = new WriteableBitmap(_originalImage);
      // One Bgra32 row is width × 4 bytes, so 1920 pixels need 7,680 bytes.
      byte[] bytes = GetByteMemoryContainer(_originalImage.PixelWidth * 4);
      Int32Rect rect = new Int32Rect(0, 0, _originalImage.PixelWidth, 1);
      for (int y = 0; y < _originalImage.PixelHeight; y++)
      {
        for (int x = 0; x < _originalImage.PixelWidth; x++)
        {
          bytes[x * 4] = _bitmapData[x][y].Blue;
          bytes[x * 4 + 1] = _bitmapData[x][y].Green;
          bytes[x * 4 + 2] = _bitmapData[x][y].Red;
          bytes[x * 4 + 3] = _bitmapData[x][y].Alpha;
        }
        rect.Y = y;
        bitmap.WritePixels(rect, bytes, _originalImage.PixelWidth * 4, 0);
      }
      sw.Stop();
      SystemLog.Instance.DebugFormat("UnsafeBitmapSource::GetModifiedBitmapSource. Converted in: {0} ms.", sw.ElapsedMilliseconds);
      bitmap.Freeze();

      return bitmap;
    }

    private static PixelData[][] copyPixels(BitmapSource source)
    {
      PixelData[][] data = GetPixelDataMemoryContainer(source.PixelWidth, source.PixelHeight);
      // Bits per pixel are rounded up to whole bytes. For Bgra32 that is 32 bits, giving width ×
      // 4, the same as the row buffer.
      int stride = source.PixelWidth * ((source.Format.BitsPerPixel + 7) / 8);
      int height = source.PixelHeight;
      int width = source.PixelWidth;
      Int32Rect rect = new Int32Rect(0, 0, width, 1);
      byte[] pixelLine = GetByteMemoryContainer(width * 4);

      for (int y = 0; y < height; y++)
      {
        rect.Y = y;
        // Copies one source row at a time into the cached row buffer, then unpacks it into the
        // columns.
        source.CopyPixels(rect, pixelLine, stride, 0);

        for (int x = 0; x < width; x++)
          data[x][y] = new PixelData
            {
              Blue = pixelLine[x * 4],
              Green = pixelLine[x * 4 + 1],
              Red = pixelLine[x * 4 + 2],
              Alpha = pixelLine[x * 4 + 3]
            };
      }
      return data;
    }

    private static PixelData[][] GetPixelDataMemoryContainer(int width, int height)
    {
      // Matches on width and height. A hit returns an array that another instance of the same size
      // may still be using.
      PixelData[][] data = _reservedPixelDataMemoryContainers.FirstOrDefault(container => container.Length == width && container[0].Length == height);
      if (data == null)
      {
        data = new PixelData[width][];
        for (int i = 0; i < width; i++)
        {
          data[i] = new PixelData[height];
        }
        if (_reservedPixelDataMemoryContainers.Count < maxNumberOfCachedArrays)
          _reservedPixelDataMemoryContainers.Add(data);
      }

      return data;
    }

    private static byte[] GetByteMemoryContainer(int width)
    {
      byte[] data = _reservedByteMemoryContainers.FirstOrDefault(container => container.Length == width);
      if (data == null)
      {
        data = new byte[width];
        if (_reservedByteMemoryContainers.Count < maxNumberOfCachedArrays)
          _reservedByteMemoryContainers.Add(data);
      }

      return data;
    }

    /// <summary>
    /// Disposing only forces a garbage collection. The cached arrays stay referenced by the static
    /// lists.
    /// </summary>
    public void Dispose()
    {
      GC.Collect();
    }   
  }
}
