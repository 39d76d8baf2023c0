/*
 * A transparent, unfilled rectangle with a new Guid, no text and a black stroke of width 1, drawn
 * with a dashed outline. It is hit-tested against its rectangle and applies no shadow effect.
 */
using System;
using System.Windows;
using System.Windows.Media;
using SOLVARIO.UI.Data;

namespace SOLVARIO.UI.Data
{
    [Serializable]
    internal class UIMediaDrawingSelectionRectangle : UIMediaDrawingShape
    {
        public UIMediaDrawingSelectionRectangle(Rect rect)
            : base(Guid.NewGuid(), null, null, rect, Colors.Transparent, Colors.Black, 1, UIMediaTransformer.ToUIMedia(System.Windows.Media.DashStyles.Solid), UIMediaShadowType.None)
        {
        }
        protected override void DrawInternal(DrawingContext drawingContext)
        {
            DashStyle strokeDash = new DashStyle();
            // A single entry of 4 repeats as dash 4, gap 4, measured in multiples of the pen
            // width.
            strokeDash.Dashes.Add(4);

            Pen pen = new Pen(new SolidColorBrush(this.Stroke), this.ActualLineWidth) { DashStyle = strokeDash };
            drawingContext.DrawRectangle(null, pen, this.Rectangle);
        }
        public override void DrawEffects()
        {
        }
        public override bool Contains(Point point)
        {
            return this.Rectangle.Contains(point);
        }
    }
}
