/*
 * Runs a one-shot deployment on a background task and tracks it through a state that only moves
 * forward. DeployAsync sets Started and creates the cancellation source, then runs the subclass's
 * DoDeployment. On success it stores the result and sets Completed; on error it logs, sets Failed
 * and rethrows. Cancel signals the source that DeployAsync created, so it needs that call first.
 * Each state change raises StateChanged on the thread that made it.
 */
using SOLVARIO.Common;
using System;
using System.Threading;
using System.Threading.Tasks;
namespace SOLVARIO.Outputs
{
    public abstract class Deployer
    {
        private DeploymentState _state;
        public DeploymentState State
        {
            get { return _state; }
            // Only a strictly larger enum value is accepted, so setting the current state again,
            // or an earlier one, throws.
            protected set
            {
                if (value <= _state)
                    throw new ArgumentException("Cannot state less or equal than current state");
                _state = value;
                RaiseStateChanged();
            }
        }
        public event EventHandler StateChanged;
        public DeployResult Result { get; protected set; }
        protected CancellationTokenSource _cancellationToken;
        public Task<DeployResult> DeployAsync(object data)
        {
            if (State != DeploymentState.Undefined)
                throw new InvalidOperationException("Deployer can be used only once.");
            State = DeploymentState.Started;
            _cancellationToken = new CancellationTokenSource();
            // Because the token is passed here, the work never starts if cancellation comes before
            // scheduling; exceptions rethrown below reach the caller through the returned task.
            return Task.Factory.StartNew(
                () =>
                {
                    try
                    {
                        Result = DoDeployment(data);
                        State = DeploymentState.Completed;
                        return Result;
                    }
                    catch (Exception e)
                    {
                        PDLog.Error(e, "Could not export.");
                        State = DeploymentState.Failed;
                        throw;
                    }
                    finally
                    {
                    }
                }, _cancellationToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
        public void Cancel()
        {
            _cancellationToken.Cancel();
            State = DeploymentState.Canceled;
        }
        protected void RaiseStateChanged()
        {
            if (StateChanged != null)
                StateChanged(this, EventArgs.Empty);
        }
        protected void TryCancel()
        {
            // Throws OperationCanceledException once Cancel was called; DoDeployment can call this
            // between steps so the catch above ends the run.
            if (_cancellationToken.IsCancellationRequested)
                _cancellationToken.Token.ThrowIfCancellationRequested();
        }
        protected abstract DeployResult DoDeployment(object data);
    }
}
