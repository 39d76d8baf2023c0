// Stand-in for the outside ParallelExtensionsExtras schedulers its callers use: a scheduler whose queued
// tasks run in order on the thread pool and can be moved to the front, and one that runs queued tasks
// on a target scheduler with a cap on how many run at once.
using System.Collections.Generic;
using System.Linq;

namespace System.Threading.Tasks.Schedulers
{
    public class ReprioritizableTaskScheduler : TaskScheduler
    {
        private readonly LinkedList<Task> _tasks = new LinkedList<Task>();

        protected override void QueueTask(Task task)
        {
            lock (_tasks) _tasks.AddLast(task);
            ThreadPool.UnsafeQueueUserWorkItem(_ =>
            {
                Task next;
                lock (_tasks)
                {
                    if (_tasks.Count == 0) return;
                    next = _tasks.First.Value;
                    _tasks.RemoveFirst();
                }
                TryExecuteTask(next);
            }, null);
        }

        /// <summary>Moves a queued task to the front; false when it is not waiting here.</summary>
        public bool Prioritize(Task task)
        {
            lock (_tasks)
            {
                var node = _tasks.Find(task);
                if (node == null) return false;
                _tasks.Remove(node);
                _tasks.AddFirst(node);
                return true;
            }
        }

        protected override bool TryDequeue(Task task)
        {
            lock (_tasks) return _tasks.Remove(task);
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return (!taskWasPreviouslyQueued || TryDequeue(task)) && TryExecuteTask(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (_tasks) return _tasks.ToArray();
        }
    }

    public class QueuedTaskScheduler : TaskScheduler
    {
        private readonly Queue<Task> _tasks = new Queue<Task>();
        private readonly TaskScheduler _target;
        private readonly int _maxConcurrency;
        private int _running;

        public QueuedTaskScheduler(TaskScheduler targetScheduler, int maxConcurrencyLevel)
        {
            if (targetScheduler == null) throw new ArgumentNullException("targetScheduler");
            // Zero is refused here, while the library takes zero as the processor count. The
            // library also caps the level at the target scheduler's maximum, which this stub never
            // does.
            if (maxConcurrencyLevel < 1) throw new ArgumentOutOfRangeException("maxConcurrencyLevel");
            _target = targetScheduler;
            _maxConcurrency = maxConcurrencyLevel;
        }

        public override int MaximumConcurrencyLevel { get { return _maxConcurrency; } }

        protected override void QueueTask(Task task)
        {
            lock (_tasks)
            {
                _tasks.Enqueue(task);
                if (_running >= _maxConcurrency) return;
                _running++;
            }
            Task.Factory.StartNew(RunQueued, CancellationToken.None, TaskCreationOptions.None, _target);
        }

        private void RunQueued()
        {
            while (true)
            {
                Task next;
                lock (_tasks)
                {
                    if (_tasks.Count == 0) { _running--; return; }
                    next = _tasks.Dequeue();
                }
                TryExecuteTask(next);
            }
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return !taskWasPreviouslyQueued && TryExecuteTask(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (_tasks) return _tasks.ToArray();
        }
    }
}
