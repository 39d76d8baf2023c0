/*
 * Ellipse tool. A press creates a 1x1 ellipse at the pointer, styled from the canvas defaults
 * (font, fill, stroke, thickness, dash and shadow). AddNewObject appends it to Drawings.
 * ToolRectangleBase then drags handle 5 while the left button is held, and ToolObject finishes the
 * ellipse on release.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using SOLVARIO.UI.Data;
using SOLVARIO.UI.Properties;

namespace SOLVARIO.UI.Drawing
{
    internal class ToolEllipse : ToolRectangleBase
    {
        public ToolEllipse()
        {
            var cursorStream = new MemoryStream(Resources.Ellipse);
            ToolCursor = new Cursor(cursorStream);
        }

        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(drawingCanvas);

            UIMediaDrawingDefaultParams dp = drawingCanvas.DrawingDefaults;
            var ellipse = new UIMediaDrawingEllipse(Guid.NewGuid(), "", dp.Font.Clone(),
                                                    new Rect(pt.X, pt.Y, 1.0, 1.0),
                                                    dp.Fill, dp.Stroke, dp.StrokeThickness, dp.StrokeDash,
                                                    dp.EffectShadow);
            AddNewObject(drawingCanvas, ellipse);
        }
    }
}
