using SOLVARIO.Core.Models;
using SOLVARIO.Outputs.Job;

namespace SOLVARIO.Outputs.Remote.EasyDita
{
    /// <summary>
    /// Options for a repository upload. AssetsContainer stays settable so it can be filled in after
    /// construction, for example once an assets folder is created.
    /// </summary>
    public class EasyDitaJobOptions : RemoteJobOptions
    {
        public EasyDitaJobOptions(Document document, EasyDitaAccount account, TemplateInfo template, RepositoryContainer primaryContainer,
            string primaryFileName)
        {
            Document = document;
            Account = account;
            Template = template;
            PrimaryContainer = primaryContainer;
            PrimaryFileName = primaryFileName;
        }

        public Document Document { get; protected set; }
        public EasyDitaAccount Account { get; protected set; }
        public TemplateInfo Template { get; protected set; }
        public RepositoryContainer PrimaryContainer { get; protected set; }
        public string PrimaryFileName { get; protected set; }
        public RepositoryContainer AssetsContainer { get; set; }
    }
}
