/*
 * Request naming the Dropbox path to delete, read by DropboxAPIV1.DeleteAsync.
 */
namespace SOLVARIO.Outputs.Remote.Dropbox.DropboxAPI
{
    public class DeleteRequest : DropboxRequest
    {
        public DeleteRequest(string path)
        {
            Path = path;
        }

        public string Path { get; protected set; }
    }
}
