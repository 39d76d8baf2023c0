/*
 * Application preferences with defaults of a 250 ms capture delay and a medium marker size.
 */
namespace ValteVik.Core.Models;

public sealed record AppPreferences(
    int CaptureDelayMilliseconds = 250,
    MarkerSizePreset MarkerSize = MarkerSizePreset.Medium);
