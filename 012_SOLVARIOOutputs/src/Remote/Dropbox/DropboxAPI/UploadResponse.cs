/*
 * Wraps the uploaded file's metadata, including its shareable link.
 */
namespace SOLVARIO.Outputs.Remote.Dropbox.DropboxAPI
{
    public class UploadResponse : DropboxResponse
    {
        public UploadResponse(DropboxFile file)
        {
            File = file;
        }

        public DropboxFile File { get; protected set; }
    }
}
