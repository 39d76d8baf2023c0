using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>The latest visible pointer position observed for a video frame.</summary>
public readonly record struct RecordingCursorSample(TimeSpan Position, LogicalPoint? Point);
