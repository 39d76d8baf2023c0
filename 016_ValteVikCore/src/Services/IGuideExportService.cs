/*
 * Exports a guide either as a PDF to an output file path or as Markdown into an output directory.
 * SanitizeFileName is the only synchronous member.
 */
using ValteVik.Core.Models;

namespace ValteVik.Core.Services;

public interface IGuideExportService
{
    Task<GuideExportResult> ExportPdfAsync(
        GuideDocument guide,
        string outputPath,
        CancellationToken cancellationToken = default);

    Task<GuideExportResult> ExportMarkdownAsync(
        GuideDocument guide,
        string outputDirectory,
        CancellationToken cancellationToken = default);

    string SanitizeFileName(string value);
}
