/*
 * DITA article template that keeps the template path and asset list, with name, version and
 * preview handled by TemplateBase.
 */
namespace SOLVARIO.Common.Data.Template
{
	using System;

	public class DitaArticleTemplate : TemplateBase, IArticleTemplate, IDitaTemplate
	{
		public DitaArticleTemplate(String name, Version version, String templatePath, String[] assets, string previewPath)
			: base(name, version, previewPath)
		{
			this.TemplatePath = templatePath;
			this.Assets = assets;
		}

		/// <summary>
		/// Obsolete overload that also passes an engine to TemplateBase; the other constructor
		/// leaves Engine at its default.
		/// </summary>
		[Obsolete]
		public DitaArticleTemplate(String name, TemplateEngine engine, Version version, String templatePath, String[] assets, string previewPath)
			: base(name, engine, version, previewPath)
		{
			this.TemplatePath = templatePath;
			this.Assets = assets;
		}

		public String TemplatePath { get; protected set; }

		public String[] Assets { get; protected set; }
	}
}
