using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>Shared canvas and motion-cursor treatment for one recording. User text, callouts, and steps are excluded.</summary>
public sealed record RecordingStylePreset(Guid Id, string Name, RecordingCanvas Canvas);

/// <summary>
/// Thrown when the preset library cannot take another preset.
/// </summary>
public sealed class RecordingStylePresetLimitException : InvalidOperationException
{
    public RecordingStylePresetLimitException()
        : base("The recording style preset library is full.")
    {
    }
}
