/*
 * Implements the selection pointer. Pressing a handle of a selected object starts a resize,
 * pressing an object's body starts a move, and pressing empty space starts a rubber-band group
 * selection. The chosen mode, the last and start points and the resized object are fields carried
 * from OnMouseDown through OnMouseMove to OnMouseUp. OnMouseUp finishes the gesture, publishes a
 * moved message for moves and resets the mode. A selection-changed message is published on every
 * press and on every release while the mouse is captured.
 */
using System.Windows.Input;
using System.Linq;
using static SOLVARIO.Core.Messages.Document;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using static SOLVARIO.Core.Messages.Drawings;

namespace SOLVARIO.Controls
{
	class ToolPointer : DrawingTools.Tool
	{
		private Point _lastPoint = new Point(0, 0);
		private Point _startMovePoint = new Point(0, 0);

      // Selection modes
		private SelectionMode _selectMode;
		private GraphicsBase _resizedObject;
		private int _resizedObjectHandle;

        /// <summary>
        /// The gesture kind chosen on mouse down. OnMouseMove and OnMouseUp branch on it, and it
        /// returns to None after each release.
        /// </summary>
        private enum SelectionMode
        { 
            None,
            Move,
            Size,
            GroupSelection
        }

		public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
		{
			Point p = e.GetPosition(drawingCanvas);

		    _selectMode = SelectionMode.None;
             
            GraphicsBase gs;
			GraphicsBase selected = null;
			// Do first hit test for resizing
			for (int i = drawingCanvas.Drawings.Count - 1; i >= 0; i--)
			{
				// Scans from the last drawing back to the first, so later entries are hit first.
				// Only objects that are already selected are tested for handles here.
				gs = drawingCanvas[i];
				if (gs.IsSelected)
				{
					// A positive result is a handle number and 0 means the body was hit. Any other
					// result is treated as a miss.
					int handleNumber = gs.MakeHitTest(p);

					if (handleNumber > 0)
					{
						_selectMode = SelectionMode.Size;
						_resizedObject = gs;
						_resizedObjectHandle = handleNumber;

						// A resize narrows the selection to the single object being resized.
						HelperFunctions.UnselectAll(drawingCanvas);
						gs.IsSelected = true;

						break;
					}
				}
			}
            // Second hit test for moving
         if (_selectMode == SelectionMode.None)
			for (int i = drawingCanvas.Drawings.Count - 1; i >= 0; i--)
			{
				// Runs only when no handle was hit. The move target is the first object, counting
				// from the end, whose hit test returns 0.
				gs = drawingCanvas[i];

				if (gs.MakeHitTest(p) == 0)
				{
					selected = gs;
					break;
				}
			}

			if (selected != null)
			{
				_selectMode = SelectionMode.Move;

				// Clicking an object that is already selected keeps the rest of the selection, so
				// the whole group moves. Clicking an unselected object replaces the selection
				// unless exactly Control is held.
				if (Keyboard.Modifiers != ModifierKeys.Control && !selected.IsSelected)
				{
					HelperFunctions.UnselectAll(drawingCanvas);
				}

				selected.IsSelected = true;

				drawingCanvas.Cursor = Cursors.SizeAll;

				// Press position, used on release to report the total offset of the move.
				_startMovePoint = p;
			}

			if (_selectMode == SelectionMode.None)
			{
				if (Keyboard.Modifiers != ModifierKeys.Control)
				{
					HelperFunctions.UnselectAll(drawingCanvas);
				}

				// On a press in empty space, a one-unit rubber band is appended to
				// InternalGraphics. OnMouseMove and OnMouseUp find it there as the last element.
				GraphicsSelectionRectangle selectRect = new GraphicsSelectionRectangle(
					new Point(p.X, p.Y), new Point(p.X + 1.0, p.Y + 1.0), drawingCanvas.ActualScale);
				drawingCanvas.InternalGraphics.Add(selectRect);

				_selectMode = SelectionMode.GroupSelection;
			}

			_lastPoint = p;
			
			// Capture the mouse until the left button is released.
			drawingCanvas.CaptureMouse();

            _messenger.Publish("msg.drawings.selectionchanged", new SelectionChangedMessage());
		}
		
