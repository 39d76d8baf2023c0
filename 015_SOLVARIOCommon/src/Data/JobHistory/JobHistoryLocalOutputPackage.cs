/*
 * Data-contract type with no members that groups the local history packages under
 * JobHistoryOutputPackage.
 */
using System.Runtime.Serialization;

namespace SOLVARIO.Common.Data.JobHistory
{
	[DataContract]
	public class JobHistoryLocalOutputPackage : JobHistoryOutputPackage
	{
	}
}
