/*
 * Font description for drawing text, serialized through data contracts: size, family, style,
 * weight, stretch, decoration, alignment, color and shadow.
 */
using System.Runtime.Serialization;

namespace SOLVARIO.Common.Data
{
    [DataContract]
    public class MediaFont
    {
        /// <summary>
        /// Style, weight, stretch, decoration and alignment stay as strings with no parsing or
        /// checking here, so whoever reads them must turn them into real values. A data-contract
        /// serializer creates the object without running this constructor.
        /// </summary>
        public MediaFont(double size, string fontFamily, string style, string weight, string stretch, string textDecoration, string textAlignment, MediaColor color, MediaShadowType effectShadow)
        {
            Size = size;
            FontFamily = fontFamily;
            Style = style;
            Weight = weight;
            Stretch = stretch;
            TextDecoration = textDecoration;
            TextAlignment = textAlignment;
            Color = color;
            EffectShadow = effectShadow;
        }

        [DataMember]
        public double Size { get; set; }

        [DataMember]
        public string FontFamily { get; set; }

        [DataMember]
        public string Style { get; set; }

        [DataMember]
        public string Weight { get; set; }

        [DataMember]
        public string Stretch { get; set; }

        [DataMember]
        public string TextDecoration { get; set; }

        [DataMember]
        public string TextAlignment { get; set; }

        [DataMember]
        public MediaColor Color { get; set; }

        [DataMember]
        public MediaShadowType EffectShadow { get; set; }
    }
}
