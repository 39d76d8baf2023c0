/*
 * Stroke settings for line-style drawings. The abstract base stores stroke colour, thickness, dash
 * and shadow. The line type adds an arrow style, and the polyline type adds nothing, only passing
 * its values to the base.
 */
namespace SOLVARIO.Common.Data
{
    public abstract class MediaDrawingLineBaseParams : MediaDrawingParams
    {
        protected MediaDrawingLineBaseParams(
            MediaColor stroke,
            double strokeThickness,
            MediaDashStyle strokeDash,
            MediaShadowType effectShadow)
        {
            Stroke = stroke;
            StrokeThickness = strokeThickness;
            StrokeDash = strokeDash;
            EffectShadow = effectShadow;
        }

        public MediaColor Stroke { get; set; }

        /// <summary>
        /// Not range-checked, so a zero or negative thickness is stored as given.
        /// </summary>
        public double StrokeThickness { get; set; }

        public MediaDashStyle StrokeDash { get; set; }

        public MediaShadowType EffectShadow { get; set; }
    }

    public class MediaDrawingLineParams : MediaDrawingLineBaseParams
    {
        /// <summary>
        /// The arrow style comes first, ahead of the stroke values, which are then passed to the
        /// base in its own order.
        /// </summary>
        public MediaDrawingLineParams(
            MediaArrowType arrowStyle,
            MediaColor stroke,
            double strokeThickness,
            MediaDashStyle strokeDash,
            MediaShadowType effectShadow)
            : base(stroke, strokeThickness, strokeDash, effectShadow)
        {
            ArrowStyle = arrowStyle;
        }

        public MediaArrowType ArrowStyle { get; set; }
    }

    /// <summary>
    /// Shares every setting with the line type except the arrow style.
    /// </summary>
    public class MediaDrawingPolylineParams : MediaDrawingLineBaseParams
    {
        #region Constructors (1)

        public MediaDrawingPolylineParams(
            MediaColor stroke,
            double strokeThickness,
            MediaDashStyle strokeDash,
            MediaShadowType effectShadow)
            : base(stroke, strokeThickness, strokeDash, effectShadow)
        { }

        #endregion Constructors
    }
}
