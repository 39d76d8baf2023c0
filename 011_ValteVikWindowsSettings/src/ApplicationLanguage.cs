/*
 * Normalizes language settings to the supported choices and maps them to culture names.
 */
namespace ValteVik.Windows.Settings;

/// <summary>
/// Supported Application language choices.
/// </summary>
public static class ApplicationLanguage
{
    public const string System = "system";
    public const string Chinese = "zh-Hans";
    public const string English = "en";
    public const string Japanese = "ja";

    /// <summary>
    /// Input is trimmed and lowercased, so the Chinese case tests "zh-hans"; null or unknown values
    /// give System.
    /// </summary>
    public static string Normalize(string? value) => value?.Trim().ToLowerInvariant() switch
    {
        "zh-hans" => Chinese,
        English => English,
        Japanese => Japanese,
        _ => System
    };

    /// <summary>
    /// System yields an empty string.
    /// </summary>
    public static string ResourceLanguage(string? value) => Normalize(value) switch
    {
        Chinese => "zh-CN",
        English => "en-US",
        Japanese => "ja-JP",
        _ => string.Empty
    };
}
