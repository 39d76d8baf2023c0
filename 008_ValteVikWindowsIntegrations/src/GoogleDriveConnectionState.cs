namespace ValteVik.Windows.Integrations;

/// <summary>The Google Drive controls shown in settings.</summary>
/// <param name="Available">Whether Google Drive can be used.</param>
/// <param name="AccountEmail">The connected Google account, or null when not connected.</param>
public sealed record GoogleDriveConnectionState(
    bool Available,
    string? AccountEmail)
{
    /// <summary>
    /// Any non-null email counts as connected, even an empty one.
    /// </summary>
    public bool Connected => AccountEmail is not null;

    /// <summary>The notice key that blocks a tutorial upload, or null when Drive can take it.</summary>
    public string? ExportTutorialMessageKey() => Available ? null : "DriveNoticeUnavailable";
}
