namespace ValteVik.Windows.Storage;

/// <summary>The folder the user is not allowed to capture into, or that vanished, as an IOException.</summary>
public sealed class CaptureFolderUnavailableException : IOException
{
    public CaptureFolderUnavailableException(string folder, Exception? inner = null)
        : base($"The capture project folder is unavailable: {folder}", inner) => Folder = folder;

    public string Folder { get; }
}

/// <summary>Where new capture projects go: the standard folder (CustomFolder null) or a folder the user chose.</summary>
public sealed record CaptureProjectLocation(string? CustomFolder = null)
{
    /// <summary>Folder paths compare case-insensitively, as on Windows.</summary>
    public static IEqualityComparer<string> FolderComparer { get; } = StringComparer.OrdinalIgnoreCase;

    public string EffectiveFolder(string defaultRoot) => CustomFolder ?? defaultRoot;

    /// <summary>The folder to capture into, created when it is the standard one, checked when it is custom.</summary>
    public string PrepareCaptureFolder(string defaultRoot)
    {
        if (CustomFolder is null) return Directory.CreateDirectory(defaultRoot).FullName;
        CheckRegularFolder(CustomFolder);
        return CustomFolder;
    }

    /// <summary>Throws CaptureFolderUnavailableException unless the folder exists and is a plain directory (no link or reparse point).</summary>
    public static void CheckRegularFolder(string folder)
    {
        try
        {
            var info = new DirectoryInfo(folder);
            if (info.Exists && info.LinkTarget is null && !info.Attributes.HasFlag(FileAttributes.ReparsePoint)) return;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            throw new CaptureFolderUnavailableException(folder, error);
        }
        throw new CaptureFolderUnavailableException(folder);
    }

    /// <summary>
    /// The location for a folder the user picked: the standard location when it is the standard folder,
    /// else a custom one. Throws ArgumentException for a folder inside (or holding) the standard folder or
    /// one of <paramref name="others"/>, and CaptureFolderUnavailableException when it is not a regular folder.
    /// </summary>
    public static CaptureProjectLocation Validate(string path, string standard, IReadOnlyList<string> others)
    {
        var folder = Normalize(path);
        var standardFolder = Normalize(standard);
        if (FolderComparer.Equals(folder, standardFolder)) return new();
        foreach (var reserved in others.Select(Normalize).Prepend(standardFolder))
            if (FolderComparer.Equals(folder, reserved) || IsInside(folder, reserved) || IsInside(reserved, folder))
                throw new ArgumentException($"The folder overlaps the app folder {reserved}.", nameof(path));
        CheckRegularFolder(folder);
        return new(folder);
    }

    private static string Normalize(string path) => Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));

    private static bool IsInside(string folder, string parent) =>
        folder.Length > parent.Length && folder.StartsWith(parent, StringComparison.OrdinalIgnoreCase)
        && (folder[parent.Length] == Path.DirectorySeparatorChar || folder[parent.Length] == Path.AltDirectorySeparatorChar
            || Path.EndsInDirectorySeparator(parent));
}
