/*
 * Image tool. A press adds a 1x1 image drawing with a null source at the pointer. Only OnMouseDown
 * is overridden here. Sizing comes from ToolRectangleBase and release from ToolObject.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using SOLVARIO.UI.Data;
using SOLVARIO.UI.Properties;

namespace SOLVARIO.UI.Drawing
{
    internal class ToolImage : ToolRectangle
    {
        public ToolImage()
        {
            var cursorStream = new MemoryStream(Resources.Rectangle);
            ToolCursor = new Cursor(cursorStream);
        }

        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(drawingCanvas);
            var rectangle = new UIMediaDrawingImage(Guid.NewGuid(), new Rect(pt.X, pt.Y, 1.0, 1.0), null);

            AddNewObject(drawingCanvas, rectangle);
        }
    }
}
