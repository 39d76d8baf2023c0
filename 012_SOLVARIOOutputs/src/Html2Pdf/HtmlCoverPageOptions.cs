/*
 * Cover page options; they add nothing to the base switches.
 */
namespace SOLVARIO.Outputs.Html2Pdf
{
	public class HtmlCoverPageOptions : HtmlPageOptions
	{
		internal override string ToSwitches()
		{
			return base.ToSwitches();
		}
	}
}
