/*
 * Bindable view-model copy of a FontOptions value: each property raises PropertyChanged when set.
 * One Map overload builds a new FontOptions from the properties, and the other copies a
 * FontOptions back in.
 */
using System.Windows;
using System.Windows.Media;
using Bobasoft;
using SOLVARIO.Common.FileSystem.Data;

namespace SOLVARIO.Controls
{
    public class FontOptionsModel : ObservableObject
    {
        double _size;

        public double Size
        {
            get { return _size; }
            // Like the other font setters, this raises PropertyChanged on every assignment, even
            // when the value has not changed.
            set
            {
                _size = value;
                RaisePropertyChanged("Size");
            }
        }

        string _fontFamily;

        public string FontFamily
        {
            get { return _fontFamily; }
            set
            {
                _fontFamily = value;
                RaisePropertyChanged("FontFamily");

            }
        }

        FontStyle _style;

        public FontStyle Style
        {
            get { return _style; }
            set
            {
                _style = value;
                RaisePropertyChanged("Style");
            }
        }

        FontWeight _weight;

        public FontWeight Weight
        {
            get { return _weight; }
            set
            {
                _weight = value;
                RaisePropertyChanged("Weight");
            }
        }

        FontStretch _stretch;

        public FontStretch Stretch
        {
            get { return _stretch; }
            set
            {
                _stretch = value;
                RaisePropertyChanged("Stretch");
            }
        }

        TextDecorationCollection _textDecorations;

        public TextDecorationCollection TextDecorations
        {
            get { return _textDecorations; }
            set
            {
                _textDecorations = value;
                RaisePropertyChanged("TextDecorations");
            }
        }


        TextAlignment _textAlignment;

        public TextAlignment TextAlignment
        {
            get { return _textAlignment; }
            set
            {
                _textAlignment = value;
                RaisePropertyChanged("TextAlignment");
            }
        }

        Color _color;

        public Color Color
        {
            get { return _color; }
            set
            {
                _color = value;
                RaisePropertyChanged("Color");
            }
        }


        ShadowStyle _effectShadow;

        public ShadowStyle EffectShadow
        {
            get { return _effectShadow; }
            set
            {
                _effectShadow = value;
                RaisePropertyChanged("EffectShadow");
            }
        }

        bool _isApplyable;

        /// <summary>
        /// IsApplyable starts as true. The other fields keep their type defaults until
        /// Map(FontOptions) or a setter fills them.
        /// </summary>
        public FontOptionsModel()
        {
            _isApplyable = true;
        }

        public bool IsApplyable
        {
            get { return _isApplyable; }
            set
            {
                // Unlike the font properties, this goes through SetProperty instead of assigning
                // the field and raising the event directly.
                SetProperty(ref _isApplyable, value, "IsApplyable");
            }
        }

        public FontOptions Map()
        {
            // Builds a new FontOptions from the nine font properties; IsApplyable is not part of
            // it.
            return new FontOptions(Size, FontFamily, Style, Weight, Stretch, TextDecorations, TextAlignment, Color, EffectShadow);
        }

        public void Map(FontOptions options)
        {
            // Each assignment fires its own PropertyChanged, so listeners see a partly copied
            // state until the last line, where TextAlignment is copied. IsApplyable is left
            // unchanged.
            this.Size = options.Size;
            this.FontFamily = options.FontFamily;
            this.Style = options.Style;
            this.Weight = options.Weight;
            this.Stretch = options.Stretch;
            this.TextDecorations = options.TextDecorations;
            this.Color = options.Color;
            this.EffectShadow = options.EffectShadow;
            this.TextAlignment = options.TextAlignment;
        }
    }
}
