/*
 * Blur tool. A press places a 1x1 blur drawing at the pointer, using the canvas's default font and
 * the canvas image source.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace SOLVARIO.UI.Drawing
{
    internal class ToolBlur : ToolRectangleBase
    {
        public ToolBlur()
        {
            var cursorStream = new MemoryStream(Properties.Resources.Rectangle);
            ToolCursor = new Cursor(cursorStream);
        }

        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(drawingCanvas);
            var blur = new Data.UIMediaDrawingBlur(Guid.NewGuid(), "", drawingCanvas.DrawingDefaults.Font.Clone(),
                                                   new Rect(pt.X, pt.Y, 1.0, 1.0))
                {
                    ImageSource = drawingCanvas.ImageSource
                };
            // Passing true puts the blur at index 0 of Drawings, ahead of every existing drawing,
            // and not at the end.
            AddNewObject(drawingCanvas, blur, true);
        }
    }
}
