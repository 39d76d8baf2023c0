/*
 * Maps a wordtemplate config.xml root. Its article element has no path attribute, so the loader
 * looks for the preview directly inside the template folder.
 */
using System.Xml.Serialization;

namespace SOLVARIO.Outputs.Local.Word
{
    [XmlRoot("wordtemplate")]
    public class WordTemplateConfig : TemplateConfig
    {
        [XmlElement("article")]
        public ArticleNode Article { get; set; }

        public class ArticleNode
        {
            [XmlAttribute("template")]
            public string Template { get; set; }

            [XmlAttribute("preview")]
            public string Preview { get; set; }

            [XmlElement("image")]
            public ImageNode Image { get; set; }

            public class ImageNode
            {
                /// <summary>
                /// Both are integer attributes: a missing one leaves 0, and non-numeric text makes
                /// deserialization throw.
                /// </summary>
                [XmlAttribute("max_width")]
                public int MaxWidth { get; set; }

                [XmlAttribute("max_height")]
                public int MaxHeight { get; set; }
            }
        }
    }
}
