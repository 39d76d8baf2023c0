namespace SOLVARIO.Outputs.Remote
{
    /// <summary>
    /// Marks a client of a remote publishing service.
    /// </summary>
    public interface IRemoteProvider
    {
    }
}
