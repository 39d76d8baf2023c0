/*
 * Describes an email sharing account as a Remote account of the Email provider.
 */
namespace SOLVARIO.Outputs.Remote.Mail
{
    using System;
    using SOLVARIO.Core.PDSettings.Accounts;

    [Serializable]
    public class EmailAccount : Account
    {
        public override AccountType Type {
            get { return AccountType.Remote; }
        }

        public override AccountProvider AccountProvider {
            get { return AccountProvider.Email; }
        }

        /// <summary>
        /// True when MAPI or Outlook is detected, and checked again on every read.
        /// </summary>
        public static bool Enabled { 
            get {
                return OutlookExporter.HasMAPI() || OutlookExporter.HasOutlook();
            } 
        }
    }
}
