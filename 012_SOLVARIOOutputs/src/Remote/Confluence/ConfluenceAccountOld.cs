/*
 * Plain account record holding the Confluence login, server address and page title that
 * ConfluenceExporter uses; its account type and provider are fixed and have no setters.
 */
using AlroLio.Kernel.Common.Logging;
using SOLVARIO.Core.PDSettings.Accounts;

namespace SOLVARIO.Outputs.Remote.Confluence
{
    public class ConfluenceAccountOld : IAccount
    {
        public string Username { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// ConfluenceExporter.InitClient appends the SOAP endpoint path to this value in place.
        /// </summary>
        public string Server { get; set; }
        public string ExportedDocTitle { get; set; }

        #region Implementation of IAccount

        public System.Guid Id { get; set; }
        public AccountType Type
        {
            get { return AccountType.StorageOutput; }
        }

        public AccountProvider AccountProvider
        {
            get { return AccountProvider.Confluence; }
        }

        #endregion
    }
}
