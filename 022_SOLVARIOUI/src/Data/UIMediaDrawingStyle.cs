/*
 * Holds a dash pattern for line drawings and builds WPF drop-shadow effects for a chosen shadow
 * position. GetEffect takes the shadow opacity from the fill's alpha, falls back to the stroke's
 * alpha, caps the result, and then sets the direction from the shadow type.
 */
using enum_WpfDashStyle = System.Windows.Media.DashStyle ;
using class_DoubleCollection = System.Windows.Media.DoubleCollection;
using enum_WpfColor = System.Windows.Media.Color;

using SOLVARIO.Common;

namespace SOLVARIO.UI.Data
{
    public class UIMediaDashStyle 
    {
        /// <summary>
        /// Keeps the caller's array reference, so later changes to that array show through Dashes.
        /// </summary>
        public UIMediaDashStyle(double[] dashes, double offset)
        {
            Dashes = dashes;
            Offset = offset;
        }
        
        public double[] Dashes { get; set; }

        public double Offset { get; set; }
    }

    public static class UIMediaDrawingEffect
    {
        public static System.Windows.Media.Effects.Effect GetEffect(UIMediaShadowType shadow, enum_WpfColor fill, enum_WpfColor stroke)
        {
            // 0.7 is used when both colours equal Colors.Transparent. Otherwise opacity is
            // alpha/255; for example, a fill with alpha 64 gives about 0.25.
            double opacity = 0.7;
            if (fill != System.Windows.Media.Colors.Transparent)
                opacity = fill.A / 255.0;
            else if (stroke != System.Windows.Media.Colors.Transparent)
                opacity = stroke.A / 255.0;
            
            // Caps at 0.7, so an opaque colour (alpha 255, giving 1.0) still yields 0.7.
            opacity = (opacity > 0.7) ? 0.7 : opacity; 

            // Starts as a shadow pointing right (direction 0), offset 2 with blur 5; the switch
            // changes only what differs from that.
            var effect = new System.Windows.Media.Effects.DropShadowEffect
                             {
                                 BlurRadius = 5,
                                 Opacity = opacity,
                                 Direction = 0,
                                 ShadowDepth = 2
                             };
            // Directions are degrees counterclockwise from the right, so 270 points down and 225
            // points down-left. Types not listed, None included, keep direction 0 and depth 2.
            switch (shadow)
            {
                case UIMediaShadowType.OuterBottomLeft:
                    effect.Direction = 225;
                    break;
                case UIMediaShadowType.OuterBottom:
                    effect.Direction = 270;
                    break;
                case UIMediaShadowType.DownRight:
                    effect.Direction = 315;
                    break;
                case UIMediaShadowType.OuterLeft:
                    effect.Direction = 180;
                    break;
                // Depth 0 places the shadow directly under the shape, so it shows evenly on all
                // sides.
                case UIMediaShadowType.OuterCenter:
                    effect.ShadowDepth = 0;
                    break;
                case UIMediaShadowType.OuterRight:
                    effect.Direction = 0;
                    break;
                case UIMediaShadowType.OuterTopLeft:
                    effect.Direction = 135;
                    break;
                case UIMediaShadowType.OuterTop:
                    effect.Direction = 90;
                    break;
                case UIMediaShadowType.OuterTopRight:
                    effect.Direction = 45;
                    break;
            }
            return effect;
        }
    }
}
