/*
 * Describes XML export template settings, stored as xsi:type xmlV3 when written through a
 * FileV3Template-typed member. The article node gives one template path with preview and assets;
 * the manual node can hold separate manual, chapter and article templates, each with a path
 * attribute, and the manual and article ones also list assets.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    [XmlType("xmlV3")]
    public class FileV3XmlTemplate : FileV3Template
    {
        /// <summary>
        /// The explicit Type equals the property type, so this behaves like a plain XmlElement
        /// named article.
        /// </summary>
        [XmlElement(ElementName = "article", Type = typeof(FileV3XmlTemplateArticleNode))]
        public FileV3XmlTemplateArticleNode Article { get; set; }

        [XmlElement(ElementName = "manual", Type = typeof(FileV3XmlTemplateManualNode))]
        public FileV3XmlTemplateManualNode Manual { get; set; }

        public class FileV3XmlTemplateArticleNode
        {
            [XmlAttribute("template")]
            public string TemplateFilePath { get; set; }

            [XmlAttribute("preview")]
            public string Preview { get; set; }

            [XmlArray("assets"), XmlArrayItem("include")]
            public string[] Assets { get; set; }
        }

        public class FileV3XmlTemplateManualNode
        {
            [XmlElement("manualTemplate")]
            public FileV3XmlTemplateManualNodeInnerManual ManualTemplate { get; set; }

            [XmlElement("chapterTemplate")]
            public FileV3XmlTemplateManualNodeInnerChapter ChapterTemplate { get; set; }

            [XmlElement("articleTemplate")]
            public FileV3XmlTemplateManualNodeInnerArticle ArticleTemplate { get; set; }

            [XmlAttribute("preview")]
            public string Preview { get; set; }

            /// <summary>
            /// Derived from ArticleTemplate alone: a non-null article template yields true. It has
            /// only a getter and XmlIgnore, so it never appears in the file.
            /// </summary>
            [XmlIgnore]
            public bool Split
            {
                get
                {
                    return ArticleTemplate != null;
                }
            }

            public class FileV3XmlTemplateManualNodeInnerManual
            {
                [XmlAttribute("path")]
                public string TemplateFilePath { get; set; }

                /// <summary>
                /// Held as an assets element containing include children; null when the element is
                /// missing.
                /// </summary>
                [XmlArray("assets"), XmlArrayItem("include")]
                public string[] Assets { get; set; }
            }

            public class FileV3XmlTemplateManualNodeInnerChapter
            {
                [XmlAttribute("path")]
                public string TemplateFilePath { get; set; }
            }

            public class FileV3XmlTemplateManualNodeInnerArticle
            {
                [XmlAttribute("path")]
                public string TemplateFilePath { get; set; }

                [XmlArray("assets"), XmlArrayItem("include")]
                public string[] Assets { get; set; }
            }
        }
    }
}
