/*
 * Holds a client of type T and a cancellation token for subclasses, and disposes the client with
 * itself. All requests go through overridable MakeRequest hooks.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
namespace SOLVARIO.Outputs
{
    public class RemoteAPIBase<T>: IDisposable
    {
        protected T _client;
        protected readonly CancellationToken _cancellationToken;
        public RemoteAPIBase(CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
        }
        public void Dispose()
        {
            // Only clients that implement IDisposable are disposed; any other client is left
            // alone.
            var disposable = _client as IDisposable;

            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
        /// <summary>
        /// Hands the stored client to the action and returns its task unchanged.
        /// </summary>
        protected virtual Task MakeRequest(Func<T, Task> action)
        {
            return action(_client);
        }
        protected virtual Task<TResponse> MakeRequest<TResponse>(Func<T, Task<TResponse>> action)
        {
            return action(_client);
        }
    }
}
