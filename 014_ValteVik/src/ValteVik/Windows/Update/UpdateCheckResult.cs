namespace ValteVik.Windows.Update;

/// <summary>What one read of the update feed found.</summary>
public sealed record UpdateCheckResult(
    string Publisher,
    Version LatestVersion,
    Uri? PackageUri,
    bool SupportsManualHandoff,
    DateTimeOffset CheckedAt);

/// <summary>The App Installer manifest no longer describes the package that was offered.</summary>
public sealed class UpdateDescriptorChangedException(string message) : Exception(message);
