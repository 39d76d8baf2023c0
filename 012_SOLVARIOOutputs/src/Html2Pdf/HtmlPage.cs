/*
 * A regular input page whose switches are its quoted path followed by its option switches, each
 * starting with a space so results can be concatenated.
 */
namespace SOLVARIO.Outputs.Html2Pdf
{
	public class HtmlPage : IOptionsCmdBuilder
	{
		public HtmlPage(string path)
			: this(path, new HtmlPageOptions())
		{
		}

		public HtmlPage(string path, HtmlPageOptions options)
		{
			Type = HtmlPageType.Page;
			Path = path;
			Options = options;
		}

		public HtmlPageType Type { get; protected set; }

		public string Path { get; protected set; }

		public HtmlPageOptions Options { get; protected set; }

		public virtual string ToSwitches()
		{
			return $" \"{Path}\" {Options.ToSwitches()}";
		}
	}
}
