/*
 * Sequence tool. A press creates a numbered drawing from the pointer to a point one unit right and
 * down, styled from the canvas defaults. Moves with the left button held drag handle 2.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using SOLVARIO.UI.Data;
using SOLVARIO.UI.Properties;

namespace SOLVARIO.UI.Drawing
{
    internal class ToolSequence : ToolObject
    {
        public ToolSequence()
        {
            var cursorStream = new MemoryStream(Resources.Sequence);
            ToolCursor = new Cursor(cursorStream);
        }

        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(drawingCanvas);

            // The counter is incremented before use. If MaxAddedSequence is 3, the new drawing
            // gets 4 and the counter stays at 4. The counter advances even when the drawing is
            // later removed on release for having zero size.
            int autoNumber = ++drawingCanvas.MaxAddedSequence;

            UIMediaDrawingDefaultParams dp = drawingCanvas.DrawingDefaults;
            var sequence = new UIMediaDrawingSequence(Guid.NewGuid(), dp.Stroke, dp.StrokeThickness, dp.StrokeDash,
                                                      dp.EffectShadow, pt, new Point(pt.X + 1.0, pt.Y + 1.0),
                                                      autoNumber);
            AddNewObject(drawingCanvas, sequence);
        }

        public override void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e)
        {
            drawingCanvas.Cursor = ToolCursor;
            if (e.LeftButton == MouseButtonState.Pressed && _lastDrownObject != null)
            {
                _lastDrownObject.MoveHandleTo(e.GetPosition(drawingCanvas), 2);
            }
        }
    }
}
