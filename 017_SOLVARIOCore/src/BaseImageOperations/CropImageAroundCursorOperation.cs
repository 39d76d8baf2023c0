/*
 * Crops a window of the requested size centred on the cursor. The window is clamped to the image,
 * so it shifts to zero near the left and top edges and shrinks near the right and bottom edges.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using SOLVARIO.Common.Logging;

namespace SOLVARIO.Core.BaseImageOperations
{
  public class CropImageAroundCursorOperation : IBitmapSourceOperation
  {
    private readonly Point _cursorPosition;
    private readonly int _cropedImageWidth;
    private readonly int _cropedImageHeight;

    public CropImageAroundCursorOperation(int width, int height, Point cursor)
    {
      _cursorPosition = cursor;
      _cropedImageWidth = width;
      _cropedImageHeight = height;
    }

    public bool Process(ref BitmapSource image)
    {
      SystemLog.Instance.DebugFormat("CropImageAroundCursorOperation::Process. Image size: {0}, Cursor position: {1}, Cropped size: {2}", new Size(image.PixelWidth, image.PixelHeight), _cursorPosition, new Size(_cropedImageWidth, _cropedImageHeight));
      double pixelWidth = _cropedImageWidth;
      double pixelHeight = _cropedImageHeight;

      // When the cursor is within half a window of both the left and top edges, the image stays
      // uncropped and the method still returns true.
      if (_cursorPosition.X < pixelWidth / 2 && _cursorPosition.Y < pixelHeight / 2)
        return true;

      // Example: an 800×600 window with the cursor at (1000,700) on a 1920×1080 image gives x 600,
      // y 400, x2 1400 and y2 1000, an 800×600 region.
      var x = _cursorPosition.X - pixelWidth / 2 < 0 ? 0 : _cursorPosition.X - pixelWidth / 2;
      var y = _cursorPosition.Y - pixelHeight / 2 < 0 ? 0 : _cursorPosition.Y - pixelHeight / 2;
      // The limits clamp to the last pixel index. With the cursor at (1800,700), x is 1400 and x2
      // is 1919, so the width is 519.
      var x2 = (_cursorPosition.X + pixelWidth / 2 > image.PixelWidth - 1) ? image.PixelWidth - 1 : _cursorPosition.X + pixelWidth / 2;
      var y2 = (_cursorPosition.Y + pixelHeight / 2 > image.PixelHeight - 1) ? image.PixelHeight - 1 : _cursorPosition.Y + pixelHeight / 2;
      var rect = new Int32Rect((int)x, (int)y, (int)x2 - (int)x, (int)y2 - (int)y);
      SystemLog.Instance.DebugFormat("CropImageAroundCursorOperation::Process. Bitmap rectangle size: {0}", rect);
      image = new CroppedBitmap(image, rect);
      return true;
    }
  }
}
