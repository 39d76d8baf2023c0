/*
 * Turns mouse input on a surface window into a chosen region. While the pointer hovers, the window
 * under it is highlighted. A left-button drag draws a rectangle instead, and a release inside the
 * current rectangle confirms it. Mode carries the state between the three mouse handlers:
 * Selecting becomes Drawing on a left drag, Drawing becomes Drown on a release with nonzero size,
 * and any of them returns to Selecting on an empty drag or an outside release. SelectedRect stays
 * in zero-based surface coordinates and is converted to screen coordinates only for window lookup
 * and cursor data.
 */
using System;
using System.Windows;
using System.Windows.Input;
using fd = System.Drawing;
using wf = System.Windows.Forms;

namespace SOLVARIO.Capturing
{
    public class SurfaceAreaManager
    {
        /// <summary>
        /// Location of the last mouse event. When a left-button move starts a drag, this becomes
        /// the drag's anchor.
        /// </summary>
        protected fd.Point _previous;
        protected OSWindowManager _windowManager;
        private fd.Point _drawingStartPoint;

        public SurfaceAreaManager(SurfaceWindow window, bool includeControls)
        {
            _windowManager = new OSWindowManager(includeControls);
            // Both handles are added before Refresh, so the refreshed window list already leaves
            // them out.
            _windowManager.IgnoreWindows.Add(window.Handle);
            if (window.OwnerHandle != IntPtr.Zero)
                _windowManager.IgnoreWindows.Add(window.OwnerHandle);
            _windowManager.Refresh();

            window.MouseDown += new wf.MouseEventHandler(OnMouseDown);
            window.MouseUp += new wf.MouseEventHandler(OnMouseUp);
            window.MouseMove += new wf.MouseEventHandler(OnMouseMove);
        }

        public Rect SelectedRect { get; protected set; }
        public CursorInfo Cursor { get; protected set; }

        /// <summary>
        /// Starts as Selecting, the enum's default value.
        /// </summary>
        protected ModeType Mode { get; set; }

        public event EventHandler SelectionChanged;
        public event EventHandler Selected;

        private void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            System.Drawing.Point point = e.Location;

            _previous = point;
        }

        private void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            System.Drawing.Point point = e.Location;
            // Drown means a drawn rectangle is waiting for confirmation. In either mode, a release
            // inside the rectangle confirms it, and one outside discards it and highlights the
            // window under the pointer again. If the rectangle is empty, nothing changes.
            if (Mode == ModeType.Selecting || Mode == ModeType.Drown)
            {
                System.Drawing.Rectangle r = WpfToWinFormsHelper.ToWinForms(SelectedRect);
                if (!r.IsEmpty)
                {
                    if (r.Contains(point))
                    {
                        // Left and Right map to themselves, and every other button value maps to
                        // Middle.
                        MouseButton button = e.Button == wf.MouseButtons.Left
                            ? MouseButton.Left
                            : e.Button == wf.MouseButtons.Right
                                ? MouseButton.Right
                                : MouseButton.Middle;
                        Rect srect = WpfToWinFormsHelper.ToWpf(r);

                        Cursor = new CursorInfo(null, CursorInfo.GetCursorPosition(CaptureHelpers.ZeroBasedToScreen(srect)))
                        { ChangedButton = button };

                        RaiseSelected();
                    }
                    else
                    {
                        SelectedRect = Rect.Empty;
                        Cursor = null;
                        Mode = ModeType.Selecting;
                        FindWindow(point);
                    }
                }
            }
            else if (Mode == ModeType.Drawing)
            {
                System.Drawing.Rectangle r = WpfToWinFormsHelper.ToWinForms(SelectedRect);
                // A drag that ends where it began, such as a press and a release both at (40,40),
                // gives a zero-size rectangle and counts as a plain click that returns to window
                // selection.
                if (!r.IsEmpty && r.Width != 0 && r.Height != 0)
                {
                    Mode = ModeType.Drown;
                }
                else
                {
                    SelectedRect = Rect.Empty;
                    Cursor = null;
                    Mode = ModeType.Selecting;
                    FindWindow(point);
                }
            }
            _previous = point;
        }

        private void OnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            System.Drawing.Point point = e.Location;

            if (e.Button == wf.MouseButtons.Left)
            {
                if (Mode == ModeType.Drawing)
                {
                    // A Rect built from two points normalizes its corners, so both branches agree.
                    // For example, anchor (50,50) and pointer (20,30) give X=20, Y=30, width 30,
                    // height 20.
                    if (point.X < SelectedRect.Location.X
                        || point.Y < SelectedRect.Location.Y)
                    {
                        SelectedRect = new Rect(WpfToWinFormsHelper.ToWpf(point), WpfToWinFormsHelper.ToWpf(_drawingStartPoint));
                    }
                    else
                    {
                        SelectedRect = new Rect(
                            WpfToWinFormsHelper.ToWpf(_drawingStartPoint), WpfToWinFormsHelper.ToWpf(point));
                    }

                    RaiseSelectionChanged();
                }
                else
                {
                    // The first left-button move in Selecting or Drown mode starts a new rectangle
                    // and replaces any finished one. The rectangle itself is first updated on the
                    // next move.
                    _drawingStartPoint = _previous;
                    Mode = ModeType.Drawing;
                }
            }
            // A move that has just switched to Drawing skips this hover lookup.
            if (Mode == ModeType.Selecting)
                FindWindow(point);

            _previous = point;
        }

        private void FindWindow(System.Drawing.Point position)
        {
            // If no window is found, the selection becomes empty. SelectionChanged fires in both
            // cases.
            WindowInfo winInfo = _windowManager.GetWindowAtPoint(
                CaptureHelpers.ZeroBasedToScreen(WpfToWinFormsHelper.ToWpf(position)));

            SelectedRect = winInfo != null ? CaptureHelpers.ScreenTo0Based(winInfo.Rect) : Rect.Empty;
            RaiseSelectionChanged();
        }

        protected void RaiseSelectionChanged()
        {
            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }

        protected void RaiseSelected()
        {
            if (Selected != null)
                Selected(this, EventArgs.Empty);
        }

        protected enum ModeType
        {
            Selecting,
            Drawing,
            Drown
        }
    }
}
