/*
 * One article step: its title and description as given and in no-HTML versions, an optional image,
 * and the section it belongs to.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Outputs.Data
{
	public class OutputV3ArticleStep
	{
		[Obsolete("You don't look like a serializer", true)]
		public OutputV3ArticleStep()
		{
		}

		/// <summary>
		/// The positional order is title, description, titleNoHtml, descriptionNoHtml, and all four
		/// are strings, so swapping the middle pair still compiles.
		/// </summary>
		public OutputV3ArticleStep(Guid id, string title, string description, string titleNoHtml, string descriptionNoHtml, OutputV3ArticleImage image, OutputV3ArticleSection section)
		{
			Id = id;
			Title = title;
			TitleNoHtml = titleNoHtml;
			Description = description;
			DescriptionNoHtml = descriptionNoHtml;
			Image = image;
			Section = section;
		}

		[XmlElement("id")]
		public Guid Id { get; set; }

		[XmlElement("title")]
		public string Title { get; set; }

		[XmlElement("description")]
		public string Description { get; set; }

		[XmlElement("title_nohtml")]
		public string TitleNoHtml { get; set; }

		[XmlElement("description_nohtml")]
		public string DescriptionNoHtml { get; set; }

		[XmlElement("image")]
		public OutputV3ArticleImage Image { get; set; }

		[XmlElement("section")]
		public OutputV3ArticleSection Section { get; set; }
	}
}
