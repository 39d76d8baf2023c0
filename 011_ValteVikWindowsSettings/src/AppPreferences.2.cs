using System.Text.Json.Serialization;
using ValteVik.Contracts;

namespace ValteVik.Windows.Settings;

/// <summary>
/// Member order sets the numeric values, so inserting one shifts the rest.
/// </summary>
public enum SettingsSection
{
    Capture,
    Intelligence,
    Privacy,
    Storage,
    License,
    Branding,
    Integration,
    General
}

public enum LibraryViewMode
{
    Grid,
    List
}
