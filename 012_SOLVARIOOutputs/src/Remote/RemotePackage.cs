/*
 * Holds one primary link set at construction. Only this type or its subclasses can change it.
 */
namespace SOLVARIO.Outputs.Remote
{
    public class RemotePackage
    {
        public RemotePackage(string primaryLink)
        {
            PrimaryLink = primaryLink;
        }

        public string PrimaryLink { get; protected set; }
    }
}
