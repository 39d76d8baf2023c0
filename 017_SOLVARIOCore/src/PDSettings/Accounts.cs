/*
 * Settings section holding connected accounts; the constructor starts the list empty, so a fresh
 * instance has a non-null list.
 */
using System;
using System.Collections.Generic;
using SOLVARIO.Core.PDSettings.Accounts;

namespace SOLVARIO.Core.PDSettings
{
    public static partial class AppSettings
    {
        [Serializable]
        public class Accounts : ISettings
        {
            public Accounts()
            {
                ConnectedAccounts = new List<IAccount>();
            }

            public IList<IAccount> ConnectedAccounts { get; set; }
        }
    }
}
