/*
 * Draws a rectangle, optionally with rounded corners and centred text, from the stroke, fill and
 * font settings of SurfaceDrawingShape. The location-only constructor turns on fit-to-text: the
 * size is then recomputed on each draw from the measured text plus Padding. The other constructors
 * use the given rectangle as is. GetRectanglePath builds the outline that is both stroked and
 * filled.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SOLVARIO.Capturing
{
    public class SurfaceDrawingRectangle : SurfaceDrawingShape
    {
        private double _radius;
        private System.Drawing.Rectangle _rect;
        private System.Windows.Forms.Padding _padding;
        private bool _fitToText;

        /// <summary>
        /// A square-cornered rectangle with a solid stroke and no text.
        /// </summary>
        public SurfaceDrawingRectangle(Color fill, Color stroke, double strokeThickness, Rectangle rect)
            : this(fill, stroke, strokeThickness, DashStyle.Solid, rect, 0, string.Empty, null, Color.Empty) { }

        public SurfaceDrawingRectangle(Color fill, Color stroke, double strokeThickness, DashStyle strokeDash, Rectangle rect)
            : this(fill, stroke, strokeThickness, strokeDash, rect, 0, string.Empty, null, Color.Empty) { }

        public SurfaceDrawingRectangle(Color fill, Color stroke, double strokeThickness, 
            DashStyle strokeDash, Point location, double radius, string text, Font font, Color fontColor, System.Windows.Forms.Padding padding)
            : base(fill, stroke, strokeThickness, strokeDash, text, font, fontColor)
        {
            // The size starts at zero because DrawRectangle replaces it with the measured text
            // size on each draw.
            _rect = new System.Drawing.Rectangle(location, new Size(0, 0));
            _radius = radius;
            _padding = padding;
            _fitToText = true;
        }

        public SurfaceDrawingRectangle(Color fill, Color stroke, double strokeThickness, DashStyle strokeDash, Rectangle rect,
            double radius, string text, Font font, Color fontColor)
            : base(fill, stroke, strokeThickness, strokeDash, text, font, fontColor)
        {
            _rect = rect;
            _radius = radius;
        }

        public double Radius
        {
            get { return _radius; }
            set { Set("Radius", ref _radius, value); }
        }

        public System.Drawing.Rectangle Rect
        {
            get { return _rect; }
            set { Set("Rect", ref _rect, value); }
        }

        public System.Windows.Forms.Padding Padding
        {
            get { return _padding; }
            set {Set("Padding", ref _padding, value);}
        }

        protected override void DrawInternal(Graphics context)
        {
            base.DrawInternal(context);
            DrawRectangle(context);
        }

        private void DrawRectangle(Graphics context)
        {
            // The saved state is restored at the end, so the smoothing, offset and text hints set
            // here do not leak to later drawings on the same Graphics.
            GraphicsState state = context.Save();
            context.SmoothingMode = SmoothingMode.HighQuality;
            context.PixelOffsetMode = PixelOffsetMode.HighQuality;

            System.Windows.Forms.TextFormatFlags flags =
                    System.Windows.Forms.TextFormatFlags.HorizontalCenter
                    | System.Windows.Forms.TextFormatFlags.VerticalCenter;

            if (_fitToText)
            {
                // Example: text measuring 60×15 with padding (5,3,5,3) gives a 70×21 rectangle at
                // the same location. Rect is assigned through its property, so Set runs on every
                // draw.
                var sizeNotPadded = System.Windows.Forms.TextRenderer.MeasureText(context, this.Text, Font, this.Rect.Size, flags);
                var sizeWithPadding = new Size(sizeNotPadded.Width + Padding.Horizontal, sizeNotPadded.Height + Padding.Vertical);
                this.Rect = new Rectangle(Rect.Location, sizeWithPadding);
            }

            GraphicsPath path = GetRectanglePath();
            RectangleF boundsF = path.GetBounds();
            // Path bounds are truncated to whole pixels for text placement.
            System.Drawing.Rectangle bounds = new System.Drawing.Rectangle((int)boundsF.X, (int)boundsF.Y, (int)boundsF.Width, (int)boundsF.Height);

            // The stroke is drawn before the fill. Since a GDI+ pen is centred on the path, the
            // fill then covers the inner half of the stroke. A null pen or brush (empty colour)
            // skips that part.
            if (_strokePen != null)
                context.DrawPath(_strokePen, path);

            if (_fillBrush != null)
                context.FillPath(_fillBrush, path);

            if (!String.IsNullOrEmpty(Text))
            {
                System.Drawing.Rectangle rect = new System.Drawing.Rectangle(bounds.X + Padding.Left, bounds.Y + Padding.Top, bounds.Width - Padding.Right, bounds.Height - Padding.Bottom);
                context.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                System.Windows.Forms.TextRenderer.DrawText(context, Text, Font, rect, FontColor, flags);
            }

            context.Restore(state);
        }

        /// <summary>
        /// A zero or negative radius, or an empty rectangle, gives a plain rectangle. A radius of
        /// at least half the shorter side throws InvalidOperationException. Example: a 70×21
        /// rectangle allows a radius below 10.5, so radius 11 throws.
        /// </summary>
        protected GraphicsPath GetRectanglePath()
        {
            float radius = (float)this.Radius;
            System.Drawing.Rectangle rect = this.Rect;
            if (radius <= 0 || rect.IsEmpty)
            {
                GraphicsPath rectanglePath = new GraphicsPath();
                rectanglePath.AddRectangle(rect);
                rectanglePath.CloseFigure();
                return rectanglePath;
            }
            else if (radius >= (float)(System.Math.Min(rect.Width, rect.Height)) / 2.0)
                throw new InvalidOperationException("Radius is to big");
            else
            {
                // The corner arcs are traced clockwise in one bounding square of side 2·radius.
                // Example: radius 4 on a 70×21 rectangle at (x,y) places that square at (x,y),
                // (x+62,y), (x+62,y+13) and (x,y+13).
                float diametr = radius * 2;
                SizeF sizeF = new SizeF(diametr, diametr);
                RectangleF arc = new RectangleF(rect.Location, sizeF);
                GraphicsPath path = new GraphicsPath();
                path.AddArc(arc, 180, 90); // top left

                // top right
                arc.X = rect.Right - diametr;
                path.AddArc(arc, 270, 90);

                // bottom right
                arc.Y = rect.Bottom - diametr;
                path.AddArc(arc, 0, 90);

                // bottom left
                arc.X = rect.Left;
                path.AddArc(arc, 90, 90);

                path.CloseFigure();
                return path;
            }
        }
    }
}
