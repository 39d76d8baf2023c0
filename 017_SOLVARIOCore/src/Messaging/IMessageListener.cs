/*
 * Lifecycle contract for a listener: starting, stopping and whether it runs.
 */
namespace SOLVARIO.Core.Messaging
{
    public interface IMessageListener
    {
        bool IsStarted { get; }

        void Start();

        void Stop();
    }
}
