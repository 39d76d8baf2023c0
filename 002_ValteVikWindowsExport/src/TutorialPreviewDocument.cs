/*
 * Captures a tutorial export project as a fixed preview and renders it to PDF pages in memory,
 * together with each page's text. CaptureAsync snapshots a copy of the project once, and
 * RenderAsync then renders from that stored copy as often as needed. Each render checks that the
 * tutorial is still current both before and after rendering. TutorialPreviewLayout sizes the
 * preview area and picks a zoom that fits the paper.
 */
using System.IO;
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Export;

/// <summary>
/// Raised when a tutorial source changed after export was prepared.
/// </summary>
public sealed class TutorialExportSourceChangedException : IOException
{
    public TutorialExportSourceChangedException()
        : base("The tutorial changed after export was prepared.")
    {
    }
}

public sealed class TutorialPreviewDocument
{
    private readonly ExportProject _preview;

    private TutorialPreviewDocument(ExportProject preview)
    {
        _preview = preview;
    }

    public static async Task<TutorialPreviewDocument> CaptureAsync(
        string manifestPath,
        ExportProject project,
        CancellationToken token = default)
    {
        // The preview copy is forced to the Pro entitlement and has its current entitlement, step
        // ids and local destination cleared, so those values from the caller's project never reach
        // the snapshot.
        ExportProject documentProject = project with
        {
            Entitlement = ExportEntitlement.Pro,
            CurrentEntitlement = null,
            StepIds = null,
            LocalDestination = null,
        };
        TutorialExportSnapshot snapshot =
            await TutorialExportSnapshot.CaptureAsync(manifestPath, documentProject, token)
                .ConfigureAwait(false);
        return new TutorialPreviewDocument(snapshot.ForDelivery());
    }

    public async Task<IReadOnlyList<string>> RenderAsync(
        MemoryStream destination,
        bool watermark,
        CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        // Only the watermark flag changes per render; when the stored options are null, default
        // options are used as the base.
        ExportProject preview = _preview with { Options = (_preview.Options ?? new ProjectExportOptions()) with
        {
            IncludesWatermark = watermark,
        } };
        RequireCurrent();
        var pages = new List<string>();
        int pageCount =
            await PdfProjectExporter.RenderAsync(new ExportDocument(preview, ProjectExportFormat.Pdf), destination, token,
                pages.Add).ConfigureAwait(false);
        // Checking again after the asynchronous render means a change made during rendering also
        // throws, instead of returning pages built from stale sources.
        RequireCurrent();
        // Each page's text arrives through pages.Add; a text count that differs from the page
        // count the renderer returns is treated as corrupt output.
        if (pages.Count != pageCount)
        {
            throw new InvalidDataException("The preview text did not match the rendered pages.");
        }
        return pages.AsReadOnly();
    }

    /// <summary>
    /// With verifyContents false, only the transfer sources are checked instead of the output.
    /// </summary>
    public void RequireCurrent(bool verifyContents = true)
    {
        if (verifyContents)
        {
            _preview.RequireOutputCurrent();
        }
        else
        {
            _preview.RequireTransferSourcesCurrent();
        }
    }
}

public readonly record struct TutorialPreviewLayout(double Width, double Height)
{
    public bool Compact => Width < 650;

    /// <summary>
    /// Fixed margins are subtracted and the result is clamped: a 700 by 800 root gives 640 by 590,
    /// which is Compact because 640 is under 650.
    /// </summary>
    public static TutorialPreviewLayout Measure(double rootWidth, double rootHeight)
    {
        return new(
            Math.Clamp(rootWidth - 60, 1, 812),
            Math.Clamp(rootHeight - 155, 1, 590));
    }

    public static float FitZoom(double availableWidth, double paperWidth)
    {
        // Leaves 36 units of margin and never enlarges: 400 available over a 612-wide paper gives
        // 364/612, about 0.59, and the result always stays between 0.1 and 1.
        return (float)Math.Clamp((availableWidth - 36) / paperWidth, 0.1, 1d);
    }
}
