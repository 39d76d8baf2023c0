/*
 * Base for remote history packages that holds the primary link as a string; JobHistoryMapper
 * parses it back into a Uri when restoring.
 */
namespace SOLVARIO.Common.Data.JobHistory
{
	using System;
	using System.Runtime.Serialization;

	[DataContract]
	public class JobHistoryRemoteOutputPackage : JobHistoryOutputPackage
	{
		public JobHistoryRemoteOutputPackage()
		{
		}
		
		public JobHistoryRemoteOutputPackage(String primaryLink)
		{
			this.PrimaryLink = primaryLink;
		}

		[DataMember]
		public String PrimaryLink { get; set; }
	}
}
