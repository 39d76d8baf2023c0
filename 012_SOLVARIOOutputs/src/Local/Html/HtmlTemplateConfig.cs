/*
 * Maps an htmltemplate config.xml root; the path, template and preview attributes of its article
 * element become strings.
 */
using System.Xml.Serialization;

namespace SOLVARIO.Outputs.Local.Html
{
    [XmlRoot("htmltemplate")]
    public class HtmlTemplateConfig : TemplateConfig
    {
        /// <summary>
        /// The template loader combines the template folder, Path and Preview to find the preview
        /// image.
        /// </summary>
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
