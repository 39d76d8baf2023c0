using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SOLVARIO.Controls;

namespace SOLVARIO.UI.Data
{
    /// <summary>
    /// A straight line with end marks of its arrow type; handle 1 is Start, handle 2 is End.
    /// </summary>
    [Serializable]
    public class UIMediaDrawingLine : UIMediaDrawingLineBase
    {
        private UIMediaArrowType _arrowType;

        public UIMediaDrawingLine(Guid id, Color stroke, double strokeThickness, UIMediaDashStyle strokeDash, UIMediaShadowType effectShadow, UIMediaArrowType arrowType, Point start, Point end)
            : base(id, stroke, strokeThickness, strokeDash, effectShadow)
        {
            _arrowType = arrowType;
            Start = start;
            End = end;
        }

        public UIMediaArrowType ArrowType
        {
            get { return _arrowType; }
            set { Set("ArrowType", ref _arrowType, value); }
        }

        public Point Start { get; set; }

        public Point End { get; set; }

        protected virtual Point[] Points
        {
            get { return new[] { Start, End }; }
        }

        /// <summary>
        /// The stroke is divided by the canvas scale, e.g. thickness 4 at scale 2 draws 2 wide. A
        /// scale of 0 or below uses the thickness as is.
        /// </summary>
        protected override double ActualLineWidth
        {
            get { return _graphicsActualScale > 0 ? StrokeThickness / _graphicsActualScale : StrokeThickness; }
        }

        /// <summary>
        /// A new pen is built on each call, so changes to Stroke or StrokeDash show on the next
        /// draw.
        /// </summary>
        protected Pen StrokePen
        {
            get
            {
                return new Pen(new SolidColorBrush(Stroke), ActualLineWidth)
                {
                    DashStyle = StrokeDash.ToUI(), StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round
                };
            }
        }

        public override int HandleCount
        {
            get { return 2; }
        }

        protected override void DrawInternal(DrawingContext drawingContext)
        {
            LineEnds.Draw(drawingContext, StrokePen, Start, End, (int)ArrowType);
            base.DrawInternal(drawingContext);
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

        /// <summary>
        /// Any number other than 1 returns End.
        /// </summary>
        public override Point GetHandle(int handleNumber)
        {
            return handleNumber == 1 ? Start : End;
        }

        public override Cursor GetHandleCursor(int handleNumber)
        {
            return handleNumber >= 1 && handleNumber <= HandleCount ? Cursors.SizeAll : Cursors.Arrow;
        }

        public override bool IsZeroSize()
        {
            return LineEnds.IsZeroSize(Points);
        }

        /// <summary>
        /// Handles are tested only while selected. The result is the handle number, 0 on the line,
        /// or -1 for a miss.
        /// </summary>
        public override int MakeHitTest(Point point)
        {
            if (IsSelected)
            {
                for (int i = 1; i <= HandleCount; i++)
                    if (GetHandleRectangle(i).Contains(point))
                        return i;
            }
            return Contains(point) ? 0 : -1;
        }

        protected override void MoveInternal(double deltaX, double deltaY)
        {
            Start = new Point(Start.X + deltaX, Start.Y + deltaY);
            End = new Point(End.X + deltaX, End.Y + deltaY);
        }

        /// <summary>
        /// Any number other than 1 moves End.
        /// </summary>
        public override void MoveHandleTo(Point point, int handleNumber)
        {
            if (handleNumber == 1)
                Start = point;
            else
                End = point;
            ReDraw();
        }
    }

    /// <summary>
    /// A freehand line through its points; each point is a handle (1-based). It has no arrows.
    /// </summary>
    [Serializable]
    public class UIMediaDrawingPolyline : UIMediaDrawingLine
    {
        private readonly List<Point> _points;

        /// <summary>
        /// Start and End come from the first and last point. An empty array gives the default point
        /// for both.
        /// </summary>
        public UIMediaDrawingPolyline(Guid id, Point[] points, Color stroke, double strokeThickness, UIMediaDashStyle strokeDash, UIMediaShadowType effectShadow)
            : base(id, stroke, strokeThickness, strokeDash, effectShadow, UIMediaArrowType.None, points.FirstOrDefault(), points.LastOrDefault())
        {
            _points = new List<Point>(points);
        }

        /// <summary>
        /// Falls back to Start when there are no points, since LineEnds.Polyline reads the first
        /// point.
        /// </summary>
        protected override Point[] Points
        {
            get { return _points.Count > 0 ? _points.ToArray() : new[] { Start }; }
        }

        public Point[] GetPoints()
        {
            return _points.ToArray();
        }

        public void AddPoint(Point point)
        {
            _points.Add(point);
            ReDraw();
        }

        /// <summary>
        /// Every point is a handle, so an empty polyline has none.
        /// </summary>
        public override int HandleCount
        {
            get { return _points.Count; }
        }

        /// <summary>
        /// The stroke is drawn without LineEnds, so no arrows appear. The tracker and effects are
        /// drawn here.
        /// </summary>
        protected override void DrawInternal(DrawingContext drawingContext)
        {
            drawingContext.DrawGeometry(null, StrokePen, GetGeometry());
            if (IsSelected)
                DrawTracker(drawingContext);
            DrawEffects();
        }

        /// <summary>
        /// Out-of-range numbers are clamped, e.g. 0 gives the first point and Count+1 the last.
        /// </summary>
        public override Point GetHandle(int handleNumber)
        {
            return _points[Math.Max(0, Math.Min(_points.Count - 1, handleNumber - 1))];
        }

        protected override void MoveInternal(double deltaX, double deltaY)
        {
            for (int i = 0; i < _points.Count; i++)
                _points[i] = new Point(_points[i].X + deltaX, _points[i].Y + deltaY);
        }

        /// <summary>
        /// A number outside 1..Count moves nothing, but the line is still redrawn.
        /// </summary>
        public override void MoveHandleTo(Point point, int handleNumber)
        {
            if (handleNumber >= 1 && handleNumber <= _points.Count)
                _points[handleNumber - 1] = point;
            ReDraw();
        }
    }
}
