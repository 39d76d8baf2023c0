/*
 * Draws a rectangle: mouse down creates a one-unit GraphicsRectangle at the pointer with the
 * canvas's shape options, font options and scale, and passes it to AddNewObject. All other mouse
 * handling is inherited from ToolRectangleBase. ToolImage and ToolRoundedRectangle derive from
 * this class.
 */
using System.Windows.Input;
using System.IO;
using System.Windows;
using Point = System.Windows.Point;

namespace SOLVARIO.Controls
{
   class ToolRectangle : ToolRectangleBase
   {
      public ToolRectangle()
      {
         MemoryStream stream = new MemoryStream(Properties.Resources.Rectangle);
         ToolCursor = new Cursor(stream);
      }
      
      public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
      {
         Point p = e.GetPosition(drawingCanvas);
         GraphicsRectangle go = new GraphicsRectangle(
            new Point(p.X, p.Y), new Point(p.X + 1.0, p.Y + 1.0),
            drawingCanvas.ShapeOptions.Map(), null, drawingCanvas.FontOptions.Map(), drawingCanvas.ActualScale);
         AddNewObject(drawingCanvas, go, false);
      }
   }
}
