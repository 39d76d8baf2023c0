namespace SOLVARIO.Common.Data.Template
{
	using System;

	/// <summary>
	/// Описывает шаблон html статьи
	/// </summary>
	public class HtmlArticleTemplate : TemplateBase, IArticleTemplate, IHtmlTemplate
	{
		/// <summary>
		/// Инициализирует новый инстанс <see cref="HtmlArticleTemplate"/>
		/// </summary>
		/// <param name="name">имя</param>
		/// <param name="version">версия</param>
		/// <param name="templatePath">путь к шаблону</param>
		/// <param name="assets">статические файлы шаблона</param>
		/// <param name="previewPath">путь к предпросмотру</param>
		public HtmlArticleTemplate(String name, Version version, String templatePath, String[] assets, string previewPath)
			: base(name, version, previewPath)
		{
			this.TemplatePath = templatePath;
			this.Assets = assets;
		}

		/// <summary>
		/// Engine-aware constructor; ToXml passes this template's Engine on to the XML template.
		/// </summary>
		[Obsolete]
		public HtmlArticleTemplate(String name, TemplateEngine engine, Version version, String templatePath, String[] assets, string previewPath)
			: base(name, engine, version, previewPath)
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
}
