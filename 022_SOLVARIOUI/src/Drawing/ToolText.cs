/*
 * Drawing tool that places a text object. On mouse-down it adds a 1×1 text drawing at the cursor,
 * built from the canvas's current drawing defaults. On mouse-up it normalizes the last drawn
 * object and returns the canvas to the pointer tool. It then removes that object if it has zero
 * size, or announces it through the messenger and starts text editing on it.
 */
using System;
using System.Windows.Input;
using System.IO;
using SOLVARIO.UI.Data;
using SOLVARIO.Common;
using SOLVARIO.Controls;
using SOLVARIO.UI.Properties;

namespace SOLVARIO.UI.Drawing
{
    class ToolText : ToolRectangleBase
    {
        #region Init

        public ToolText( )
        {

            // Create tool cursor
            MemoryStream cursor = new MemoryStream( Resources.Text );
            // Builds the tool cursor from the bytes of the Text resource.
            ToolCursor = new Cursor( cursor );
        }

        #endregion

        #region IDrawingTool methods
        

        public override void OnMouseDown( DrawingCanvas drawingCanvas, MouseButtonEventArgs e )
        {
            var mousePoint = e.GetPosition(drawingCanvas);
            var prms = drawingCanvas.DrawingDefaults;
            // The font is cloned so that later edits to this text leave the canvas defaults
            // unchanged; the 1×1 rectangle fixes the text's position at the click point.
            AddNewObject(drawingCanvas,
                             new UIMediaDrawingText(
                                 Guid.NewGuid(),
                                 String.Empty, 
                                 prms.Font.Clone(),
                                 new System.Windows.Rect(mousePoint.X, mousePoint.Y, 1, 1),
                                 prms.Fill,
                                 prms.Stroke,
                                 prms.StrokeThickness,
                                 prms.StrokeDash,
                                 prms.EffectShadow
                                 ), false);
            
        }

        public override void OnMouseUp( DrawingCanvas drawingCanvas, MouseButtonEventArgs e )
        {
            // Normalize runs before the zero-size check, so that check sees the normalized bounds.
            if (_lastDrownObject != null)
                _lastDrownObject.Normalize();
 
            // The canvas reverts to Pointer after every placement, so each new text needs the tool
            // chosen again.
            drawingCanvas.DrawingTool = DrawingTool.Pointer;
            drawingCanvas.Cursor = HelperFunctions.DefaultCursor;
            drawingCanvas.ReleaseMouseCapture( );
            if ( _lastDrownObject != null)
            {
                // A zero-size drawing is removed without any message being published.
                if (_lastDrownObject.IsZeroSize())
                {
                    drawingCanvas.DrawingTool = DrawingTool.Pointer;
                    drawingCanvas.Drawings.Remove(_lastDrownObject);
                
                }
                else
                {
                    // Published before editing starts, carrying the scope id and DrawingTool.None.
                    _messenger.PublishInContext(new DrawingsMsg.OnDrawingDrownMessage(ScopeId, DrawingTool.None, _lastDrownObject, false));
                    var lastDrownText = _lastDrownObject as UIMediaDrawingText;
                 
                    // Editing starts only when the drawing is a UIMediaDrawingText.
                    if (lastDrownText != null)
                      lastDrownText.StartEditing(drawingCanvas);
                }
            }
            // Cleared so that a later mouse-up with no new mouse-down does not act on this drawing
            // again.
            _lastDrownObject = null;
        }

        #endregion
    }
}
