/*
 * Crop tool. A press adds a temporary selection rectangle to the canvas's internal graphics and
 * captures the mouse, and moves drag its corner. On release the rectangle is removed and a
 * DoCropMessage is published with the area between the press point and the last move point.
 * Nothing is ever added to Drawings.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SOLVARIO.Common;
using SOLVARIO.Controls;
using SOLVARIO.UI.Data;

namespace SOLVARIO.UI.Drawing
{
    internal class ToolCrop : ToolObject
    {
        private Point _lastPoint;

        private Point _startPoint;

        public ToolCrop()
        {
            var cursorStream = new MemoryStream(Properties.Resources.Crop);
            ToolCursor = new Cursor(cursorStream);
        }

        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            // _startPoint is the fixed corner. _lastPoint follows later moves while the mouse is
            // captured.
            Point pt = _startPoint = e.GetPosition(drawingCanvas);

            // Only a bare Ctrl keeps the current selection. Ctrl together with another modifier
            // still clears it.
            if (Keyboard.Modifiers != ModifierKeys.Control)
            {
                HelperFunctions.UnselectAll(drawingCanvas);
            }

            var item = new UIMediaDrawingSelectionRectangle(new Rect(pt.X, pt.Y, 1.0, 1.0));
            drawingCanvas.InternalGraphics.Add(item);
            _lastPoint = pt;
            drawingCanvas.CaptureMouse();
        }

        public override void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e)
        {
            drawingCanvas.Cursor = ToolCursor;
            if (e.MiddleButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
            {
                drawingCanvas.Cursor = HelperFunctions.DefaultCursor;
                return;
            }
            
            Point pt = e.GetPosition(drawingCanvas);

            // Without capture, meaning no press on this canvas, moves do nothing.
            if (!drawingCanvas.IsMouseCaptured)
            {
                return;
            }

            _lastPoint = pt;

            // Guards the index below when no internal graphic is present.
            if (drawingCanvas.InternalGraphics.Count == 0)
            {
                return;
            }
            var rc = (UIMediaDrawing) drawingCanvas.InternalGraphics[drawingCanvas.InternalGraphics.Count - 1];
            // Drags handle 5 of the last internal graphic, which is the rectangle added on press.
            rc.MoveHandleTo(pt, 5);
        }

        public override void OnMouseUp(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            // Without capture the cursor is reset and nothing is cropped.
            if (!drawingCanvas.IsMouseCaptured)
            {
                // Восстановим курсор мышки
                drawingCanvas.Cursor = HelperFunctions.DefaultCursor;
                return;
            }

            // Assumes the last internal graphic is the rectangle added on press. The cast throws
            // if something else was added after it.
            var rc =
                (UIMediaDrawingSelectionRectangle) drawingCanvas.InternalGraphics[drawingCanvas.InternalGraphics.Count - 1];
            rc.Normalize();
            drawingCanvas.InternalGraphics.Remove(rc);

            drawingCanvas.ReleaseMouseCapture();

            // Восстановим курсор мышки
            drawingCanvas.Cursor = HelperFunctions.DefaultCursor;

            // Negative coordinates, from dragging above or left of the canvas, are clamped to
            // zero. Only a lower bound is applied.
            if (_startPoint.Y < 0)
            {
                _startPoint.Y = 0;
            }
            if (_startPoint.X < 0)
            {
                _startPoint.X = 0;
            }

            if (_lastPoint.Y < 0)
            {
                _lastPoint.Y = 0;
            }
            if (_lastPoint.X < 0)
            {
                _lastPoint.X = 0;
            }

            // A crop is published only when both width and height are non-zero. For example, start
            // (10,40) and last (60,20) give x=10, y=20, width=50, height=20.
            if (_startPoint.Y - _lastPoint.Y != 0 && _startPoint.X - _lastPoint.X != 0)
            {
                double x, y, width, height;

                if (_startPoint.Y < _lastPoint.Y)
                {
                    y = _startPoint.Y;
                    height = _lastPoint.Y - _startPoint.Y;
                }
                else
                {
                    y = _lastPoint.Y;
                    height = _startPoint.Y - _lastPoint.Y;
                }
                height = Math.Abs(height);

                if (_startPoint.X < _lastPoint.X)
                {
                    x = _startPoint.X;
                    width = _lastPoint.X - _startPoint.X;
                }
                else
                {
                    x = _lastPoint.X;
                    width = _startPoint.X - _lastPoint.X;
                }
                width = Math.Abs(width);

                // The message carries the tool's ScopeId and the rectangle in canvas coordinates.
                _messenger.PublishInContext(new DrawingsMsg.DoCropMessage(ScopeId, new Rect(x, y, width, height)));
            }

            drawingCanvas.ReleaseMouseCapture();

            drawingCanvas.Cursor = HelperFunctions.DefaultCursor;
        }

        public override void SetCursor(DrawingCanvas drawingCanvas)
        {
            drawingCanvas.Cursor = HelperFunctions.DefaultCursor;
        }
    }
}
