/*
 * Writes a list of captured steps to a PDF at the given output path.
 */
using ValteVik.Core.Models;

namespace ValteVik.Core.Services;

public interface IPdfExportService
{
    Task ExportAsync(
        IReadOnlyList<CapturedStep> steps,
        string outputPath,
        CancellationToken cancellationToken = default);
}
