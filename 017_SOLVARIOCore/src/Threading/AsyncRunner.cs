using System.ComponentModel;

namespace SOLVARIO.Core.Threading
{
    /// <summary>
    /// Background job on a BackgroundWorker: subclasses do the work in Work and report progress
    /// (percent and a message) with ReportProgress.
    /// </summary>
    public abstract class AsyncRunner
    {
        private readonly BackgroundWorker _worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };

        protected AsyncRunner()
        {
            _worker.DoWork += Work;
            // The handler is copied before the null check, so an unsubscribe in between can't
            // cause a null call. Listeners get this runner as sender, not the worker.
            _worker.ProgressChanged += (s, e) => { var h = ProgressChanged; if (h != null) h(this, e); };
            _worker.RunWorkerCompleted += (s, e) => { var h = Completed; if (h != null) h(this, e); };
        }

        public event ProgressChangedEventHandler ProgressChanged;

        public event RunWorkerCompletedEventHandler Completed;

        public bool IsBusy { get { return _worker.IsBusy; } }

        protected bool CancellationPending { get { return _worker.CancellationPending; } }

        public void RunAsync()
        {
            // Throws if a run is still busy. Check IsBusy first.
            _worker.RunWorkerAsync();
        }

        public void Cancel()
        {
            // Only sets CancellationPending. Work must poll it and set e.Cancel to end early.
            _worker.CancelAsync();
        }

        protected abstract void Work(object sender, DoWorkEventArgs e);

        protected void ReportProgress(int percent, string message)
        {
            _worker.ReportProgress(percent, message);
        }
    }
}
