/*
 * Base for background jobs. StartAsync runs the subclass's DoJobInternal on a long-running Task.
 * Along the way it moves JobState to Preparation and then to Completed or Failed through
 * ChangeJobState. ChangeJobState also maintains IsInProgress and raises the events on the worker
 * thread; subclasses use UIDispatch when a handler must touch the UI. Cancel signals the token and
 * sets the state to Cancelled at once, while the running work stops only where a subclass calls
 * TryCancel.
 */
namespace SOLVARIO.Common.Job
{
    #region Using Directives

    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using GalaSoft.MvvmLight.Threading;

    #endregion

    public abstract class JobBase
    {
        #region Fields

        /// <summary>
        /// Created anew by each start, so Cancel and TryCancel require StartAsync to have been
        /// called first.
        /// </summary>
        protected CancellationTokenSource _cancellationToken;

        /// <summary>
        /// Kept so a new start can be refused while the previous run's task has not finished.
        /// </summary>
        protected Task<JobPackage> _runningTask;

        #endregion

        #region Constructors

        /// <summary>
        /// The Id is the key under which a job manager tracks and cancels the job.
        /// </summary>
        protected JobBase(Guid id)
        {
            Id = id;

            JobState = JobState.NotStarted;
        }

        protected JobBase()
            : this(Guid.NewGuid())
        {
        }

        #endregion

        #region Abstract Methods

        /// <summary>
        /// Runs on the worker thread. Its return value becomes ResultPackage, and any exception
        /// marks the job Failed.
        /// </summary>
        protected abstract JobPackage DoJobInternal(object data);

        #endregion

        #region Properties

        public Guid Id { get; protected set; }

        /// <summary>
        /// Completed and Failed clear this flag. It is set when a later state ranks after
        /// NotStarted in the JobState enum.
        /// </summary>
        public bool IsInProgress { get; protected set; }

        public JobPackage ResultPackage { get; protected set; }

        public JobState JobState { get; protected set; }

        public string JobStateMsg { get; protected set; }

        #endregion

        #region Events

        public event EventHandler JobStateChanged;
        public event EventHandler Started;
        public event EventHandler Completed;
        public event EventHandler Failed;

        #endregion

        #region Virtual Methods

        public virtual Task<JobPackage> StartAsync()
        {
            return StartAsync(null);
        }

        public virtual Task<JobPackage> StartAsync(object data)
        {
            // A cancelled job may be started again once its run has ended; a completed or failed one
            // throws here.
            if ((JobState != JobState.NotStarted && JobState != JobState.Cancelled)
                || (_runningTask != null && !_runningTask.IsCompleted))
            {
                throw new InvalidOperationException("Job can be used only once.");
            }

            // A fresh source per run keeps an earlier Cancel from affecting a restarted job.
            _cancellationToken = new CancellationTokenSource();

            _runningTask = Task.Factory.StartNew(
                () =>
                {
                    try
                    {
                        // Set before the state change, so Started handlers can already read it.
                        StartedAt = DateTime.UtcNow;
                        ChangeJobState(Job.JobState.Preparation);

                        var result = DoJobInternal(data);

                        CompletedAt = DateTime.UtcNow;
                        // Stored before the Completed state, so Completed handlers can read the
                        // result.
                        ResultPackage = result;
                        ChangeJobState(Job.JobState.Completed);

                        return result;
                    }
                    catch (Exception ex)
                    {
                        PDLog.Error(ex, "Cannot complete job");
                        ChangeJobState(Job.JobState.Failed, "Failed");

                        // A cancellation thrown by TryCancel also comes through here, so the state
                        // moves from Cancelled to Failed and Failed fires. Because the exception
                        // carries the task's own token, the task itself ends Canceled rather than
                        // Faulted.
                        throw;
                    }
                },
                _cancellationToken.Token,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default);

            return _runningTask;
        }

        /// <summary>
        /// Does not wait for the task. DoJobInternal keeps running until it reaches a TryCancel
        /// check.
        /// </summary>
        public void Cancel()
        {
            _cancellationToken.Cancel();
            ChangeJobState(Job.JobState.Cancelled, "Cancelled");
        }

        protected void UIDispatch(Action action)
        {
            // Blocks the calling worker thread until the dispatcher has run the action.
            DispatcherHelper.RunAsync(action).Wait();
        }

        /// <summary>
        /// A repeated state only raises JobStateChanged, with the new message. Reaching Completed
        /// or Failed raises JobStateChanged and then Completed or Failed. The first later state
        /// while not in progress raises JobStateChanged and then Started.
        /// </summary>
        protected void ChangeJobState(JobState jobState, string jobStateMsg = null)
        {
            var previous = JobState;
            JobState = jobState;
            JobStateMsg = jobStateMsg;

            if (previous != jobState)
            {
                if (JobState == JobState.Completed)
                {
                    IsInProgress = false;
                    RaiseJobStateChanged();
                    RaiseCompleted();
                }
                else if (JobState == JobState.Failed)
                {
                    IsInProgress = false;
                    RaiseJobStateChanged();
                    RaiseFailed();
                }
                else if ((int)JobState > (int)JobState.NotStarted && !IsInProgress)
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
        /// Subclasses call this at checkpoints. After Cancel it throws OperationCanceledException
        /// carrying the job's token.
        /// </summary>
        protected void TryCancel()
        {
            if (_cancellationToken.IsCancellationRequested)
            {
                _cancellationToken.Token.ThrowIfCancellationRequested();
            }
        }

        #endregion

        public DateTime? StartedAt { get; protected set; }

        public DateTime? CompletedAt { get; protected set; }
    }
}
