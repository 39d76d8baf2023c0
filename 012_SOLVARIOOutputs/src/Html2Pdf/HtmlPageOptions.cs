/*
 * Per-page wkhtmltopdf switches for background, smart shrinking and zoom, plus a quoting helper
 * that subclasses use for text arguments. Every switch begins with a space, so the results can be
 * appended directly to one another.
 */
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using SOLVARIO.Common;

namespace SOLVARIO.Outputs.Html2Pdf
{
	public class HtmlPageOptions
	{
		public HtmlPageOptions()
		{
			Background = true;
			EnableSmartShrinking = true;
		}

		[DefaultValue(true)]
		public bool Background { get; set; }

		[DefaultValue(true)]
		public bool EnableSmartShrinking { get; set; }

		internal virtual string ToSwitches()
		{
			StringBuilder stringBuilder = new StringBuilder();
			if (Background)
			{
				stringBuilder.Append(" --background");
			}
			else
			{
				stringBuilder.Append(" --no-background");
			}
			if (EnableSmartShrinking)
			{
				stringBuilder.Append(" --enable-smart-shrinking");
			}
			else
			{
				stringBuilder.Append(" --disable-smart-shrinking");
			}
			// Zoom is emitted only above 1.0, in invariant culture with one decimal. A scale of
			// 1.5 gives " --zoom 1.5", while 1.0 adds nothing.
			if (CoreGlobal.DpiScale > 1.0)
			{
				stringBuilder.Append(string.Format(CultureInfo.InvariantCulture, " --zoom {0:F1}", CoreGlobal.DpiScale));
			}
			return stringBuilder.ToString();
		}

		internal static string QuoteArgument(string value)
		{
			// Backslashes before a quote are doubled and the quote is escaped, so say "hi" becomes
			// "say \"hi\"". Trailing backslashes are doubled so they don't escape the closing
			// quote, as in C:\dir\ becoming "C:\dir\\".
			string escaped = Regex.Replace(value, "(\\\\*)\"", "$1$1\\\"");
			escaped = Regex.Replace(escaped, "(\\\\+)$", "$1$1");
			return "\"" + escaped + "\"";
		}
	}
}
