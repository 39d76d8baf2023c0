/*
 * Bundles the Confluence account, template and target page for a job. The page URI string is
 * passed to the base options, so the page must already have a Uri.
 */
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Outputs.Job;

namespace SOLVARIO.Outputs.Remote.Confluence
{
    public class ConfluenceJobProperties : RemoteJobOptions
    {
        public ConfluenceJobProperties(ConfluenceAccount account, IConfluenceTemplate template, ConfluencePage page) : base(page.Uri.ToString())
        {
            Account = account;
            Template = template;
            Page = page;
        }

        public ConfluenceAccount Account { get; protected set; }

        public IConfluenceTemplate Template { get; protected set; }

        public ConfluencePage Page { get; protected set; }

    }
}
