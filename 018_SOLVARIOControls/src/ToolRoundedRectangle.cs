/*
 * Draws a rounded rectangle. It inherits ToolRectangle's behavior and overrides only mouse down,
 * creating a one-unit GraphicsRoundedRectangle with the canvas's shape options, font options and
 * scale.
 */
using System.Windows.Input;
using System.IO;
using System.Windows;
using Point = System.Windows.Point;

namespace SOLVARIO.Controls
{
	class ToolRoundedRectangle : ToolRectangle
	{
		/// <summary>
		/// Runs after the ToolRectangle constructor and replaces its cursor with a fresh one from
		/// the same resource.
		/// </summary>
		public ToolRoundedRectangle()
		{
			MemoryStream stream = new MemoryStream(Properties.Resources.Rectangle);
			ToolCursor = new Cursor(stream);
		}
		
		public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
		{
			Point p = e.GetPosition(drawingCanvas);
			GraphicsRoundedRectangle go = new GraphicsRoundedRectangle(
				new Point(p.X, p.Y), new Point(p.X + 1.0, p.Y + 1.0),
                drawingCanvas.ShapeOptions.Map(), null, drawingCanvas.FontOptions.Map(), drawingCanvas.ActualScale);
			AddNewObject(drawingCanvas, go, false);
		}
	}
}
