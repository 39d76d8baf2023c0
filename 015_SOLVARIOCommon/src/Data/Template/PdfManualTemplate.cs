/*
 * PDF manual template with the same shape as the PDF article template: a main template path and
 * assets, plus cover and table-of-contents template paths. The preview argument becomes Preview in
 * TemplateBase, and nothing is validated.
 */
namespace SOLVARIO.Common.Data.Template
{
	using System;

	public class PdfManualTemplate : TemplateBase, IManualTemplate, IPdfTemplate
	{
		public PdfManualTemplate(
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
