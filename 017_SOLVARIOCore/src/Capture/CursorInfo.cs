using System.Linq;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows.Forms;

namespace SOLVARIO.Core.Capture
{
	/// <summary>
	/// Represens cursor movement info: coordinates, appearance
	/// </summary>
	public class CursorInfo
	{
		//all cursors isn't the same size, so we should draw it from preset point
		public Point HighlightPoint { get; set; }

		/// <summary>
		/// Mouse button involved in the captured action.
		/// </summary>
		public MouseButtons MouseButton { get; set; }
		/// <summary>
		/// Cursor position at the time of capture.
		/// </summary>
		public Point CursorLocation { get; set; }
		/// <summary>
		/// Image of the cursor, to be drawn over the screenshot.
		/// </summary>
		public BitmapSource Cursor { get; set; }
	}
}
