/*
 * Empty base class shared by the Dropbox delete, content and upload responses.
 */
namespace SOLVARIO.Outputs.Remote.Dropbox.DropboxAPI
{
    public class DropboxResponse
    {
        public DropboxResponse()
        {
        }
    }
}
