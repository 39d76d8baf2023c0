/*
 * Holds the searchable settings destinations, the draft used to detect unsaved changes, and pure
 * navigation rules. Search filters entries by a culture-aware substring match and chooses which
 * section stays selected. The other rules decide which sections offer reset or show save actions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ValteVik.Windows.Settings;

/// <summary>A searchable settings destination.</summary>
public sealed record SettingsSectionEntry(
    SettingsSection Section,
    string Title,
    string Subtitle,
    IReadOnlyList<string> Keywords);

/// <summary>Filtered destinations and the selected result.</summary>
public sealed record SettingsSearchResult(
    IReadOnlyList<SettingsSectionEntry> Entries,
    SettingsSection Selected);

/// <summary>A credential field must distinguish preservation from replacement/deletion.</summary>
public sealed record SettingsPreferenceDraft(
    AppPreferences Preferences,
    SecretUpdate Credential)
{
    /// <summary>
    /// A draft is pending if its preferences differ from the saved ones or its credential is
    /// anything other than Preserve, even when the preferences are equal.
    /// </summary>
    public bool IsPendingComparedWith(AppPreferences saved) =>
        Preferences != saved || Credential.Kind != SecretUpdateKind.Preserve;
}

/// <summary>Pure search and reset decisions for settings navigation.</summary>
public static class SettingsNavigation
{
    public static SettingsSearchResult Search(
        IEnumerable<SettingsSectionEntry> entries,
        SettingsSection current,
        string query,
        CultureInfo culture)
    {
        ArgumentNullException.ThrowIfNull(culture);
        // Surrounding whitespace is ignored, and a blank query keeps every entry.
        var term = query.Trim();
        var filtered = entries
            .Where(entry => term.Length == 0 ||
                Contains(entry.Title) || Contains(entry.Subtitle) || entry.Keywords.Any(Contains))
            .ToArray();
        // The current section stays selected if it is among the results or if nothing matched.
        // Otherwise the first match is selected.
        var selected = filtered.Length == 0 || filtered.Any(entry => entry.Section == current)
            ? current
            : filtered[0].Section;
        return new SettingsSearchResult(filtered, selected);

        // Matching uses the caller's culture and ignores case, kana type and width, so a lowercase
        // query finds a capitalized title.
        bool Contains(string text) => culture.CompareInfo.IndexOf(
            text, term, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth) >= 0;
    }

    public static bool CanReset(SettingsSection section) => section is
        SettingsSection.General or SettingsSection.Storage or
        SettingsSection.Capture or SettingsSection.Intelligence;

    /// <summary>
    /// License and Integration hide save actions unless a draft exists. Every other section always
    /// shows them.
    /// </summary>
    public static bool ShowsSaveActions(SettingsSection section, bool hasDraft) =>
        hasDraft || section is not (SettingsSection.License or SettingsSection.Integration);
}
