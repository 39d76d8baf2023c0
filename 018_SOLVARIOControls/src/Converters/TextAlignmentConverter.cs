/*
 * Converts a TextAlignment to per-alignment flags. The parameter names the alignment and is parsed
 * case-insensitively, so "center" maps to TextAlignment.Center.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SOLVARIO.Controls.Converters
{
    public class TextAlignmentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string paramString = parameter.ToString();
            if (targetType == typeof(bool) || targetType == typeof(bool?))
            {
                // Enum.Parse throws ArgumentException for a name that is not a TextAlignment
                // member.
                var parameterValue = Enum.Parse(typeof(TextAlignment), paramString, true);
                return Equals(value, parameterValue);
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string paramString = parameter.ToString();
            if (targetType == typeof(TextAlignment))
            {
                if (Equals(value, true))
                    return Enum.Parse(typeof(TextAlignment), paramString, true);
            }
            // False, or any other target type, yields null rather than an alignment.
            return null;
        }
    }
}
