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
    General,
    Conversion,
    About,
    Advanced,
    Ai,
    App,
    Autostep,
    Cloud,
    Output,
    Shortcut,
    Updates
}

public enum LibraryViewMode
{
    Grid,
    List
}
