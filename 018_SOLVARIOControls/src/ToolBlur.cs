/*
 * Tool that drags out a blur rectangle over the canvas image, using a cursor built from the
 * Rectangle resource bytes.
 */
using System.Windows;
using System.Windows.Input;
using SOLVARIO.Controls.DrawingTools;
using System.IO;

using SOLVARIO.Controls.Properties;
namespace SOLVARIO.Controls
{
    class ToolBlur : ToolRectangleBase
    {
        public ToolBlur()
            : base()
        {
            var stream = new MemoryStream(Resources.Rectangle);
            ToolCursor = new System.Windows.Input.Cursor(stream);
        }

        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            Point ptMouse = e.GetPosition(drawingCanvas);
            // The blur starts as a 1x1 rectangle at the click, for example (10,20) to (11,21),
            // which ToolRectangleBase then stretches as the mouse moves.
            var newBlur = new GraphicsBlur(new Point(ptMouse.X, ptMouse.Y), new Point(ptMouse.X + 1, ptMouse.Y + 1), drawingCanvas.ShapeOptions.Map(), null, drawingCanvas.FontOptions.Map(), drawingCanvas.ImageSource, drawingCanvas.ActualScale);
            // Passing true inserts the blur at the start of Drawings.
            AddNewObject(drawingCanvas, newBlur, true);
        }
    }
}
