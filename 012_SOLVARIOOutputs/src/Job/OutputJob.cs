/*
 * Shared state machine for output jobs. Subclasses move the job through OutputJobState values with
 * ChangeJobState, which updates the in-progress flag and message and raises the matching events.
 * Cancel signals the token source that a subclass's StartAsync creates, and TryCancel lets running
 * work stop at a checkpoint.
 */
using SOLVARIO.Common.Logging;
using System;
using System.Threading;

namespace SOLVARIO.Outputs.Job
{
    public abstract class OutputJob
    {
        /// <summary>
        /// Created per run by the subclass's StartAsync and null before then.
        /// </summary>
        protected CancellationTokenSource _cancellationToken;

        public OutputJobType JobType { get; protected set; }
        public bool IsInProgress { get; private set; }
        public OutputJobState JobState { get; private set; }
        public string JobStateMsg { get; private set; }

        public event EventHandler JobStateChanged;
        public event EventHandler Started;
        public event EventHandler Completed;
        public event EventHandler Failed;

        public void Cancel()
        {
            _cancellationToken.Cancel();

            ChangeJobState(OutputJobState.Cancelled, "Cancelled");
        }

        /// <summary>
        /// JobStateChanged is raised on every call, even when the state does not change. Started is
        /// raised only when a state past NotStarted, other than Cancelled, Completed or Failed, is
        /// entered while the job is not in progress.
        /// </summary>
        protected void ChangeJobState(OutputJobState jobState, string jobStateMsg = null)
        {
            var oldState = JobState;
            JobState = jobState;

            // The message is replaced only on a real change, so repeating the current state keeps
            // the earlier message even when a new one is passed.
            if (oldState != jobState)
            {
                JobStateMsg = jobStateMsg;

                if (JobState == OutputJobState.Completed)
                {
                    // IsInProgress is already false when JobStateChanged and Completed fire.
                    IsInProgress = false;
                    RaiseJobStateChanged();
                    RaiseCompleted();
                }
                else if (JobState == OutputJobState.Failed)
                {
                    IsInProgress = false;
                    RaiseJobStateChanged();
                    RaiseFailed();
                }
                else if (JobState > OutputJobState.NotStarted && JobState != OutputJobState.Cancelled && !IsInProgress)
                {
                    IsInProgress = true;
                    RaiseJobStateChanged();
                    RaiseStarted();
                }
                else
                {
                    RaiseJobStateChanged();
                }
            }
            else
            {
                RaiseJobStateChanged();
            }
        }

        /// <summary>
        /// Handlers run synchronously on whatever thread changed the state.
        /// </summary>
        protected void RaiseJobStateChanged()
        {
            if (JobStateChanged != null)
            {
                JobStateChanged(this, EventArgs.Empty);
            }
        }

        protected void RaiseStarted()
        {
            if (Started != null)
            {
                Started(this, EventArgs.Empty);
            }
        }

        protected void RaiseCompleted()
        {
            if (Completed != null)
            {
                Completed(this, EventArgs.Empty);
            }
        }

        protected void RaiseFailed()
        {
            if (Failed != null)
            {
                Failed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Meant for DoJob bodies: after Cancel, it throws OperationCanceledException bound to this
        /// job's token; otherwise it returns at once.
        /// </summary>
        protected void TryCancel()
        {
            if (_cancellationToken.IsCancellationRequested)
            {
                _cancellationToken.Token.ThrowIfCancellationRequested();
            }
        }
    }
}
