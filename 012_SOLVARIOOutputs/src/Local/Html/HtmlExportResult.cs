/*
 * Result of an HTML export: output folder, primary file and the extra files beside it.
 */
namespace SOLVARIO.Outputs.Local.Html {
    public class HtmlExportResult : MultipleFileExportResult {
        public HtmlExportResult(string outputPath, string primaryFilePath, string[] additionalFiles)
            : base(outputPath, primaryFilePath, additionalFiles) {
        }
    }
}
