/*
 * Data-contract base with no members for every history package kind; JobHistoryMapper dispatches
 * on its runtime subtype.
 */
namespace SOLVARIO.Common.Data.JobHistory
{
	using System.Runtime.Serialization;

	[DataContract]
	public class JobHistoryOutputPackage
	{
	}
}
