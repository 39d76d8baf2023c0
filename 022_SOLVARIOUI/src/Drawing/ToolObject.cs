/*
 * Shared base for tools that create a drawing. AddNewObject makes the new drawing the only
 * selected one, stores it, adds it to Drawings, captures the mouse and publishes a
 * selection-changed message. Subclasses resize it on move. OnMouseUp normalizes it, then removes
 * it if it has zero size and switches back to the pointer tool, or otherwise publishes
 * OnDrawingDrownMessage.
 */
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using SOLVARIO.Controls;
using SOLVARIO.UI.Data;

namespace SOLVARIO.UI.Drawing
{
    internal abstract class ToolObject : Tool
    {
        private Cursor _toolCursor;
        /// <summary>
        /// The drawing being created between press and release, and null at other times.
        /// </summary>
        protected UIMediaDrawing _lastDrownObject;
        /// <summary>
        /// Whether that drawing was inserted at index 0. This value is forwarded in the drawn
        /// message.
        /// </summary>
        protected bool _lastDrownObjectToBottom;

        protected Cursor ToolCursor
        {
            get { return _toolCursor; }
            set { _toolCursor = value; }
        }

        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {}

        public override void OnMouseUp(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            if (_lastDrownObject != null)
            {
                _lastDrownObject.Normalize();
            }
            drawingCanvas.ReleaseMouseCapture();
            if (_lastDrownObject != null)
            {
                // A click without a drag leaves a zero-size drawing. It is removed instead of
                // being reported, and the selection-changed message reflects the removal.
                if (_lastDrownObject.IsZeroSize())
                {
                    drawingCanvas.DrawingTool = DrawingTool.Pointer;
                    drawingCanvas.Drawings.Remove(_lastDrownObject);

                    _messenger.PublishInContext(new DrawingsMsg.OnDrawingsSelectionChangedMessage(drawingCanvas.ScopeId)); 
                }
                else
                {
                    _messenger.PublishInContext(new DrawingsMsg.OnDrawingDrownMessage(ScopeId, DrawingTool.None,
                                                                                    _lastDrownObject,
                                                                                    _lastDrownObjectToBottom));
                }
            }
            // Cleared on every release, so a later move without a press cannot resize the previous
            // drawing.
            _lastDrownObject = null;
        }

        public override void SetCursor(DrawingCanvas drawingCanvas)
        {
            drawingCanvas.Cursor = _toolCursor;
        }

        protected void AddNewObject(DrawingCanvas drawingCanvas, UIMediaDrawing objectToDraw, bool toBottom = false)
        {
            HelperFunctions.UnselectAll(drawingCanvas);
            objectToDraw.IsSelected = true;
            _lastDrownObject = objectToDraw;
            _lastDrownObjectToBottom = toBottom;
            // The canvas keeps its own reference to the same drawing.
            drawingCanvas._lastDrownObject = objectToDraw;

            if (toBottom)
            {
                drawingCanvas.Drawings.Insert(0, objectToDraw);
            }
            else
            {
                drawingCanvas.Drawings.Add(objectToDraw);
            }

            drawingCanvas.CaptureMouse();

            _messenger.PublishInContext(new DrawingsMsg.OnDrawingsSelectionChangedMessage(drawingCanvas.ScopeId));
        }
    }
}
