/*
 * Job options for an XML export of one document with a chosen template and a primary file name,
 * stored exactly as given.
 */
using SOLVARIO.Core.Models;
using SOLVARIO.Outputs.Job;

namespace SOLVARIO.Outputs.Local.Xml
{
    public class XmlLocalJobOptions : LocalJobOptions
    {
        public XmlLocalJobOptions(Document document, TemplateInfo template, string primaryFileName)
        {
            Document = document;
            Template = template;
            PrimaryFileName = primaryFileName;
        }

        public Document Document { get; private set; }
        public TemplateInfo Template { get; private set; }
        public string PrimaryFileName { get; private set; }
    }
}
