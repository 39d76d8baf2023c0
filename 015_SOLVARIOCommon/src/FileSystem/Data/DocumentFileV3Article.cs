/*
 * Maps a version 3 article to and from XML through XmlSerializer: a document root element holding
 * title, description and author elements plus separate sections and steps lists.
 */
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    /// <summary>
    /// Represents Document File version 3. This is a raw wrapper around the document file itself. For better usage see <see cref="DocumentArticle"/>
    /// </summary>
    [XmlRoot("document")]
    [XmlType("articleV3")]
    public class DocumentFileV3Article : FileV3Base
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances while reading.
        /// </summary>
        public DocumentFileV3Article(){}

        /// <summary>
        /// Metadata and the root folder go to the base class, and the other values are stored as
        /// given.
        /// </summary>
        public DocumentFileV3Article(string title, string description, DocumentFile3Author author, DocumentFile3ArticleSection[] sections, DocumentFile3ArticleStep[] steps, FileV3Metadata metadata, string rootDir) : base(metadata, rootDir)
        {
            Title = title;
            Description = description;
            Author = author;
            Sections = sections;
            Steps = steps;
        }

        [XmlElement("title")]
        public string Title { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }

        [XmlElement("author")]
        public DocumentFile3Author Author { get; set; }

        /// <summary>
        /// Sections and steps are two flat lists rather than nested ones, serialized as
        /// sections/section and steps/step elements.
        /// </summary>
        [XmlArray("sections"), XmlArrayItem("section")]
        public DocumentFile3ArticleSection[] Sections { get; set; }

        [XmlArray("steps"), XmlArrayItem("step")]
        public DocumentFile3ArticleStep[] Steps { get; set; }
    } 
}
