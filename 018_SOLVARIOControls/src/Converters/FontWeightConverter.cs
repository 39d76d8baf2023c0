/*
 * Maps the bold font weight to a bool toggle for the "bold" parameter. Convert reads FontWeight
 * from a TextRange or uses the value itself and compares it with Bold. ConvertBack yields Bold for
 * true and Normal otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;

namespace SOLVARIO.Controls.Converters
{
    public class FontWeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter.ToString() == "bold")
            {
                if (targetType == typeof(bool) || targetType == typeof(bool?))
                {
                    // A range spanning mixed weights gives UnsetValue from WPF, which compares
                    // unequal to Bold.
                    if (value is TextRange)
                        value = ((TextRange)value).GetPropertyValue(Inline.FontWeightProperty);

                    return Equals(FontWeights.Bold, value);
                }
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter.ToString() == "bold" && targetType == typeof(FontWeight))
            {
                return Equals(value, true) ? FontWeights.Bold : FontWeights.Normal;
            }
            // Unlike FontStyleConverter, unsupported cases give UnsetValue instead of a normal
            // weight.
            return DependencyProperty.UnsetValue;
        }
    }
}
