/*
 * Replaces the caller's bitmap with the region from the start point up to, but not including, the
 * end point, with coordinates truncated to integers.
 */
namespace SOLVARIO.Core.BaseImageOperations
{
  using SOLVARIO.Common.Logging;

  using System.Windows;
  using System.Windows.Media.Imaging;

  public class CropImageOperation : IBitmapSourceOperation
  {
    private Point _start;
    private Point _end;

    public CropImageOperation(Point start, Point end)
    {
      this._start = start;
      this._end = end;
    }

    
    public bool Process(ref BitmapSource image)
    {
      // For example, start (10,20) and end (110,70) give a 100×50 region at (10,20).
      var rect = new Int32Rect((int)_start.X, (int)_start.Y, (int)_end.X - (int)_start.X, (int)_end.Y - (int)_start.Y);
      SystemLog.Instance.DebugFormat("CropImageOperation::Process. Image size: {0}, Crop size: {1}", new Size(image.PixelWidth, image.PixelHeight), rect);
      image = new CroppedBitmap(image, rect);
      return true;
    }
  }
}
