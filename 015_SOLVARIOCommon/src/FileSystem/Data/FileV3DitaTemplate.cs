/*
 * Describes DITA export template settings for XML storage, registered on FileV3Template under the
 * type name ditaV3, which xsi:type carries when it is stored through a base-typed member. The
 * article node points at one template file with a preview and assets, while the manual node can
 * name separate templates for the manual, its chapters and its articles.
 */
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    [XmlType("ditaV3")]
    public class FileV3DitaTemplate : FileV3Template
    {
        [XmlElement("article")]
        public FileV3DitaTemplateArticleNode Article { get; set; }

        [XmlElement("manual")]
        public FileV3DitaTemplateManualNode Manual { get; set; }

        public class FileV3DitaTemplateArticleNode
        {
            /// <summary>
            /// The article template path is the template attribute, while the inner manual nodes
            /// below use a path attribute.
            /// </summary>
            [XmlAttribute("template")]
            public string TemplateFilePath { get; set; }

            [XmlAttribute("preview")]
            public string Preview { get; set; }

            [XmlArray("assets"), XmlArrayItem("include")]
            public string[] Assets { get; set; }
        }

        public class FileV3DitaTemplateManualNode
        {
            [XmlElement("manualTemplate")]
            public FileV3DitaTemplateManualNodeInnerManual ManualTemplate { get; set; }

            [XmlElement("chapterTemplate")]
            public FileV3DitaTemplateManualNodeInnerChapter ChapterTemplate { get; set; }

            [XmlElement("articleTemplate")]
            public FileV3DitaTemplateManualNodeInnerArticle ArticleTemplate { get; set; }

            [XmlAttribute("preview")]
            public string Preview { get; set; }

            /// <summary>
            /// Computed only from ArticleTemplate: true when one is present, false when the
            /// articleTemplate element was absent; XmlIgnore keeps it out of the file.
            /// </summary>
            [XmlIgnore]
            public bool Split
            {
                get
                {
                    return ArticleTemplate != null;
                }
            }

            public class FileV3DitaTemplateManualNodeInnerManual
            {
                [XmlAttribute("path")]
                public string TemplateFilePath { get; set; }

                [XmlArray("assets"), XmlArrayItem("include")]
                public string[] Assets { get; set; }
            }

            public class FileV3DitaTemplateManualNodeInnerChapter
            {
                [XmlAttribute("path")]
                public string TemplateFilePath { get; set; }
            }

            public class FileV3DitaTemplateManualNodeInnerArticle
            {
                [XmlAttribute("path")]
                public string TemplateFilePath { get; set; }

                [XmlArray("assets"), XmlArrayItem("include")]
                public string[] Assets { get; set; }
            }
        }
    }
}
