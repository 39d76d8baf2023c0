/*
 * A chapter document serialized under a chapter root element; it lists its articles in full and
 * holds a manual reference.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Outputs.Data
{
    [XmlRoot("chapter")]
    public class OutputV3ManualChapter : OutputV3Document
    {
        [Obsolete("You don't look like a serializer", true)]
        public OutputV3ManualChapter()
        {
        }

        public OutputV3ManualChapter(Guid id, string title, OutputV3Article[] articles, string rootDir, string relativePath)
            :
            base(relativePath, rootDir, (string)null)
        {
            Id = id;
            Title = title;
            Articles = articles;
        }

        [XmlElement("id")]
        public Guid Id { get; set; }

        [XmlElement("title")]
        public string Title { get; set; }

        [XmlArray("articles")]
        [XmlArrayItem("article")]
        public OutputV3Article[] Articles { get; set; }

        [XmlElement("manualRef")]
        public OutputV3ManualReference Manual { get; set; }
    }
}
