using System.Collections.Generic;

namespace ValteVik.Windows.Project;

/// <summary>
/// Positive amplitudes from zero through one sampled across one complete audio file.
/// </summary>
public sealed record RecordingMusicWaveform(double Duration, IReadOnlyList<double> Peaks);
