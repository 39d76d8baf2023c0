/*
 * Lets the user drag a rubber-band rectangle over the canvas and, on release, publishes a crop
 * request carrying that rectangle. Mouse down records the start point, adds a temporary selection
 * rectangle to the canvas's internal graphics and captures the mouse. Mouse move stretches that
 * rectangle while the capture holds. Mouse up removes the rectangle, releases the capture, clamps
 * negative coordinates and publishes the crop only when the area has nonzero width and height. The
 * start and last points are fields shared by the three handlers, so they rely on being called in
 * down, move, up order.
 */
using System.Windows.Ink;
using System.Windows.Input;
using System.IO;

using Point = System.Windows.Point;
using Size = System.Windows.Size;
using static SOLVARIO.Core.Messages.Document;

namespace SOLVARIO.Controls.DrawingTools
{
   class ToolCrop : ToolObject
   {
      /// <summary>
      /// Last captured pointer position. It changes only while the mouse is captured, so a click
      /// without movement leaves it equal to the start point and no crop is published.
      /// </summary>
      private Point _lastPoint = new Point(0, 0);
      private Point _startPoint = new Point(0, 0);

      public ToolCrop()
      {
         MemoryStream stream = new MemoryStream(Properties.Resources.Crop);
         ToolCursor = new Cursor(stream);
      }

      public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
      {
         // The click position goes into both the local and the start field. OnMouseUp builds the
         // crop from the field, while the selection rectangle is only visual feedback.
         Point p = _startPoint = e.GetPosition(drawingCanvas);

         // Only the exact Control modifier keeps the existing selection. Ctrl with Shift, or any
         // other combination, still unselects everything.
         if (Keyboard.Modifiers != ModifierKeys.Control)
         {
            HelperFunctions.UnselectAll(drawingCanvas);
         }

         // The rectangle starts one unit wide and one unit high: a click at (10, 20) gives corners
         // (10, 20) and (11, 21).
         GraphicsSelectionRectangle selectRect = 
            new GraphicsSelectionRectangle(new Point(p.X, p.Y), 
               new Point(p.X + 1.0, p.Y + 1.0), drawingCanvas.ActualScale);
         drawingCanvas.InternalGraphics.Add(selectRect);

         _lastPoint = p;

         // Capture the mouse until the left button is released.
         drawingCanvas.CaptureMouse();
      }      
      
      public override void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e)
      {
         // Set tool cursor
         drawingCanvas.Cursor = ToolCursor;

         if (e.MiddleButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
         {
            drawingCanvas.Cursor = HelperFunctions.DefaultCursor;
            return;
         }

         Point point = e.GetPosition(drawingCanvas);

         if (!drawingCanvas.IsMouseCaptured) return;

         _lastPoint = point;

         // The rectangle added on mouse down is expected to be the last entry of InternalGraphics.
         // This guard only prevents an index error when the list is empty.
         if (drawingCanvas.InternalGraphics.Count == 0) return;

         GraphicsBase o = drawingCanvas.InternalGraphics[drawingCanvas.InternalGraphics.Count - 1] as GraphicsBase;

         // Drags handle 5 of the rubber band to the pointer.
         o.MoveHandleTo(point, 5);
      }

      public override void OnMouseUp(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
      {
         // The mouse has not been captured, so just return.
         if (!drawingCanvas.IsMouseCaptured)
         {
            drawingCanvas.Cursor = HelperFunctions.DefaultCursor;
            return;
         }

         GraphicsSelectionRectangle selectRect = 
            drawingCanvas.InternalGraphics[drawingCanvas.InternalGraphics.Count - 1] as GraphicsSelectionRectangle;
         // The on-screen rectangle is normalized and removed, but the crop area is computed from
         // the stored points below, not from this rectangle.
         selectRect.Normalize();
         drawingCanvas.InternalGraphics.Remove(selectRect);

         drawingCanvas.ReleaseMouseCapture();

         // Set tool cursor
         drawingCanvas.Cursor = HelperFunctions.DefaultCursor;
         
         // correct bounds
         if (_startPoint.Y < 0)
            _startPoint.Y = 0;
         // Points left of or above the origin are clamped to 0. No upper limit is applied.
         if (_startPoint.X < 0)
            _startPoint.X = 0;
         if (_lastPoint.Y < 0)
            _lastPoint.Y = 0;
         if (_lastPoint.X < 0)
            _lastPoint.X = 0;

         // create rect
         if (_startPoint.Y - _lastPoint.Y != 0 && _startPoint.X - _lastPoint.X != 0)
         {
            // Reached only when width and height are both nonzero. Example: start (50, -10) is
            // clamped to (50, 0), and with last point (20, 30) this gives minX 20, width 30, minY
            // 0 and height 30.
            double minY, minX, width, height;
            if (_startPoint.Y < _lastPoint.Y)
            {
               minY = _startPoint.Y;
               height = _lastPoint.Y - _startPoint.Y;
            }
            else
            {
               minY = _lastPoint.Y;
               height = _startPoint.Y - _lastPoint.Y;
            }
            height = System.Math.Abs(height);
            if (_startPoint.X < _lastPoint.X)
            {
               minX = _startPoint.X;
               width = _lastPoint.X - _startPoint.X;
            }
            else
            {
               minX = _lastPoint.X;
               width = _startPoint.X - _lastPoint.X;
            }
            width = System.Math.Abs(width);

            // The rectangle is in canvas coordinates as returned by GetPosition. Subscribers to
            // this topic receive it inside a DoCropMessage.
            _messenger.Publish("msg.drawings.docrop", new DoCropMessage(new System.Windows.Rect(minX, minY, width, height)));            
         }
         drawingCanvas.ReleaseMouseCapture();

         // Set tool cursor
         drawingCanvas.Cursor = HelperFunctions.DefaultCursor;
         
      }
      
      /// <summary>
      /// Outside a drag the default cursor is shown. The crop cursor appears only once OnMouseMove
      /// runs.
      /// </summary>
      public override void SetCursor(DrawingCanvas drawingCanvas)
      {
         drawingCanvas.Cursor = HelperFunctions.DefaultCursor;
      }
   }
}
