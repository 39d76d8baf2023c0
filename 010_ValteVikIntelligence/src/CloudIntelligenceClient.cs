using ValteVik.Contracts;

namespace ValteVik.Intelligence;

/// <summary>Operation that can produce cloud evidence.</summary>
public enum CloudOperation { Connection, Planning }
/// <summary>Planning result exposed to callers.</summary>
public enum CloudPlanningStatus { CloudApplied, LocalFallback }

/// <summary>Outcome of one explicit cloud request.</summary>
public enum CloudRequestOutcome { Succeeded, Rejected, EmptyResponse, InvalidResponse, TimedOut, Unavailable, InvalidConfiguration, SourceChanged }

/// <summary>Loads the visual sample for one step.</summary>
public delegate Task<CloudVisualSample> CloudVisualSampleLoader(SessionManifest source, CaptureStep step, CancellationToken cancellationToken);

/// <summary>The current stable state of an explicit live cloud-planning request.</summary>
public enum LiveCloudPlanningState { Local, Waiting, Planning, Completed, Fallback, Incomplete, Unavailable, Refreshing = Planning, Preparing = Waiting }
