/*
 * Drag behaviour shared by rectangle-shaped tools.
 */
using System.Windows;
using System.Windows.Input;
using SOLVARIO.Controls.DrawingTools;

namespace SOLVARIO.Controls
{
    abstract class ToolRectangleBase : ToolObject
    {
    
        public override void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e)
        {
            drawingCanvas.Cursor = ToolCursor;

            // Reshapes only during a left-button drag that began with AddNewObject's mouse
            // capture; otherwise it just keeps the tool cursor. Handle 5 of the graphic follows
            // the pointer.
            if ((e.LeftButton == MouseButtonState.Pressed) && (drawingCanvas.IsMouseCaptured))
            {
                if (_lastDrownObject != null)
                {
                    _lastDrownObject.MoveHandleTo(e.GetPosition(drawingCanvas), 5);
                }
            }
        }
    }
}
