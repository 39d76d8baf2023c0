using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Automation.Peers;

namespace SOLVARIO.UI
{
    /// <summary>
    /// Provides conversion functionalities for FontStyle, FontWeight and FontStretch. The conversion is based on the string values of a font property.
    /// </summary>
    public static class FontConversions
    {
        /// <summary>
        /// Converts FontStyle to its string representation respectively to supported FontStyles. For example, FontStyles.Italic equals to "Italic".
        /// </summary>
        public static string ToString(FontStyle value)
        {
            // A value that cannot be converted gives an empty string instead of throwing.
            try
            {
                return new FontStyleConverter().ConvertToString(value);
            }
            catch (NotSupportedException) { }
            return string.Empty;
        }

        /// <summary>
        /// Converts FontStyle representation in the form of string to the exact FontStyle object. For example, "Italic" equals to FontStyles.Italic.
        /// </summary>
        public static FontStyle ToFontStyle(string value)
        {
            // An unknown or malformed name falls back to Normal instead of throwing.
            try
            {
                return (FontStyle)new FontStyleConverter().ConvertFromString(value);
            }
            catch (NotSupportedException) { }
            catch (FormatException) { }

            return FontStyles.Normal;
        }


        /// <summary>
        /// Converts FontWeight to its string representation respectively to supported FontWeights. For example, FontWeights.Bold equals to "Bold".
        /// </summary>
        public static string ToString(FontWeight value)
        {
            try
            {
                return new FontWeightConverter().ConvertToString(value);
            }
            catch (NotSupportedException) { }
            return string.Empty;
        }

        /// <summary>
        /// Converts FontWeights representation in the form of string to the exact FontWeight object. For example, "Bold" equals to FontWeights.Bold.
        /// </summary>
        public static FontWeight ToFontWeight(string value)
        {
            try
            {
                // An unknown or malformed weight falls back to Normal.
                return (FontWeight)new FontWeightConverter().ConvertFromString(value);
            }
            catch (NotSupportedException) { }
            catch(FormatException){}

            return FontWeights.Normal;
        }


        /// <summary>
        /// Converts FontStretch to its string representation respectively to supported  FontStretches. For example, FontStretches.Extended equals to "Expanded".
        /// </summary>
        public static string ToString(FontStretch value)
        {
            try
            {
                return new FontStretchConverter().ConvertToString(value);
            }
            catch (NotSupportedException) { }
            return string.Empty;
        }

        /// <summary>
        /// Converts FontStretches representation in the form of string to the exact FontStretch object. For example, "Expanded" equals to FontStretches.Extended.
        /// </summary>
        public static FontStretch ToFontStretch(string value)
        {
            try
            {
                // An unknown or malformed stretch falls back to Normal.
                return (FontStretch)new FontStretchConverter().ConvertFromString(value);
            }
            catch (NotSupportedException) { }
            catch(FormatException){}

            return FontStretches.Normal;
        }

        /// <summary>
        /// Converts string representation of text decorations to TextDecorationCollection.
        /// </summary>
        public static TextDecorationCollection ToTextDecoration(this string value)
        {
            // A null or empty string gives null, meaning no decorations rather than an empty
            // collection. Only NotSupportedException is caught here.
            try
            {
                if (string.IsNullOrEmpty(value))
                {
                    return null;
                }

                return TextDecorationCollectionConverter.ConvertFromString(value);
            }
            catch (NotSupportedException)
            {

                return null;
            }
        }

        /// <summary>
        /// Converts TextDecorationCollection to string representation. 
        /// </summary>
        public static string ToString(TextDecorationCollection value)
        {
            try
            {
                if (value == null)
                {
                    return null;
                }

                // Only each decoration's Location is written, joined with commas; pens and offsets
                // are lost in the round trip.
                return String.Join(",", value.Select(d => d.Location));
            }
            catch (NotSupportedException)
            {
                return null;
            }
        }

    }

    /// <summary>
    /// Provides extension methods for Media related objects. Like: change color brightness through applying special linear mask.
    /// </summary>
    public static class MediaExtensions
    {
        /// <summary>
        /// Each channel is scaled by coef and the alpha is kept. For example, R=200 with coef 0.5
        /// gives 100. The byte cast does not clamp, so coef above 1 can wrap.
        /// </summary>
        public static Color ChangeLightness(this Color color, double coef)
        {
            return Color.FromArgb(color.A,
                                (byte)(color.R * coef),
                                (byte)(color.G * coef),
                                (byte)(color.B * coef));
        }
    }

    /// <summary>
    /// Per-axis gaps from a rectangle to a point, used when choosing the closest element.
    /// </summary>
    public static class RectExtensions
    {
        /// <summary>
        /// By X axis
        /// </summary>
        public static double DistanceX(this Rect rect, Point toPoint)
        {
            // A point outside the rectangle but within its X span also gives 0. For example, with
            // Left=10 and Right=50, X=30 gives 0, and X=60 gives 10.
            if (rect.Contains(toPoint))
            {
                return 0;
            }

            if (toPoint.X < rect.Left)
            {
                return rect.Left - toPoint.X;
            }
            if (toPoint.X > rect.Right)
            {
                return toPoint.X - rect.Right;
            }
            return 0;
        }

        /// <summary>
        /// By Y axis
        /// </summary>
        public static double DistanceY(this Rect rect, Point toPoint)
        {
            // As with DistanceX: a point within the vertical span gives 0, and otherwise the gap
            // to the nearer edge is returned.
            if (rect.Contains(toPoint))
            {
                return 0;
            }

            if (toPoint.Y < rect.Top)
            {
                return rect.Top - toPoint.Y;
            }
            if (toPoint.Y > rect.Bottom)
            {
                return toPoint.Y - rect.Bottom;
            }

            return 0;
        }
    }
}
