using ValteVik.Windows.Project;

namespace ValteVik.Windows;

/// Exact tutorial fork and immutable package to use if a same-URL publish later proves to be a deterministic conflict.
internal sealed record PendingTutorialRevision(SavedCaptureProject Capture, string? RecoveryFolder = null)
{
    /// <summary>
    /// A null item never matches. Otherwise the id, creation time and manifest path must all agree,
    /// and the path comparison ignores case.
    /// </summary>
    public bool Matches(ProjectLibraryItem item)
        => item is not null && Capture.Id == item.Id && Capture.CreatedAt == item.CreatedAt
        && string.Equals(Capture.ManifestPath, item.ManifestPath, StringComparison.OrdinalIgnoreCase);
}
