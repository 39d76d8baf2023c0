/*
 * Local job options that carry the HTML template used to pick the exporter; the primary file name
 * becomes the output path.
 */
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Outputs.Job;

namespace SOLVARIO.Outputs.Local.Html
{
	public class HtmlLocalJobOptions : LocalJobOptions
	{
		public HtmlLocalJobOptions(IHtmlTemplate template, string primaryFileName)
			: base(primaryFileName)
		{
			Template = template;
		}

		public IHtmlTemplate Template { get; private set; }
	}
}
