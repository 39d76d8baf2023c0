/*
 * History form of a single remote output; it adds nothing to its base and only passes the primary
 * link through.
 */
namespace SOLVARIO.Common.Data.JobHistory
{
	using System;
	using System.Runtime.Serialization;

	[DataContract]
	public class JobHistorySingleFileRemotePackage : JobHistoryRemoteOutputPackage
	{
		public JobHistorySingleFileRemotePackage()
		{
		}

		public JobHistorySingleFileRemotePackage(String primaryLink)
			: base(primaryLink)
		{
		}
	}
}
