/*
 * Abstract XML template root with a serialized name. FileName and RootDir stay out of the XML, and
 * V2 or V3 subtypes may stand in for it.
 */
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    [XmlRoot("template")]
    [XmlInclude(typeof(FileV2Template))]
    [XmlInclude(typeof(FileV3Template))]
    public abstract class FileTemplateBase
    {
        [XmlAttribute("name")]
        public string Name { get; set;}
        [XmlIgnore]
        public string FileName { get; set; }
        [XmlIgnore]
        public string RootDir { get; set; }
    }
}
