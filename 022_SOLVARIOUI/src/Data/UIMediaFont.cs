/*
 * Observable font description for drawings. Each setter goes through MvvmLight's
 * ObservableObject.Set, which stores a changed value and raises PropertyChanged, so a drawing
 * holding the font can redraw when it changes. The full constructor writes the fields directly and
 * raises nothing. Default, SetSize and Clone all build new instances, so changing a returned font
 * never alters the one it came from.
 */
using System.Windows;
using System.Windows.Media;
using GalaSoft.MvvmLight;

namespace SOLVARIO.UI.Data
{
    public class UIMediaFont : ObservableObject
    {
        private double _size;
        private string _fontFamily;
        private FontStyle _style;
        private FontWeight _weight;
        private FontStretch _stretch;
        private string _textDecorations;
        private TextAlignment _textAlignment;
        private Color _color;
        private UIMediaShadowType _effectShadow;
        /// <summary>
        /// Set to true by both constructors; Clone does not copy it, so a clone always starts out
        /// applyable again.
        /// </summary>
        private bool _isApplyable;

        /// <summary>
        /// All other fields keep their type defaults, so the size is 0 and the family is null.
        /// </summary>
        public UIMediaFont()
        {
            _isApplyable = true;
        }
        public UIMediaFont(double size, string fontFamily, FontStyle style, FontWeight weight, FontStretch stretch, string textDecorations, TextAlignment textAlignment, Color color, UIMediaShadowType effectShadow)
        {
            _size = size;
            _fontFamily = fontFamily;
            _style = style;
            _weight = weight;
            _stretch = stretch;
            _textDecorations = textDecorations;
            _textAlignment = textAlignment;
            _color = color;
            _effectShadow = effectShadow;
            _isApplyable = true;
        }


        public double Size
        {
            get { return _size; }
            set { Set("Size", ref _size, value); }
        }

        public string FontFamily
        {
            get { return _fontFamily; }
            set { Set("FontFamily", ref _fontFamily, value); }
        }

        public FontStyle Style
        {
            get { return _style; }
            set { Set("Style", ref _style, value); }
        }

        public FontWeight Weight
        {
            get { return _weight; }
            set { Set("Weight", ref _weight, value); }
        }

        public FontStretch Stretch
        {
            get { return _stretch; }
            set { Set("Stretch", ref _stretch, value); }
        }

        public string TextDecorations
        {
            get { return _textDecorations; }
            set { Set("TextDecorations", ref _textDecorations, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return _textAlignment; }
            set { Set("TextAlignment", ref _textAlignment, value); }
        }

        public Color Color
        {
            get { return _color; }
            set { Set("Color", ref _color, value); }
        }

        public UIMediaShadowType EffectShadow
        {
            get { return _effectShadow; }
            set { Set("EffectShadow", ref _effectShadow, value); }
        }

        public bool IsApplyable
        {
            get { return _isApplyable; }
            set { Set("IsApplyable", ref _isApplyable, value); }
        }

        public static UIMediaFont Default
        {
            get
            {
                // A fresh object on every read, so a caller can change it without affecting other
                // users of Default: 12-point Arial, normal style, weight and stretch, left
                // aligned, black, no shadow.
                return new UIMediaFont(12, "Arial", System.Windows.FontStyles.Normal,
                    System.Windows.FontWeights.Normal,
                    System.Windows.FontStretches.Normal,
                    FontConversions.ToString(System.Windows.TextDecorations.Baseline), System.Windows.TextAlignment.Left,
                    Colors.Black, UIMediaShadowType.None);
            }
        }

        public UIMediaFont SetSize(double size)
        {
            // Returns a copy with only the size changed; the original font is untouched and raises
            // no change.
            var font = Clone();
            font.Size = size;
            return font;
        }

        public UIMediaFont Clone()
        {
            // Copies the nine styling values through the constructor; IsApplyable is reset to true
            // rather than copied.
            return new UIMediaFont(Size, FontFamily, Style, Weight, Stretch, TextDecorations, TextAlignment, Color, EffectShadow);
        }        
    }
}
