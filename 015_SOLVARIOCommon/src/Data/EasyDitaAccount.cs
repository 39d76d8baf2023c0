/*
 * Publish account that keeps a login, password and endpoint as settable strings, stored without
 * any checks; its fields match those of the Confluence and WordPress accounts.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class EasyDitaAccount : ServiceAccount
    {
        #region Constructors (1)

        public EasyDitaAccount(Guid id, string name, string login, string password, string endpoint)
            : base(id, name)
        {
            Login = login;
            Password = password;
            Endpoint = endpoint;
        }

        #endregion Constructors

        #region Properties (4)

        public string Login { get; set; }

        public string Password { get; set; }

        public string Endpoint { get; set; }

        public override ServiceAccountType Type => ServiceAccountType.Publish;

        #endregion Properties
    }
}
