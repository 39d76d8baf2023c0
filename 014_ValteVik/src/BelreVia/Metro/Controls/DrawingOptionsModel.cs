/*
 * Holds the chosen drawing tool and the default drawing parameters as bindable properties; each
 * setter goes through Set, which raises a change notification only when the new value differs.
 */
using GalaSoft.MvvmLight;
using SOLVARIO.UI.Data;
using SOLVARIO.UI.Drawing;

namespace BelreVia.Metro.Controls
{
	public class DrawingOptionsModel : ObservableObject
	{
		DrawingTool _drawingTool;
		UIMediaDrawingDefaultParams _drawingDefaults;

		public DrawingTool DrawingTool
		{
			get { return _drawingTool; }
			set { Set( "DrawingTool", ref _drawingTool, value ); }
		}

		public UIMediaDrawingDefaultParams DrawingDefaults
		{
			get { return _drawingDefaults; }
			set { Set( "DrawingDefaults", ref _drawingDefaults, value ); }
		}
	}
}
