/*
 * Describes HTML export template settings, with htmlV3 as the xsi:type value that picks this class
 * when it is read through a FileV3Template-typed member. The layout matches the other V3
 * templates: an article node with template path, preview and assets, and a manual node whose
 * manualTemplate, chapterTemplate and articleTemplate children each carry a path attribute.
 */
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    [XmlType("htmlV3")]
    public class FileV3HtmlTemplate : FileV3Template
    {
        [XmlElement("article")]
        public FileV3HtmlTemplateArticleNode Article { get; set; }

        [XmlElement("manual")]
        public FileV3HtmlTemplateManualNode Manual { get; set; }

        public class FileV3HtmlTemplateArticleNode
        {
            [XmlAttribute("template")]
            public string TemplateFilePath { get; set; }

            [XmlAttribute("preview")]
            public string Preview { get; set; }

            /// <summary>
            /// Serialised as an assets wrapper holding include elements, one per string; left null
            /// when the wrapper is absent in the file.
            /// </summary>
            [XmlArray("assets"), XmlArrayItem("include")]
            public string[] Assets { get; set; }
        }

        public class FileV3HtmlTemplateManualNode
        {
            [XmlElement("manualTemplate")]
            public FileV3HtmlTemplateManualNodeInnerManual ManualTemplate { get; set; }

            [XmlElement("chapterTemplate")]
            public FileV3HtmlTemplateManualNodeInnerChapter ChapterTemplate { get; set; }

            [XmlElement("articleTemplate")]
            public FileV3HtmlTemplateManualNodeInnerArticle ArticleTemplate { get; set; }

            [XmlAttribute("preview")]
            public string Preview { get; set; }

            /// <summary>
            /// Reports whether an article template is configured for the manual; it is derived from
            /// ArticleTemplate and has no setter, so it is never read from or written to the file.
            /// </summary>
            [XmlIgnore]
            public bool Split
            {
                get
                {
                    return ArticleTemplate != null;
                }
            }

            public class FileV3HtmlTemplateManualNodeInnerManual
            {
                [XmlAttribute("path")]
                public string TemplateFilePath { get; set; }

                [XmlArray("assets"), XmlArrayItem("include")]
                public string[] Assets { get; set; }
            }

            public class FileV3HtmlTemplateManualNodeInnerChapter
            {
                [XmlAttribute("path")]
                public string TemplateFilePath { get; set; }
            }

            public class FileV3HtmlTemplateManualNodeInnerArticle
            {
                [XmlAttribute("path")]
                public string TemplateFilePath { get; set; }

                [XmlArray("assets"), XmlArrayItem("include")]
                public string[] Assets { get; set; }
            }
        }
    }
}
