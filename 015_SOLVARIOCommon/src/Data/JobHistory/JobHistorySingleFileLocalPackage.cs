/*
 * History form of a single local output file, recording only its path; the parameterless
 * constructor leaves the path null.
 */
namespace SOLVARIO.Common.Data.JobHistory
{
	using System;
	using System.Runtime.Serialization;

	[DataContract]
	public class JobHistorySingleFileLocalPackage : JobHistoryLocalOutputPackage
	{
		public JobHistorySingleFileLocalPackage()
		{
		}

		public JobHistorySingleFileLocalPackage(String filePath)
		{
			this.FilePath = filePath;
		}

		[DataMember]
		public String FilePath { get; set; }
	}
}