		public override void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e)
		{
			if (e.MiddleButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
			{
				drawingCanvas.Cursor = HelperFunctions.DefaultCursor;
				return;
			}

			Point point = e.GetPosition(drawingCanvas);

			// With the left button up, the pointer is only hovering. The first drawing, scanning
			// from index 0, with a handle under the pointer supplies the cursor; if there is none,
			// the default cursor is used.
			if (e.LeftButton == MouseButtonState.Released)
			{
				Cursor rightCursor = null;
				for (int i = 0; i < drawingCanvas.Drawings.Count; i++)
				{
					int handleNumber = drawingCanvas[i].MakeHitTest(point);

					if (handleNumber > 0)
					{
						rightCursor = drawingCanvas[i].GetHandleCursor(handleNumber);
						break;
					}
				}

				if (rightCursor == null)
				{
					rightCursor = HelperFunctions.DefaultCursor;
				}

				drawingCanvas.Cursor = rightCursor;
				return;
			}
          if (!drawingCanvas.IsMouseCaptured) return;

			// These deltas are measured from the previous move event, not from the press. Example:
			// last point (100, 50) and current point (104, 47) move every selected object by (4,
			// -3).
			double deltaHor = point.X - _lastPoint.X;
			double deltaVert = point.Y - _lastPoint.Y;

			// save current point
			_lastPoint = point;

			// Resize passes the absolute pointer position to the handle, while move applies the
			// incremental delta to every selected object.
			if (_selectMode == SelectionMode.Size && _resizedObject != null)
			{
				_resizedObject.MoveHandleTo(point, _resizedObjectHandle);
			}

			if (_selectMode == SelectionMode.Move)
			{
				foreach (GraphicsBase o in drawingCanvas.Selection)
				{
					o.Move(deltaHor, deltaVert);
				}
			}

			if (_selectMode == SelectionMode.GroupSelection)
			{
				// The group rectangle is the last internal graphic, and its handle 5 follows the
				// pointer.
				GraphicsBase o = drawingCanvas.InternalGraphics[drawingCanvas.InternalGraphics.Count - 1] as GraphicsBase;
				o.MoveHandleTo(point, 5);
			}
		}

		public override void OnMouseUp(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
		{
			// The mouse has not been captured, so just return.
			if (!drawingCanvas.IsMouseCaptured)
			{
				drawingCanvas.Cursor = HelperFunctions.DefaultCursor;
				_selectMode = SelectionMode.None;
				return;
			}
         
			// Whatever the mode, any resized object is normalized and the reference is cleared.
			if (_resizedObject != null)
			{
				_resizedObject.Normalize();
				_resizedObject = null;
			}

			if (_selectMode == SelectionMode.Move)
			{
				Point endPoint = e.GetPosition(drawingCanvas);
				// Total offset from press to release: pressing at (100, 50) and releasing at (130,
				// 40) reports deltaX 30 and deltaY -10, together with the ids of all selected
				// drawings.
				double deltaX = endPoint.X - _startMovePoint.X;
				double deltaY = endPoint.Y - _startMovePoint.Y;

                _messenger.Publish("msg.drawings.drawingsmoved", 
                    new DrawingsMovedMessage(drawingCanvas.Selection.Select(s => s.Id).ToArray(), _startMovePoint, deltaX, deltaY));
            }

			if (_selectMode == SelectionMode.GroupSelection)
			{
				GraphicsSelectionRectangle selectRect = 
					drawingCanvas.InternalGraphics[drawingCanvas.InternalGraphics.Count - 1] as GraphicsSelectionRectangle;
				// The null check skips selection when the last internal graphic is not a selection
				// rectangle.
				if (selectRect != null)
				{
					selectRect.Normalize();
					System.Windows.Rect rect = selectRect.Rectangle;
					drawingCanvas.InternalGraphics.Remove(selectRect);

					// Every drawing that intersects the normalized band is added to the selection.
					// Earlier selections stay, because the press already cleared them unless
					// Control was held.
					bool checkIntersection(GraphicsBase g) { return g.IntersectsWith(rect); }
					var l = drawingCanvas.Drawings.Where(checkIntersection);
					foreach (GraphicsBase go in l)
					{
						go.IsSelected = true;
					}
				}
			}

			// call to release 
			drawingCanvas.ReleaseMouseCapture();

			// Set tool cursor
			drawingCanvas.Cursor = HelperFunctions.DefaultCursor;

			_selectMode = SelectionMode.None;

			// Publish selection changed message
			_messenger.Publish("msg.drawings.selectionchanged", new Core.Messages.Drawings.SelectionChangedMessage());
		}
		
		/// <summary>
		/// Sets the default cursor. Handle-specific cursors are chosen later in OnMouseMove.
		/// </summary>
		public override void SetCursor(DrawingCanvas drawingCanvas)
		{
			drawingCanvas.Cursor = HelperFunctions.DefaultCursor;
		}
	}
}
