/*
 * Holds a retention setting, either keeping everything or limiting by age in days or by count, and
 * Normalize forces loaded values into the supported ranges.
 */
using System.Text.Json.Serialization;

namespace ValteVik.Windows.Storage;

public enum ProjectRetentionMode { KeepEverything, ByAge, ByCount }

public sealed record ProjectRetentionPolicy(ProjectRetentionMode Mode = ProjectRetentionMode.KeepEverything, int Days = 90, int Count = 50)
{
    public static ProjectRetentionPolicy Default { get; } = new();

    public const int MinimumDays = 7, MaximumDays = 730, MinimumCount = 5, MaximumCount = 500;

    /// <summary>
    /// Unknown modes fall back to KeepEverything; for example, Days 3 becomes 7 and Count 900
    /// becomes 500.
    /// </summary>
    public ProjectRetentionPolicy Normalize() => this with
    {
        Mode = Enum.IsDefined(Mode) ? Mode : ProjectRetentionMode.KeepEverything,
        Days = Math.Clamp(Days, MinimumDays, MaximumDays),
        Count = Math.Clamp(Count, MinimumCount, MaximumCount)
    };
}
