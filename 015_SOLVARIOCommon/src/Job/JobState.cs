namespace SOLVARIO.Common.Job
{
    /// <summary>
    /// The state of the job during its processing.
    /// </summary>
    public enum JobState
    {
        /// <summary>
        /// Default for an unset state; real jobs start at NotStarted.
        /// </summary>
        None = 0,

        /// <summary>
        /// Job has not yet started.
        /// </summary>
        NotStarted = 1,

        /// <summary>
        /// The first stage of job processing, where is preparing files for work.
        /// </summary>
        Preparation = 2,

        /// <summary>
        /// The second stage of job processing, during which the actual processing of files.
        /// </summary>
        Processing = 3,

        /// <summary>
        /// The third stage of job processing, during which the processed and prepared files 
        /// are deployed and catalogs.
        /// </summary>
        Deployment = 4,

        /// <summary>
        /// Job completed incorrectly.
        /// </summary>
        Failed = 5,

        /// <summary>
        /// Job successfully completed.
        /// </summary>
        Completed = 6,

        /// <summary>
        /// Job task was cancelled.
        /// </summary>
        Cancelled = 7,

        Exporting, Storing, Publishing, Uploading, Uploaded, OutputDeploying, OutputDeployed, ProcessStage, UploadStage, Error
    }
}
