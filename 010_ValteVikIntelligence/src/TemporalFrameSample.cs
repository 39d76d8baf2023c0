/*
 * Immutable value pairing one recording time with a change ratio.
 */
namespace ValteVik.Intelligence;

public readonly record struct TemporalFrameSample(
    double RecordingTime,
    double ChangeRatio);
