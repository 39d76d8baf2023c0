/*
 * Rectangle tool. A press adds a 1x1 rectangle at the pointer, styled from the canvas defaults,
 * with both trailing constructor values at 0.0. ToolRectangleBase drags handle 5 while the left
 * button is held, and ToolObject finishes the rectangle on release. ToolImage and
 * ToolRoundedRectangle derive from this class.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using SOLVARIO.UI.Data;
using SOLVARIO.UI.Properties;

namespace SOLVARIO.UI.Drawing
{
    internal class ToolRectangle : ToolRectangleBase
    {
        public ToolRectangle()
        {
            var cursorStream = new MemoryStream(Resources.Rectangle);
            ToolCursor = new Cursor(cursorStream);
        }

        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(drawingCanvas);

            UIMediaDrawingDefaultParams dp = drawingCanvas.DrawingDefaults;

            var rectangle = new UIMediaDrawingRectangle(Guid.NewGuid(), "", dp.Font.Clone(),
                                                        new Rect(pt.X, pt.Y, 1.0, 1.0),
                                                        dp.Fill, dp.Stroke, dp.StrokeThickness, dp.StrokeDash,
                                                        dp.EffectShadow, 0.0, 0.0);

            AddNewObject(drawingCanvas, rectangle);
        }
    }
}
