namespace SOLVARIO.Outputs.Remote.WebDAV
{
    using SOLVARIO.Core.PDSettings.Accounts;
    using System;

    [Serializable]
    public class WebDAVAccount : Account
    {
        public override AccountType Type {
            get { return AccountType.Remote; }
        }

        /// <summary>
        /// WebDAV server username
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// WebDAV server password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// WebDAV server address
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Passed to the client as the root path for uploads.
        /// </summary>
        public string BasePath { get; set; }

        public override AccountProvider AccountProvider {
            get { return AccountProvider.WebDav; }
        }
    }
}
