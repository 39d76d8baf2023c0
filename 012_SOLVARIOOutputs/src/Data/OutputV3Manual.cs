using System;
using System.Xml.Serialization;

namespace SOLVARIO.Outputs.Data
{
    [XmlRoot("manual")]
    public class OutputV3Manual : OutputV3Document
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor. Marking it obsolete as an error
        /// blocks calls from code, while reflection can still use it.
        /// </summary>
        [Obsolete("You don't look like a serializer", true)]
        public OutputV3Manual()
        {
        }

        /// <summary>
        /// The three paths are handed to the base document.
        /// </summary>
        public OutputV3Manual(string title, string author, string description, OutputV3ManualChapter[] chapters, string relativePath, string rootDir, string assetsDir)
            : base(relativePath, rootDir, assetsDir)
        {
            Title = title;
            Author = author;
            Description = description;
            Chapters = chapters;
        }

        [XmlElement("title")]
        public string Title { get; set; }

        [XmlElement("author")]
        public string Author { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }

        [XmlArray("chapters")]
        [XmlArrayItem("chapter")]
        public OutputV3ManualChapter[] Chapters { get; set; }
    }
}
