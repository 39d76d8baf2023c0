/*
 * Contract for something invoked with an object argument that exposes a Target and can be marked
 * for deletion.
 */
namespace SOLVARIO.Core.Messaging
{
    public interface IExecuteWithObject
    {
        void ExecuteWithObject(object parameter);

        void MarkForDeletion();

        object Target { get; }
    }
}
