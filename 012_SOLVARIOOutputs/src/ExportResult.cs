/*
 * Describes what an export produced and turns it into a LocalOutputPackage. A single-file result
 * and a multi-file result each build the matching package type from their stored paths.
 */
using SOLVARIO.Common.Job;
namespace SOLVARIO.Outputs
{
    public abstract class ExportResult
    {
        public abstract LocalOutputPackage ToFilesPackage();
    }
    public class SingleFileExportResult : ExportResult
    {
        public SingleFileExportResult(string outputFilePath)
        {
            OutputFilePath = outputFilePath;
        }
        public string OutputFilePath { get; protected set; }
        public override LocalOutputPackage ToFilesPackage()
        {
            // The package gets the same path the exporter reported.
            return new SingleFileLocalPackage(OutputFilePath);
        }
    }
    public class MultipleFileExportResult : ExportResult
    {
        public MultipleFileExportResult(string outputPath, string primaryFilePath, string[] additionalFiles)
        {
            OutputPath = outputPath;
            PrimaryFilePath = primaryFilePath;
            // The array reference is kept as given, not copied.
            AdditionalFiles = additionalFiles;
        }
        public string OutputPath { get; protected set; }
        public string PrimaryFilePath { get; protected set; }
        public string[] AdditionalFiles { get; protected set; }
        public override LocalOutputPackage ToFilesPackage()
        {
            return new MultipleFilesLocalPackage(OutputPath, PrimaryFilePath, AdditionalFiles);
        }
    }
}
