/*
 * Move handling shared by box-shaped tools. While the left button is held and the canvas has
 * captured the mouse, handle 5 of the drawing being created follows the pointer.
 */
using System.Windows.Input;

namespace SOLVARIO.UI.Drawing
{
    internal abstract class ToolRectangleBase : ToolObject
    {
        public override void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e)
        {
            drawingCanvas.Cursor = ToolCursor;
            if (e.LeftButton == MouseButtonState.Pressed && drawingCanvas.IsMouseCaptured)
            {
                if (_lastDrownObject != null)
                {
                    _lastDrownObject.MoveHandleTo(e.GetPosition(drawingCanvas), 5);
                }
            }
        }
    }
}
