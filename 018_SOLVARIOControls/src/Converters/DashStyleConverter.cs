/*
 * Binds a dash style to per-style toggle flags named by the parameter "solid", "dot", "dash",
 * "dashdot" or "dashdotdot". Convert unwraps a UIMediaDashStyle to a WPF DashStyle and reports
 * whether it matches the named style. ConvertBack turns true into the named style and anything
 * else into Solid. It returns a WPF DashStyle or a UIMediaDashStyle depending on the target type.
 * The parameter is read with ToString without a null check.
 */
using SOLVARIO.UI.Data;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace SOLVARIO.Controls.Converters
{
    public class DashStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null source yields UnsetValue, so the binding falls back to its fallback or
            // default value.
            if (value == null) return DependencyProperty.UnsetValue;
            string paramString = parameter.ToString();
            // Compares by Dashes sequence and Offset, not by reference, so an equal style built
            // elsewhere still matches the static DashStyles instance. Solid's empty Dashes matches
            // any other empty sequence with the same offset.
            var dashStyleEquals = new Func<System.Windows.Media.DashStyle, System.Windows.Media.DashStyle, bool>((d1, d2) => Enumerable.SequenceEqual(d1.Dashes, d2.Dashes) && Equals(d1.Offset, d2.Offset));
            

            // The wrapper type is converted first so all cases below can cast to the WPF
            // DashStyle.
            if (value is UIMediaDashStyle)
                value = ((UIMediaDashStyle)value).ToUI();

            // Non-bool targets and unknown parameter names fall through to UnsetValue.
            if (targetType == typeof(bool) || targetType == typeof(bool?))
            {
                switch (paramString)
                {
                    case "solid":
                        return dashStyleEquals(System.Windows.Media.DashStyles.Solid, (System.Windows.Media.DashStyle)value);
                    case "dot":
                        return dashStyleEquals(System.Windows.Media.DashStyles.Dot, (System.Windows.Media.DashStyle)value);
                    case "dash":
                        return dashStyleEquals(System.Windows.Media.DashStyles.Dash, (System.Windows.Media.DashStyle)value);
                    case "dashdot":
                        return dashStyleEquals(System.Windows.Media.DashStyles.DashDot, (System.Windows.Media.DashStyle)value);
                    case "dashdotdot":
                        return dashStyleEquals(System.Windows.Media.DashStyles.DashDotDot, (System.Windows.Media.DashStyle)value);                    
                }
            }            
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string paramString = parameter.ToString();

            // "solid" and unknown names return Solid whatever the flag, so clearing the solid
            // toggle still leaves a solid line.
            if (targetType == typeof(System.Windows.Media.DashStyle))
            {
                switch (paramString)
                {
                    case "solid":
                        return System.Windows.Media.DashStyles.Solid;
                    case "dot":
                        // A false flag falls back to Solid, so clearing any dashed toggle reverts
                        // the line to solid.
                        return Equals(value, true) ? System.Windows.Media.DashStyles.Dot : System.Windows.Media.DashStyles.Solid;
                    case "dash":
                        return Equals(value, true) ? System.Windows.Media.DashStyles.Dash : System.Windows.Media.DashStyles.Solid;
                    case "dashdot":
                        return Equals(value, true) ? System.Windows.Media.DashStyles.DashDot : System.Windows.Media.DashStyles.Solid;
                    case "dashdotdot":
                        return Equals(value, true) ? System.Windows.Media.DashStyles.DashDotDot : System.Windows.Media.DashStyles.Solid;
                    default:
                        return System.Windows.Media.DashStyles.Solid;
                }
            }

            // Same mapping as above, with each result wrapped through ToUIMedia.
            if (targetType == typeof(UIMediaDashStyle))
            {
                switch (paramString)
                {
                    case "solid":
                        return System.Windows.Media.DashStyles.Solid.ToUIMedia();
                    case "dot":
                        return Equals(value, true) ? System.Windows.Media.DashStyles.Dot.ToUIMedia() : System.Windows.Media.DashStyles.Solid.ToUIMedia();
                    case "dash":
                        return Equals(value, true) ? System.Windows.Media.DashStyles.Dash.ToUIMedia() : System.Windows.Media.DashStyles.Solid.ToUIMedia();
                    case "dashdot":
                        return Equals(value, true) ? System.Windows.Media.DashStyles.DashDot.ToUIMedia() : System.Windows.Media.DashStyles.Solid.ToUIMedia();
                    case "dashdotdot":
                        return Equals(value, true) ? System.Windows.Media.DashStyles.DashDotDot.ToUIMedia() : System.Windows.Media.DashStyles.Solid.ToUIMedia();
                    default:
                        return System.Windows.Media.DashStyles.Solid.ToUIMedia();
                }
            }
            // Any target other than the two dash-style types throws.
            throw new NotSupportedException("Not supported targetType for DashStyleConverter");
        }
    }
}
