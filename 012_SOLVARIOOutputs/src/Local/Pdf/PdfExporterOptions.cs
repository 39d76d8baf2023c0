/*
 * Options for a PDF export: the template folder, the output file, and the IncludeSlidesInToC flag.
 */
using System.ComponentModel;

namespace SOLVARIO.Outputs.Local.Pdf
{
    public class PdfExporterOptions : ExporterOptions
    {
        public PdfExporterOptions(string templatePath, string outputFilePath)
        {
            TemplatePath = templatePath;
            OutputFilePath = outputFilePath;
            IncludeSlidesInToC = true;
        }

        public string TemplatePath { get; protected set; }
        public string OutputFilePath { get; protected set; }

        /// <summary>
        /// The attribute is only metadata; the constructor is what actually sets the value to true.
        /// </summary>
        [DefaultValue(true)]
        public bool IncludeSlidesInToC { get; set; }
    }
}
