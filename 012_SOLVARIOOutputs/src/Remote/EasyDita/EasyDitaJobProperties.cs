/*
 * Holds the settings for an EasyDitaJob. The base options get the resource's path, so a null
 * resource throws in the constructor. Account and template can only be set at construction or by
 * subclasses.
 */
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Outputs.Job;

namespace SOLVARIO.Outputs.Remote.EasyDita
{
    public class EasyDitaJobProperties : RemoteJobOptions
    {
        public EasyDitaJobProperties(EasyDitaAccount account, IDitaTemplate template, RepositoryResource resource) : base(resource.Path)
        {
            Account = account;
            Template = template;
            Resource = resource;
        }

        public EasyDitaAccount Account { get; protected set; }
        public IDitaTemplate Template { get; protected set; }

        public RepositoryResource Resource { get; set; }
        /// <summary>
        /// Null means EasyDitaJob uses Resource.Parent instead.
        /// </summary>
        public RepositoryContainer AssetsContainer { get; set; }
    }
}
