using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace SOLVARIO.Controls
{
    /// <summary>
    /// Draws a line with the end marks of an arrow style. Style values follow ArrowStyle1..9 and
    /// UIMediaArrowType (FlatFlat, FlatArrow, ArrowFlat, ArrowArrow, FlatTriangle, TriangleFlat,
    /// TriangleTriangle, RoundTriangle, RoundRound); ArrowStyle.None is 0, a plain line.
    /// </summary>
    internal static class LineEnds
    {
        // 0 flat, 1 open arrow, 2 filled triangle, 3 round
        private static readonly int[] StartKind = { 0, 0, 1, 1, 0, 2, 2, 3, 3 };
        /// <summary>
        /// Both tables are indexed by style, e.g. style 4 gives a flat start and a triangle end.
        /// </summary>
        private static readonly int[] EndKind = { 0, 1, 0, 1, 2, 0, 2, 2, 3 };

        /// <summary>Open polyline through the points, for drawing and hit tests.</summary>
        public static Geometry Polyline(Point[] points)
        {
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(points[0], false, false);
                context.PolyLineTo(points.Skip(1).ToList(), true, true);
            }
            return geometry;
        }

        /// <summary>
        /// Hits the stroke widened to width, so thin lines can still be clicked. The pen's brush
        /// plays no part.
        /// </summary>
        public static bool Contains(Point[] points, Point point, double width)
        {
            return Polyline(points).StrokeContains(new Pen(Brushes.Black, width), point);
        }

        /// <summary>
        /// True when the rectangle overlaps the line widened to width, not only its centre line.
        /// </summary>
        public static bool IntersectsWith(Point[] points, Rect rectangle, double width)
        {
            var widened = Polyline(points).GetWidenedPathGeometry(new Pen(Brushes.Black, width));
            return !Geometry.Combine(new RectangleGeometry(rectangle), widened, GeometryCombineMode.Intersect, null).IsEmpty();
        }

        /// <summary>
        /// Zero size when every point is less than 2 units from the first on both axes, e.g. (0,0)
        /// and (1.5,1).
        /// </summary>
        public static bool IsZeroSize(Point[] points)
        {
            return points.All(p => Math.Abs(p.X - points[0].X) < 2 && Math.Abs(p.Y - points[0].Y) < 2);
        }

        /// <summary>
        /// Style 0 or one outside the tables draws a plain line.
        /// </summary>
        public static void Draw(DrawingContext drawingContext, Pen pen, Point start, Point end, int style)
        {
            drawingContext.DrawLine(pen, start, end);
            if (style <= 0 || style >= StartKind.Length)
                return;
            // The start mark takes End as its origin, so it points away from the line.
            DrawEnd(drawingContext, pen, start, end, StartKind[style]);
            DrawEnd(drawingContext, pen, end, start, EndKind[style]);
        }

        private static void DrawEnd(DrawingContext drawingContext, Pen pen, Point tip, Point from, int kind)
        {
            // Marks grow with the pen, but are at least 8 units: thickness 2 gives 8, thickness 4
            // gives 12.
            var size = Math.Max(pen.Thickness * 3, 8);
            // A round end is a disk of that diameter. It is drawn before the direction check, so
            // it shows even when both ends coincide.
            if (kind == 3)
                drawingContext.DrawEllipse(pen.Brush, null, tip, size / 2, size / 2);
            var dir = tip - from;
            // A zero direction cannot be normalized, so no arrow is drawn then.
            if (kind == 0 || kind == 3 || dir.Length == 0)
                return;
            dir.Normalize();
            var normal = new Vector(-dir.Y, dir.X) * (size / 2);
            // Base corners lie size back from the tip and size/2 to either side: for thickness 4,
            // 12 back and 6 across.
            Point p1 = tip - dir * size + normal, p2 = tip - dir * size - normal;
            if (kind == 1)
            {
                var arrowPen = new Pen(pen.Brush, pen.Thickness) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
                drawingContext.DrawLine(arrowPen, tip, p1);
                drawingContext.DrawLine(arrowPen, tip, p2);
                return;
            }
            // A filled closed triangle with no outline.
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(tip, true, true);
                context.PolyLineTo(new[] { p1, p2 }, true, false);
            }
            geometry.Freeze();
            drawingContext.DrawGeometry(pen.Brush, null, geometry);
        }
    }
}
