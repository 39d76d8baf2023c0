/*
 * Table-of-contents options that add dotted-lines and header-text switches. Dotted lines produce a
 * switch only when disabled. DefaultValue doesn't assign the header text, so it starts null and is
 * left out until set.
 */
using System.ComponentModel;
using System.Text;

namespace SOLVARIO.Outputs.Html2Pdf
{
	public class HtmlToCPageOptions : HtmlPageOptions
	{
		public HtmlToCPageOptions()
		{
			DottedLines = true;
		}

		[DefaultValue(true)]
		public bool DottedLines { get; set; }

		[DefaultValue("Table of Content")]
		public string ToCHeaderText { get; set; }

		internal override string ToSwitches()
		{
			StringBuilder stringBuilder = new StringBuilder(base.ToSwitches());
			if (!DottedLines)
			{
				stringBuilder.Append(" --disable-dotted-lines");
			}
			if (!string.IsNullOrEmpty(ToCHeaderText))
			{
				stringBuilder.Append($" --toc-header-text {QuoteArgument(ToCHeaderText)}");
			}
			return stringBuilder.ToString();
		}
	}
}
