/*
 * Defines settings sections and library view modes; several section names alias one value, so
 * Autostep, Conversion and Shortcut all equal Capture and cannot be distinguished from it.
 */
using System.Text.Json.Serialization;
using ValteVik.Contracts;

namespace ValteVik.Windows.Settings;

public enum SettingsSection
{
    Capture,
    Autostep = Capture,
    Conversion = Capture,
    Shortcut = Capture,
    Intelligence,
    Ai = Intelligence,
    Cloud = Intelligence,
    Privacy,
    Storage,
    License,
    Branding,
    Output = Branding,
    Integration,
    General,
    About = General,
    Advanced = General,
    App = General,
    Updates = General
}

public enum LibraryViewMode
{
    Grid,
    List
}
