/*
 * Remote job properties for an output path, with document options at their defaults.
 */
using SOLVARIO.Common.Job;

namespace SOLVARIO.Outputs.Job
{
	public class RemoteJobOptions : RemoteOutputJobProperties
	{
		public RemoteJobOptions(string outputPath)
			: base(outputPath)
		{
			OutputOptions = new OutputDocumentOptions();
		}

		public OutputDocumentOptions OutputOptions { get; set; }
	}
}
