using SOLVARIO.Core.Models;
using SOLVARIO.Outputs.Job;

namespace SOLVARIO.Outputs.Remote.Confluence
{
    /// <summary>
    /// Holds the inputs for a page export job. Everything except setters in derived types is fixed
    /// at construction.
    /// </summary>
    public class ConfluenceJobOptions : RemoteJobOptions
    {
        public ConfluenceJobOptions(Document document, ConfluenceAccount account,TemplateInfo template,string primaryFileName, ConfluencePage page)
        {
            Document = document;
            Account = account;
            Template = template;
            PrimaryFileName = primaryFileName;
            Page = page;
        }

        public Document Document { get; protected set; }
        public ConfluenceAccount Account { get; protected set; }
        public TemplateInfo Template { get; protected set; }
        public string PrimaryFileName { get; protected set; }
        public ConfluencePage Page { get; protected set; }
    }
}
