/*
 * Describes one article for XML output under an article root element: its identity and text, its
 * sections and steps, links to the previous and next articles, its manual and chapter, and a media
 * directory. The path and directory values go to the OutputV3Document base. Only the longer
 * constructor sets the previous, next, manual and chapter references, so the shorter one leaves
 * them null, and XmlSerializer writes no element for a null reference.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Outputs.Data
{
	[XmlRoot("article")]
	public class OutputV3Article
		: OutputV3Document
	{
		/// <summary>
		/// Marked obsolete as an error, so ordinary code cannot call it, while XmlSerializer
		/// reaches it through reflection when it reads XML back.
		/// </summary>
		[Obsolete("You don't look like a serializer", true)]
		public OutputV3Article()
		{
		}

		/// <summary>
		/// The argument order differs from the other constructor: the paths come last here and
		/// first there.
		/// </summary>
		public OutputV3Article(Guid id, string title, string author, string description, OutputV3ArticleSection[] sections, OutputV3ArticleStep[] steps, string relativePath, string rootDir, string assetsDir, string mediaDir)
			:
			base(relativePath, rootDir, assetsDir)
		{
			Id = id;
			Title = title;
			Author = author;
			Description = description;
			Sections = sections;
			Steps = steps;
			MediaDir = mediaDir;
		}

		public OutputV3Article(string relativePath, string rootDir, string assetsDir, Guid id, string title, string author, string description, OutputV3ArticleSection[] sections, OutputV3ArticleStep[] steps, OutputV3ArticleReference prevArticle, OutputV3ArticleReference nextArticle, OutputV3ManualReference manual, OutputV3ChapterReference chapter, string mediaDir)
			:
			base(relativePath, rootDir, assetsDir)
		{
			Id = id;
			Title = title;
			Author = author;
			Description = description;
			Sections = sections;
			Steps = steps;
			PrevArticle = prevArticle;
			NextArticle = nextArticle;
			Manual = manual;
			Chapter = chapter;
			MediaDir = mediaDir;
		}

		[XmlElement("id")]
		public Guid Id { get; set; }

		[XmlElement("title")]
		public string Title { get; set; }
		[XmlElement("author")]
		public string Author { get; set; }

		[XmlElement("description")]
		public string Description { get; set; }

		[XmlArray("sections")]
		[XmlArrayItem("section")]
		public OutputV3ArticleSection[] Sections { get; set; }

		[XmlArray("steps")]
		[XmlArrayItem("step")]
		public OutputV3ArticleStep[] Steps { get; set; }

		[XmlElement("prevArticleRef")]
		public OutputV3ArticleReference PrevArticle { get; set; }

		[XmlElement("nextArticleRef")]
		public OutputV3ArticleReference NextArticle { get; set; }

		[XmlElement("manualRef")]
		public OutputV3ManualReference Manual { get; set; }

		[XmlElement("chapterRef")]
		public OutputV3ChapterReference Chapter { get; set; }

		[XmlElement("mediaDir")]
		public string MediaDir { get; set; }
	}
}
