namespace SOLVARIO.Common.Data.Template
{
	// Kinds of template, told apart by type (article or manual; output format).
	public interface IArticleTemplate : ITemplate { }
	public interface IManualTemplate : ITemplate { }
	public interface IHtmlTemplate : ITemplate { }
	public interface IPdfTemplate : ITemplate { }
	public interface IWordTemplate : ITemplate { }
	public interface IXmlTemplate : ITemplate { }
	public interface IDitaTemplate : ITemplate { }
	public interface IConfluenceTemplate : ITemplate { }
	public interface IWordPressTemplate : ITemplate { }
}
