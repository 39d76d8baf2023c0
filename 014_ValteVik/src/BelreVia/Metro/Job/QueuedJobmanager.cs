/*
 * Runs jobs in the background, at most two at once, keeping each in a dictionary by Id while it
 * runs so Cancel can reach it. Every AddToQueue overload funnels into AddToQueueInternal, whose
 * completion step and optional callback run on the synchronization context captured when the job
 * was queued.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using SOLVARIO.Common.Job;
  
namespace BelreVia.Metro.Job
{
    public class QueuedJobManager : IJobManager
    {
        private TaskFactory _factory;
        private readonly ConcurrentDictionary<Guid, JobBase> _jobs = new ConcurrentDictionary<Guid, JobBase>();
        private readonly IMessenger _messenger;

        public QueuedJobManager(IMessenger messenger)
        {
            _messenger = messenger;
            InitFactory();
        }

        #region Implementation

        public void AddToQueue(JobBase job, object userData = null)
        {
            AddToQueueInternal(Guid.Empty, job, null, userData);
        }

        public void AddToQueue(JobBase job, Action<JobBase> callback, object userData = null)
        {
            AddToQueueInternal(Guid.Empty, job, callback, userData);
        }

        public void AddToQueue(Guid scopeId, JobBase job, object userData = null)
        {
            AddToQueueInternal(scopeId, job, null, userData);
        }

        /// <summary>
        /// Returns false for an unknown or already completed Id; otherwise asks the job to cancel
        /// and returns true without waiting for it to stop.
        /// </summary>
        public bool Cancel(Guid jobId)
        {
            JobBase job;
            if (_jobs.TryGetValue(jobId, out job))
            {
                job.Cancel();
                return true;
            }
            return false;
        }

        protected void InitFactory()
        {
            // The second argument caps concurrency at two; further tasks wait in the scheduler's
            // queue.
            var concurrentScheduler = new QueuedTaskScheduler(TaskScheduler.Default, 2);
            _factory = new TaskFactory(CancellationToken.None,
                                       TaskCreationOptions.PreferFairness,
                                       TaskContinuationOptions.PreferFairness,
                                       concurrentScheduler);
        }

        protected void AddToQueueInternal(Guid scopeId, JobBase job, Action<JobBase> callback, object userData)
        {
            // Throws if the calling thread has no synchronization context, so jobs must be queued
            // from a thread that has one.
            var syncContext = TaskScheduler.FromCurrentSynchronizationContext();
            job.JobStateChanged += (s, e) => OnJobStateChanged(s, e, syncContext);
            // A job whose Id is already present is not stored, but it still runs.
            _jobs.TryAdd(job.Id, job);
            // Wait holds a scheduler slot for the whole job, until StartAsync completes; an
            // exception there faults the task.
            _factory.StartNew(state => ((JobBase)state).StartAsync(userData).Wait(), job).ContinueWith(
            t => {
                OnJobCompleted(job);

                // The job is removed in every case, but a faulted or cancelled task skips the
                // callback.
                if (!t.IsCanceled && !t.IsFaulted && callback != null)
                {
                    callback(job);
                }
            }, syncContext);
        }

        #endregion

        #region Events

        private void OnJobStateChanged(object sender, EventArgs e, TaskScheduler syncContext)
        {
            var job = (JobBase)sender;
        }

        private void OnJobCompleted(JobBase job)
        {
            _jobs.TryRemove(job.Id, out job);
        }

        #endregion
    }
}
