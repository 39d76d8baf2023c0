/*
 * Start and stop contract for a listener, with IsStarted reporting its current state.
 */
namespace SOLVARIO.Core.Messaging
{
    public interface IMessageListener
    {
        void Start();

        void Stop();

        bool IsStarted { get; }
    }
}
