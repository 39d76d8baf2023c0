/*
 * Holds one metadata sample read back, with its time and text value.
 */
namespace ValteVik.Windows.Project;

internal readonly record struct QuickTimeMetadataSample(TimeSpan Time, string Value);
