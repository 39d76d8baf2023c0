/*
 * A time paired with a frame's pixel width and height.
 */
namespace ValteVik.Windows.Project;

public readonly record struct RecordingStepFrame(double Time, int PixelWidth, int PixelHeight);
