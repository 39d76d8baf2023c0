/*
 * Local job properties for an output path, extended with document options at their defaults.
 */
using SOLVARIO.Common.Job;
using SOLVARIO.Outputs.Job;

namespace SOLVARIO.Outputs.Job
{
	public class LocalJobOptions : LocalOutputJobProperties
	{
		public LocalJobOptions(string outputPath)
			: base(outputPath)
		{
			OutputOptions = new OutputDocumentOptions();
		}

		public OutputDocumentOptions OutputOptions { get; set; }
	}
}
