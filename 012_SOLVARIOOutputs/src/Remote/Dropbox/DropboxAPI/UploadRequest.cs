/*
 * Describes one upload. The file name is joined to UploadPath and then to the account's root
 * upload path. Data holds the file bytes, and Overwrite is passed through to the client.
 */
namespace SOLVARIO.Outputs.Remote.Dropbox.DropboxAPI
{
    public class UploadRequest
    {
        public UploadRequest(string uploadPath, byte[] data, string fileName, bool overwrite)
        {
            UploadPath = uploadPath;
            Data = data;
            FileName = fileName;
            Overwrite = overwrite;
        }

        public string UploadPath { get; protected set; }

        public byte[] Data { get; protected set; }

        public string FileName { get; protected set; }

        public bool Overwrite { get; protected set; }
    }
}
