/*
 * Supplies author, abstract and title defaults for new documents, taking the author from the
 * logged-on Windows account.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using SOLVARIO.Common.Logging;
using SOLVARIO.Core.Properties;

namespace SOLVARIO.Core.PDSettings.Models
{
    /// <summary>
    /// Represents default settings for newly created documents
    /// </summary>
    [Serializable]
    public class DefaultDocumentSettings : ISettings
    {
        public DefaultDocumentSettings()
        {
            // get logged user name
            var identity = WindowsIdentity.GetCurrent();
            if (identity != null)
            {
                // The Windows account name is the fallback author when the directory lookup throws
                // or finds no user.
                AuthorName = identity.Name;
                // Creating a domain context throws when the machine cannot reach a domain; the
                // catch logs the error and leaves the account name in place.
                try
                {
                    // Get the domain of the current user.
                    using (var domain = new PrincipalContext(ContextType.Domain))
                    {
                        var user = UserPrincipal.FindByIdentity(domain, identity.Name);
                        if (user != null)
                            AuthorName = user.DisplayName;
                    }
                }
                catch (Exception ex)
                {
                    // if we are running in standalone mode
                    SystemLog.Instance.Warn("DefaultDocumentSettings.Ctor");
                    SystemLog.Instance.Error(ex);
                }
            }
            // Abstract and title come from resource strings, so they follow the resource set the
            // application loads.
            DocumentAbstract = Resources.DefaultDocumentSettings_DefaultAbstract;
            DocumentTitle = Resources.DefaultDocumentSettings_DefaultDocumentSettings_ValteVik_Document;
        }

        public string AuthorName { get; set; }

        public string DocumentAbstract { get; set; }

        public string DocumentTitle { get; set; }
    }

}
