/*
 * Generic XML article template that TemplateConverter produces from the other article formats,
 * holding the template path and asset list.
 */
namespace SOLVARIO.Common.Data.Template
{
	using System;

	public class XmlArticleTemplate : TemplateBase, IArticleTemplate, IXmlTemplate
	{
		public XmlArticleTemplate(String name, Version version, String templatePath, String[] assets, string previewPath)
			: base(name, version, previewPath)
		{
			this.TemplatePath = templatePath;
			this.Assets = assets;
		}

		/// <summary>
		/// Obsolete overload that the HTML and DITA conversions call so the source Engine reaches
		/// TemplateBase.
		/// </summary>
		[Obsolete]
		public XmlArticleTemplate(String name, TemplateEngine engine, Version version, String templatePath, String[] assets, string previewPath)
			: base(name, engine, version, previewPath)
		{
			this.TemplatePath = templatePath;
			this.Assets = assets;
		}

		public String TemplatePath { get; protected set; }

		public String[] Assets { get; protected set; }
	}
}
