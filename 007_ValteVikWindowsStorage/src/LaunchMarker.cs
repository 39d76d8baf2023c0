namespace ValteVik.Windows.Storage;

/// <summary>The on-disk record of the running launch; one left behind means that launch ended unexpectedly.</summary>
public sealed record LaunchMarker(Guid LaunchID, DateTimeOffset StartedAt, DateTimeOffset UpdatedAt, string AppVersion,
    string BuildNumber, string OperatingSystem, LaunchPhase Phase, Guid? ActiveSessionID = null);

/// <summary>A previous launch found still marked as running when the next one began.</summary>
public sealed record UnexpectedTerminationReport(DateTimeOffset DetectedAt, LaunchMarker PreviousLaunch);
