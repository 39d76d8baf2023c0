/*
 * An options class with no settings yet, only a default constructor.
 */
namespace SOLVARIO.Outputs
{
    public class RemoteAPIConfig
    {
        public RemoteAPIConfig()
        {
        }
    }
}
