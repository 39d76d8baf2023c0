/*
 * Runs a one-shot export on a background task inside a scratch folder and tracks a forward-only
 * state. ExportAsync sets Started, creates the cancellation source, and prepares an empty folder
 * before calling the subclass's DoExport. It then stores the result and sets Completed, or logs,
 * sets Failed and rethrows. Cancel signals the source that ExportAsync created, and DoExport can
 * poll TryCancel. Each state change raises StateChanged on the thread that set it.
 */
using SOLVARIO.Common;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
namespace SOLVARIO.Outputs
{
    public abstract class Exporter
    {
        private ExporterState _state;
        protected CancellationTokenSource _cancellationToken;
        protected readonly string _exportFolderPath;
        protected Exporter()
        {
            // Each exporter picks its own folder path once, so all work in one run uses a single
            // location.
            _exportFolderPath = PDEnvironment.GetRandomPath();
        }
        public ExporterState State
        {
            get { return _state; }
            protected set
            {
                // Strictly increasing values only: repeating or going back to an earlier state
                // throws.
                if (value <= _state)
                    throw new ArgumentException("Cannot state less or equal than current state");
                _state = value;
                RaiseStateChanged();
            }
        }
        public event EventHandler StateChanged;
        public ExportResult Result { get; protected set; }
        public Task<ExportResult> ExportAsync()
        {
            if (State != ExporterState.Undefined)
                throw new InvalidOperationException("Exporter can be used only once.");
            State = ExporterState.Started;
            _cancellationToken = new CancellationTokenSource();
            return Task.Factory.StartNew(
                () =>
                {
                    try
                    {
                        // Any leftover folder at this path is removed with its contents, so
                        // DoExport always starts in an empty directory.
                        if (Directory.Exists(_exportFolderPath))
                            Directory.Delete(_exportFolderPath, true);
                        Directory.CreateDirectory(_exportFolderPath);
                        Result = DoExport();
                        State = ExporterState.Completed;
                        return Result;
                    }
                    catch (Exception e)
                    {
                        PDLog.Error(e, "Could not export.");
                        State = ExporterState.Failed;
                        throw;
                    }
                    finally
                    {
                        // The scratch folder is deleted after success and after failure alike.
                        // Delete errors are swallowed so they never replace the export's result or
                        // exception.
                        try
                        {
                            Directory.Delete(_exportFolderPath, true);
                        }
                        catch (Exception)
                        { }
                    }
                }, _cancellationToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
        public void Cancel()
        {
            _cancellationToken.Cancel();
            State = ExporterState.Canceled;
        }
        protected void RaiseStateChanged()
        {
            if (StateChanged != null)
                StateChanged(this, EventArgs.Empty);
        }
        protected void TryCancel()
        {
            // Throws OperationCanceledException after Cancel, which the catch in ExportAsync logs
            // and marks Failed.
            if (_cancellationToken.IsCancellationRequested)
                _cancellationToken.Token.ThrowIfCancellationRequested();
        }
        protected abstract ExportResult DoExport();
    }
}
