/*
 * Returns the listed root entry, either a directory with mapped children or a file.
 */
namespace SOLVARIO.Outputs.Remote.Dropbox.DropboxAPI
{
    public class GetContentResponse : DropboxResponse
    {
        public GetContentResponse(DropboxEntry root)
        {
            Root = root;
        }

        public DropboxEntry Root { get; protected set; }
    }
}
