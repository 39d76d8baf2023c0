/*
 * A numbered line drawing: a segment between two points with a filled badge showing the sequence
 * number. The badge is drawn over the end point. The drawing has two drag handles, one for each
 * end. Hit testing, rectangle intersection and handle moves all work on the stored points, and
 * every move redraws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace SOLVARIO.UI.Data
{
    [Serializable]
    public class UIMediaDrawingSequence : UIMediaDrawingLineBase
    {
        protected Point _lineStart;
        protected Point _lineEnd;
        /// <summary>
        /// The number printed in the badge; its digit count also sets the horizontal text offset.
        /// </summary>
        protected Int32 _sequenceId;

        public UIMediaDrawingSequence(Guid id, Color stroke, Double strokeThickness, UIMediaDashStyle strokeDash, UIMediaShadowType effectShadow, Point lineStart, Point lineEnd, Int32 sequenceId)
            : base(id, stroke, strokeThickness, strokeDash, effectShadow)
        {
            _lineStart = lineStart;
            _lineEnd = lineEnd;
            _sequenceId = sequenceId;
        }

        public Point Start
        {
            get { return _lineStart; }
            set { _lineStart = value; }
        }
        public Point End
        {
            get { return _lineEnd; }
            set { _lineEnd = value; }
        }

        protected override void DrawInternal(DrawingContext drawingContext)
        {
            // End is passed as the start argument, so the badge is centred on _lineEnd and the
            // segment runs from there to _lineStart.
            this.DrawLineGeometry(drawingContext, _lineEnd, _lineStart, this.Stroke, this.StrokeThickness);
            base.DrawInternal(drawingContext);
        }
        public override Boolean Contains(Point point)
        {
            LineGeometry lineGeometry = new LineGeometry(_lineStart, _lineEnd);
            // The point counts as inside when it lies within a stroke LineHitTestWidth wide along
            // the segment; the badge circle is not part of this test.
            return lineGeometry.StrokeContains(new Pen(Brushes.Black, LineHitTestWidth), point);
        }
        public override Int32 HandleCount
        {
            get
            {
                return 2;
            }
        }
        public Int32 SequenceId
        {
            get { return _sequenceId; }
            set { _sequenceId = value; }
        }
        public override Point GetHandle(Int32 handleNumber)
        {
            // Handle 1 is Start; any other number, including out-of-range ones, returns End.
            return handleNumber == 1 ? _lineStart : _lineEnd;
        }
        public override Boolean IsZeroSize()
        {
            // Returns false for any points, even when Start and End coincide.
            return false;
        }
        public override Int32 MakeHitTest(Point point)
        {
            // Handles are tested before the line, and only while the drawing is selected. The
            // result is 1 or 2 for a handle, 0 for the line and -1 for a miss.
            if (IsSelected)
                for (Int32 i = 1; i <= HandleCount; i++)
                    if (GetHandleRectangle(i).Contains(point))
                        return i;
            if (Contains(point))
                return 0;
            return -1;
        }
        public override Boolean IntersectsWith(Rect rectangle)
        {
            RectangleGeometry rect = new RectangleGeometry(rectangle);
            LineGeometry line = new LineGeometry(_lineStart, _lineEnd);
            PathGeometry path = line.GetWidenedPathGeometry(new Pen(Brushes.Black, LineHitTestWidth));
            // The segment is widened by the hit-test pen into an area; a non-empty overlap between
            // that area and the rectangle means they intersect.
            return !Geometry.Combine(rect, path, GeometryCombineMode.Intersect, null).IsEmpty();
        }
        public override Cursor GetHandleCursor(Int32 handleNumber)
        {
            return ((handleNumber == 1) || (handleNumber == 2)) ? System.Windows.Input.Cursors.SizeAll : SOLVARIO.Controls.HelperFunctions.DefaultCursor;
        }
        public override void MoveHandleTo(Point point, Int32 handleNumber)
        {
            // Mirrors GetHandle: 1 moves Start, and every other number moves End.
            if (handleNumber == 1)
                _lineStart = point;
            else
                _lineEnd = point;
            this.ReDraw();
        }
        protected override void MoveInternal(Double deltaX, Double deltaY)
        {
            _lineStart.X += deltaX;
            _lineStart.Y += deltaY;
            _lineEnd.X += deltaX;
            _lineEnd.Y += deltaY;
            this.ReDraw();
        }

        private void DrawLineGeometry(DrawingContext drawingContext, Point start, Point end, Color outline, Double lineWidth)
        {
            // Layers in order: an outer disc in the stroke colour, the line, a white ring of
            // radius 16, then an inner disc of radius 13. The line therefore shows beneath the
            // white ring but over the outer disc.
            drawingContext.DrawEllipse(new SolidColorBrush(outline), null, start, 17.3, 18.3);

            Pen pen = new Pen(new SolidColorBrush(outline), lineWidth) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
            drawingContext.DrawLine(pen, start, end);

            drawingContext.DrawEllipse(new SolidColorBrush(Colors.White), null, start, 16, 16);
            drawingContext.DrawEllipse(new SolidColorBrush(outline), null, start, 13, 13);

            FormattedText text = new FormattedText(_sequenceId.ToString(), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 18, new SolidColorBrush(Colors.White));
            // Rough centring of the 18-point number: sequence 7 is shifted 5 left and 10 up, while
            // sequence 12 is shifted 10 left.
            var movePoint = 10;
            if (_sequenceId < 10)
            {
                movePoint = 5;
            }

            drawingContext.DrawText(text, new Point(start.X - movePoint, start.Y - 10));
        }
    }
}
