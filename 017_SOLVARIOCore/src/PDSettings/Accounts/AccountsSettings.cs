/*
 * Settings section whose account list is initialised empty at construction.
 */
using System.Collections.Generic;
using System;

namespace SOLVARIO.Core.PDSettings.Accounts
{
    [Serializable]
    public class AccountsSettings : ISettings
    {
        public List<IAccount> Acounts = new List<IAccount>();
    }
}
