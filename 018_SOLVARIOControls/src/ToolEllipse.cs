/*
 * Draws an ellipse: mouse down creates a one-unit GraphicsEllipse at the pointer with the canvas's
 * shape options, font options and scale, and passes it to AddNewObject. All other mouse handling
 * is inherited from ToolRectangleBase.
 */
using System.Windows.Input;
using System.IO;
using System.Windows;
using Point = System.Windows.Point;

namespace SOLVARIO.Controls
{
   class ToolEllipse : ToolRectangleBase
   {
      public ToolEllipse()
      {
         MemoryStream stream = new MemoryStream(Properties.Resources.Ellipse);
         ToolCursor = new Cursor(stream);
      }
      
      public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
      {
         Point p = e.GetPosition(drawingCanvas);
         GraphicsEllipse go = new GraphicsEllipse(
            new Point(p.X, p.Y), new Point(p.X + 1.0, p.Y + 1.0),
            drawingCanvas.ShapeOptions.Map(), null, drawingCanvas.FontOptions.Map(), drawingCanvas.ActualScale);
         AddNewObject(drawingCanvas, go, false);
      }
   }
}
