using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SOLVARIO.UI.Data
{
    /// <summary>
    /// Rectangle, rounded when RadiusX/RadiusY are above 0.
    /// </summary>
    [Serializable]
    public class UIMediaDrawingRectangle : UIMediaDrawingShape
    {
        private double _radiusX;
        private double _radiusY;

        public UIMediaDrawingRectangle(Guid id, string text, UIMediaFont font, Rect rect, Color fill, Color stroke, double strokeThickness, UIMediaDashStyle strokeDash, UIMediaShadowType effectShadow, double radiusX, double radiusY)
            : base(id, text, font, rect, fill, stroke, strokeThickness, strokeDash, effectShadow)
        {
            _radiusX = radiusX;
            _radiusY = radiusY;
        }

        public double RadiusX
        {
            get { return _radiusX; }
            set { Set("RadiusX", ref _radiusX, value); }
        }

        public double RadiusY
        {
            get { return _radiusY; }
            set { Set("RadiusY", ref _radiusY, value); }
        }

        /// <summary>
        /// With both radii at 0 the corners are square.
        /// </summary>
        protected override void DrawInternal(DrawingContext drawingContext)
        {
            drawingContext.DrawRoundedRectangle(new SolidColorBrush(Fill), new Pen(new SolidColorBrush(Stroke), ActualLineWidth) { DashStyle = StrokeDash.ToUI() }, Rectangle, RadiusX, RadiusY);
            base.DrawInternal(drawingContext);
        }

        /// <summary>
        /// Hits the filled area with the same rounded corners, whatever the fill colour.
        /// </summary>
        public override bool Contains(Point point)
        {
            return new RectangleGeometry(Rectangle, RadiusX, RadiusY).FillContains(point);
        }
    }

    [Serializable]
    public class UIMediaDrawingEllipse : UIMediaDrawingShape
    {
        public UIMediaDrawingEllipse(Guid id, string text, UIMediaFont font, Rect rect, Color fill, Color stroke, double strokeThickness, UIMediaDashStyle strokeDash, UIMediaShadowType effectShadow)
            : base(id, text, font, rect, fill, stroke, strokeThickness, strokeDash, effectShadow)
        {
        }

        /// <summary>
        /// A rectangle at (10,20) sized 100x50 gives centre (60,45) and radii 50 and 25.
        /// </summary>
        protected override void DrawInternal(DrawingContext drawingContext)
        {
            var r = Rectangle;
            drawingContext.DrawEllipse(new SolidColorBrush(Fill), new Pen(new SolidColorBrush(Stroke), ActualLineWidth) { DashStyle = StrokeDash.ToUI() },
                new Point(r.Left + r.Width / 2, r.Top + r.Height / 2), r.Width / 2, r.Height / 2);
            base.DrawInternal(drawingContext);
        }

        /// <summary>
        /// Hits inside the ellipse only, not in the corners of its rectangle.
        /// </summary>
        public override bool Contains(Point point)
        {
            return new EllipseGeometry(Rectangle).FillContains(point);
        }
    }

    /// <summary>
    /// A bitmap stretched over its rectangle; it draws no text, outline or shadow.
    /// </summary>
    [Serializable]
    public class UIMediaDrawingImage : UIMediaDrawingShape
    {
        private BitmapSource _bitmapSource;

        /// <summary>
        /// The base gets transparent colours, no outline and no shadow. Text and font are null.
        /// </summary>
        public UIMediaDrawingImage(Guid id, Rect rect, BitmapSource bitmapSource)
            : base(id, null, null, rect, Colors.Transparent, Colors.Transparent, 0, null, UIMediaShadowType.None)
        {
            _bitmapSource = bitmapSource;
        }

        public BitmapSource BitmapSource
        {
            get { return _bitmapSource; }
            set { Set("BitmapSource", ref _bitmapSource, value); }
        }

        /// <summary>
        /// The base drawing is not called, so only the bitmap and the tracker appear. A null bitmap
        /// shows only the tracker.
        /// </summary>
        protected override void DrawInternal(DrawingContext drawingContext)
        {
            if (BitmapSource != null)
                drawingContext.DrawImage(BitmapSource, Rectangle);
            if (IsSelected)
                DrawTracker(drawingContext);
        }

        /// <summary>
        /// The whole rectangle counts, edges included, even where the bitmap is transparent.
        /// </summary>
        public override bool Contains(Point point)
        {
            return Rectangle.Contains(point);
        }
    }
}
