using System;

namespace SOLVARIO.Common.Job
{
    public interface IJobManager
    {
        void AddToQueue(JobBase job, object userData = null);

        /// <summary>
        /// The callback receives the job that was queued.
        /// </summary>
        void AddToQueue(JobBase job, Action<JobBase> callback, object userData = null);

        /// <summary>
        /// The scope id groups the jobs queued under it.
        /// </summary>
        void AddToQueue(Guid scopeId, JobBase job, object userData = null);

        /// <summary>
        /// Cancel job.
        /// </summary>
        /// <param name="jobId">Job id for cancel.</param>
        /// <returns>True if job was cancelled else False.</returns>
        bool Cancel(Guid jobId);
    }
}
