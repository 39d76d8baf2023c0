/*
 * Places numbered sequence marks. Each mouse down takes the next number from the canvas counter
 * and creates a one-unit shape at the pointer, and dragging with the left button held moves the
 * shape's handle 2.
 */
using System.Windows.Input;
using System.IO;
using System.Windows;
using Point = System.Windows.Point;

namespace SOLVARIO.Controls
{
	class ToolSequence : DrawingTools.ToolObject
	{
		public ToolSequence()
		{
			MemoryStream stream = new MemoryStream(Properties.Resources.Sequence);
			ToolCursor = new Cursor(stream);
		}
		
		public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
		{
			Point p = e.GetPosition(drawingCanvas);
			// The pre-increment writes the counter back before the number is used: if
			// MaxAddedSequence is 3, the new mark gets 4 and the counter becomes 4.
			int num = ++drawingCanvas.MaxAddedSequence;
			GraphicsSequence go = new GraphicsSequence(num,
				new Point(p.X, p.Y), new Point(p.X + 1.0, p.Y + 1.0),
                drawingCanvas.ShapeOptions.Map(), drawingCanvas.ActualScale);
			AddNewObject(drawingCanvas, go, false);
		}
		
		public override void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e)
		{
			// Set tool cursor
			drawingCanvas.Cursor = ToolCursor;

			if (e.LeftButton == MouseButtonState.Pressed && _lastDrownObject != null)
				_lastDrownObject.MoveHandleTo(e.GetPosition(drawingCanvas), 2);
		}
	}
}
