/*
 * XML shapes of four V2 templates that share engine, type and version attributes through an
 * abstract base, and XmlInclude lets any of them be read or written where the base is declared.
 * Each keeps one article element whose nested class carries string attributes. The PDF node adds
 * cover and toc, and the Word node drops path and adds an image size element.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    [XmlInclude(typeof(FileV2HtmlTemplate))]
    [XmlInclude(typeof(FileV2XmlTemplate))]
    [XmlInclude(typeof(FileV2PdfTemplate))]
    [XmlInclude(typeof(FileV2WordTemplate))]
    public abstract class FileV2Template : FileTemplateBase
    {
        [XmlAttribute("engine")]
        public String Engine { get; set; }
        /// <summary>
        /// Written as the enum member name; text that names no FileV2TemplateType member fails
        /// deserialization.
        /// </summary>
        [XmlAttribute("type")]
        public FileV2TemplateType Type { get; set; }
        /// <summary>
        /// Int32 attribute: a missing attribute leaves 0, and non-integer text fails
        /// deserialization.
        /// </summary>
        [XmlAttribute("version")]
        public Int32 Version { get; set; }
    }

    /// <summary>
    /// XmlRoot applies when this type is serialized on its own, and XmlType names it when it
    /// appears in place of FileTemplateBase or FileV2Template.
    /// </summary>
    [XmlRoot("htmltemplate")]
    [XmlType("htmltemplate")]
    public class FileV2HtmlTemplate : FileV2Template
    {
        [XmlElement("article")]
        public FileV2HtmlTemplateArticleNode Article { set; get; }

        /// <summary>
        /// Each subtype nests its own article node class, so the near-identical HTML and XML nodes
        /// are distinct types.
        /// </summary>
        public class FileV2HtmlTemplateArticleNode
        {
            [XmlAttribute("path")]
            public String Path { set; get; }

            [XmlAttribute("template")]
            public String Template { set; get; }

            [XmlAttribute("preview")]
            public String Preview { set; get; }
        }
    }

    [XmlRoot("xmltemplate")]
    [XmlType("xmltemplate")]
    public class FileV2XmlTemplate : FileV2Template
    {
        [XmlElement("article")]
        public FileV2XmlTemplateArticleNode Article { set; get; }

        public class FileV2XmlTemplateArticleNode
        {
            [XmlAttribute("path")]
            public String Path { set; get; }

            [XmlAttribute("template")]
            public String Template { set; get; }

            [XmlAttribute("preview")]
            public String Preview { set; get; }
        }
    }

    [XmlRoot("pdftemplate")]
    [XmlType("pdftemplate")]
    public class FileV2PdfTemplate : FileV2Template
    {
        [XmlElement("article")]
        public FileV2PdfTemplateArticleNode Article { set; get; }

        public class FileV2PdfTemplateArticleNode
        {
            [XmlAttribute("path")]
            public String Path { set; get; }

            [XmlAttribute("cover")]
            public String Cover { set; get; }
            [XmlAttribute("toc")]
            public String ToC { set; get; }

            [XmlAttribute("template")]
            public String Template { set; get; }

            [XmlAttribute("preview")]
            public String Preview { set; get; }
        }
    }

    [XmlRoot("wordtemplate")]
    [XmlType("wordtemplate")]
    public class FileV2WordTemplate : FileV2Template
    {
        [XmlElement("article")]
        public FileV2WordTemplateArticleNode Article { set; get; }

        public class FileV2WordTemplateArticleNode
        {
            [XmlAttribute("template")]
            public String Template { set; get; }

            [XmlAttribute("preview")]
            public String Preview { set; get; }

            /// <summary>
            /// A nested element rather than an attribute; when it is absent from the XML, Image
            /// stays null.
            /// </summary>
            [XmlElement("image")]
            public FileV2WordTemplateArticleNodeImageNode Image { set; get; }

            public class FileV2WordTemplateArticleNodeImageNode
            {
                /// <summary>
                /// The underscored attribute names must match the file exactly; missing attributes
                /// leave 0.
                /// </summary>
                [XmlAttribute("max_width")]
                public Int32 MaxWidth { set; get; }

                [XmlAttribute("max_height")]
                public Int32 MaxHeight { set; get; }
            }
        }
    }
}
