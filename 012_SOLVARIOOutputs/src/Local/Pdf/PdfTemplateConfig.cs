/*
 * Maps a pdftemplate config.xml root whose article element carries path, cover, toc, template and
 * preview attributes.
 */
using System.Xml.Serialization;

namespace SOLVARIO.Outputs.Local.Pdf
{
    [XmlRoot("pdftemplate")]
    public class PdfTemplateConfig : TemplateConfig
    {
        /// <summary>
        /// The template loader combines Path and Preview with the template folder to locate the
        /// preview image.
        /// </summary>
        [XmlElement("article")]
        public ArticleNode Article { get; set; }

        public class ArticleNode
        {
            [XmlAttribute("path")]
            public string Path { get; set; }

            [XmlAttribute("cover")]
            public string Cover { get; set; }

            [XmlAttribute("toc")]
            public string ToC { get; set; }

            [XmlAttribute("template")]
            public string Template { get; set; }

            [XmlAttribute("preview")]
            public string Preview { get; set; }
        }
    }
}
