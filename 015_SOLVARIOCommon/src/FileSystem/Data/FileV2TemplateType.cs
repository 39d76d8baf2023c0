/*
 * Template output kinds; XmlEnum gives lowercase XML names such as confluence, while None, lacking
 * the attribute, serializes under its member name.
 */
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    public enum FileV2TemplateType
    {
        None = 0,

        [XmlEnum("word")]
        Word = 1,

        [XmlEnum("html")]
        Html = 2,

        [XmlEnum("xml")]
        Xml = 3,

        [XmlEnum("pdf")]
        Pdf = 4,

        [XmlEnum("dita")]
        Dita = 5,

        [XmlEnum("confluence")]
        Confluence = 6
    }
}
