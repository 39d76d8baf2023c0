/*
 * History form of a local output that spans several files: a directory, the primary file and the
 * asset list. The parameterless constructor leaves all three null, and the other stores the given
 * values, keeping the same array instance.
 */
namespace SOLVARIO.Common.Data.JobHistory
{
	using System;
	using System.Runtime.Serialization;

	[DataContract]
	public class JobHistoryMultipleFilesLocalPackage : JobHistoryLocalOutputPackage
	{
		public JobHistoryMultipleFilesLocalPackage()
		{
		}

		public JobHistoryMultipleFilesLocalPackage(String directory, String primaryFile, String[] assets)
		{
			this.Directory = directory;
			this.PrimaryFile = primaryFile;
			this.Assets = assets;
		}

		[DataMember]
		public String Directory { get; set; }

		[DataMember]
		public String PrimaryFile { get; set; }

		[DataMember]
		public String[] Assets { get; set; }
	}
}
