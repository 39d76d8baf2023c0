/*
 * Base class for jobs that produce local files: StartAsync runs the subclass's DoJob once on a
 * background task and reports completion or failure through the shared job state.
 */
using SOLVARIO.Common.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SOLVARIO.Outputs.Job
{
    public abstract class LocalOutputJob : OutputJob
    {
        protected LocalOutputJob()
        {
            this.JobType = OutputJobType.Local;
        }

        /// <summary>
        /// Each instance runs once; any state other than None means the job has already started.
        /// </summary>
        public Task<SOLVARIO.Outputs.Local.LocalFilesPackage> StartAsync()
        {
            if (JobState != OutputJobState.None)
            {
                throw new InvalidOperationException("Job can be used only once.");
            }

            // Created here, so Cancel and TryCancel can be used only after StartAsync.
            _cancellationToken = new CancellationTokenSource();
            var task = Task.Factory.StartNew(() =>
            {
                try
                {
                    var result = DoJob();

                    // This state change and its events run on the worker thread, not on the
                    // caller's thread.
                    ChangeJobState(OutputJobState.Completed, null);

                    return result;
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Warn("Cannot complete job");
                    SystemLog.Instance.Error(ex);

                    ChangeJobState(OutputJobState.Failed, "Failed");

                    // Rethrown so the returned task faults, or ends canceled when the exception
                    // comes from this job's own cancelled token.
                    throw;
                }
            }, _cancellationToken.Token);
            return task;
        }

        protected abstract SOLVARIO.Outputs.Local.LocalFilesPackage DoJob();
    }
}
