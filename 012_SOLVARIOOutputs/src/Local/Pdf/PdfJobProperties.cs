/*
 * Job options for a PDF export: a template fixed at construction and a file name passed to the
 * base options.
 */
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Common.Job;
using SOLVARIO.Outputs.Job;

namespace SOLVARIO.Outputs.Local.Pdf {
    public class PdfJobProperties : LocalJobOptions {
        public PdfJobProperties(IPdfTemplate template, string primaryFileName)
            : base(primaryFileName) {
            Template = template;
        }
        public IPdfTemplate Template {
            get;
            private set;
        }
        /// <summary>
        /// Unlike the exporter setting, this flag starts false, and PdfLocalJob passes it on.
        /// </summary>
        public bool IncludeSlidesInToC {
            get;
            set;
        }
    }
}
