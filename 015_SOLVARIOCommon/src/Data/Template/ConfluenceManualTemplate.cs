/*
 * Confluence manual template made of three node templates, for articles, chapters and the manual
 * itself, each holding a template path and an asset list. The nodes are stored as given, with no
 * null checks. TemplateConverter later treats Article and Chapter as optional but reads Manual
 * directly. Split reports whether an article node was supplied.
 */
namespace SOLVARIO.Common.Data.Template
{
	using System;

	public class ConfluenceManualTemplateArticleNode
	{
		public ConfluenceManualTemplateArticleNode(String templatePath, String[] assets)
		{
			this.TemplatePath = templatePath;
			this.Assets = assets;
		}

		public String TemplatePath { get; protected set; }

		public String[] Assets { get; protected set; }
	}

	public class ConfluenceManualTemplateChapterNode
	{
		public ConfluenceManualTemplateChapterNode(String templatePath, String[] assets)
		{
			this.TemplatePath = templatePath;
			this.Assets = assets;
		}

		public String TemplatePath { get; protected set; }

		public String[] Assets { get; protected set; }
	}

	public class ConfluenceManualTemplateManualNode
	{
		public ConfluenceManualTemplateManualNode(String templatePath, String[] assets)
		{
			this.TemplatePath = templatePath;
			this.Assets = assets;
		}

		public String TemplatePath { get; protected set; }

		public String[] Assets { get; protected set; }
	}

	public class ConfluenceManualTemplate : TemplateBase, IManualTemplate, IConfluenceTemplate
	{
		public ConfluenceManualTemplate(
			String name, Version version,
			ConfluenceManualTemplateArticleNode article, ConfluenceManualTemplateChapterNode chapter,
			ConfluenceManualTemplateManualNode manual,
			String previewPath)
			: base(name, version, previewPath)
		{
			this.Article = article;
			this.Chapter = chapter;
			this.Manual = manual;
		}

		public ConfluenceManualTemplateArticleNode Article { get; protected set; }

		public ConfluenceManualTemplateChapterNode Chapter { get; protected set; }

		public ConfluenceManualTemplateManualNode Manual { get; protected set; }

		/// <summary>
		/// True whenever an Article node exists; a template built with a null article gives false,
		/// and Chapter and Manual do not affect it.
		/// </summary>
		public Boolean Split { get { return this.Article != null; } }
	}
}
