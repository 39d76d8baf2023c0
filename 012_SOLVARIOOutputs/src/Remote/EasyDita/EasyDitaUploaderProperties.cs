/*
 * Bundles what EasyDitaUploader needs: the account whose endpoint host forms the view URI, and the
 * provider for all repository calls. It also holds the target resource and assets container, each
 * created when it has no Id, and a template that is cast by document type.
 */
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;

namespace SOLVARIO.Outputs.Remote.EasyDita
{
    public class EasyDitaUploaderProperties
    {
        public EasyDitaUploaderProperties(EasyDitaAccount account,
                                          IEasyDitaAPI provider,
                                          RepositoryResource resource,
                                          RepositoryContainer assetsContainer,
                                          IDitaTemplate template)
        {
            Account = account;
            Provider = provider;
            Resource = resource;
            AssetsContainer = assetsContainer;
            Template = template;
        }

        public EasyDitaAccount Account { get; protected set; }
        public IEasyDitaAPI Provider { get; protected set; }
        public RepositoryResource Resource { get; protected set; }
        public RepositoryContainer AssetsContainer { get; protected set; }
        public IDitaTemplate Template { get; protected set; }
    }
}
