/*
 * A page rendered as the PDF cover, emitting the cover keyword before the usual page switches.
 */
namespace SOLVARIO.Outputs.Html2Pdf
{
	public class HtmlCoverPage : HtmlPage
	{
		public HtmlCoverPage(string path)
			: this(path, new HtmlCoverPageOptions())
		{
		}

		public HtmlCoverPage(string path, HtmlCoverPageOptions options)
			: base(path, options)
		{
			// Replaces the Page type set by the base constructor.
			Type = HtmlPageType.Cover;
		}

		public override string ToSwitches()
		{
			return $" cover {base.ToSwitches()}";
		}
	}
}
