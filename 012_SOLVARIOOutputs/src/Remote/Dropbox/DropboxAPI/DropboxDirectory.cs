/*
 * Dropbox folder entry; Children is replaced in place when GetContentAsync refreshes a directory
 * root.
 */
namespace SOLVARIO.Outputs.Remote.Dropbox.DropboxAPI
{
    public class DropboxDirectory : DropboxEntry
    {
        public DropboxDirectory(string name, string root, string path, string icon, DropboxEntry[] children)
            : base(name, root, path, icon)
        {
            Children = children;
        }

        public DropboxEntry[] Children { get; protected internal set; }
    }
}
