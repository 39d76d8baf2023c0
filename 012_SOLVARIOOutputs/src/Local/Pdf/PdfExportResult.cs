/*
 * Result of a PDF export: the path of its single PDF file.
 */
namespace SOLVARIO.Outputs.Local.Pdf {
    public class PdfExportResult : SingleFileExportResult {
        public PdfExportResult(string outputFilePath)
            : base(outputFilePath) {
        }
    }
}
