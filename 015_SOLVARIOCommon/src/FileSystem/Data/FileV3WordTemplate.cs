/*
 * Describes Word export template settings, stored as xsi:type wordV3 when written through a
 * FileV3Template-typed member. Article and manual nodes have the same shape: a template path in
 * Template, a preview, and an optional image element with size limits.
 */
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    [XmlType("wordV3")]
    public class FileV3WordTemplate : FileV3Template
    {
        [XmlElement("article")]
        public FileV3WordTemplateArticleNode Article { get; set; }

        [XmlElement("manual")]
        public FileV3WordTemplateManualNode Manual { get; set; }

        public class FileV3WordTemplateArticleNode
        {
            [XmlAttribute("template")]
            public string Template { get; set; }

            [XmlAttribute("preview")]
            public string Preview { get; set; }

            /// <summary>
            /// When the image element is absent this stays null; when it is present without
            /// max_width or max_height, those integers read as 0.
            /// </summary>
            [XmlElement("image")]
            public FileV3WordTemplateArticleNodeImageNode Image { get; set; }

            public class FileV3WordTemplateArticleNodeImageNode
            {
                [XmlAttribute("max_width")]
                public int MaxWidth { get; set; }

                [XmlAttribute("max_height")]
                public int MaxHeight { get; set; }
            }
        }

        public class FileV3WordTemplateManualNode
        {
            [XmlAttribute("template")]
            public string Template { get; set; }

            [XmlAttribute("preview")]
            public string Preview { get; set; }

            [XmlElement("image")]
            public FileV3WordTemplateManualNodeImageNode Image { get; set; }


            /// <summary>
            /// A separate type with the same attributes as the article image node.
            /// </summary>
            public class FileV3WordTemplateManualNodeImageNode
            {
                [XmlAttribute("max_width")]
                public int MaxWidth { get; set; }

                [XmlAttribute("max_height")]
                public int MaxHeight { get; set; }
            }
        }
    }
}
