/*
 * Base of mapped Dropbox metadata. Name, root, full path and icon are fixed at construction, while
 * SharableLink stays publicly settable and is filled in after an upload.
 */
namespace SOLVARIO.Outputs.Remote.Dropbox.DropboxAPI
{
    public class DropboxEntry
    {
        public DropboxEntry(string name, string root, string path, string icon)
        {
            Name = name;
            Root = root;
            Path = path;
            Icon = icon;
        }

        public string Name { get; protected set; }

        public string Root { get; protected set; }

        public string Path { get; protected set; }

        public string Icon { get; protected set; }

        public string SharableLink { get; set; }
    }
}
