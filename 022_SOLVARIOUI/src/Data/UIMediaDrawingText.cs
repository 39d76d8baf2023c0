/*
 * A text-box drawing that paints its rectangle with the fill colour and an outline in the stroke
 * colour and dash style. The shape base then draws the centred text and selection border over it.
 * Its hit area is the whole rectangle.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace SOLVARIO.UI.Data
{
    [Serializable]
    public class UIMediaDrawingText : UIMediaDrawingShape
    {
        public UIMediaDrawingText(Guid id, string text, UIMediaFont font, Rect rect, Color fill, Color stroke, double strokeThickness, UIMediaDashStyle strokeDash, UIMediaShadowType effectShadow)
            : base(id, text, font, rect, fill, stroke, strokeThickness, strokeDash, effectShadow)
        {
        }

        #region Functions - Graphics

        protected override void DrawInternal(DrawingContext drawingContext)
        {
            if (drawingContext == null)
                throw new ArgumentNullException(nameof(drawingContext));

            // Drawn before base.DrawInternal, so the text appears over the filled background.
            this.DrawRectangleGeometry(drawingContext, this.Rectangle, this.Stroke, this.Fill);
            base.DrawInternal(drawingContext);
        }
        public override Boolean Contains(Point point)
        {
            return Rectangle.Contains(point);
        }

        #endregion Functions - Graphics

        #region Functions - Helper

        private void DrawRectangleGeometry(DrawingContext drawingContext, Rect rectangle, Color outline, Color fill)
        {
            // The pen width is ActualLineWidth, the stroke thickness divided by the graphics scale
            // when that scale is positive.
            drawingContext.DrawRectangle(new SolidColorBrush(fill), new Pen(new SolidColorBrush(outline), this.ActualLineWidth) { DashStyle = this.StrokeDash.ToUI() }, rectangle);
        }

        #endregion Functions - Helper
    }
}
