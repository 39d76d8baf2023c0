/*
 * Holds the XML records for an article's steps, sections and step media. A step carries its id,
 * title, description, an optional media record and an optional section id. The media record points
 * at an image file by path and lists the drawings laid over it. Each class has a public empty
 * constructor so XmlSerializer can build it while reading.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    [Serializable]
    public class DocumentFile3ArticleMedia
    {
        public DocumentFile3ArticleMedia()
        { }

        /// <param name="path">Relative to Document directory</param>
        public DocumentFile3ArticleMedia(
            string path,
            FileV3ImageFormat imageFormat,
            FileV3MediaDrawingBase[] drawings)
        {
            Path = path;
            ImageFormat = imageFormat;
            Drawings = drawings;
        }

        /// <summary>
        /// Relative to the document directory. WriteArticle rewrites it to the media folder name
        /// plus the bare file name before saving.
        /// </summary>
        [XmlAttribute("path")]
        public string Path { get; set; }

        [XmlAttribute("format")]
        public FileV3ImageFormat ImageFormat { get; set; }

        /// <summary>
        /// Each item is written as a drawing element whose xsi:type names the concrete drawing
        /// type; a null array leaves the drawings element out.
        /// </summary>
        [XmlArray("drawings")]
        [XmlArrayItem("drawing")]
        public FileV3MediaDrawingBase[] Drawings { get; set; }
    }

    public class DocumentFile3ArticleSection
    {
        public DocumentFile3ArticleSection()
        { }

        public DocumentFile3ArticleSection(Guid id, string title)
        {
            Id = id;
            Title = title;
        }

        [XmlAttribute("id")]
        public Guid Id { get; set; }

        [XmlElement("title")]
        public string Title { get; set; }
    }

    [Serializable]
    public class DocumentFile3ArticleStep
    {
        public DocumentFile3ArticleStep()
        { }

        public DocumentFile3ArticleStep(
            Guid id,
            string title,
            string description,
            DocumentFile3ArticleMedia media,
            Guid? sectionId)
        {
            Id = id;
            Title = title;
            Description = description;
            Media = media;
            SectionId = sectionId;
        }

        [XmlAttribute("id")]
        public Guid Id { get; set; }

        [XmlElement("title")]
        public string Title { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }

        [XmlElement("media")]
        public DocumentFile3ArticleMedia Media { get; set; }

        /// <summary>
        /// Nullable, so a step may carry no section value.
        /// </summary>
        [XmlElement("section")]
        public Guid? SectionId { get; set; }
    }
}
