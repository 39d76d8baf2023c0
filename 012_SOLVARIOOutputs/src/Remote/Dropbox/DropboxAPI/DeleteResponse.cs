/*
 * Empty result returned once a Dropbox delete completes without fault.
 */
namespace SOLVARIO.Outputs.Remote.Dropbox.DropboxAPI
{
    public class DeleteResponse : DropboxResponse
    {
        public DeleteResponse()
        {
        }
    }
}
