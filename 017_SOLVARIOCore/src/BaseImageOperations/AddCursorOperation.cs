/*
 * Draws a cursor image onto a bitmap, with an optional filled highlight circle under it. The
 * rendered result replaces the caller's bitmap through the ref parameter. The constructor stores
 * the position, cursor bitmap, colour and flag, and Process reads them on every call, so one
 * instance can be applied to many images.
 */
namespace SOLVARIO.Core.BaseImageOperations
{
  using SOLVARIO.Common.Logging;

  using System.Windows;
  using System.Windows.Media;
  using System.Windows.Media.Imaging;

  using SOLVARIO.Core;

  public class AddCursorOperation : IBitmapSourceOperation
  {
    private Point _position;
    private BitmapSource _cursorBitmap;
    private Color _highlightColor;
    private bool _doHighlight;
    public AddCursorOperation(Point cursorPosition, BitmapSource cursorBitmap, Color highlightColor, bool doHighlight = true)
    {
      _position = cursorPosition;
      _cursorBitmap = cursorBitmap;
      _highlightColor = highlightColor;
      _doHighlight = doHighlight;
    }
    
    public bool Process(ref BitmapSource image)
    {
      SystemLog.Instance.DebugFormat("AddCursorOperation::Process. Image size: {0}, Cursor size: {1}, Cursor position: {2}, Highlight Color: {3}, Do Highlight: {4}", new Size(image.PixelWidth, image.PixelHeight), new Size(_cursorBitmap.PixelWidth, _cursorBitmap.PixelHeight), _position, _highlightColor, _doHighlight);
      // Both coordinates must be strictly positive. A cursor at X or Y of zero or less leaves the
      // image untouched, and Process still returns true.
      if (_position.X > 0 && _position.Y > 0)
      {
        // The cursor's top-left corner sits at the position, and the rectangle has the cursor's
        // pixel size.
        var rect = new Rect(_position.X, _position.Y, _cursorBitmap.PixelWidth, _cursorBitmap.PixelHeight);
        var drawingVisual = new DrawingVisual();
        var globalRect = new Rect(0, 0, image.PixelWidth, image.PixelHeight);
        using (var context = drawingVisual.RenderOpen())
        {
          context.DrawImage(image, globalRect);
          if (_doHighlight)
          {
            var brush = new SolidColorBrush(_highlightColor);
            // The circle has radius 16 and is centred on the position. It is drawn before the
            // cursor, so the cursor stays on top.
            context.DrawEllipse(brush, new Pen(brush, 0), _position, 16, 16);
          }
          context.DrawImage(_cursorBitmap, rect);
        }

        // At 96 DPI one drawing unit equals one pixel, so globalRect fills this canvas exactly.
        var resultBitmap = new RenderTargetBitmap(image.PixelWidth, image.PixelHeight, 96, 96, PixelFormats.Default);
        resultBitmap.Render(drawingVisual);
        image = resultBitmap;
      }
      return true;
    }
  }
}
