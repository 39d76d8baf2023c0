/*
 * Contract for an invocation that takes an object argument and returns an object result.
 */
namespace SOLVARIO.Core.Messaging
{
    public interface IExecuteWithObjectAndResult
    {
        object ExecuteWithObject(object parameter);
    }
}
