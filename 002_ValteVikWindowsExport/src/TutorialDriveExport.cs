namespace ValteVik.Windows.Export;

/// <summary>The tutorial in its chosen file format as one upload artifact, under the project's own checks.</summary>
public static class TutorialDriveExport
{
    public static Task<DriveExportArtifact> PrepareAsync(ExportProject project, ProjectExportFormat format,
        CancellationToken lifetime = default, CancellationToken preparationToken = default, Action? onRendered = null)
    {
        ArgumentNullException.ThrowIfNull(project);
        Func<string, CancellationToken, Task> render = format switch
        {
            ProjectExportFormat.Pdf => (path, token) => PdfProjectExporter.WriteAsync(project, path, token),
            ProjectExportFormat.Html => (path, token) => HtmlProjectExporter.WriteAsync(project, path, token),
            ProjectExportFormat.Markdown => (path, token) => MarkdownProjectExporter.WriteAsync(project, path, token),
            _ => throw new ArgumentOutOfRangeException(nameof(format))
        };
        var contentType = format switch
        {
            ProjectExportFormat.Pdf => "application/pdf",
            ProjectExportFormat.Html => "text/html",
            _ => "text/markdown"
        };
        return DriveExportArtifact.PrepareRenderedAsync(project.Manifest.Name, format.Extension(), contentType,
            "ValteVik-Drive-", render, () => { project.RequireCurrentEntitlement(); project.RequireOutputCurrent(); },
            lifetime, preparationToken, onRendered, project.RequireOutputCurrent, project.RequireTransferSourcesCurrent);
    }
}
