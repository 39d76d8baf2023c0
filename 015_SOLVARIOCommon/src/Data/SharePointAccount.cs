/*
 * Package-sharing account with a login, password and endpoint. These are the same three fields the
 * publish accounts keep, but its Type places it in the PackageSharing category.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class SharePointAccount : ServiceAccount
    {
        #region Constructors (1)

        public SharePointAccount(Guid id, string name, string login, string password, string endpoint)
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

        public override ServiceAccountType Type => ServiceAccountType.PackageSharing;

        #endregion Properties
    }
}
