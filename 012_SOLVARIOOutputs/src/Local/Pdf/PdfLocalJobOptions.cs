/*
 * Job options for a PDF export of one document with a chosen template and a primary file name.
 */
using SOLVARIO.Core.Models;
using SOLVARIO.Outputs.Job;

namespace SOLVARIO.Outputs.Local.Pdf
{
    public class PdfLocalJobOptions : LocalJobOptions
    {
        public PdfLocalJobOptions(Document document, TemplateInfo template, string primaryFileName)
        {
            Document = document;
            Template = template;
            PrimaryFileName = primaryFileName;
        }

        public Document Document { get; private set; }
        public TemplateInfo Template { get; private set; }
        public string PrimaryFileName { get; private set; }

        /// <summary>
        /// Nothing in this class assigns this flag, so it is false unless the caller sets it.
        /// </summary>
        public bool IncludeSlidesInToC { get; set; }
    }
}
