/*
 * Draws a marker of four thick arms around Location, pointing left, up, right and down, with an
 * empty gap at the centre. Changing Stroke or StrokeThickness rebuilds the pens, but only when Set
 * reports a changed value.
 */
using System.Drawing;

namespace SOLVARIO.Capturing
{
    public class SurfaceDrawingCross : SurfaceDrawing
    {
        private Color _stroke;
        private double _strokeThickness;

        private Point _location;

        /// <summary>
        /// _penBold is four times as wide as _pen and is the one DrawCross uses.
        /// </summary>
        protected Pen _pen;
        protected Pen _penBold;

        public SurfaceDrawingCross(Color stroke, double strokeThickness, Point location)
        {
            _stroke = stroke;
            _strokeThickness = strokeThickness;
            _location = location;
            RebuildPen();
        }

        public Color Stroke
        {
            get { return _stroke; }
            set
            {
                if (Set("Stroke", ref _stroke, value))
                    RebuildPen();
            }
        }

        public double StrokeThickness
        {
            get { return _strokeThickness; }
            set
            {
                if (Set("StrokeThickness", ref _strokeThickness, value))
                    RebuildPen();
            }
        }

        public Point Location
        {
            get { return _location; }
            set
            {
                Set("Location", ref _location, value);
            }
        }

        protected override void DrawInternal(Graphics context)
        {
            base.DrawInternal(context);
            DrawCross(context);
        }

        /// <summary>
        /// Each arm runs from 25 to 50 pixels away from the centre. Example: at Location (100,100)
        /// the left arm goes from (75,100) to (50,100) and the top arm from (100,75) to (100,50).
        /// </summary>
        private void DrawCross(Graphics context)
        {
            Point center = Location;
            int lenghthOfLinePart = 25;

            Point start = new Point(center.X - lenghthOfLinePart, center.Y);
            context.DrawLine(_penBold, start, new Point(start.X - lenghthOfLinePart, start.Y));

            start = new Point(center.X, center.Y - lenghthOfLinePart);
            context.DrawLine(_penBold, start, new Point(start.X, start.Y - lenghthOfLinePart));

            start = new Point(center.X + lenghthOfLinePart, center.Y);
            context.DrawLine(_penBold, start, new Point(start.X + lenghthOfLinePart, start.Y));

            start = new Point(center.X, center.Y + lenghthOfLinePart);
            context.DrawLine(_penBold, start, new Point(start.X, start.Y + lenghthOfLinePart));
        }

        /// <summary>
        /// The pens are rebuilt from the current property values, so the fields must be assigned
        /// before this is called, as the constructor does.
        /// </summary>
        protected void RebuildPen()
        {
            _pen = new Pen(Stroke, (float)StrokeThickness);
            _penBold = new Pen(Stroke, (float)StrokeThickness * 4);
        }
    }
}
