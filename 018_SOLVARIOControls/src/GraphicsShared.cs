/*
 * Holds immutable font and shape style values that graphics copy and replace instead of changing.
 * Font style, weight, stretch and decorations are stored as strings through FontConversions, and
 * colours are stored as System.Drawing.Color. The [OptionalField] marks let older serialized data
 * without those string fields still load. The Set methods and Clone build modified copies through
 * the constructors, so every copy passes through the same conversions.
 */
namespace SOLVARIO.Controls
{
    #region References

    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    using System.Windows;
    using System.Windows.Media;
    using System.Linq;
    using SOLVARIO.Common.FileSystem.Data;
    using SOLVARIO.UI;

    #endregion

    /// <summary>
    /// Font options class
    /// </summary>
    [Serializable]
    public class FontOptions
    {
        #region Constructor

        /// <summary>
        /// A null family falls back to Arial; the other values are stored as given, through the
        /// converting property setters.
        /// </summary>
        public FontOptions(
            double size,
            string fontFamily,
            FontStyle style,
            System.Windows.FontWeight weight,
            FontStretch stretch,
            TextDecorationCollection textDecorations,
            TextAlignment textAlignment,
            Color color,
            ShadowStyle effectShadow)
        {
            this.Size = size;
            this.FontFamily = fontFamily ?? "Arial";
            this.Style = style;
            this.Weight = weight;
            this.Stretch = stretch;
            this.TextDecorations = textDecorations;
            this.TextAlignment = textAlignment;
            this.Color = color;
            this.EffectShadow = effectShadow;
        }

        /// <summary>
        /// Takes the text forms, as read from stored data, and converts each through
        /// FontConversions before calling the typed constructor.
        /// </summary>
        public FontOptions(
            double size,
            string fontFamily,
            string style,
            string weight,
            string textDecorations,
            TextAlignment textAlignment,
            string stretch,            
            Color color,
            ShadowStyle effectShadow)
            : this(
                size,
                fontFamily,
                FontConversions.ToFontStyle(style),
                FontConversions.ToFontWeight(weight),
                FontConversions.ToFontStretch(stretch),
                FontConversions.ToTextDecoration(textDecorations),
                textAlignment,
                color,
                effectShadow)
        {
        }

        #endregion

        #region Properties

        public double Size { get; protected set; }

        /// <summary>
        /// Setters are protected, so from outside a FontOptions changes only through the
        /// clone-returning helpers; TextDecorations is the one public setter.
        /// </summary>
        private string _fontFamily;
        public string FontFamily
        {
            get
            {
                return _fontFamily;
            }
            protected set
            {
                _fontFamily = value;
            }
        }

        [OptionalField]
        private string _style;
        /// <summary>
        /// FontOptions FontStyleToString from FontStyle
        /// </summary>
        public FontStyle Style
        {
            // Each read converts the stored string again, so a new value is produced on every get.
            get { return FontConversions.ToFontStyle(_style); }
            protected set { _style = FontConversions.ToString(value); }
        }

        [OptionalField]
        private string _weight;
        /// <summary>
        /// FontOptions WeightToString from Weight
        /// </summary>
        public System.Windows.FontWeight Weight
        {
            get { return FontConversions.ToFontWeight(_weight); }
            protected set { _weight = FontConversions.ToString(value); }
        }

        [OptionalField]
        private string _stretch;
        /// <summary>
        /// FontOptions StretchToString from Stretch
        /// </summary>
        public FontStretch Stretch
        {
            get { return FontConversions.ToFontStretch(_stretch); }
            protected set { _stretch = FontConversions.ToString(value); }
        }

        [OptionalField]
        private string _textDecorations;
        /// <summary>
        /// FontOptions TextDecorationToString from TextDecorations
        /// </summary>
        public TextDecorationCollection TextDecorations
        {
            get { return FontConversions.ToTextDecoration(_textDecorations); }
            set { _textDecorations = FontConversions.ToString(value); }
        }

        public TextAlignment TextAlignment { get; protected set; }

        /// <summary>
        /// Stored as a System.Drawing.Color and copied channel by channel to and from the WPF
        /// Color, so alpha and RGB survive the round trip.
        /// </summary>
        private System.Drawing.Color _color;
        public Color Color
        {
            get
            {
                return System.Windows.Media.Color.FromArgb(_color.A, _color.R, _color.G, _color.B);
            }
            protected set
            {
                _color = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
            }
        }

        public ShadowStyle EffectShadow { get; protected set; }

        #endregion

        #region Behavior

