/*
 * Package-sharing account that keeps an OAuth token and a root upload path. Both can be replaced
 * after construction, while the token object itself exposes its secret and value read-only.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class DropboxAccount : ServiceAccount
    {
        #region Constructors (1)

        public DropboxAccount(Guid id, string name, OAuthToken token, string rootUploadPath)
            : base(id, name)
        {
            Token = token;
            RootUploadPath = rootUploadPath;
        }

        #endregion Constructors

        #region Properties (3)

        public OAuthToken Token { get; set; }

        public string RootUploadPath { get; set; }

        public override ServiceAccountType Type => ServiceAccountType.PackageSharing;

        #endregion Properties
    }
}
