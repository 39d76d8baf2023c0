/*
 * Formats a byte count in 1000-based units with at most one decimal, so 999 gives "999 B" and
 * 1,500,000 gives "1.5 MB".
 */
namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private static string FormatSettingsStorageBytes(long bytes)
    {
        return bytes switch
        {
            < 1_000L => $"{bytes:N0} B",
            < 1_000_000L => $"{bytes / 1_000d:0.#} KB",
            < 1_000_000_000L => $"{bytes / 1_000_000d:0.#} MB",
            < 1_000_000_000_000L => $"{bytes / 1_000_000_000d:0.#} GB",
            _ => $"{bytes / 1_000_000_000_000d:0.#} TB",
        };
    }
}
