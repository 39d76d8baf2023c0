/*
 * DITA manual template composed of article, chapter and manual node templates, each a template
 * path plus an asset list, stored exactly as passed. TemplateConverter copies these nodes into XML
 * nodes, keeping a missing article or chapter as null but requiring the manual node. Unlike the
 * DITA article template, it has no obsolete constructor, so Engine stays at its default.
 */
namespace SOLVARIO.Common.Data.Template
{
	using System;

	public class DitaManualTemplateArticleNode
	{
		public DitaManualTemplateArticleNode(String templatePath, String[] assets)
		{
			this.TemplatePath = templatePath;
			this.Assets = assets;
		}

		public String TemplatePath { get; protected set; }

		public String[] Assets { get; protected set; }
	}

	public class DitaManualTemplateChapterNode
	{
		public DitaManualTemplateChapterNode(String templatePath, String[] assets)
		{
			this.TemplatePath = templatePath;
			this.Assets = assets;
		}

		public String TemplatePath { get; protected set; }

		public String[] Assets { get; protected set; }
	}

	public class DitaManualTemplateManualNode
	{
		public DitaManualTemplateManualNode(String templatePath, String[] assets)
		{
			this.TemplatePath = templatePath;
			this.Assets = assets;
		}

		public String TemplatePath { get; protected set; }

		public String[] Assets { get; protected set; }
	}

	public class DitaManualTemplate : TemplateBase, IManualTemplate, IDitaTemplate
	{
		public DitaManualTemplate(
			String name, Version version,
			DitaManualTemplateArticleNode article, DitaManualTemplateChapterNode chapter,
			DitaManualTemplateManualNode manual,
			String previewPath)
			: base(name, version, previewPath)
		{
			this.Article = article;
			this.Chapter = chapter;
			this.Manual = manual;
		}

		public DitaManualTemplateArticleNode Article { get; protected set; }

		public DitaManualTemplateChapterNode Chapter { get; protected set; }

		public DitaManualTemplateManualNode Manual { get; protected set; }

		/// <summary>
		/// Split follows only the Article node: present gives true, null gives false.
		/// </summary>
		public Boolean Split { get { return this.Article != null; } }
	}
}
