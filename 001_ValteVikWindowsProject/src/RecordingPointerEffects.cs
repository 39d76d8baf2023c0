using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>A press transition in the source recording clock.</summary>
public readonly record struct RecordingPointerEvent(double Time, bool IsDown, LogicalPoint Point);

/// <summary>A resolved continuous press or release interval in source recording time.</summary>
public readonly record struct RecordingPointerPress(double Start, double End, LogicalPoint Point);

/// <summary>One source-time pointer rendering state.</summary>
public readonly record struct RecordingPointerHighlight(LogicalPoint Point, double Opacity, double SizeMultiplier);
