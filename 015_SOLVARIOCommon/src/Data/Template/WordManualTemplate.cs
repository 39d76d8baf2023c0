/*
 * Word manual template shaped like the Word article template: a template path plus an image node,
 * defined here, that carries the maximum image width and height.
 */
namespace SOLVARIO.Common.Data.Template
{
	using System;

	public class WordManualTemplate : TemplateBase, IManualTemplate, IWordTemplate
	{
		public WordManualTemplate(String name, Version version, String templatePath, WordTemplateImageNode image, string previewPath)
			: base(name, version, previewPath)
		{
			this.TemplatePath = templatePath;
			this.Image = image;
		}

		public String TemplatePath { get; protected set; }

		public WordTemplateImageNode Image { get; protected set; }
	}

	/// <summary>
	/// Plain pair of integer limits stored as given, with no range check, so zero or negative
	/// values pass through unchanged.
	/// </summary>
	public class WordTemplateImageNode
	{
		public WordTemplateImageNode(Int32 maxWidth, Int32 maxHeight)
		{
			this.MaxWidth = maxWidth;
			this.MaxHeight = maxHeight;
		}

		public Int32 MaxWidth { get; protected set; }

		public Int32 MaxHeight { get; protected set; }
	}
}
