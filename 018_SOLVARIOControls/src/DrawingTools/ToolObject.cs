/*
 * Shared behaviour for tools that create one new graphic per drag. A subclass calls AddNewObject
 * on mouse-down, which selects the new graphic, adds it to the canvas and captures the mouse.
 * Subclasses then reshape _lastDrownObject as the mouse moves. OnMouseUp either discards the
 * graphic, when it has zero size, or publishes it for drawing, and then clears it.
 */
using System;
using System.Windows.Input;
using static SOLVARIO.Core.Messages.Drawings;
using static SOLVARIO.Core.Messages.Document;
using DrawingTool = SOLVARIO.UI.Drawing.DrawingTool;

namespace SOLVARIO.Controls.DrawingTools
{
    abstract class ToolObject : Tool
    {
        Cursor _toolCursor;

        protected Cursor ToolCursor
        {
            get { return _toolCursor; }
            set { _toolCursor = value; }
        }

        protected GraphicsBase _lastDrownObject;
        protected bool _lastDrownObjectToBottom;

        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            //Base class does nothing
        }

        public override void OnMouseUp(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            if (_lastDrownObject != null)
            {
                // Normalize runs before the size check, so the check sees the shape's final
                // geometry.
                _lastDrownObject.Normalize();
            }
        
            drawingCanvas.ReleaseMouseCapture();

            if (_lastDrownObject != null)
            {
                if (_lastDrownObject.IsZeroSize())
                {
                    // A click without a drag leaves a zero-size shape. The shape is removed and
                    // the canvas switches back to the pointer tool.
                    drawingCanvas.DrawingTool = DrawingTool.Pointer;
                    drawingCanvas.Drawings.Remove(_lastDrownObject);
                }
                else
                {
                    _messenger.Publish("msg.drawings.dodraw", new DoDrawMessage(DrawingTool.None, _lastDrownObject, _lastDrownObjectToBottom));
                }
            }
            // Cleared so that a later mouse-up without a new mouse-down does nothing.
            _lastDrownObject = null;
        }

        public override void SetCursor(DrawingCanvas drawingCanvas)
        {
            drawingCanvas.Cursor = _toolCursor;
        }

        protected void AddNewObject(DrawingCanvas drawingCanvas, GraphicsBase objectToDraw, bool toBottom = false)
        {

            // There is at most only one selected object at a time
            HelperFunctions.UnselectAll(drawingCanvas);
            objectToDraw.IsSelected = true;

            _lastDrownObject = objectToDraw;
            _lastDrownObjectToBottom = toBottom;

            drawingCanvas._lastDrownObject = objectToDraw;

            if (toBottom)
            {
                // Index 0 puts the graphic first in Drawings instead of last.
                drawingCanvas.Drawings.Insert(0, objectToDraw);
            }
            else
            {
                drawingCanvas.Drawings.Add(objectToDraw);
            }

            // Capturing keeps move and up events coming to this canvas even when the pointer
            // leaves it; OnMouseUp releases the capture.
            drawingCanvas.CaptureMouse();

            _messenger.Publish("msg.drawings.selectionchanged", new SelectionChangedMessage());
        }
    }
}
