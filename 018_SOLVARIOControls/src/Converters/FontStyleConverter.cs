/*
 * Maps the italic font style to a bool toggle for the "italic" parameter. Convert reads FontStyle
 * from a TextRange or takes the value directly and compares it with Italic. ConvertBack yields
 * Italic for true and Normal otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;

namespace SOLVARIO.Controls.Converters
{
    public class FontStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter.ToString() == "italic")
            {
                if (targetType == typeof(bool) || targetType == typeof(bool?))
                {
                    // For a range with mixed styles WPF returns UnsetValue, so the comparison
                    // below yields false.
                    if (value is TextRange)
                        value = ((TextRange)value).GetPropertyValue(Inline.FontStyleProperty);

                    return Equals(FontStyles.Italic, value);
                }
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter.ToString() == "italic" && targetType == typeof(FontStyle))
            {
                return Equals(value, true) ? FontStyles.Italic : FontStyles.Normal;
            }
            // Other parameters or targets yield Normal rather than UnsetValue.
            return FontStyles.Normal;
        }
    }
}
