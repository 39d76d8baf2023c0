/*
 * Records that carry data around a recording: the outcome of stopping it, the running list of
 * captured steps, settings for cloud planning, and a window that can be chosen for capture. Most
 * members are plain data, but some properties are computed from other fields each time they are
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Services;

public sealed record RecordingStopResult(
    string VideoPath,
    TimeSpan Duration,
    bool KeystrokeTrackFailed = false,
    RecordingAudioStatus MicrophoneAudio = RecordingAudioStatus.Disabled,
    bool CameraTrackMissing = false,
    string? CameraRecoveryPath = null,
    bool CursorTrackFailed = false,
    RecordingSpeechLanguage? AutomaticCaptionLanguage = null)
{
    public SessionManifest? FinalizedManifest { get; init; }

    public ProjectFileFingerprint? RecordingFingerprint { get; init; }

    /// <summary>
    /// A video counts as playable only when a fingerprint was set, whatever VideoPath holds.
    /// </summary>
    public bool HasPlayableVideo => RecordingFingerprint is not null;

    public bool RecoveredAfterStopError { get; init; }

    public bool CameraInterrupted { get; init; }
}

public sealed record RecordingStepUpdate(
    Guid SessionID,
    string Name,
    IReadOnlyList<CaptureStep> Steps)
{
    /// <summary>
    /// Start and stop markers and skipped steps are not counted. For example, a start marker, one
    /// captured step and one skipped step give 1.
    /// </summary>
    public int CapturedCount => Steps.Count(step => IsCapturedStep(step) && !step.IsSkipped);

    /// <summary>
    /// Undo is offered whenever any step exists, including markers and skipped steps.
    /// </summary>
    public bool CanUndo => Steps.Count > 0;

    public string? LastStepTitle => Steps.LastOrDefault(step => IsCapturedStep(step) && !step.IsSkipped)?.Title;

    public static bool IsCapturedStep(CaptureStep step)
    {
        return step.Kind is not ActionKind.RecordingStart and not ActionKind.RecordingStop;
    }
}

public sealed record RecordingCloudPlanningOptions(
    CloudIntelligenceConfiguration Configuration,
    IntelligencePreferences Preferences,
    CloudDocumentPlanner? Planner = null,
    Func<string, CloudVisualSampleLoader>? CreateVisualLoader = null)
{
    public CloudIntelligenceConfiguration ConfigurationForProject(string directory)
    {
        // A visual loader is created for the given directory only when visual analysis is allowed
        // and a factory was supplied. Otherwise the configuration is returned unchanged.
        return Configuration.AllowsVisualAnalysis && CreateVisualLoader is not null
            ? Configuration with { LoadVisualSample = CreateVisualLoader(directory) }
            : Configuration;
    }
}

public sealed record RecordableWindowInfo(
    IntPtr Handle,
    string Title,
    CaptureWindowIdentity Identity = default)
{
    /// <summary>
    /// The window is queried again on each read, so results can change as the window moves or
    /// closes.
    /// </summary>
    public LogicalRect? VisibleBounds => WindowCaptureProtection.ReadVisibleBounds(Handle, Identity);

    /// <summary>The visible bounds now, empty once the window is gone.</summary>
    public LogicalRect Frame => VisibleBounds ?? default;

    /// <summary>The owning process is known, so the window's capture protection can be identified.</summary>
    public bool OpenGameToolsority => Identity.IsKnown;

    public override string ToString() => Title;
}
