/*
 * Holds a primary link and a list of extra links. The constructor creates the list, and only this
 * class can replace it.
 */
namespace SOLVARIO.Outputs.Remote
{
    using System.Collections.Generic;

    public class RemoteFilesPackage
    {
        public RemoteFilesPackage()
        {
            AdditionalLinks = new List<string>();
        }

        public string PrimaryLink { get; set; }

        public List<string> AdditionalLinks { get; private set; }
    }
}
