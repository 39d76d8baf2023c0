/*
 * Line tool. A press adds a line from the pointer to a point one unit right and down, styled from
 * the canvas defaults, including the arrow type. Moves then drag handle 2 of that line.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using SOLVARIO.UI.Data;
using SOLVARIO.UI.Properties;

namespace SOLVARIO.UI.Drawing
{
    internal class ToolLine : ToolObject
    {
        public ToolLine()
        {
            var cursorStream = new MemoryStream(Resources.Line);
            ToolCursor = new Cursor(cursorStream);
        }

        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(drawingCanvas);
            UIMediaDrawingDefaultParams dp = drawingCanvas.DrawingDefaults;
            var line = new UIMediaDrawingLine(Guid.NewGuid(), dp.Stroke, dp.StrokeThickness, dp.StrokeDash,
                                              dp.EffectShadow, dp.ArrowType, pt,
                                              new Point(pt.X + 1.0, pt.Y + 1.0));
            AddNewObject(drawingCanvas, line);
        }

        public override void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e)
        {
            drawingCanvas.Cursor = ToolCursor;
            // Unlike ToolRectangleBase, this checks only the left button and a pending drawing,
            // not mouse capture.
            if (e.LeftButton == MouseButtonState.Pressed && _lastDrownObject != null)
            {
                _lastDrownObject.MoveHandleTo(e.GetPosition(drawingCanvas), 2);
            }
        }
    }
}
