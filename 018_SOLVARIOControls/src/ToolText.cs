/*
 * Creates a text box by dragging. Mouse down adds an empty one-unit GraphicsText. Mouse up
 * normalizes it, switches the canvas back to the pointer tool, and then either discards it or
 * publishes it and starts in-place editing.
 */
using System.Windows.Input;
using System.IO;
using System.Windows;
using Point = System.Windows.Point;
using static SOLVARIO.Core.Messages.Document;
using DrawingTool = SOLVARIO.UI.Drawing.DrawingTool;

namespace SOLVARIO.Controls
{
	class ToolText : ToolRectangleBase
	{
		public ToolText()
		{
			MemoryStream stream = new MemoryStream(Properties.Resources.Text);
			ToolCursor = new Cursor(stream);
		}
		
		public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
		{
			Point p = e.GetPosition(drawingCanvas);
			GraphicsText go = new GraphicsText(string.Empty,
				new Point(p.X, p.Y), new Point(p.X + 1.0, p.Y + 1.0),
                drawingCanvas.ShapeOptions.Map(), drawingCanvas.FontOptions.Map(), drawingCanvas.ActualScale);
			AddNewObject(drawingCanvas, go, false);
		}

		public override void OnMouseUp(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
		{
			// Normalize runs before the zero-size check, so that check sees the final corner
			// order.
			if (_lastDrownObject != null)
				_lastDrownObject.Normalize();
         // The tool switches to Pointer on every release, before the new object is examined.
         drawingCanvas.DrawingTool = DrawingTool.Pointer;
			drawingCanvas.Cursor = HelperFunctions.DefaultCursor;
			drawingCanvas.ReleaseMouseCapture();

			if (_lastDrownObject != null)
			{
				// A click without a drag leaves a zero-size box, which is removed from Drawings
				// and never published. A box with real size is published on the dodraw topic with
				// DrawingTool.None.
				if (_lastDrownObject.IsZeroSize())
				{
					drawingCanvas.DrawingTool = DrawingTool.Pointer;
				   drawingCanvas.Drawings.Remove(_lastDrownObject);
				}
				else
				{
					// publish the message
               _messenger.Publish("msg.drawings.dodraw", new DoDrawMessage(DrawingTool.None, _lastDrownObject, false));

					// Only a GraphicsText enters editing mode. After either branch,
					// _lastDrownObject is cleared so the next press starts fresh.
					GraphicsText gst = _lastDrownObject as GraphicsText;
					if (gst != null)
					{
						// Start editing mode, allowing user to input text in
						// the current textbox and hide any previous textbox
						gst.StartEditing(drawingCanvas);
					}
				}
			}

			// save last drown object
			_lastDrownObject = null;
		}
	}
}
