/*
 * Hands out a new SharePoint2013Api built from the given account each time GetProvider is called.
 */
using SOLVARIO.Common.Data;

namespace SOLVARIO.Outputs.Remote.SharePoint
{
    public class DefaultSharePointProviderFactory : ISharePointProviderFactory
    {
        #region Implementation of ISharePointProviderFactory

        public ISharePointProvider GetProvider(SharePointAccount account)
        {
            return new SharePoint2013Api(account);
        }

        #endregion
    }
}
