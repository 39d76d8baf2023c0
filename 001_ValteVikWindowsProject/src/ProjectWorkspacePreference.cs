/*
 * Chooses the editor workspace, document or video, that a project opens in, and keeps a
 * per-project choice as a small text file. Resolve returns document when there is no recording.
 * Otherwise it takes the requested choice, then the remembered one, then one based on the capture
 * mode. AfterCapture and PrepareSavedCapture apply these rules to new captures. Load and Save use
 * one file per project id under an editor-workspaces folder.
 */
using ValteVik.Contracts;
using ValteVik.Windows.Storage;

namespace ValteVik.Windows.Project;

public sealed class ProjectWorkspacePreference
{
    private readonly string _directory;

    public ProjectWorkspacePreference(string? root = null) =>
        _directory = Path.Combine(root ?? AppStoragePaths.Root, "editor-workspaces");

    public static ProjectEditorWorkspace Resolve(
        CaptureMode mode,
        bool hasRecording,
        ProjectEditorWorkspace? requested = null,
        ProjectEditorWorkspace? remembered = null) =>
        !hasRecording ? ProjectEditorWorkspace.Document
        : requested ?? remembered ??
        (mode == CaptureMode.ScreenRecording ? ProjectEditorWorkspace.Video
        : ProjectEditorWorkspace.Document);

    public static ProjectEditorWorkspace? AfterCapture(
        SessionManifest capture,
        bool hasPlayableVideo) =>
        hasPlayableVideo || capture.Steps.Count > 0
            ? Resolve(capture.Mode, hasPlayableVideo)
            : null;

    public static (OpenedProject Project, ProjectEditorWorkspace Workspace)? PrepareSavedCapture(
        OpenedProject project,
        ProjectEditorWorkspace requested)
    {
        // When the browser tutorial changed on handoff, only the document workspace is returned,
        // and a project with no steps yields null.
        if (project.BrowserTutorialChangedOnHandoff)
            return project.Manifest.Steps.Count != 0
                ? (project, ProjectEditorWorkspace.Document) : null;
        if (project.RecordingPath is not null &&
            project.VerifiedRecordingDuration is > 0)
            return (project, requested);
        if (project.Manifest.Steps.Count == 0) return null;
        // Without a verified positive duration, the returned copy has its recording path and
        // duration cleared and opens in the document workspace.
        return (project with { RecordingPath = null }
            with
            {
                VerifiedRecordingDuration = null
            }, ProjectEditorWorkspace.Document);
    }

    public ProjectEditorWorkspace? Load(Guid projectId)
    {
        try
        {
            // Unknown file text yields null, and so does an I/O or access failure.
            return File.ReadAllText(PathFor(projectId)) switch
            {
                "document" => ProjectEditorWorkspace.Document,
                "video" => ProjectEditorWorkspace.Video,
                _ => null
            };
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    public void Save(Guid projectId, ProjectEditorWorkspace workspace)
    {
        if (Load(projectId) == workspace) return;
        Directory.CreateDirectory(_directory);
        // The text is written to a unique hidden temp name and then moved over the target, so the
        // file is replaced in one step. The finally removes the temp file if the move did not
        // happen.
        var path = Path.Combine(_directory, $".{projectId:D}.{Guid.NewGuid():N}.saving");
        try
        {
            File.WriteAllText(path, workspace == ProjectEditorWorkspace.Video ? "video" : "document");
            File.Move(path, PathFor(projectId), true);
        }
        finally
        {
            if (File.Exists(path)) File.Delete(path);
        }
    }

    private string PathFor(Guid projectId) =>
        Path.Combine(_directory, projectId.ToString("D"));
}
