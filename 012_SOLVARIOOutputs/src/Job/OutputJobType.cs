namespace SOLVARIO.Outputs.Job
{
    /// <summary>
    /// Job type: local or remote
    /// </summary>
    public enum OutputJobType
    {
        /// <summary>
        /// Default value meaning no job type has been set yet.
        /// </summary>
        None,

        Local,

        Remote
    }
}
