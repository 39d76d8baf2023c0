/*
 * Response parser that ignores the body and always returns true.
 */
namespace SOLVARIO.Outputs.Remote.EasyDita
{
    public class BoolResultParser : IResponseParser<bool>
    {
        public bool InterpretResponse(string responseData)
        {
            return true;
        }
    }
}
