/*
 * History form of a remote output with several files; the primary link comes from the remote base
 * class, and the asset array is stored here as given.
 */
namespace SOLVARIO.Common.Data.JobHistory
{
	using System;
	using System.Runtime.Serialization;

	[DataContract]
	public class JobHistoryMultipleFilesRemotePackage : JobHistoryRemoteOutputPackage
	{
		public JobHistoryMultipleFilesRemotePackage()
		{
		}
		
		public JobHistoryMultipleFilesRemotePackage(String primaryLink, String[] assets)
			: base(primaryLink)
		{
			this.Assets = assets;
		}

		[DataMember]
		public String[] Assets { get; set; }
	}
}