        /// <summary>
        /// Returns a new instance on each call: 12-point Arial, normal style, weight and stretch,
        /// no decorations, centred, black, no shadow.
        /// </summary>
        public static FontOptions Default
        {
            get
            {
                return new FontOptions(
                    12,
                    "Arial",
                    System.Windows.FontStyles.Normal,
                    FontWeights.Normal,
                    FontStretches.Normal,
                    null,
                    System.Windows.TextAlignment.Center,
                    System.Windows.Media.Colors.Black,
                    ShadowStyle.None);
            }
        }

        /// <summary>
        /// Leaves this instance unchanged and returns a changed clone.
        /// </summary>
        public FontOptions SetSize(double size)
        {
            FontOptions fontOptions = this.Clone();
            fontOptions.Size = size;
            return fontOptions;
        }

        public FontOptions SetTextAlignment(TextAlignment textAlignment)
        {
            FontOptions fontOptions = this.Clone();
            fontOptions.TextAlignment = textAlignment;
            return fontOptions;
        }

        /// <summary>
        /// Goes through the typed getters, so the string fields are parsed and re-encoded on the
        /// way into the copy.
        /// </summary>
        public FontOptions Clone()
        {
            return new FontOptions(
                this.Size,
                this.FontFamily,
                this.Style,
                this.Weight,
                this.Stretch,
                this.TextDecorations,
                this.TextAlignment,
                this.Color,
                this.EffectShadow);
        }

        #endregion
    }

    /// <summary>
    /// Shape options class
    /// </summary>
    [Serializable]
    public class ShapeOptions
    {
        private System.Drawing.Color _fill;

        private System.Drawing.Color _outline;

        /// <summary>
        /// The dash pattern is kept as a plain array and offset instead of a DashStyle object.
        /// </summary>
        private double[] _dashes;

        private double _dashOffset;

        #region Constructor

        /// <summary>
        /// dashStyle must not be null, because its setter reads Dashes and Offset.
        /// </summary>
        public ShapeOptions(
            Color fill,
            Color outline,
            double outlineWeight,
            ShadowStyle effectShadow,
            DashStyle dashStyle,
            ArrowStyle arrowStyle)
        {
            this.FillColor = fill;
            this.OutlineColor = outline;
            this.OutlineWeight = outlineWeight;
            this.EffectShadow = effectShadow;
            this.DashStyle = dashStyle;
            this.ArrowStyle = arrowStyle;
        }

        /// <summary>
        /// Uses solid dashes, no shadow and no arrow; the two-colour overload below also sets the
        /// outline weight to 1.0.
        /// </summary>
        public ShapeOptions(
            Color fill,
            Color outline,
            double outlineWeight)
            : this(fill, outline, outlineWeight, ShadowStyle.None, DashStyles.Solid, ArrowStyle.None)
        {
        }

        public ShapeOptions(
            Color fill,
            Color outline)
            : this(fill, outline, 1.0, ShadowStyle.None, DashStyles.Solid, ArrowStyle.None)
        {
        }
        
        #endregion

        #region Properties
        
        public Color FillColor
        {
            get
            {                
                return System.Windows.Media.Color.FromArgb(_fill.A, _fill.R, _fill.G, _fill.B);
            }
            protected set
            {
                _fill = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
            }
        }

        public Color OutlineColor
        {
            get
            {
                return System.Windows.Media.Color.FromArgb(_outline.A, _outline.R, _outline.G, _outline.B);
            }
            protected set
            {
                _outline = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
            }
        }
        
        public double OutlineWeight { get; protected set; }

        public ShadowStyle EffectShadow { get; protected set; }

        public DashStyle DashStyle
        {
            get
            {
                // Builds a new DashStyle on each read from the stored array and offset.
                return new DashStyle(_dashes, _dashOffset);
            }
            protected set
            {
                _dashes = value.Dashes.ToArray();
                _dashOffset = value.Offset;
            }
        }

        public ArrowStyle ArrowStyle { get; protected set; }

        #endregion

        #region Behavior

        /// <summary>
        /// A new instance on each call: white fill, black outline of weight 3, solid, no shadow or
        /// arrow.
        /// </summary>
        public static ShapeOptions Default
        {
            get
            {
                return new ShapeOptions(
                    Colors.White,
                    System.Windows.Media.Colors.Black,
                    3,
                    ShadowStyle.None,
                    DashStyles.Solid,
                    ArrowStyle.None);
            }
        }

        /// <summary>
        /// Returns a changed clone; the original is unchanged.
        /// </summary>
        public ShapeOptions SetOutlineWeight(double outlineWeight)
        {
            ShapeOptions shapeOptions = this.Clone();
            shapeOptions.OutlineWeight = outlineWeight;
            return shapeOptions;
        }

        public ShapeOptions Clone()
        {
            return new ShapeOptions(
                this.FillColor,
                this.OutlineColor,
                this.OutlineWeight,
                this.EffectShadow,
                this.DashStyle,
                this.ArrowStyle);
        }

        #endregion
    }
}
