namespace ValteVik.Windows.Storage;

/// <summary>Where the app keeps its own data (settings, diagnostics, default project folders).</summary>
public static class AppStoragePaths
{
    public const string LegacyCollectionSuffix = ".legacy";

    public static string Root { get; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "ValteVik");

    /// <summary>
    /// The collection an earlier version left beside <paramref name="folder"/> (same path plus ".legacy"),
    /// or null when there is none.
    /// </summary>
    public static string? RetainedLegacyCollection(string folder)
    {
        var path = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder)) + LegacyCollectionSuffix;
        return Directory.Exists(path) ? path : null;
    }
}
