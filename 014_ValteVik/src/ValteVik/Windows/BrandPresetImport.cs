using ValteVik.Windows.Settings;

namespace ValteVik.Windows;

/// <summary>Reads a shared .acbrand preset and returns the preferences with its brand applied.</summary>
internal static class BrandPresetImport
{
    public static AppPreferences Import(AppPreferences current, string path) =>
        SharedBrandPreset.ReadAsync(path).GetAwaiter().GetResult().ApplyTo(current);
}
