/*
 * Empty base class shared by the Dropbox delete and content requests.
 */
namespace SOLVARIO.Outputs.Remote.Dropbox.DropboxAPI
{
    public class DropboxRequest
    {
        public DropboxRequest()
        {
        }
    }
}
