/*
 * Names the entry whose path is listed; that same object is filled in and returned.
 */
namespace SOLVARIO.Outputs.Remote.Dropbox.DropboxAPI
{
    public class GetContentRequest : DropboxRequest
    {
        public GetContentRequest(DropboxEntry root)
        {
            Root = root;
        }

        public DropboxEntry Root { get; protected set; }
    }
}
