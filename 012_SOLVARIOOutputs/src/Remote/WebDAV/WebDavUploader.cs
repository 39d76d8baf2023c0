namespace SOLVARIO.Outputs.Remote.WebDAV
{
    using System.IO;

    /// <summary>
    /// Uploads files through WebDAVClient and returns a plain http URL on the account's server.
    /// </summary>
    public class WebDavUploader : FileUploader
    {
        /// <summary>
        /// Account for logon
        /// </summary>
        private readonly WebDAVAccount _account;

        /// <summary>
        /// WebDAV client that is used to upload the files
        /// </summary>
        private WebDAVClient _client;

        /// <summary>
        /// C-tor
        /// </summary>
        /// <param name="account">The account to upload to.</param>
        public WebDavUploader(WebDAVAccount account)
        {
            _account = account;
        }

        /// <summary>
        /// Uploads the file and returns url
        /// </summary>
        protected override string UploadFile(string baseDirectory, string filePath)
        {
            var fullPath = Path.Combine(baseDirectory, filePath);

            _client.Upload(fullPath, filePath);

            var basePath = (_account.BasePath ?? string.Empty).Trim('/');
            return string.Format("http://{0}/{1}", _account.Server, string.IsNullOrEmpty(basePath) ? filePath : basePath + "/" + filePath);
        }

        /// <summary>
        /// Only builds the client; no connection is opened here.
        /// </summary>
        protected override void SetupApi() {
            _client = new WebDAVClient {
                                Server = _account.Server,
                                User = _account.UserName,
                                Pass = _account.Password,
                                BasePath = _account.BasePath
                            };
        }
    }
}
