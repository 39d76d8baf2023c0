namespace SOLVARIO.Common.Data.Template
{
	using System;

	/// <summary>
	/// Turns HTML, DITA, Confluence and WordPress templates into their generic XML equivalents
	/// through four ToXml extension methods. Each method tests the runtime type for the article or
	/// manual variant and copies name, version, preview, template paths and assets into a new
	/// XmlArticleTemplate or XmlManualTemplate. Any other implementation gets a
	/// NotSupportedException naming its type. Missing article and chapter nodes stay null, while
	/// the manual node is read unconditionally.
	/// </summary>
	public static class TemplateConverter
	{
		public static IXmlTemplate ToXml(this IHtmlTemplate template)
		{
			if (template is HtmlArticleTemplate)
			{
				var htmlTemplate = (HtmlArticleTemplate)template;
				// Uses the engine-taking XmlArticleTemplate constructor, so the source's obsolete
				// Engine value carries over; the Confluence and WordPress paths use the other
				// constructor and leave Engine at its default.
				return new XmlArticleTemplate(htmlTemplate.Name, htmlTemplate.Engine, htmlTemplate.Version, htmlTemplate.TemplatePath, htmlTemplate.Assets, htmlTemplate.Preview);
			}
			
			if (template is HtmlManualTemplate)
			{
				var htmlTemplate = (HtmlManualTemplate)template;
				
				// Article and Chapter nodes are optional: a null source node stays null, so the
				// result's Split is false when the source had no article node.
				XmlManualTemplateArticleNode article = null;
				if (htmlTemplate.Article != null)
				{
					article = new XmlManualTemplateArticleNode(htmlTemplate.Article.TemplatePath, htmlTemplate.Article.Assets);
				}
				
				XmlManualTemplateChapterNode chapter = null;
				if (htmlTemplate.Chapter != null)
				{
					chapter = new XmlManualTemplateChapterNode(htmlTemplate.Chapter.TemplatePath, htmlTemplate.Chapter.Assets);
				}
				
				// Manual has no null check, so a manual template built without a manual node makes
				// this line throw NullReferenceException.
				var manual = new XmlManualTemplateManualNode(htmlTemplate.Manual.TemplatePath, htmlTemplate.Manual.Assets);
				
				// The manual branch drops Engine, because XmlManualTemplate has no engine-taking
				// constructor.
				return new XmlManualTemplate(htmlTemplate.Name, htmlTemplate.Version, article, chapter, manual, htmlTemplate.Preview);
			}
			
			// A null template fails both type tests and then throws NullReferenceException from
			// GetType here, not NotSupportedException.
			throw new NotSupportedException("Unsupported html template " + template.GetType());
		}

		/// <summary>
		/// Same mapping as the HTML overload, including the Engine carry-over for articles, applied
		/// to DITA templates.
		/// </summary>
		public static IXmlTemplate ToXml(this IDitaTemplate template)
		{
			if (template is DitaArticleTemplate)
			{
				var htmlTemplate = (DitaArticleTemplate)template;
				return new XmlArticleTemplate(htmlTemplate.Name, htmlTemplate.Engine, htmlTemplate.Version, htmlTemplate.TemplatePath, htmlTemplate.Assets, htmlTemplate.Preview);
			}
			
			if (template is DitaManualTemplate)
			{
				var htmlTemplate = (DitaManualTemplate)template;
				
				XmlManualTemplateArticleNode article = null;
				if (htmlTemplate.Article != null)
				{
					article = new XmlManualTemplateArticleNode(htmlTemplate.Article.TemplatePath, htmlTemplate.Article.Assets);
				}
				
				XmlManualTemplateChapterNode chapter = null;
				if (htmlTemplate.Chapter != null)
				{
					chapter = new XmlManualTemplateChapterNode(htmlTemplate.Chapter.TemplatePath, htmlTemplate.Chapter.Assets);
				}
				
				var manual = new XmlManualTemplateManualNode(htmlTemplate.Manual.TemplatePath, htmlTemplate.Manual.Assets);
				
				return new XmlManualTemplate(htmlTemplate.Name, htmlTemplate.Version, article, chapter, manual, htmlTemplate.Preview);
			}
			
			throw new NotSupportedException("Unsupported dita template " + template.GetType());
		}

        /// <summary>
        /// The Confluence mapping mirrors the HTML one, except that articles are built without an
        /// engine value.
        /// </summary>
        public static IXmlTemplate ToXml(this IConfluenceTemplate template)
        {
            if (template is ConfluenceArticleTemplate)
            {
                var confluenceTemplate = (ConfluenceArticleTemplate)template;
                return new XmlArticleTemplate(confluenceTemplate.Name, confluenceTemplate.Version, confluenceTemplate.TemplatePath, confluenceTemplate.Assets, confluenceTemplate.Preview);
            }

            if (template is ConfluenceManualTemplate)
            {
                var confluenceTemplate = (ConfluenceManualTemplate)template;

                XmlManualTemplateArticleNode article = null;
                if (confluenceTemplate.Article != null)
                {
                    article = new XmlManualTemplateArticleNode(confluenceTemplate.Article.TemplatePath, confluenceTemplate.Article.Assets);
                }

                XmlManualTemplateChapterNode chapter = null;
                if (confluenceTemplate.Chapter != null)
                {
                    chapter = new XmlManualTemplateChapterNode(confluenceTemplate.Chapter.TemplatePath, confluenceTemplate.Chapter.Assets);
                }

                var manual = new XmlManualTemplateManualNode(confluenceTemplate.Manual.TemplatePath, confluenceTemplate.Manual.Assets);

                return new XmlManualTemplate(confluenceTemplate.Name, confluenceTemplate.Version, article, chapter, manual, confluenceTemplate.Preview);
            }

            throw new NotSupportedException("Unsupported confluence template " + template.GetType());
        }

	    /// <summary>
	    /// WordPress templates carry no assets, so the article template and every created node
	    /// receive a new empty array; Assets on the result is empty rather than null.
	    /// </summary>
	    public static IXmlTemplate ToXml(this IWordPressTemplate template)
	    {
	        if (template is WordPressArticleTemplate)
	        {
	            var wordpressTemplate = (WordPressArticleTemplate) template;
	            return new XmlArticleTemplate(wordpressTemplate.Name, wordpressTemplate.Version, wordpressTemplate.TemplatePath, new String[0], wordpressTemplate.Preview);
	        }

	        // As in the other overloads, Article and Chapter are optional here, while Manual is
	        // read without a check.
	        if (template is WordPressManualTemplate)
	        {
	            var wordpressTemplate = (WordPressManualTemplate)template;

	            XmlManualTemplateArticleNode article = null;
	            if (wordpressTemplate.Article != null)
	            {
	                article = new XmlManualTemplateArticleNode(wordpressTemplate.Article.TemplatePath, new String[0]);
	            }

	            XmlManualTemplateChapterNode chapter = null;
	            if (wordpressTemplate.Chapter != null)
	            {
	                chapter = new XmlManualTemplateChapterNode(wordpressTemplate.Chapter.TemplatePath, new String[0]);
	            }

	            var manual = new XmlManualTemplateManualNode(wordpressTemplate.Manual.TemplatePath, new String[0]);

	            return new XmlManualTemplate(wordpressTemplate.Name, wordpressTemplate.Version, article, chapter, manual, wordpressTemplate.Preview);
	        }

	        throw new NotSupportedException("Unsupported wordpress template " + template.GetType());
	    }
	}
}
