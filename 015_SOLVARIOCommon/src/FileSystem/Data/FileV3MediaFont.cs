/*
 * Holds the font settings saved with shape and blur drawings. Size is a double attribute. Style,
 * weight, stretch, decoration and alignment are free strings, so no value is checked against a
 * known list on reading or writing. The colour is a child element and the shadow an enum
 * attribute. The empty constructor serves XmlSerializer; the full one lets code build a font in
 * one step.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    [Serializable]
    public class FileV3MediaFont
    {
        #region Constructors (2)

        public FileV3MediaFont()
        {
        }

        public FileV3MediaFont(
            double size,
            string fontFamily,
            string style,
            string weight,
            string stretch,
            string textDecoration,
            string textAlignment,
            FileMediaColor color,
            FIleV3MediaShadowType effectShadow)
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

        #endregion Constructors

        #region Properties (9)

        /// <summary>
        /// Not range-checked, so zero or negative sizes are stored and read back as given.
        /// </summary>
        [XmlAttribute("size")]
        public double Size { get; set; }

        [XmlAttribute("fontFamily")]
        public string FontFamily { get; set; }

        [XmlAttribute("style")]
        public string Style { get; set; }

        [XmlAttribute("weight")]
        public string Weight { get; set; }

        [XmlAttribute("stretch")]
        public string Stretch { get; set; }

        [XmlAttribute("textDecoration")]
        public string TextDecoration { get; set; }

        [XmlAttribute("textAlignment")]
        public string TextAlignment { get; set; }

        [XmlElement("color")]
        public FileMediaColor Color { get; set; }

        [XmlAttribute("shadow")]
        public FIleV3MediaShadowType EffectShadow { get; set; }

        #endregion Properties
    }
}
