using System;
using System.Threading;
using System.Threading.Tasks;

namespace Se7enRedLines.UI.Native
{
    /// <summary>Lock shared by everything that starts, stops or pauses recording.</summary>
    public static class PdRecordingConstants
    {
        public static readonly object SyncObj = new object();
    }

    public static class TaskEx
    {
        /// <summary>
        /// Runs work on the thread pool, then completed: on the caller's synchronization context
        /// when continueOnCapturedContext is set and there is one, else on a pool thread.
        /// </summary>
        public static Task Run(Action work, Action completed, bool continueOnCapturedContext)
        {
            var scheduler = continueOnCapturedContext && SynchronizationContext.Current != null
                ? TaskScheduler.FromCurrentSynchronizationContext()
                : TaskScheduler.Default;
            return Task.Run(work).ContinueWith(t => completed(), scheduler);
        }
    }
}
