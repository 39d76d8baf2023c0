/*
 * Shape that shows a blurred copy of ImageSource inside its rectangle; the base shape receives
 * transparent fill and stroke, zero stroke thickness and no shadow. DrawInternal paints the blur
 * first and then the base content, so selection markers lie on top. The drawing reports itself as
 * not arrangable, and its DrawEffects leaves whatever Effect is already on the visual.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using SOLVARIO.Common.Data;
using SOLVARIO.UI.Data;
using SOLVARIO.UI.Drawing;

namespace SOLVARIO.UI.Data
{
    public class UIMediaDrawingBlur : UIMediaDrawingShape, IMediaImageSourceSupport
    {
        public UIMediaDrawingBlur(System.Guid id, string text, UIMediaFont font, Rect rect)
            : base(id, text, font, rect, Colors.Transparent, Colors.Transparent, 0, null, UIMediaShadowType.None)
        {
        }

        public ImageSource ImageSource { get; set; }

        public override bool IsArrangable
        {
            get
            {
                return false;
            }
        }


        protected override void DrawInternal(DrawingContext drawingContext)
        {            
            DrawRectangleGeometry(drawingContext, Rectangle);
            base.DrawInternal(drawingContext);
        }

        protected override void DrawSelectionBorder(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(null, new Pen(new SolidColorBrush(Colors.Black), 0.6), Rectangle);
        }

        public override void DrawEffects()
        {
            // do nothing
        }

        public override bool Contains(Point point)
        {
            // Plain rectangle test with no hit tolerance added.
            return Rectangle.Contains(point);
        }

        private void DrawRectangleGeometry(DrawingContext drawingContext, Rect rectangle)
        {
            // Without an image nothing is drawn here; only the base content appears.
            if (ImageSource == null)
                return;
            
            // The clip is built from the original rectangle before it is inflated below, so the
            // blur is trimmed back to the shape's bounds.
            var blurVisual = new DrawingVisual
            {
                Effect = new BlurEffect
                {
                    KernelType = KernelType.Gaussian,
                    Radius = 30,
                },
                Clip = new RectangleGeometry(rectangle),
            };

            using (DrawingContext blurContext = blurVisual.RenderOpen())
            {
                Rect rect = new Rect(rectangle.Location, rectangle.Size);
                // Grows 15 units on each side: a 100 by 50 rectangle at (10,10) becomes 130 by 80
                // at (-5,-5), so the blur near the edges samples image content from outside the
                // shape.
                rect.Inflate(15, 15);
                rectangle = rect;

                // The same rectangle serves as the absolute Viewbox and as the drawn area, with no
                // stretch, so image coordinates map one to one onto drawing coordinates.
                var ib = new ImageBrush(ImageSource)
                             {
                                 ViewboxUnits = BrushMappingMode.Absolute,
                                 AlignmentX = AlignmentX.Center,
                                 AlignmentY = AlignmentY.Center,
                                 Stretch = Stretch.None,
                                 Viewbox = rectangle,
                             };

                blurContext.DrawRectangle(ib, null, rectangle);
            }

            drawingContext.DrawVisual(blurVisual);
        }
    }
}
