/*
 * Describes Confluence export template settings read from and written to XML. When an instance is
 * serialised through a FileV3Template-typed member, its type is written as xsi:type confluenceV3,
 * and that value selects this class on read. It holds an article node, and a manual node that can
 * name separate manual, chapter and article template files.
 */
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    [XmlType("confluenceV3")]
    public class FileV3ConfluenceTemplate : FileV3Template
    {
        [XmlElement("article")]
        public FileV3ConfluenceTemplateArticleNode Article { get; set; }

        [XmlElement("manual")]
        public FileV3ConfluenceTemplateManualNode Manual { get; set; }

        public class FileV3ConfluenceTemplateArticleNode
        {
            [XmlAttribute("template")]
            public string TemplateFilePath { get; set; }

            [XmlAttribute("preview")]
            public string Preview { get; set; }

            /// <summary>
            /// Written as an assets element with one include child per path; a null array is left
            /// out on write, and a missing element leaves it null on read.
            /// </summary>
            [XmlArray("assets"), XmlArrayItem("include")]
            public string[] Assets { get; set; }
        }

        public class FileV3ConfluenceTemplateManualNode
        {
            [XmlElement("manualTemplate")]
            public FileV3ConfluenceTemplateManualNodeInnerManual ManualTemplate { get; set; }

            [XmlElement("chapterTemplate")]
            public FileV3ConfluenceTemplateManualNodeInnerChapter ChapterTemplate { get; set; }

            [XmlElement("articleTemplate")]
            public FileV3ConfluenceTemplateManualNodeInnerArticle ArticleTemplate { get; set; }

            [XmlAttribute("preview")]
            public string Preview { get; set; }

            /// <summary>
            /// True exactly when an articleTemplate element was read or ArticleTemplate was set; it
            /// is computed and never serialised.
            /// </summary>
            [XmlIgnore]
            public bool Split
            {
                get
                {
                    return ArticleTemplate != null;
                }
            }

            public class FileV3ConfluenceTemplateManualNodeInnerManual
            {
                [XmlAttribute("path")]
                public string TemplateFilePath { get; set; }

                [XmlArray("assets"), XmlArrayItem("include")]
                public string[] Assets { get; set; }
            }

            public class FileV3ConfluenceTemplateManualNodeInnerChapter
            {
                [XmlAttribute("path")]
                public string TemlateFilePath { get; set; }
            }

            public class FileV3ConfluenceTemplateManualNodeInnerArticle
            {
                [XmlAttribute("path")]
                public string TemplateFilePath { get; set; }

                [XmlArray("assets"), XmlArrayItem("include")]
                public string[] Assets { get; set; }
            }
        }
    }
}
