/*
 * Carries the Dropbox account whose token and root upload path DropboxAPIV1 uses for every call.
 */
using SOLVARIO.Common.Data;

namespace SOLVARIO.Outputs.Remote.Dropbox.DropboxAPI
{
    public class DropboxAPIV1Config
    {
        public DropboxAPIV1Config(DropboxAccount account)
        {
            Account = account;
        }

        public DropboxAccount Account { get; protected set; }
    }
}
