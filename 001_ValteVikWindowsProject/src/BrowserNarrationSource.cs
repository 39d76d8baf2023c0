using System.IO;
using System.Text.Json;
using ValteVik.Windows.Storage;

namespace ValteVik.Windows.Project;

/// <summary>
/// Freezes the generated narration at its read receipt. A later trim/encode reads only
/// this descriptor and verified stream, not the mutable path.
/// </summary>
public sealed record BrowserNarrationSource(
    RecordingMediaFile File,
    ProjectFileFingerprint Fingerprint)
{
    /// <summary>
    /// Only a browser tutorial with a recorded narration name has a path; any other project yields
    /// null.
    /// </summary>
    internal static string? PathFor(OpenedProject project, RecordingTrimState edits) =>
        edits.HasBrowserTutorial && edits.BrowserNarrationName is { } name
            ? Path.Combine(project.ProjectDirectory, name)
            : null;

    public static bool IsUnavailable(OpenedProject project, RecordingTrimState edits)
    {
        var path = PathFor(project, edits);
        // A project without narration is never reported unavailable, because only an existing path
        // can be.
        return path is not null && ProjectImporter.IsUnavailableLocalMedia(path);
    }

    public static async Task<BrowserNarrationSource> CaptureAsync(
        OpenedProject project,
        RecordingTrimState edits,
        CancellationToken token = default)
    {
        // Having no narration is a data error, which is separate from a narration whose file is
        // unavailable.
        var path = PathFor(project, edits)
            ?? throw new InvalidDataException("The project has no generated narration.");
        if (ProjectImporter.IsUnavailableLocalMedia(path))
        {
            throw new BrowserNarrationUnavailableException();
        }
        var file = RecordingMediaFile.Capture(path);
        // The fingerprint is tied to the version recorded at capture, so later reads compare
        // against these exact bytes.
        var fingerprint = await ProjectFileFingerprint.CaptureAsync(
            file.Path, file.Version, token).ConfigureAwait(false);
        // The saved read receipt is checked here, before any transcode or output exists.
        if (project.BrowserNarrationReceipt is { } receipt &&
            (receipt.Path != Path.GetFileName(path) ||
             receipt.ContentDigest != fingerprint.Sha256))
        {
            // Reached only on a name or hash mismatch; a project with no saved receipt accepts the
            // current bytes.
            throw new BrowserNarrationSourceChangedException();
        }
        return new BrowserNarrationSource(file, fingerprint);
    }

    /// <summary>Opens the captured file verified against its fingerprint; a content
    /// mismatch is reported as a changed narration source.</summary>
    public async Task<FileStream> OpenVerifiedAsync(CancellationToken token = default)
    {
        try
        {
            return await Fingerprint.OpenVerifiedAsync(File.Path, token).ConfigureAwait(false);
        }
        catch (ProjectFileContentChangedException)
        {
            throw new BrowserNarrationSourceChangedException();
        }
    }
}

public sealed class BrowserNarrationUnavailableException : IOException
{
    public BrowserNarrationUnavailableException()
        : base("The generated browser narration is unavailable.") { }
}
