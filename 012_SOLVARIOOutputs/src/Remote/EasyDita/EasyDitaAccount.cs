/*
 * Serializable easyDITA account settings with login, password and host, reported as a DITA output
 * account from the EasyDita provider.
 */
using System;
using SOLVARIO.Core.PDSettings.Accounts;

namespace SOLVARIO.Outputs.Remote.EasyDita
{
    [Serializable]
    public class EasyDitaAccount : Account
    {
        public override AccountType Type
        {
            get { return AccountType.DitaOutput; }
        }

        public override AccountProvider AccountProvider
        {
            get { return AccountProvider.EasyDita; }
        }

        public string Login { get; set; }
        public string Password { get; set; }
        public string HostName { get; set; }
    }
}
