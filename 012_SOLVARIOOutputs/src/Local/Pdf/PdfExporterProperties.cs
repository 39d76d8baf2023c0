/*
 * Settings for the PDF exporter: the template, the output PDF path and IncludeSlidesInToC, which
 * the constructor sets to true to match its DefaultValue attribute.
 */
using System.ComponentModel;
using SOLVARIO.Common.Data.Template;

namespace SOLVARIO.Outputs.Local.Pdf {
    public class PdfExporterProperties : ExporterProperties {
        public PdfExporterProperties(IPdfTemplate template, string outputFileName) {
            Template = template;
            OutputFileName = outputFileName;
            IncludeSlidesInToC = true;
        }
        public IPdfTemplate Template { get; protected set; }
        public string OutputFileName { get; protected set; }
        [DefaultValue(true)]
        public bool IncludeSlidesInToC { get; set; }
    }
}
