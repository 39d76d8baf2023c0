/*
 * Serializable ImageShack account reported as a primary output account, with a registration code
 * as its only own setting.
 */
using System;
using SOLVARIO.Core.PDSettings.Accounts;

namespace SOLVARIO.Outputs.Remote.ImageShack
{
    [Serializable]
    public class ShackAccount : Account
    {
        public override AccountType Type
        {
            get { return AccountType.PrimaryOutput; }
        }
       
        public string RegistrationCode { get; set; }

        public override AccountProvider AccountProvider
        {
            get { return AccountProvider.ImageShack; }
        }
    }
}
