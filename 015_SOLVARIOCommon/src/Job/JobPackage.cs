namespace SOLVARIO.Common.Job
{
    /// <summary>
    /// Empty base type for whatever a job returns; subclasses carry the data.
    /// </summary>
    public class JobPackage
    {
    }
}
