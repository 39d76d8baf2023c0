/*
 * Rounded rectangle tool. It matches ToolRectangle except that the two trailing constructor values
 * are 7.0 instead of 0.0. Because it overrides OnMouseDown entirely, no plain rectangle is
 * created. Moves and release come from ToolRectangleBase and ToolObject.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using SOLVARIO.UI.Data;
using SOLVARIO.UI.Properties;

namespace SOLVARIO.UI.Drawing
{
    internal class ToolRoundedRectangle : ToolRectangle
    {
        public ToolRoundedRectangle()
        {
            var cursorStream = new MemoryStream(Resources.Rectangle);
            ToolCursor = new Cursor(cursorStream);
        }

        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(drawingCanvas);

            UIMediaDrawingDefaultParams dp = drawingCanvas.DrawingDefaults;
            var rcRound = new UIMediaDrawingRectangle(Guid.NewGuid(), "", dp.Font.Clone(),
                                                      new Rect(pt.X, pt.Y, 1.0, 1.0),
                                                      dp.Fill, dp.Stroke, dp.StrokeThickness, dp.StrokeDash,
                                                      dp.EffectShadow, 7.0, 7.0);

            AddNewObject(drawingCanvas, rcRound);
        }
    }
}
