namespace SOLVARIO.Outputs.Remote.FTP
{
    using System.IO;
    using Starksoft.Net.Ftp;

    /// <summary>
    /// Uploads each file under the account's BaseDirectory and returns a public URL built from
    /// PublicFormatString.
    /// </summary>
    public class FtpUploader : FileUploader
    {
        /// <summary>
        /// Account for logon
        /// </summary>
        private FtpAccount _account;

        /// <summary>
        /// FTP client that is used to upload the files
        /// </summary>
        private FtpClient _client;

        /// <summary>
        /// C-tor
        /// </summary>
        /// <param name="account">The account to upload to.</param>
        public FtpUploader(FtpAccount account)
        {
            _account = account;
        }

        /// <summary>
        /// Uploads the file and returns url
        /// </summary>
        protected override string UploadFile(string baseDirectory, string filePath)
        {
            // Local source path; filePath stays relative so the same value names the remote
            // target.
            var fullPath = Path.Combine(baseDirectory, filePath);

            // Only the immediate parent directory is checked and created, so a relative path
            // nested two or more levels deep needs its intermediate folders to exist already.
            var pathToFile = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(pathToFile))
            {
                // Listing is taken from the folder's parent, relative to the current directory,
                // which SetupApi set to BaseDirectory.
                var parentDir = Path.GetDirectoryName(pathToFile);
                var dirs = string.IsNullOrEmpty(parentDir) ? _client.GetDirList() : _client.GetDirList(parentDir);
                if (!dirs.ContainsName(Path.GetFileName(pathToFile)))
                {
                    _client.MakeDirectory(pathToFile);
                }
            }

            _client.PutFile(fullPath, filePath, FileAction.Create);

            return string.Format(_account.PublicFormatString, filePath);
        }

        /// <summary>
        /// Must run before UploadFile, which assumes an open client already positioned in
        /// BaseDirectory.
        /// </summary>
        protected override void SetupApi() {
            _client = new FtpClient(_account.Server);
            _client.Open(_account.UserName, _account.Password);
            // All later relative paths resolve against this directory.
            _client.ChangeDirectory(_account.BaseDirectory);
        }
    }
}
