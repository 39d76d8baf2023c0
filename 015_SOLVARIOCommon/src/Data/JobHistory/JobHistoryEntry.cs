/*
 * Serializable record of one output job: its identity, scope, optional parent, job type and state,
 * output path and package, any error, and when it was added, started and completed. Every property
 * is marked DataMember, so all of them take part in serialization, and the nullable ones can be
 * left empty.
 */
namespace SOLVARIO.Common.Data.JobHistory
{
	using System;
	using System.Runtime.Serialization;
	using SOLVARIO.Common.Job;

	[DataContract]
	public class JobHistoryEntry
	{
		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public Guid ScopeId { get; set; }

		[DataMember]
		public Guid? ParentJobId { get; set; }

		[DataMember]
		public OutputJobType JobType { get; set; }

		[DataMember]
		public JobState JobState { get; set; }

		[DataMember]
		public String OutputPath { get; set; }

		[DataMember]
		public JobHistoryOutputPackage Package { get; set; }

		[DataMember]
		public Exception Error { get; set; }

		[DataMember]
		public DateTime AddedAt { get; set; }

		[DataMember]
		public DateTime? StartedAt { get; set; }

		[DataMember]
		public DateTime? CompletedAt { get; set; }

		[DataMember]
		public Boolean IsValid { get; set; }
	}
}
