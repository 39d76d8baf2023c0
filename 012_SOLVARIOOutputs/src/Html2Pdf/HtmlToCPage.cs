/*
 * A table-of-contents entry. It emits the toc keyword and treats Path, when set, as the XSL style
 * sheet.
 */
using Se7enRedLines;

namespace SOLVARIO.Outputs.Html2Pdf
{
	public class HtmlToCPage : HtmlPage
	{
		public HtmlToCPage(string path)
			: this(path, new HtmlToCPageOptions())
		{
		}

		public HtmlToCPage(string path, HtmlToCPageOptions options)
			: base(path, options)
		{
			Type = HtmlPageType.ToC;
		}

		public override string ToSwitches()
		{
			string text = Options.ToSwitches();
			if (!string.IsNullOrEmpty(Path))
			{
				text += " --xsl-style-sheet \"{0}\"".With(Path);
			}
			return $" toc {text}";
		}
	}
}
