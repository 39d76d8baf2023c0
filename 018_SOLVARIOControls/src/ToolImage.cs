/*
 * Places an image shape. Mouse down creates a one-unit GraphicsImage at the pointer with the
 * canvas scale and a null last argument, and the tool reuses the rectangle cursor resource. All
 * other mouse handling comes from ToolRectangle.
 */
using System.Windows.Input;
using System.IO;
using System.Windows;
using Point = System.Windows.Point;

namespace SOLVARIO.Controls
{
	class ToolImage : ToolRectangle
	{
        /// <summary>
        /// The base ToolRectangle constructor runs first and sets a cursor from the same resource;
        /// this constructor replaces it with a new instance.
        /// </summary>
        public ToolImage()
		{
			MemoryStream stream = new MemoryStream(Properties.Resources.Rectangle);
			ToolCursor = new Cursor(stream);
		}
		
		public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
		{
			Point p = e.GetPosition(drawingCanvas);
			GraphicsImage go = new GraphicsImage(
                new Point(p.X, p.Y), new Point(p.X + 1.0, p.Y + 1.0),
                drawingCanvas.ActualScale, null);
			AddNewObject(drawingCanvas, go, false);
		}
	}
}
