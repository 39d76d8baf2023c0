namespace SOLVARIO.Outputs.Remote.FTP
{
    using SOLVARIO.Core.PDSettings.Accounts;
    using System;

    /// <summary>
    /// Serializable so saved account settings, including the plain-text password, can be persisted
    /// with the other accounts.
    /// </summary>
    [Serializable]
    public class FtpAccount : Account
    {
        public override AccountType Type {
            get { return AccountType.Remote; }
        }

        /// <summary>
        /// FTP server username
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// FTP server password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// FTP server address
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// String format for publishing URL of the file. Ex. - http://host.example/images/img{0}.jpg
        /// </summary>
        public string PublicFormatString { get; set; }

        /// <summary>
        /// Base FTP directory at server to upload files to
        /// </summary>
        public string BaseDirectory { get; set; }

        /// <summary>
        /// Distinguishes this account from other remote providers sharing AccountType.Remote.
        /// </summary>
        public override AccountProvider AccountProvider {
            get { return AccountProvider.Ftp; }
        }
    }
}
