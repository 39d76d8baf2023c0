/*
 * Canvas overlay showing the current selection as a stroked rectangle, with a rounded label giving
 * its size 10 pixels inside its top-left corner. ChangeRect keeps both drawings in step with the
 * selected Rect.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows;

namespace SOLVARIO.Capturing
{
    public class SurfaceSelectionCanvas : SurfaceCanvas
    {
        /// <summary>
        /// No fill, only a 2-pixel stroke; the initial 200×200 rectangle at (200,200) is replaced
        /// by ChangeRect.
        /// </summary>
        private SurfaceDrawingRectangle _selectionRectangle = new SurfaceDrawingRectangle(
            Color.Empty, _color, 2, new Rectangle(200, 200, 200, 200));

        /// <summary>
        /// Built with the location-only constructor, so the label fits itself to its text plus
        /// padding each time it is drawn.
        /// </summary>
        private SurfaceDrawingRectangle _sizeRect = new SurfaceDrawingRectangle(_color, _color, 1, DashStyle.Solid, new System.Drawing.Point(0, 0), 4,
          "widthXheight", new Font("Segoe UI", 8, System.Drawing.FontStyle.Bold), Color.White,
          new System.Windows.Forms.Padding(5, 3, 5, 3));

        /// <summary>
        /// _color is static, so it is set before the instance field initializers above that read
        /// it.
        /// </summary>
        protected static Color _color = ColorTranslator.FromHtml("#FFEA6F0F");

        public SurfaceSelectionCanvas(System.Windows.Forms.Control container) : base(container)
        {
            Drawings.Add(_selectionRectangle);
            Drawings.Add(_sizeRect);
        }

        public Rect Rect { get; protected set; }

        /// <summary>
        /// Example: a selection at (50,40) of 300×200 puts the label at (60,50) with text
        /// "300x200". An empty selection hides the label while still passing the empty rectangle to
        /// the outline.
        /// </summary>
        public void ChangeRect(Rect rect)
        {
            Rect = rect;
            _selectionRectangle.Rect = rect.ToWinForms();


            if (!rect.IsEmpty)
            {
                _sizeRect.Show();
                _sizeRect.Rect = new System.Drawing.Rectangle((int)rect.Location.X + 10, (int)rect.Location.Y + 10, 0, 0);
                _sizeRect.Text = String.Format("{0}x{1}", rect.Width, rect.Height);
            }
            else
            {
                _sizeRect.Hide();
            }
        }
    }
}
