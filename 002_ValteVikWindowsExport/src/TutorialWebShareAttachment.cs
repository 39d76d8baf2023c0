/*
 * Wraps a rendered HTML export of a project as a file attachment for sharing. PrepareAsync writes
 * the HTML through HtmlProjectExporter into a DriveExportArtifact and passes along the project's
 * entitlement and freshness checks. The instance owns that artifact and forwards access checks,
 * writing and disposal to it.
 */
using System.IO;
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Export;

public sealed class TutorialWebShareAttachment : IFileShareAttachment, IDisposable
{
    private readonly DriveExportArtifact _html;

    private TutorialWebShareAttachment(DriveExportArtifact html)
    {
        _html = html;
    }

    public string FileName => _html.FileName;

    public static async Task<TutorialWebShareAttachment> PrepareAsync(
        ExportProject project,
        CancellationToken lifetime = default,
        CancellationToken preparationToken = default)
    {
        ArgumentNullException.ThrowIfNull(project);
        return new TutorialWebShareAttachment(await DriveExportArtifact.PrepareRenderedAsync(
            project.Manifest.Name,
            ".html",
            "text/html",
            "ValteVik-Share-",
            (path, token) => HtmlProjectExporter.WriteAsync(project, path, token),
            project.RequireCurrentEntitlement,
            lifetime,
            preparationToken,
            null,
            project.RequireOutputCurrent,
            project.RequireTransferSourcesCurrent).ConfigureAwait(false));
    }

    public void RequireCurrentAccess()
    {
        _html.RequireTransferAccess();
    }

    public Task WriteToAsync(Stream destination)
    {
        // Writing cannot be cancelled, since the default token is passed.
        return _html.WriteAsync(destination, default);
    }

    public void Dispose()
    {
        _html.Dispose();
    }
}
