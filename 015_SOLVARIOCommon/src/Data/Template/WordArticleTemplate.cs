/*
 * Word article template that holds a template path and an image node with size limits instead of
 * an asset list; name, version and preview go to TemplateBase.
 */
namespace SOLVARIO.Common.Data.Template
{
	using System;

	public class WordArticleTemplate : TemplateBase, IArticleTemplate, IWordTemplate
	{
		public WordArticleTemplate(String name, Version version, String templatePath, WordTemplateImageNode image, string previewPath)
			: base(name, version, previewPath)
		{
			this.TemplatePath = templatePath;
			this.Image = image;
		}

		public String TemplatePath { get; protected set; }

		public WordTemplateImageNode Image { get; protected set; }
	}
}
