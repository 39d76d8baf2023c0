using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace SOLVARIO.Controls
{
    /// <summary>
    /// A straight line with the shape's arrow style; handle 1 is Start, handle 2 is End.
    /// </summary>
    public class GraphicsLine : GraphicsBase, IShapeSupport
    {
        public GraphicsLine(Point start, Point end, ShapeOptions shapeOptions, double actualScale)
            : base(shapeOptions, actualScale)
        {
            Start = start;
            End = end;
        }

        public Point Start { get; set; }

        public Point End { get; set; }

        bool IShapeSupport.ArrowSupport { get { return true; } }
        bool IShapeSupport.DashSupport { get { return true; } }
        bool IShapeSupport.FillSupport { get { return false; } }

        protected Pen OutlinePen
        {
            get
            {
                // Round caps and joins give rounded ends and dashes. Width is ActualLineWidth.
                return new Pen(new SolidColorBrush(ShapeOptions.OutlineColor), ActualLineWidth)
                {
                    DashStyle = ShapeOptions.DashStyle, StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round
                };
            }
        }

        /// <summary>
        /// Hit tests and geometry use Points. GraphicsPolyLine overrides it with all its points.
        /// </summary>
        protected virtual Point[] Points
        {
            get { return new[] { Start, End }; }
        }

        public override int HandleCount
        {
            get { return 2; }
        }

        public override void Draw(DrawingContext drawingContext)
        {
            if (drawingContext == null)
                throw new ArgumentNullException("drawingContext");
            // The line itself is drawn from Start and End only, with the arrow style as its enum
            // number.
            LineEnds.Draw(drawingContext, OutlinePen, Start, End, (int)ShapeOptions.ArrowStyle);
            base.Draw(drawingContext);
        }

        protected Geometry GetGeometry()
        {
            return LineEnds.Polyline(Points);
        }

        public override bool Contains(Point point)
        {
            return LineEnds.Contains(Points, point, LineHitTestWidth);
        }

        public override bool IntersectsWith(Rect rectangle)
        {
            return LineEnds.IntersectsWith(Points, rectangle, LineHitTestWidth);
        }

        public override Point GetHandle(int handleNumber)
        {
            // Any number other than 1, including 0 or out-of-range values, returns End.
            return handleNumber == 1 ? Start : End;
        }

        public override Cursor GetHandleCursor(int handleNumber)
        {
            // Out-of-range handle numbers get the default cursor.
            return handleNumber >= 1 && handleNumber <= HandleCount ? Cursors.SizeAll : HelperFunctions.DefaultCursor;
        }

        public override bool IsZeroSize()
        {
            return LineEnds.IsZeroSize(Points);
        }

        public override int MakeHitTest(Point point)
        {
            // Handles are tested only when selected and before the body, so a handle wins over the
            // line. Returns the handle number, 0 on the line, -1 on a miss.
            if (IsSelected)
            {
                for (int i = 1; i <= HandleCount; i++)
                    if (GetHandleRectangle(i).Contains(point))
                        return i;
            }
            return Contains(point) ? 0 : -1;
        }

        public override void Move(double deltaX, double deltaY)
        {
            Start = new Point(Start.X + deltaX, Start.Y + deltaY);
            End = new Point(End.X + deltaX, End.Y + deltaY);
            RefreshDrawing();
        }

        public override void MoveHandleTo(Point point, int handleNumber)
        {
            // Any number other than 1 moves End.
            if (handleNumber == 1)
                Start = point;
            else
                End = point;
            RefreshDrawing();
        }

        public override PropertiesGraphicsBase CreateSerializedObject()
        {
            return new PropertiesGraphicsLine(this);
        }
    }

    /// <summary>
    /// A freehand line through its points; each point is a handle (1-based).
    /// </summary>
    public class GraphicsPolyLine : GraphicsLine, IShapeSupport
    {
        private readonly List<Point> _points;

        bool IShapeSupport.ArrowSupport { get { return false; } }
        bool IShapeSupport.DashSupport { get { return false; } }

        /// <summary>
        /// points needs at least one element, or points[0] throws. Start and End take the first and
        /// last point only here.
        /// </summary>
        public GraphicsPolyLine(Point[] points, ShapeOptions shapeOptions, double actualScale)
            : base(points[0], points[points.Length - 1], shapeOptions, actualScale)
        {
            // Copied, so the caller's array is not shared.
            _points = new List<Point>(points);
        }

        protected override Point[] Points
        {
            // A copy each time, so callers can't change the points through it.
            get { return _points.ToArray(); }
        }

        public Point[] GetPoints()
        {
            return _points.ToArray();
        }

        public void AddPoint(Point point)
        {
            _points.Add(point);
            RefreshDrawing();
        }

        public override int HandleCount
        {
            get { return _points.Count; }
        }

        public override void Draw(DrawingContext drawingContext)
        {
            if (drawingContext == null)
                throw new ArgumentNullException("drawingContext");
            // The whole path is one geometry with no arrows. base.Draw is not called, so tracker
            // and effects are drawn here.
            drawingContext.DrawGeometry(null, OutlinePen, GetGeometry());
            if (IsSelected)
                DrawTracker(drawingContext);
            DrawEffects();
        }

        public override Point GetHandle(int handleNumber)
        {
            // Out-of-range handles are clamped: 0 or less gives the first point, and handle 9 of 5
            // points gives the fifth.
            return _points[Math.Max(0, Math.Min(_points.Count - 1, handleNumber - 1))];
        }

        public override void Move(double deltaX, double deltaY)
        {
            for (int i = 0; i < _points.Count; i++)
                _points[i] = new Point(_points[i].X + deltaX, _points[i].Y + deltaY);
            RefreshDrawing();
        }

        public override void MoveHandleTo(Point point, int handleNumber)
        {
            // Out-of-range handles change nothing but still trigger a redraw.
            if (handleNumber >= 1 && handleNumber <= _points.Count)
                _points[handleNumber - 1] = point;
            RefreshDrawing();
        }

        public override PropertiesGraphicsBase CreateSerializedObject()
        {
            return new PropertiesGraphicsPolyLine(this);
        }
    }
}
