/*
 * Options for the whole PDF run. ToSwitches appends a quoted title and an outline switch after the
 * base page switches.
 */
using System.ComponentModel;
using System.Text;

namespace SOLVARIO.Outputs.Html2Pdf
{
	public class GlobalOptions : HtmlPageOptions
	{
		public GlobalOptions()
		{
			Title = string.Empty;
			Outline = true;
		}

		public string Title { get; set; }

		[DefaultValue(true)]
		public bool Outline { get; set; }

		internal override string ToSwitches()
		{
			StringBuilder stringBuilder = new StringBuilder(base.ToSwitches());
			if (!string.IsNullOrEmpty(Title))
			{
				// Quoted so that spaces and embedded quotes survive the command line.
				stringBuilder.Append(string.Format(" --title {0}", QuoteArgument(Title)));
			}
			if (Outline)
			{
				stringBuilder.Append(" --outline");
			}
			else
			{
				stringBuilder.Append(" --no-outline");
			}
			return stringBuilder.ToString();
		}
	}
}
