/*
 * Draws a straight segment from Start to End with the pen inherited from SurfaceDrawingLineBase,
 * on top of whatever the base class draws.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SOLVARIO.Capturing
{
    public class SurfaceDrawingLine : SurfaceDrawingLineBase
    {
        private Point _start;
        private Point _end;

        public SurfaceDrawingLine(Color stroke, double strokeThickness, DashStyle strokeDash, Point start, Point end) : base(stroke, strokeThickness, strokeDash)
        {
            _start = start;
            _end = end;
        }

        public Point Start
        {
            get { return _start; }
            set { Set("Start", ref _start, value); }
        }

        public Point End
        {
            get { return _end; }
            set { Set("End", ref _end, value); }
        }

        /// <summary>
        /// Assigns both fields directly, bypassing Set, then asks for one ReDraw after both points
        /// have moved.
        /// </summary>
        public void ChangeCoord(Point start, Point end)
        {
            _start = start;
            _end = end;
            ReDraw();
        }

        protected override void DrawInternal(Graphics context)
        {
            base.DrawInternal(context);
            DrawLineGeometry(context);
        }

        /// <summary>
        /// Draws the actual line.
        /// </summary>
        /// <param name="context">The graphics to draw on.</param>
        public void DrawLineGeometry(Graphics context)
        {
            context.DrawLine(_pen, Start, End);
        }
    }
}
