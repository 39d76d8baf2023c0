/*
 * Maps text decorations to per-decoration flags named by the parameter "underline",
 * "strikethrough", "baseline" or "overline". Convert accepts a TextDecorationCollection, a string
 * turned into one by FontConversions, or a TextRange. It compares the Location of the first
 * decoration with that of the named built-in set, and any exception ends as UnsetValue.
 * ConvertBack returns the named collection, or its FontConversions string, for true and null
 * otherwise.
 */
using SOLVARIO.UI;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;

namespace SOLVARIO.Controls.Converters
{
    public class TextDecorationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The catch covers a null parameter and an empty collection, where dec[0] throws. It
            // also covers a mixed-decoration TextRange, whose UnsetValue fails the cast.
            try
            {
                string paramString = parameter.ToString();
                var dec = value as TextDecorationCollection;
                if (dec == null)
                {
                    if (value is string)
                        dec = FontConversions.ToTextDecoration(value.ToString());
                    if (value is TextRange)
                        dec = (TextDecorationCollection)((TextRange)value).GetPropertyValue(Inline.TextDecorationsProperty);

                    // An unrecognised source returns false directly, even when the target type is
                    // not bool.
                    if (dec == null)
                        return false;
                }

                if (targetType == typeof(bool) || targetType == typeof(bool?))
                {
                    switch (paramString)
                    {
                        case "underline":
                            // Only the first decoration is checked, so underline followed by
                            // strikethrough reports underline true and strikethrough false.
                            return Equals(TextDecorations.Underline[0].Location, dec[0].Location);

                        case "strikethrough":
                            return Equals(TextDecorations.Strikethrough[0].Location, dec[0].Location);

                        case "baseline":
                            return Equals(TextDecorations.Baseline[0].Location, dec[0].Location);

                        case "overline":
                            return Equals(TextDecorations.OverLine[0].Location, dec[0].Location);
                    }
                }
            }
            catch (Exception)
            {
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string paramString = parameter.ToString();

            // Null for false clears the decoration on the bound target.
            if (targetType == typeof(TextDecorationCollection))
            {
                switch (paramString)
                {
                    case "underline":
                        return Equals(value, true) ? TextDecorations.Underline : null;

                    case "strikethrough":
                        return Equals(value, true) ? TextDecorations.Strikethrough : null;

                    case "baseline":
                        return Equals(value, true) ? TextDecorations.Baseline : null;

                    case "overline":
                        return Equals(value, true) ? TextDecorations.OverLine : null;
                }
            }

            // String targets get the FontConversions text form of the named decoration.
            if (targetType == typeof(string))
            {
                switch (paramString)
                {
                    case "underline":
                        return Equals(value, true) ? FontConversions.ToString(TextDecorations.Underline) : null;

                    case "strikethrough":
                        return Equals(value, true) ? FontConversions.ToString(TextDecorations.Strikethrough) : null;

                    case "baseline":
                        return Equals(value, true) ? FontConversions.ToString(TextDecorations.Baseline) : null;

                    case "overline":
                        return Equals(value, true) ? FontConversions.ToString(TextDecorations.OverLine) : null;
                }
            }

            // Unknown parameters or target types also yield null.
            return null;
        }
    }
}
