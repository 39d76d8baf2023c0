/*
 * Describes WordPress export template settings, marked by the xsi:type value wordpressV3 when
 * stored through a FileV3Template-typed member. It follows the shared V3 layout of article and
 * manual nodes but carries no assets lists; each template is just a path attribute plus a preview.
 */
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    [XmlType("wordpressV3")]
    public class FileV3WordPressTemplate : FileV3Template
    {
        [XmlElement("article")]
        public FileV3WordPressTemplateArticleNode Article { get; set; }

        [XmlElement("manual")]
        public FileV3WordPressTemplateManualNode Manual { get; set; }

        public class FileV3WordPressTemplateArticleNode
        {
            /// <summary>
            /// Uses the template attribute, whereas the inner manual nodes use path.
            /// </summary>
            [XmlAttribute("template")]
            public string TemplateFilePath { get; set; }

            [XmlAttribute("preview")]
            public string Preview { get; set; }
        }

        public class FileV3WordPressTemplateManualNode
        {
            [XmlElement("manualTemplate")]
            public FileV3WordPressTemplateManualNodeInnerManual ManualTemplate { get; set; }

            [XmlElement("chapterTemplate")]
            public FileV3WordPressTemplateManualNodeInnerChapter ChapterTemplate { get; set; }

            [XmlElement("articleTemplate")]
            public FileV3WordPressTemplateManualNodeInnerArticle ArticleTemplate { get; set; }

            [XmlAttribute("preview")]
            public string Preview { get; set; }

            /// <summary>
            /// True when an articleTemplate element is present, so a manual with only
            /// manualTemplate and chapterTemplate reports false; the value is computed and not
            /// serialised.
            /// </summary>
            [XmlIgnore]
            public bool Split
            {
                get
                {
                    return ArticleTemplate != null;
                }
            }

            public class FileV3WordPressTemplateManualNodeInnerManual
            {
                [XmlAttribute("path")]
                public string TemplateFilePath { get; set; }
            }

            public class FileV3WordPressTemplateManualNodeInnerChapter
            {
                [XmlAttribute("path")]
                public string TemplateFilePath { get; set; }
            }

            public class FileV3WordPressTemplateManualNodeInnerArticle
            {
                [XmlAttribute("path")]
                public string TemplateFilePath { get; set; }
            }
        }
    }
}
