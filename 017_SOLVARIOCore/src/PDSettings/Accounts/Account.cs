/*
 * Base for stored accounts: each new instance gets a fresh Guid, which the public setter can
 * replace.
 */
using System;

namespace SOLVARIO.Core.PDSettings.Accounts
{
    [Serializable]
    public abstract class Account : IAccount
    {
        protected Account()
        {
            Id = Guid.NewGuid();
        }

        public Guid Id { get; set; }

        public abstract AccountType Type { get; }
        public abstract AccountProvider AccountProvider { get; }
    }
}
