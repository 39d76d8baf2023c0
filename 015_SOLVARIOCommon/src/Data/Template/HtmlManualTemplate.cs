namespace SOLVARIO.Common.Data.Template
{
	using System;
	
	/// <summary>
	/// Описывает шаблон узла статьи для html руководства
	/// </summary>
	public class HtmlManualTemplateArticleNode
	{
		/// <summary>
		/// Инициализирует новый инстанс <see cref="HtmlManualTemplateArticleNode"/>
		/// </summary>
		/// <param name="templatePath">путь к шаблону</param>
		/// <param name="assets">статические файлы шаблона</param>
		public HtmlManualTemplateArticleNode(String templatePath, String[] assets)
		{
			this.TemplatePath = templatePath;
			this.Assets = assets;
		}

		/// <summary>
		/// Возвращает путь к шаблону
		/// </summary>
		public String TemplatePath { get; protected set; }

		/// <summary>
		/// Возвращает статические файлы шаблона
		/// </summary>
		public String[] Assets { get; protected set; }
	}
	
	/// <summary>
	/// Описывает шаблон узла главы для html руководства
	/// </summary>
	public class HtmLManualTemplateChapterNode
	{
		/// <summary>
		/// Инициализирует новый инстанс <see cref="HtmLManualTemplateChapterNode"/>
		/// </summary>
		/// <param name="templatePath">путь к шаблону</param>
		/// <param name="assets">статические файлы шаблона</param>
		public HtmLManualTemplateChapterNode(String templatePath, String[] assets)
		{
			this.TemplatePath = templatePath;
			this.Assets = assets;
		}

		/// <summary>
		/// Возвращает путь к шаблону
		/// </summary>
		public String TemplatePath { get; protected set; }

		/// <summary>
		/// Возвращает статические файлы шаблона
		/// </summary>
		public String[] Assets { get; protected set; }
	}
	
	/// <summary>
	/// Описывает шаблон узла руководства для html руководства
	/// </summary>
	public class HtmlManualTemplateManualNode
	{
		/// <summary>
		/// Инициализирует новый инстанс <see cref="HtmlManualTemplateManualNode"/>
		/// </summary>
		/// <param name="templatePath">путь к шаблону</param>
		/// <param name="assets">статические файлы шаблона</param>
		public HtmlManualTemplateManualNode(String templatePath, String[] assets)
		{
			this.TemplatePath = templatePath;
			this.Assets = assets;
		}

		/// <summary>
		/// Возвращает путь к шаблону
		/// </summary>
		public String TemplatePath { get; protected set; }

		/// <summary>
		/// Возвращает статические файлы шаблона
		/// </summary>
		public String[] Assets { get; protected set; }
	}
	
	/// <summary>
	/// Описывает шаблон html руководовра
	/// </summary>
	public class HtmlManualTemplate : TemplateBase, IManualTemplate, IHtmlTemplate
	{
		/// <summary>
		/// Инициализирует новый инстанс <see cref="HtmlManualTemplate"/>
		/// </summary>
		/// <param name="name">имя</param>
		/// <param name="version">версия</param>
		/// <param name="article">шаблон статьи</param>
		/// <param name="chapter">шаблон главы</param>
		/// <param name="manual">шаблон руководства</param>
		/// <param name="previewPath">путь к предпросмотру</param>
		public HtmlManualTemplate(
			String name, Version version,
			HtmlManualTemplateArticleNode article, HtmLManualTemplateChapterNode chapter,
			HtmlManualTemplateManualNode manual,
			String previewPath)
			: base(name, version, previewPath)
		{
			// Article and Chapter may be null and are then skipped by ToXml; Manual is read
			// without a check there.
			this.Article = article;
			this.Chapter = chapter;
			// Unlike the other manual templates, this class exposes no Split property.
			this.Manual = manual;
		}

		/// <summary>
		/// Возвращает шаблон статьи
		/// </summary>
		public HtmlManualTemplateArticleNode Article { get; protected set; }

		/// <summary>
		/// Возвращает шаблон главы
		/// </summary>
		public HtmLManualTemplateChapterNode Chapter { get; protected set; }

		/// <summary>
		/// Возвращает шаблон руководства
		/// </summary>
		public HtmlManualTemplateManualNode Manual { get; protected set; }
	}
}
