/*
 * Draws a numbered sequence marker: a line between two points with a disc holding the sequence
 * number at one end, and supports hit testing, two drag handles and moving. Draw passes End to
 * DrawLineGeometry as its start argument, so the disc and number sit on End and the line runs back
 * to Start. Contains, IntersectsWith and MakeHitTest all test the line widened to
 * LineHitTestWidth. MoveHandleTo and Move change the endpoints and then call RefreshDrawing so the
 * new position is shown.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace SOLVARIO.Controls
{
    public class GraphicsSequence : GraphicsBase, IShapeSupport
    {
        #region Fields
        /// <summary>
        /// Endpoints of the line; GetHandle and MoveHandleTo map handle 1 to _lineStart and every
        /// other handle number to _lineEnd.
        /// </summary>
        protected Point _lineStart;
        protected Point _lineEnd;
        /// <summary>
        /// Number printed inside the disc; DrawLineGeometry shifts the text less when this value is
        /// below 10.
        /// </summary>
        protected int _sequenceId = 0;
        #endregion Fields

        #region Constructor
        public GraphicsSequence(int id, Point start, Point end, ShapeOptions shapeOptions, double actualScale) 
            : base(shapeOptions, actualScale)
        {
            _sequenceId = id;
            _lineStart = start;
            _lineEnd = end;
        }

        /// <summary>
        /// Builds sequence 1 from (0,0) to (100,100) with red and blue shape options at scale 1.
        /// </summary>
        public GraphicsSequence()
            : this(1, new Point(0, 0), new Point(100, 100), new ShapeOptions(Colors.Red, Colors.Blue), 1)
        {
        }
        #endregion Constructor

        #region GraphicsLine Specific
        public Point Start
        {
            get { return this._lineStart; }
            set { this._lineStart = value; }
        }

        public Point End
        {
            get { return this._lineEnd; }
            set { this._lineEnd = value; }
        }
        #endregion GraphicsLine Specific

        #region IShapeSupport Members
        /// <summary>
        /// Explicit interface member: reports that this shape takes no fill, and is reachable only
        /// through an IShapeSupport reference.
        /// </summary>
        bool IShapeSupport.FillSupport
        {
            get { return false; }
        }
        #endregion IShapeSupport Members

        public override void Draw(DrawingContext drawingContext)
        {
            if (drawingContext == null)
                throw new ArgumentNullException("drawingContext");
            
            // Arguments go end first, so the disc and number are drawn at End; base.Draw runs
            // afterwards, so anything it paints lands over the marker.
            DrawLineGeometry(drawingContext, this._lineEnd, this._lineStart, this.ShapeOptions.OutlineColor, this.ShapeOptions.FillColor, this.ShapeOptions.OutlineWeight);

            base.Draw(drawingContext);
        }

        public override bool Contains(Point point)
        {
            LineGeometry g = new LineGeometry(_lineStart, _lineEnd);

            // Tests the stroke only, with a pen LineHitTestWidth wide, so points near the line
            // count even when the drawn line is thinner.
            return g.StrokeContains(new Pen(Brushes.Black, LineHitTestWidth), point);
        }

        public override PropertiesGraphicsBase CreateSerializedObject()
        {
            return new PropertiesGraphicsSequence(this);
        }

        public override int HandleCount
        {
            get { return 2; }
        }

        public int SequenceId {
            get { return _sequenceId; }
            set { _sequenceId = value; } }

        public override Point GetHandle(int handleNumber)
        {
            // Any number other than 1, including 0 or out-of-range values, returns the end point.
            return handleNumber == 1 ? _lineStart : _lineEnd;
        }

        public override bool IsZeroSize()
        {
            // Never a zero sized object
            return false;
        }

        /// <summary>
        /// Returns 1 or 2 when the shape is selected and the point is inside that handle's
        /// rectangle, 0 when the point is on the line, and -1 otherwise; handles are checked first,
        /// so they win over the line body.
        /// </summary>
        public override int MakeHitTest(Point point)
        {
            // See if we hit an handle
            if (IsSelected)
            {
                for (int i = 1; i <= HandleCount; ++i)
                {
                    if (GetHandleRectangle(i).Contains(point))
                        return i;
                }
            }

            return Contains(point) ? 0 : -1;
        }

        public override bool IntersectsWith(Rect rectangle)
        {
            RectangleGeometry r = new RectangleGeometry(rectangle);

            LineGeometry h = new LineGeometry(_lineStart, _lineEnd);
            // The line is widened to a band LineHitTestWidth thick and intersected with the
            // rectangle; any non-empty overlap counts, so a rectangle touching only part of the
            // line still intersects.
            PathGeometry rh = h.GetWidenedPathGeometry(new Pen(Brushes.Black, LineHitTestWidth));

            PathGeometry c = Geometry.Combine(r, rh, GeometryCombineMode.Intersect, null);
            return !c.IsEmpty();
        }

        public override System.Windows.Input.Cursor GetHandleCursor(int handleNumber)
        {
            switch (handleNumber)
            {
                case 1:
                case 2:
                    return System.Windows.Input.Cursors.SizeAll;
                default:
                    return HelperFunctions.DefaultCursor;
            }
        }

        public override void MoveHandleTo(Point point, int handleNumber)
        {
            // Only handle 1 moves the start; 2 or any other number moves the end.
            if (handleNumber == 1)
                _lineStart = point;
            else
                _lineEnd = point;
            this.RefreshDrawing();
        }

        public override void Move(double deltaX, double deltaY)
        {
            // Both endpoints shift by the same delta, e.g. (0,0)-(100,100) moved by (5,-5) becomes
            // (5,-5)-(105,95).
            this._lineStart.X += deltaX;
            this._lineStart.Y += deltaY;
            this._lineEnd.X += deltaX;
            this._lineEnd.Y += deltaY;
            this.RefreshDrawing();
        }

        // Private functions
        private void DrawLineGeometry(DrawingContext drawingContext, Point start, Point end, Color outline, Color fill, double lineWidth, bool isShadow = false)
        {
            // Outer disc with radii 17.3 by 18.3 in the outline colour, drawn before the line so
            // the line is painted over it.
            drawingContext.DrawEllipse(new SolidColorBrush(outline), null, start, 17.3, 18.3);
            Pen pen = new Pen(new SolidColorBrush(outline), lineWidth) {
                StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
            drawingContext.DrawLine(pen, start, end);
            // With isShadow set, only the outer disc and the line are drawn.
            if (isShadow)
                return;
            // A white disc of radius 16 under an outline-coloured disc of radius 13 leaves a
            // 3-unit white ring around the number.
            drawingContext.DrawEllipse(new SolidColorBrush(Colors.White), null, start, 16, 16);
            drawingContext.DrawEllipse(new SolidColorBrush(outline), null, start, 13, 13);
            var text = new FormattedText(this._sequenceId.ToString(), CultureInfo.InvariantCulture, System.Windows.FlowDirection.LeftToRight, new Typeface("Arial"), 18, new SolidColorBrush(Colors.White));
            // Offsets the 18-point text from the disc centre: one digit moves it 5 to the left,
            // two or more digits 10 to the left, and its top sits 10 above the centre.
            var delta = 10;
            if (_sequenceId < 10)
                delta = 5;
            drawingContext.DrawText(text, new Point(start.X - delta, start.Y-10 ));
        }
    }
}
