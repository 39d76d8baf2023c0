using System;
using System.Globalization;
using System.Windows.Data;

namespace SOLVARIO.Controls.Converters
{
    /// <summary>
    /// Shows a fraction (0.5) as a percent (50) and writes the percent back as a fraction.
    /// </summary>
    public class PercentConverter : IValueConverter
    {
        public static readonly PercentConverter Instance = new PercentConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? 0d : System.Convert.ToDouble(value, culture) * 100d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? 0d : System.Convert.ToDouble(value, culture) / 100d;
        }
    }
}
