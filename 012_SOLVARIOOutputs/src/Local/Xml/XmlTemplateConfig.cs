/*
 * Maps an xmltemplate config.xml root. One class describes XML, DITA and Confluence templates,
 * which the loader separates by their declared type, and path plus preview locate the preview
 * image.
 */
using System.IO;
using System.Xml.Serialization;
using SOLVARIO.Outputs.Local.Word;

namespace SOLVARIO.Outputs.Local.Xml
{
    [XmlRoot("xmltemplate")]
    public class XmlTemplateConfig : TemplateConfig
    {
        [XmlElement("article")]
        public ArticleNode Article { get; set; }

        public class ArticleNode
        {
            [XmlAttribute("path")]
            public string Path { get; set; }

            [XmlAttribute("template")]
            public string Template { get; set; }

            [XmlAttribute("preview")]
            public string Preview { get; set; }
        }
    }
}
