using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using SOLVARIO.UI.Data;
using SOLVARIO.UI.Properties;

namespace SOLVARIO.UI.Drawing
{
    /// <summary>
    /// Freehand line: the press starts it, each move with the left button held adds a point.
    /// </summary>
    internal class ToolPolyLine : ToolObject
    {
        public ToolPolyLine()
        {
            // The cursor is read from the Line resource bytes.
            ToolCursor = new Cursor(new MemoryStream(Resources.Line));
        }

        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(drawingCanvas);
            UIMediaDrawingDefaultParams dp = drawingCanvas.DrawingDefaults;
            // The second point, 1 unit off, gives the new line a length from the first press.
            var polyline = new UIMediaDrawingPolyline(Guid.NewGuid(), new[] { pt, new Point(pt.X + 1.0, pt.Y + 1.0) },
                                                      dp.Stroke, dp.StrokeThickness, dp.StrokeDash, dp.EffectShadow);
            AddNewObject(drawingCanvas, polyline);
        }

        /// <summary>
        /// Points are added only while the left button is held and the last created object is a
        /// polyline.
        /// </summary>
        public override void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e)
        {
            drawingCanvas.Cursor = ToolCursor;
            var polyline = _lastDrownObject as UIMediaDrawingPolyline;
            if (e.LeftButton == MouseButtonState.Pressed && polyline != null)
                polyline.AddPoint(e.GetPosition(drawingCanvas));
        }
    }
}
