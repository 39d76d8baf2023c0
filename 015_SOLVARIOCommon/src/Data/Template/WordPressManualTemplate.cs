/*
 * WordPress manual template whose article, chapter and manual node templates each hold only a
 * path, unlike the other formats, whose nodes also carry assets. TemplateConverter treats the
 * article and chapter nodes as optional and supplies empty asset arrays when converting.
 */
namespace SOLVARIO.Common.Data.Template
{
	using System;

	public class WordPressManualTemplateArticleNode
	{
		public WordPressManualTemplateArticleNode(String templatePath)
		{
			this.TemplatePath = templatePath;
		}

		public String TemplatePath { get; protected set; }
	}

	public class WordPressManualTemplateChapterNode
	{
		public WordPressManualTemplateChapterNode(String templatePath)
		{
			this.TemplatePath = templatePath;
		}

		public String TemplatePath { get; protected set; }
	}

	public class WordPressManualTemplateManualNode
	{
		public WordPressManualTemplateManualNode(String templatePath)
		{
			this.TemplatePath = templatePath;
		}

		public String TemplatePath { get; protected set; }
	}

	public class WordPressManualTemplate : TemplateBase, IManualTemplate, IWordPressTemplate
	{
		public WordPressManualTemplate(
			String name, Version version,
			WordPressManualTemplateArticleNode article, WordPressManualTemplateChapterNode chapter,
			WordPressManualTemplateManualNode manual,
			String previewPath)
			: base(name, version, previewPath)
		{
			this.Article = article;
			this.Chapter = chapter;
			this.Manual = manual;
		}

		public WordPressManualTemplateArticleNode Article { get; protected set; }

		public WordPressManualTemplateChapterNode Chapter { get; protected set; }

		public WordPressManualTemplateManualNode Manual { get; protected set; }

		/// <summary>
		/// True only when an article node was given; with a null article and a chapter present,
		/// Split is false.
		/// </summary>
		public Boolean Split { get { return this.Article != null; } }
	}
}
