/*
 * Local job options that also carry the DITA template; the primary file name becomes the output
 * path.
 */
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Outputs.Job;

namespace SOLVARIO.Outputs.Local.Dita
{
	public class DitaJobProperties : LocalJobOptions
	{
		public DitaJobProperties(IDitaTemplate template, string primaryFileName)
			: base(primaryFileName)
		{
			Template = template;
		}

		public IDitaTemplate Template { get; private set; }
	}
}
