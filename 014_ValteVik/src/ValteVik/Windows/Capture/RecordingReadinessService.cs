using ValteVik.Windows.Services;
using ValteVik.Windows.Storage;

namespace ValteVik.Windows.Capture;

/// <summary>The readiness check of the onboarding: the recording environment for the project folder,
/// with a warning when the microphone's state cannot be read.</summary>
public sealed class RecordingReadinessService
{
    public RecordingEnvironmentReport Evaluate(CaptureProjectLocation location, bool microphoneStateAvailable)
    {
        var report = RecordingEnvironmentProbe.Check(
            RecordingRequest.PrimaryDisplay, location.PrepareCaptureFolder(WindowsVideoRecorder.DefaultStorageRoot));
        return microphoneStateAvailable ? report : report with
        {
            Issues = [.. report.Issues, new RecordingEnvironmentIssue(
                "microphoneStateUnavailable", RecordingEnvironmentSeverity.Warning, "The microphone state cannot be read.")]
        };
    }
}
