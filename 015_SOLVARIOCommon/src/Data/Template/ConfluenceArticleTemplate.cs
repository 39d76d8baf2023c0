/*
 * Confluence article template; name, version and preview go to TemplateBase, while the template
 * path and asset list are kept here and only subclasses can change them.
 */
namespace SOLVARIO.Common.Data.Template
{
	using System;

	public class ConfluenceArticleTemplate : TemplateBase, IArticleTemplate, IConfluenceTemplate
	{
		public ConfluenceArticleTemplate(String name, Version version, String templatePath, String[] assets, String previewPath)
			: base(name, version, previewPath)
		{
			this.TemplatePath = templatePath;
			this.Assets = assets;
		}

		public String TemplatePath { get; protected set; }

		public String[] Assets { get; protected set; }
	}
}
