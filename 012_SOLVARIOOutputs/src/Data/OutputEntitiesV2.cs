/*
 * Options and an XML-serializable result for the V2 article mapping. The root element is named
 * document, and sections and steps are written as nested lists.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace SOLVARIO.Outputs.Data
{
    public class OutputArticleV2MapOptions
    {
        /// <summary>
        /// No default is set here, unlike V1, so images get paths relative to the article root
        /// unless a format is given.
        /// </summary>
        public string ImagePathFormat { get; set; }

        [DefaultValue(false)]
        public bool BackslashInPath { get; set; }

        public string BaseDirectory { get; set; }
    }

    [XmlRoot("document")]
    public class OutputArticleV2 : OutputDocumentBase
    {
        [XmlElement("title")]
        public string Title { get; set; }

        [XmlElement("author")]
        public string Author { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }

        [XmlArray("sections")]
        [XmlArrayItem("section")]
        public OutputArticleV2Section[] Sections { get; set; }

        [XmlArray("steps")]
        [XmlArrayItem("step")]
        public OutputArticleV2Step[] Steps { get; set; }

        /// <summary>
        /// The directory properties are left out of the XML output.
        /// </summary>
        [XmlIgnore]
        public string RootDir { get; set; }

        [XmlIgnore]
        public string AssetsDir { get; set; }

        [XmlIgnore]
        public string MediaDir { get; set; }

        [XmlIgnore]
        public string RelativeFileSystemPath { get; set; }
    }
}
