/*
 * Turns client object model lists and folders into SharePointContainer nodes for the tree.
 */
using Microsoft.SharePoint.Client;

namespace SOLVARIO.Outputs.Remote.SharePoint
{
    public static class SharePointMapper
    {
        public static SharePointContainer Map(this List list)
        {
            return new SharePointContainer(list.Id.ToString(), list.Title, null);
        }

        public static SharePointContainer Map(this Folder folder, SharePointContainer parent)
        {
            // A folder's server-relative URL serves as both its Id and its RelativeUrl.
            return new SharePointContainer(folder.ServerRelativeUrl, folder.Name, parent)
                {
                    RelativeUrl = folder.ServerRelativeUrl
                };
        }
    }
}
