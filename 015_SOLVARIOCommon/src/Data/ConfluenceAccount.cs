/*
 * Service account that keeps a login, password and endpoint, all settable after construction. Its
 * Type is a constant Publish, the same category the WordPress and EasyDita accounts report.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class ConfluenceAccount : ServiceAccount
    {
        #region Constructors (1)

        public ConfluenceAccount(Guid id, string name, string login, string password, string endpoint)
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

        /// <summary>
        /// Fixed per class, so an account cannot move to another category at run time.
        /// </summary>
        public override ServiceAccountType Type => ServiceAccountType.Publish;

        #endregion Properties
    }
}
