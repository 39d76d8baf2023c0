namespace SOLVARIO.Common.Data.JobHistory
{
	/// <summary>
	/// Marker base for packages whose outputs are on the local disk.
	/// </summary>
	public class JobHistoryLocalOutputPackage : JobHistoryOutputPackage
	{
	}
}
