/*
 * Result of an image export: output folder, first image and the other images.
 */
namespace SOLVARIO.Outputs.Local.Image {
    public class ImageExportResult : MultipleFileExportResult {
        public ImageExportResult(string outputPath, string primaryFilePath, string[] additionalFiles)
            : base(outputPath, primaryFilePath, additionalFiles) {
        }
    }
}
