namespace SOLVARIO.Outputs.Job
{
    /// <summary>
    /// State of the job
    /// </summary>
    public enum OutputJobState
    {
        /// <summary>
        /// Default value meaning no state has been set yet.
        /// </summary>
        None,

        NotStarted,

        Converting,

        Exporting,

        Publishing,

        Failed,

        Completed,

        Cancelled
    }
}
