using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Outputs.Job;

namespace SOLVARIO.Outputs.Remote.SharePoint
{
    /// <summary>
    /// The target path (container path and file name with extension) is passed to the base options.
    /// </summary>
    public class SharePointUploadJobConfig : RemoteJobOptions
    {
        public SharePointUploadJobConfig(string path, SharePointAccount account, ITemplate template, SharePointContainer destination, string fileName)
            : base(path)
        {
            Account = account;
            Template = template;
            Destination = destination;
            FileName = fileName;
        }

        public SharePointAccount Account { get; protected set; }
        public ITemplate Template { get; protected set; }
        public SharePointContainer Destination { get; protected set; }
        public string FileName { get; protected set; }
    }
}
