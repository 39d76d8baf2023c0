using ValteVik.Contracts;
using ValteVik.Windows.Settings;
using Windows.Devices.Enumeration;
using Windows.Media.Devices;

namespace ValteVik.Windows;

public enum RecorderMode { ActionExport, RecordingOnly }

/// <summary>The capture mode chosen in onboarding and used by default.</summary>
public sealed record RecorderSettings
{
    public RecorderMode OnboardingMode { get; init; } = RecorderMode.ActionExport;
    public RecorderMode DefaultMode { get; init; } = RecorderMode.ActionExport;
    public bool ActionRecordingEnabled => DefaultMode == RecorderMode.ActionExport;
    public bool RecordingOnlyMode => DefaultMode == RecorderMode.RecordingOnly;
}

internal enum CaptureCameraCheck { Ready, PermissionDenied, NoFrame, Unavailable }

internal sealed record PrelaunchReadiness(bool CameraDeviceAvailable, bool CameraReady, bool MicrophoneReady);

/// <summary>Whether a camera and a microphone are present and not blocked by privacy settings.</summary>
internal static class PrelaunchReadinessChecker
{
    internal static async Task<PrelaunchReadiness> Current()
    {
        var cameras = await CountAsync(MediaDevice.GetVideoCaptureSelector());
        var microphones = await CountAsync(MediaDevice.GetAudioCaptureSelector());
        return new(cameras > 0,
            cameras > 0 && !CaptureMediaPrivacy.IsCameraBlocked(),
            microphones > 0 && !CaptureMediaPrivacy.IsBlocked("microphone", DeviceClass.AudioCapture));
    }

    internal static async Task<int> CountAsync(string selector)
    {
        try
        {
            return (await DeviceInformation.FindAllAsync(selector)).Count(device => device.IsEnabled);
        }
        catch (Exception error) when (CaptureMediaPrivacy.IsDeviceException(error))
        {
            return 0;
        }
    }
}

/// <summary>The onboarding mode is the capture preferences' mode: Video records only, anything else exports actions.</summary>
internal static class RecorderSettingsStore
{
    internal static RecorderSettings ToRecorderSettings(this AppPreferences preferences) =>
        preferences.Capture.Mode == CaptureMode.Video
            ? new RecorderSettings { OnboardingMode = RecorderMode.RecordingOnly, DefaultMode = RecorderMode.RecordingOnly }
            : new RecorderSettings();

    internal static AppPreferences WithRecorderSettings(this AppPreferences preferences, RecorderSettings settings) =>
        preferences with { Capture = preferences.Capture with
            { Mode = settings.DefaultMode == RecorderMode.RecordingOnly ? CaptureMode.Video : CaptureMode.Steps } };

    /// <summary>Writes the chosen mode over the stored preferences and returns the mode as stored.</summary>
    internal static async Task<RecorderSettings> SaveAsync(this AppPreferencesStore store, RecorderSettings settings)
    {
        var saved = await store.SaveAsync((await store.LoadAsync()).WithRecorderSettings(settings));
        return saved.ToRecorderSettings() with { OnboardingMode = settings.OnboardingMode };
    }
}
