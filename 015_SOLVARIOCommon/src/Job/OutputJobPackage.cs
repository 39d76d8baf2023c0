namespace SOLVARIO.Common.Job
{
    /// <summary>
    /// Marker base for packages produced by output jobs.
    /// </summary>
    public class OutputJobPackage : JobPackage
    {
    }
}
