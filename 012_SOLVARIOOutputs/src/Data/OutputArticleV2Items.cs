using System.Xml.Serialization;

namespace SOLVARIO.Outputs.Data
{
    /// <summary>
    /// A section of an OutputArticleV2; a step refers to a copy of it, so the XML has no cycles.
    /// </summary>
    public class OutputArticleV2Section
    {
        [XmlElement("id")]
        public string Id { get; set; }

        [XmlElement("title")]
        public string Title { get; set; }

        [XmlArray("steps")]
        [XmlArrayItem("step")]
        public OutputArticleV2Step[] Steps { get; set; }

        public OutputArticleV2Section Copy()
        {
            return (OutputArticleV2Section)MemberwiseClone();
        }
    }

    public class OutputArticleV2Step
    {
        [XmlElement("id")]
        public string Id { get; set; }

        [XmlElement("title")]
        public string Title { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }

        [XmlElement("image")]
        public OutputArticleV2Image Image { get; set; }

        [XmlElement("section")]
        public OutputArticleV2Section Section { get; set; }
    }
}
