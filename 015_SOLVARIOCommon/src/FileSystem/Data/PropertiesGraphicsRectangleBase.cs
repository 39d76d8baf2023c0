/*
 * Shared data for box-shaped annotations: edge coordinates, text, colors, outline dashes and font
 * settings.
 */
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    public abstract class PropertiesGraphicsRectangleBase : PropertiesGraphicsBase
    {
        public string Text { get; set; }
        /// <summary>
        /// Bounds are stored as edges; GetMediaRect turns them into a position plus a width and
        /// height.
        /// </summary>
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        /// <summary>
        /// ObjectColor and ObjectFillColor are aliases, so setting either name changes OutlineColor
        /// or FillColor. ObjectColor is virtual so that text shapes can point it at another color.
        /// </summary>
        public virtual Color ObjectColor { get { return OutlineColor; } set { OutlineColor = value; } }
        public Color ObjectFillColor { get { return FillColor; } set { FillColor = value; } }
        public double LineWidth { get; set; }
        public Color FillColor { get; set; }
        public Color OutlineColor { get; set; }
        public double[] OutlineDashes { get; set; }
        /// <summary>
        /// GetDashStyle uses this offset together with OutlineDashes, turning a null dash array
        /// into an empty one.
        /// </summary>
        public double OutlineDashOffest { get; set; }
        public ArrowStyle ArrowStyle { get; set; }
        public Color TextColor { get; set; }
        public double TextFontSize { get; set; }
        public string TextFontFamilyName { get; set; }
        public string TextFontStyle { get; set; }
        public string TextFontWeight { get; set; }
        public string TextFontStretch { get; set; }
        public string TextDecoration { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public ShadowStyle ShadowStyle { get; set; }
    }
}
