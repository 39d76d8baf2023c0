using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SOLVARIO.Controls
{
    public class GraphicsRectangle : GraphicsRectangleBase
    {
        public GraphicsRectangle(Point topLeft, Point bottomRight, ShapeOptions shapeOptions, string text, FontOptions fontOptions, double actualScale)
            : base(topLeft, bottomRight, shapeOptions, text, fontOptions, actualScale)
        {
        }

        protected Pen OutlinePen
        {
            get { return new Pen(new SolidColorBrush(ShapeOptions.OutlineColor), ActualLineWidth) { DashStyle = ShapeOptions.DashStyle }; }
        }

        public override void Draw(DrawingContext drawingContext)
        {
            if (drawingContext == null)
                throw new ArgumentNullException("drawingContext");
            // The shape goes first so the base drawing lies on top of it.
            DrawShape(drawingContext);
            base.Draw(drawingContext);
        }

        protected virtual void DrawShape(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(new SolidColorBrush(ShapeOptions.FillColor), OutlinePen, Rectangle);
        }

        public override bool Contains(Point point)
        {
            // The whole rectangle hits, filled or not.
            return Rectangle.Contains(point);
        }

        public override PropertiesGraphicsBase CreateSerializedObject()
        {
            return new PropertiesGraphicsRectangle(this);
        }
    }

    /// <summary>
    /// Rectangle with corners rounded by a tenth of its shorter side (at most 20).
    /// </summary>
    public class GraphicsRoundedRectangle : GraphicsRectangle
    {
        public GraphicsRoundedRectangle(Point topLeft, Point bottomRight, ShapeOptions shapeOptions, string text, FontOptions fontOptions, double actualScale)
            : base(topLeft, bottomRight, shapeOptions, text, fontOptions, actualScale)
        {
        }

        private double Radius
        {
            // Example: 300x80 gives 8, and 400x300 gives 30, capped to 20.
            get { return Math.Min(20, Math.Min(Rectangle.Width, Rectangle.Height) / 10); }
        }

        protected override void DrawShape(DrawingContext drawingContext)
        {
            drawingContext.DrawRoundedRectangle(new SolidColorBrush(ShapeOptions.FillColor), OutlinePen, Rectangle, Radius, Radius);
        }

        public override bool Contains(Point point)
        {
            // Points in the rounded-off corners miss.
            return new RectangleGeometry(Rectangle, Radius, Radius).FillContains(point);
        }

        public override PropertiesGraphicsBase CreateSerializedObject()
        {
            return new PropertiesGraphicsRoundedRectangle(this);
        }
    }

    public class GraphicsEllipse : GraphicsRectangle
    {
        public GraphicsEllipse(Point topLeft, Point bottomRight, ShapeOptions shapeOptions, string text, FontOptions fontOptions, double actualScale)
            : base(topLeft, bottomRight, shapeOptions, text, fontOptions, actualScale)
        {
        }

        protected override void DrawShape(DrawingContext drawingContext)
        {
            var r = Rectangle;
            // For example, the rectangle (10,20,100,40) gives centre (60,40) with radii 50 and 20.
            drawingContext.DrawEllipse(new SolidColorBrush(ShapeOptions.FillColor), OutlinePen,
                new Point(r.Left + r.Width / 2, r.Top + r.Height / 2), r.Width / 2, r.Height / 2);
        }

        public override bool Contains(Point point)
        {
            // The corners of the bounding rectangle outside the ellipse miss.
            return new EllipseGeometry(Rectangle).FillContains(point);
        }

        public override PropertiesGraphicsBase CreateSerializedObject()
        {
            return new PropertiesGraphicsEllipse(this);
        }
    }

    /// <summary>
    /// A pasted bitmap stretched over its rectangle; it takes no text or shape options.
    /// </summary>
    public class GraphicsImage : GraphicsRectangleBase, ITextSupport, IShapeSupport
    {
        public GraphicsImage(Point topLeft, Point bottomRight, double actualScale, BitmapSource bitmapSource)
            : base(topLeft, bottomRight, ShapeOptions.Default, null, FontOptions.Default, actualScale)
        {
            BitmapSource = bitmapSource;
        }

        public BitmapSource BitmapSource { get; set; }

        bool ITextSupport.Applyable { get { return false; } }
        bool IShapeSupport.FillSupport { get { return false; } }
        bool IShapeSupport.OutlineSupport { get { return false; } }
        bool IShapeSupport.EffectSupport { get { return false; } }
        bool IShapeSupport.DashSupport { get { return false; } }

        public override void Draw(DrawingContext drawingContext)
        {
            // A null bitmap draws nothing but the tracker when selected. base.Draw is not called.
            if (BitmapSource != null)
                drawingContext.DrawImage(BitmapSource, Rectangle);
            if (IsSelected)
                DrawTracker(drawingContext);
        }

        public override bool Contains(Point point)
        {
            return Rectangle.Contains(point);
        }

        public override PropertiesGraphicsBase CreateSerializedObject()
        {
            return new PropertiesGraphicsImage(this);
        }
    }

    /// <summary>
    /// The dashed frame of a rubber-band selection or crop; it lives only in the canvas's
    /// internal graphics and is never saved.
    /// </summary>
    public class GraphicsSelectionRectangle : GraphicsRectangleBase
    {
        public GraphicsSelectionRectangle(Point topLeft, Point bottomRight, double actualScale)
            : base(topLeft, bottomRight, ShapeOptions.Default, null, FontOptions.Default, actualScale)
        {
        }

        public override void Draw(DrawingContext drawingContext)
        {
            // Width 1/ActualScale keeps the frame one screen unit wide at any zoom, e.g. 0.5 at
            // scale 2. A scale of 0 or below falls back to 1. Dashes and gaps are each 4 pen
            // widths.
            var pen = new Pen(Brushes.Black, ActualScale > 0 ? 1 / ActualScale : 1) { DashStyle = new DashStyle(new double[] { 4 }, 0) };
            drawingContext.DrawRectangle(null, pen, Rectangle);
        }

        public override bool Contains(Point point)
        {
            return Rectangle.Contains(point);
        }

        public override PropertiesGraphicsBase CreateSerializedObject()
        {
            // Code that serializes the canvas graphics must leave this shape out.
            throw new NotSupportedException("A selection rectangle is not saved.");
        }
    }
}
