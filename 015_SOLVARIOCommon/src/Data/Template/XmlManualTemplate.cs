/*
 * Generic XML manual template that TemplateConverter builds from HTML, DITA, Confluence and
 * WordPress manual templates, with article, chapter and manual nodes that each hold a path and
 * assets. The manual template also implements IArticleTemplate, so it can be used wherever an
 * article template is expected.
 */
namespace SOLVARIO.Common.Data.Template
{
	using System;

	public class XmlManualTemplateArticleNode
	{
		public XmlManualTemplateArticleNode(String templatePath, String[] assets)
		{
			this.TemplatePath = templatePath;
			this.Assets = assets;
		}

		public String TemplatePath { get; protected set; }

		public String[] Assets { get; protected set; }
	}

	public class XmlManualTemplateChapterNode
	{
		public XmlManualTemplateChapterNode(String templatePath, String[] assets)
		{
			this.TemplatePath = templatePath;
			this.Assets = assets;
		}

		public String TemplatePath { get; protected set; }

		public String[] Assets { get; protected set; }
	}

	public class XmlManualTemplateManualNode
	{
		public XmlManualTemplateManualNode(String templatePath, String[] assets)
		{
			this.TemplatePath = templatePath;
			this.Assets = assets;
		}

		public String TemplatePath { get; protected set; }

		public String[] Assets { get; protected set; }
	}

	public class XmlManualTemplate : TemplateBase, IManualTemplate, IArticleTemplate, IXmlTemplate
	{
		public XmlManualTemplate(
			String name, Version version,
			XmlManualTemplateArticleNode article, XmlManualTemplateChapterNode chapter,
			XmlManualTemplateManualNode manual,
			String previewPath)
			: base(name, version, previewPath)
		{
			this.Article = article;
			this.Chapter = chapter;
			this.Manual = manual;
		}

		public XmlManualTemplateArticleNode Article { get; protected set; }

		public XmlManualTemplateChapterNode Chapter { get; protected set; }

		public XmlManualTemplateManualNode Manual { get; protected set; }

		/// <summary>
		/// Derived from Article alone: conversion leaves Article null when the source had none, so
		/// a source with only chapter and manual nodes gives a Split of false.
		/// </summary>
		public Boolean Split { get { return this.Article != null; } }
	}
}
