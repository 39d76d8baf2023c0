/*
 * Parameters for shape drawings. MediaDrawingShapeParams holds the font, fill and stroke settings,
 * and the rectangle type adds corner radii. The sequence type derives from the line base instead,
 * so it has stroke settings but no font or fill. MediaDrawingShapeParams is not abstract, so it
 * can be used directly for shapes that need no extra data.
 */
namespace SOLVARIO.Common.Data
{
    public class MediaDrawingRectangleParams : MediaDrawingShapeParams
    {
        #region Constructors (1)

        /// <summary>
        /// radiusY comes before radiusX, the reverse of FileV3MediaDrawingRectangle's constructor;
        /// swapping them at a call site silently swaps the radii.
        /// </summary>
        public MediaDrawingRectangleParams(
            double radiusY,
            double radiusX,
            MediaFont font,
            MediaColor fill,
            MediaColor stroke,
            double strokeThickness,
            MediaDashStyle strokeDash,
            MediaShadowType effectShadow)
            : base(font, fill, stroke, strokeThickness, strokeDash, effectShadow)
        {
            RadiusX = radiusX;
            RadiusY = radiusY;
        }

        #endregion Constructors

        #region Properties (2)

        public double RadiusX { get; set; }

        public double RadiusY { get; set; }

        #endregion Properties
    }

    public class MediaDrawingSequenceParams : MediaDrawingLineBaseParams
    {
        #region Constructors (1)

        public MediaDrawingSequenceParams(
            MediaColor stroke,
            double strokeThickness,
            MediaDashStyle strokeDash,
            MediaShadowType effectShadow)
            : base(stroke, strokeThickness, strokeDash, effectShadow)
        { }

        #endregion Constructors
    }

    /// <summary>
    /// Repeats the stroke properties of MediaDrawingLineBaseParams instead of sharing them, because
    /// the shape and line bases are separate branches.
    /// </summary>
    public class MediaDrawingShapeParams : MediaDrawingParams
    {
        #region Constructors (1)

        public MediaDrawingShapeParams(
            MediaFont font,
            MediaColor fill,
            MediaColor stroke,
            double strokeThickness,
            MediaDashStyle strokeDash,
            MediaShadowType effectShadow)
        {
            Font = font;
            Fill = fill;
            Stroke = stroke;
            StrokeThickness = strokeThickness;
            StrokeDash = strokeDash;
            EffectShadow = effectShadow;
        }

        #endregion Constructors

        #region Properties (5)

        public MediaFont Font { get; set; }

        public MediaColor Fill { get; set; }

        public MediaColor Stroke { get; set; }

        public double StrokeThickness { get; set; }

        public MediaDashStyle StrokeDash { get; set; }

        public MediaShadowType EffectShadow { get; set; }

        #endregion Properties
    }
}
