namespace ValteVik.Windows.Services;

/// One microphone endpoint as Windows sees it. `ID` is the stable endpoint identifier that
/// ScreenRecorderLib consumes, so it is what a choice is persisted against; `Name` is only for
/// humans and for telling apart two devices that share a product name.
public sealed record RecordingMicrophoneDevice(string ID, string Name);

/// The microphones the machine can see right now, read fresh each time. Being a snapshot is what
/// makes every answer below decidable without touching any audio API.
public sealed record RecordingMicrophones(
    IReadOnlyList<RecordingMicrophoneDevice> Devices,
    bool HasDefault,
    string DefaultName)
{
    /// A chosen device must still be in the snapshot, so one unplugged since it was picked is
    /// caught before a live recording; without a choice the default device must be present.
    public bool CanRecord(string? deviceID) =>
        deviceID is not null
            ? Devices.Any(device => string.Equals(device.ID, deviceID, StringComparison.OrdinalIgnoreCase))
            : HasDefault && Devices.Count > 0;
}

/// Microphone access is denied, so recording now yields a silent track. Typed so the caller can
/// say the specific thing rather than show the raw COM exception.
public sealed class RecordingMicrophoneUnavailableException() : InvalidOperationException
{
}
