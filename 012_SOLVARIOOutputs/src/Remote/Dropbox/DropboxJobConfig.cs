/*
 * Holds the Dropbox account for a Dropbox job and passes an empty string to the base job
 * properties.
 */
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Job;

namespace SOLVARIO.Outputs.Remote.Dropbox
{
    public class DropboxJobConfig : RemoteOutputJobProperties
    {
        public DropboxJobConfig(DropboxAccount account) : base(string.Empty)
        {
            Account = account;
        }

        public DropboxAccount Account { get; protected set; }
    }
}
