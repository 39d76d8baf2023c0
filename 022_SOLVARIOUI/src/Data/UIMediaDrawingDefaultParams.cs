/*
 * Holds the default look for drawing tools (font, fill, stroke, dash, shadow, arrow) in a bindable
 * form, plus a set of flags saying which kinds of formatting can be applied.
 * UIOptionsMapper.ToUIMedia builds the defaults from model drawing parameters, and ToMedia
 * converts them back for a named drawing type. Clone gives an independent copy for editing.
 */
using GalaSoft.MvvmLight;
using System.Windows.Media;

namespace SOLVARIO.UI.Data
{
    public class UIMediaDrawingAllowedActions
    {
        /// <summary>
        /// Chains to the full constructor with every flag false, so nothing is applicable by
        /// default.
        /// </summary>
        public UIMediaDrawingAllowedActions()
            : this(false, false, false, false, false, false, false, false)
        {
        }

        /// <summary>
        /// Flags are positional and all bool, so argument order must match the parameter list
        /// exactly.
        /// </summary>
        public UIMediaDrawingAllowedActions(
            bool isFillApplyable,
            bool isStrokeApplyable,
            bool isArrowApplyable,
            bool isDashApplyable,
            bool isEffectApplyable,
            bool isArrangeApplyable,
            bool isFontApplyable,
            bool isApplyable)
        {
            IsFillApplyable = isFillApplyable;
            IsStrokeApplyable = isStrokeApplyable;
            IsArrowApplyable = isArrowApplyable;
            IsDashApplyable = isDashApplyable;
            IsEffectApplyable = isEffectApplyable;
            IsArrangeApplyable = isArrangeApplyable;
            IsFontApplyable = isFontApplyable;
            IsApplyable = isApplyable;
        }

        public bool IsFillApplyable { get; protected set; }
        public bool IsStrokeApplyable { get; protected set; }
        public bool IsArrowApplyable { get; protected set; }
        public bool IsDashApplyable { get; protected set; }
        public bool IsEffectApplyable { get; protected set; }
        public bool IsArrangeApplyable { get; protected set; }
        public bool IsFontApplyable { get; protected set; }
        public bool IsApplyable { get; protected set; }
    }

    public class UIMediaDrawingDefaultParams : ObservableObject
    {
        #region Private

        private UIMediaFont _font;
        private Color _fill;
        private Color _stroke;
        private double _strokeThickness;
        private UIMediaDashStyle _strokeDash;
        private UIMediaShadowType _effectShadow;
        private UIMediaArrowType _arrowType;

        #endregion

        /// <summary>
        /// Only the font is set; colours, thickness, dash, shadow and arrow keep their type
        /// defaults. The blur mapping uses this constructor.
        /// </summary>
        public UIMediaDrawingDefaultParams(UIMediaFont font)
        {
            _font = font;
        }

        public UIMediaDrawingDefaultParams(
            UIMediaFont font,
            Color fill,
            Color stroke,
            double strokeThickness,
            UIMediaDashStyle strokeDash,
            UIMediaShadowType effectShadow,
            UIMediaArrowType arrowType)
        {
            _font = font;
            _fill = fill;
            _stroke = stroke;
            _strokeThickness = strokeThickness;
            _strokeDash = strokeDash;
            _effectShadow = effectShadow;
            _arrowType = arrowType;
        }

        #region Public Properties

        public UIMediaFont Font
        {
            get { return _font; }
            set { Set("Font", ref _font, value); }
        }

        public Color Fill
        {
            get { return _fill; }
            set { Set("Fill", ref _fill, value); }
        }

        public Color Stroke
        {
            get { return _stroke; }
            set { Set("Stroke", ref _stroke, value); }
        }

        public double StrokeThickness
        {
            get { return _strokeThickness; }
            set { Set("StrokeThickness", ref _strokeThickness, value); }
        }

        public UIMediaDashStyle StrokeDash
        {
            get { return _strokeDash; }
            set { Set("StrokeDash", ref _strokeDash, value); }
        }

        public UIMediaShadowType EffectShadow
        {
            get { return _effectShadow; }
            set { Set("EffectShadow", ref _effectShadow, value); }
        }

        public UIMediaArrowType ArrowType
        {
            get { return _arrowType; }
            set { Set("ArrowType", ref _arrowType, value); }
        }

        #endregion

        /// <summary>
        /// Copies all fields, then swaps in a cloned font so the copy does not hold the same Font
        /// reference.
        /// </summary>
        public UIMediaDrawingDefaultParams Clone()
        {
            UIMediaDrawingDefaultParams other = (UIMediaDrawingDefaultParams)MemberwiseClone();
            // Assigns through the setter, so PropertyChanged for Font fires on the clone; a null
            // font stays null.
            other.Font = Font != null ? Font.Clone() : null;
            return other;
        }
    }
}
