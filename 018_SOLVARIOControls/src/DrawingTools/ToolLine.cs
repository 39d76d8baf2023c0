/*
 * Creates a line on mouse down using the canvas's current shape options and scale. While the left
 * button stays pressed, it drags the line's handle 2 to the pointer so the line follows the mouse.
 */
using System.Windows.Input;
using System.IO;
using static SOLVARIO.Core.Messages.Document;
using Point = System.Windows.Point;

namespace SOLVARIO.Controls.DrawingTools
{
   class ToolLine : ToolObject
   {
      public ToolLine()
      {
         MemoryStream stream = new MemoryStream(Properties.Resources.Line);
         ToolCursor = new Cursor(stream);
      }
      
      /// <summary>
      /// The line starts one unit long, running from the click point to one unit right and down.
      /// OnMouseMove then reshapes _lastDrownObject, the field inherited from ToolObject.
      /// </summary>
      public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
      {
         Point p = e.GetPosition(drawingCanvas);
         GraphicsLine gl = new GraphicsLine(
            new Point(p.X, p.Y), new Point(p.X + 1.0, p.Y + 1.0),
            drawingCanvas.ShapeOptions.Map(), drawingCanvas.ActualScale);
         AddNewObject(drawingCanvas, gl, false);
      }
      
      public override void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e)
      {
         // Set tool cursor
         drawingCanvas.Cursor = ToolCursor;

         if (e.LeftButton == MouseButtonState.Pressed && _lastDrownObject != null)
            _lastDrownObject.MoveHandleTo(e.GetPosition(drawingCanvas), 2);
      }
   }
}
