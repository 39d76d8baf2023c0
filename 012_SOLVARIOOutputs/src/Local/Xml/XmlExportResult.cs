/*
 * Extends the multi-file export result with the output model the XML exporter wrote, alongside the
 * output folder, primary file and additional files kept by the base result.
 */
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Outputs.Data;

namespace SOLVARIO.Outputs.Local.Xml
{
    /// <summary>
    /// Represents result of <see cref="XmlExporter"/> exporter
    /// </summary>
    public class XmlExportResult : MultipleFileExportResult
    {
        public OutputDocumentBase OutputDocument { get; protected set; }

        public XmlExportResult(OutputDocumentBase outputDocument, string outputPath, string primaryFilePath, string[] additionalFiles)
            : base(outputPath, primaryFilePath, additionalFiles)
        {
            OutputDocument = outputDocument;
        }
    }
}
