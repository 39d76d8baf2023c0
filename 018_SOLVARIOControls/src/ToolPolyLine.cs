using System.IO;
using System.Windows.Input;
using Point = System.Windows.Point;

namespace SOLVARIO.Controls
{
    /// <summary>
    /// Freehand line: the press starts it, each move with the left button held adds a point.
    /// </summary>
    class ToolPolyLine : DrawingTools.ToolObject
    {
        public ToolPolyLine()
        {
            // The cursor is read from the Line resource bytes.
            ToolCursor = new Cursor(new MemoryStream(Properties.Resources.Line));
        }

        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(drawingCanvas);
            // The second point, 1 unit off, gives the new line a length from the first press.
            var go = new GraphicsPolyLine(new[] { p, new Point(p.X + 1.0, p.Y + 1.0) },
                drawingCanvas.ShapeOptions.Map(), drawingCanvas.ActualScale);
            AddNewObject(drawingCanvas, go, false);
        }

        /// <summary>
        /// Points are added only while the left button is held and the last created object is a
        /// polyline.
        /// </summary>
        public override void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e)
        {
            drawingCanvas.Cursor = ToolCursor;
            var polyLine = _lastDrownObject as GraphicsPolyLine;
            if (e.LeftButton == MouseButtonState.Pressed && polyLine != null)
                polyLine.AddPoint(e.GetPosition(drawingCanvas));
        }
    }
}
