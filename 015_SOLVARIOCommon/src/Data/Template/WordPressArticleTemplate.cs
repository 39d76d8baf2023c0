/*
 * WordPress article template that keeps only a template path; with no assets of its own, it
 * converts to XML with an empty asset array.
 */
namespace SOLVARIO.Common.Data.Template
{
	using System;

	public class WordPressArticleTemplate : TemplateBase, IArticleTemplate, IWordPressTemplate
	{
		public WordPressArticleTemplate(String name, Version version, string templatePath, string previewPath)
			: base(name, version, previewPath)
		{
			this.TemplatePath = templatePath;
		}

		public String TemplatePath { get; protected set; }
	}
}
