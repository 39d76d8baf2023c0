namespace ValteVik.Windows.Project;

/// <summary>Size limits for images taken into projects and packages.</summary>
internal static class ProjectPackageLimits
{
    internal const int StrictCapturedImageMaximumBytes = 64 * 1024 * 1024;
    internal const long StrictCapturedDecodedImageMaximumBytes = 256L * 1024 * 1024;
    internal const int ScreenshotMaximumLogicalHeight = 32_768;
    internal const long RecordingFrameMaximumDecodedBytes = 256L * 1024 * 1024;
}

/// <summary>A project package that could not be read; the cause is the inner exception.</summary>
public sealed class ProjectPackageUnreadableException(Exception inner)
    : IOException("The project package could not be read.", inner);

/// <summary>The folder of a project that holds a media file.</summary>
public enum ProjectMediaFolder { Project, Images, Evidence }

internal static class PrivateFileSecurity
{
    /// <summary>Best-effort removal of a folder this process created; links inside are removed, not followed.</summary>
    internal static void DeleteOwnedDirectoryTree(string? path)
    {
        if (path is null) return;
        try
        {
            var directory = new DirectoryInfo(path);
            if (directory.LinkTarget is not null) { directory.Delete(); return; }
            if (directory.Exists) directory.Delete(recursive: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }
}

public sealed partial record RecordingMediaAsset
{
    /// <summary>Video assets are the movie containers; every other extension is an image.</summary>
    public bool IsVideo => FileExtension is "mp4" or "mov" or "m4v";
}
