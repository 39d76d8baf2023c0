/*
 * Tracks queued jobs by Id in a concurrent dictionary and runs each one on a TaskFactory bound to
 * a ReprioritizableTaskScheduler. Each scheduler task blocks until the job's own task finishes. A
 * continuation on the caller's synchronization context then removes the job and runs the callback
 * only on success. Cancel(Guid) works only while the job is still in the dictionary.
 */
namespace SOLVARIO.Common.Job
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Threading.Tasks.Schedulers;

    public class ReprioritizableJobManager : IJobManager
    {
        private ReprioritizableTaskScheduler _scheduler;
        private TaskFactory _factory;

        private readonly ConcurrentDictionary<Guid, JobBase> _jobs = new ConcurrentDictionary<Guid, JobBase>();

        public ReprioritizableJobManager()
        {
            InitFactory();
        }
        
        public void AddToQueue(JobBase job, object userData = null)
        {
            AddToQueueInternal(job, null, userData);
        }

        public void AddToQueue(JobBase job, Action<JobBase> callback, object userData = null)
        {
            AddToQueueInternal(job, callback, userData);
        }

        /// <summary>
        /// The scope id is not used, so this overload behaves like the one without a callback.
        /// </summary>
        public void AddToQueue(Guid scopeId, JobBase job, object userData = null)
        {
            AddToQueueInternal(job, null, userData);
        }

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
            _scheduler = new ReprioritizableTaskScheduler();
            _factory = new TaskFactory(CancellationToken.None, TaskCreationOptions.PreferFairness, TaskContinuationOptions.PreferFairness, _scheduler);
        }

        protected void AddToQueueInternal(JobBase job, Action<JobBase> callback, object userData)
        {
            // Queuing an Id that is already tracked cancels that job first. The entry is removed
            // only if the job is still in progress; otherwise the TryAdd below fails and the
            // earlier entry stays.
            if (_jobs.ContainsKey(job.Id))
            {
                Cancel(job.Id);

                if (job.IsInProgress)
                {
                    JobBase cancellingJob;
                    _jobs.TryRemove(job.Id, out cancellingJob);
                }
            }

            // Throws InvalidOperationException when the calling thread has no synchronization
            // context, so queuing must happen on such a thread.
            var uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            _jobs.TryAdd(job.Id, job);
            
            // Wait rethrows a failure of the job as an AggregateException, which faults this task.
            // This includes the InvalidOperationException from restarting a completed or failed
            // job.
            var task = _factory.StartNew(state => ((JobBase)state).StartAsync(userData).Wait(), job)
                .ContinueWith(
                    t =>
                    {
                        OnJobCompleted(job);

                        // The job is removed from the dictionary in every case, but the callback
                        // runs only when the task neither faulted nor was cancelled.
                        if (!t.IsCanceled && !t.IsFaulted && callback != null)
                        {
                            callback(job);
                        }
                    },
                    uiScheduler);

            _scheduler.Prioritize(task);
        }

        private void OnJobCompleted(JobBase job)
        {
            _jobs.TryRemove(job.Id, out job);
        }
    }
}
