/*
 * Remote counterpart of the local job: StartAsync runs DoJob once in the background, returns the
 * RemotePackage it builds, and records Completed or Failed in the shared job state.
 */
using SOLVARIO.Common.Logging;
using SOLVARIO.Core;
using SOLVARIO.Core.Models;
using SOLVARIO.Core.PDSettings.Accounts;
using System;
using System.Threading;
using System.Threading.Tasks;
using SOLVARIO.Outputs.Local;
using SOLVARIO.Outputs.Local.Word;
using SOLVARIO.Outputs.Local.Image;

namespace SOLVARIO.Outputs.Job
{
    public abstract class RemoteOutputJob : OutputJob
    {
        protected RemoteOutputJob()
        {
            this.JobType = OutputJobType.Remote;
        }

        /// <summary>
        /// Each instance runs once; any state other than None means the job has already started.
        /// </summary>
        public Task<SOLVARIO.Outputs.Remote.RemotePackage> StartAsync()
        {
            if (JobState != OutputJobState.None)
            {
                throw new InvalidOperationException("Job can be used only once.");
            }

            // Each run gets a fresh token source, and Cancel and TryCancel depend on it existing.
            _cancellationToken = new CancellationTokenSource();
            var task = Task.Factory.StartNew(() =>
            {
                try
                {
                    var result = DoJob();

                    ChangeJobState(OutputJobState.Completed, null);

                    return result;
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Warn("Cannot complete job");
                    SystemLog.Instance.Error(ex);

                    // The exception is logged and then rethrown, so the returned task does not
                    // complete successfully and awaiting it surfaces the error.
                    ChangeJobState(OutputJobState.Failed, "Unknown error.");

                    throw;
                }
            }, _cancellationToken.Token);
            return task;
        }

        /// <summary>
        /// Builds the remote package and is called on the worker thread.
        /// </summary>
        protected abstract SOLVARIO.Outputs.Remote.RemotePackage DoJob();
    }
}
