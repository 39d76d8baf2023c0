/*
 * PDF article template that keeps, beside the main template path and assets, separate paths for a
 * cover template and a table-of-contents template. The preview argument goes to TemplateBase as
 * Preview, and every value is stored without checks.
 */
namespace SOLVARIO.Common.Data.Template
{
	using System;

	public class PdfArticleTemplate : TemplateBase, IArticleTemplate, IPdfTemplate
	{
		public PdfArticleTemplate(
			String name, Version version,
			string preview,
			String templatePath, String[] assets,
			String coverTemplatePath,
			String tocTemplatePath)
			: base(name, version, preview)
		{
			this.TemplatePath = templatePath;
			this.Assets = assets;
			this.CoverTemplatePath = coverTemplatePath;
			this.TocTemplatePath = tocTemplatePath;
		}

		public String TemplatePath { get; protected set; }
		
		public String[] Assets { get; protected set; }
	
		public String CoverTemplatePath { get; protected set; }

		public String TocTemplatePath { get; protected set; }
	}
}
