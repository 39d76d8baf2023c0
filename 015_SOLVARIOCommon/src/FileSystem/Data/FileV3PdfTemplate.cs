/*
 * Describes PDF export template settings, stored with the xsi:type value pdfV3 when written
 * through a FileV3Template-typed member. Unlike the other V3 templates, both the article and the
 * manual nodes are flat: each gives template, cover, toc and preview directly as attributes, plus
 * an assets list.
 */
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    [XmlType("pdfV3")]
    public class FileV3PdfTemplate : FileV3Template
    {
        [XmlElement("article")]
        public FileV3PdfTemplateArticleNode Article { get; set; }

        [XmlElement("manual")]
        public FileV3PdfTemplateManualNode Manual { get; set; }

        public class FileV3PdfTemplateArticleNode
        {
            [XmlAttribute("template")]
            public string TemplateFilePath { get; set; }

            [XmlAttribute("cover")]
            public string Cover { get; set; }

            [XmlAttribute("toc")]
            public string ToC { get; set; }

            [XmlAttribute("preview")]
            public string Preview { get; set; }

            [XmlArray("assets"), XmlArrayItem("include")]
            public string[] Assets { get; set; }
        }

        /// <summary>
        /// There is no manualTemplate, chapterTemplate or articleTemplate split here, so a manual
        /// node carries a single template path.
        /// </summary>
        public class FileV3PdfTemplateManualNode
        {
            [XmlAttribute("template")]
            public string TemplateFilePath { get; set; }

            [XmlAttribute("cover")]
            public string Cover { get; set; }

            [XmlAttribute("toc")]
            public string ToC { get; set; }

            [XmlArray("assets"), XmlArrayItem("include")]
            public string[] Assets { get; set; }

            [XmlAttribute("preview")]
            public string Preview { get; set; }
        }
    }
}
