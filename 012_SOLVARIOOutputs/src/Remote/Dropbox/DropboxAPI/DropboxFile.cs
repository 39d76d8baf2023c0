/*
 * Dropbox file entry that adds the MIME type reported in the file's metadata.
 */
namespace SOLVARIO.Outputs.Remote.Dropbox.DropboxAPI
{
    public class DropboxFile : DropboxEntry
    {
        public DropboxFile(string name, string root, string path, string icon, string mimeType)
            : base(name, root, path, icon)
        {
            MimeType = mimeType;
        }

        public string MimeType { get; protected set; }
    }
}
