/*
 * Abstract base for line drawings that holds the stroke settings: colour and dash pattern as child
 * elements, thickness and shadow type as attributes.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    [Serializable]
    public abstract class FileV3MediaDrawingLineBase : FileV3MediaDrawingBase
    {
        protected FileV3MediaDrawingLineBase()
        {
        }

        /// <summary>
        /// Sets only the stroke fields; nothing declared in FileV3MediaDrawingBase is set here.
        /// </summary>
        protected FileV3MediaDrawingLineBase(double strokeThickness, FileMediaColor stroke, FIleV3MediaShadowType effectShadow, FileMediaDash strokeDash)
        {
            StrokeThickness = strokeThickness;
            Stroke = stroke;
            EffectShadow = effectShadow;
            StrokeDash = strokeDash;
        }

        [XmlElement("stroke")]
        public FileMediaColor Stroke { get; set; }

        [XmlAttribute("strokeThickness")]
        public double StrokeThickness { get; set; }

        [XmlElement("strokeDash")]
        public FileMediaDash StrokeDash { get; set; }

        [XmlAttribute("shadow")]
        public FIleV3MediaShadowType EffectShadow { get; set; }
    }
}
