/*
 * Builds and drives the settings navigation. FilterSettingsNavigation runs the search over the
 * section list, rebuilds the list items and then shows the section the search selected.
 * ShowSettingsSection switches the visible pane and updates the title and summary. On an actual
 * section change it also cancels or resets work tied to the old section, then refreshes the save
 * actions. ApplySettingsLayout sizes the sidebar and content and reflows the footer and action
 * rows for narrow widths. The Escape handler first clears the search, and only closes the view
 * once pending edits are resolved.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using ValteVik.Windows.Settings;
using System;
using System.Linq;
using Windows.System;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private void FilterSettingsNavigation()
    {
        var result = SettingsNavigation.Search(_settingsSections, _settingsSection, SettingsSearchBox.Text, _settingsSearchCulture);
        // The flag marks the list as being rebuilt while items are cleared and reselected. The
        // finally block resets it even if building an item throws.
        _bindingSettingsNavigation = true;
        try
        {
            SettingsNavigationList.Items.Clear();
            SettingsSearchEmpty.Visibility = result.Entries.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            foreach (var entry in result.Entries)
            {
                var isGrouped = entry.Section is SettingsSection.Output or SettingsSection.License;
                var item = new ListViewItem
                {
                    Tag = entry.Section,
                    Content = SettingsNavigationLabel(entry),
                    MinHeight = 34,
                    Padding = new Thickness(10, 3, 8, 3),
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                };
                // Output and License entries get extra bottom spacing only when the search box is
                // empty, separating groups in the full list. Filtered results stay evenly spaced.
                if (isGrouped && string.IsNullOrWhiteSpace(SettingsSearchBox.Text))
                {
                    item.Margin = new Thickness(0, 0, 0, 8);
                }
                AutomationProperties.SetName(item, entry.Title);
                // This yields ids such as "SettingsSectionGeneral", one per section.
                AutomationProperties.SetAutomationId(item, $"SettingsSection{entry.Section}");
                SettingsNavigationList.Items.Add(item);
                // The item is selected after it is added, while the binding flag is still set.
                if (entry.Section == result.Selected) SettingsNavigationList.SelectedItem = item;
            }
        }
        finally
        {
            _bindingSettingsNavigation = false;
        }
        // The section chosen by the search result is shown, which also refreshes the save actions.
        ShowSettingsSection(result.Selected);
    }

    private static StackPanel SettingsNavigationLabel(SettingsSectionEntry entry)
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 9, VerticalAlignment = VerticalAlignment.Center };
        // Sections without their own case fall back to the default glyph.
        var glyph = entry.Section switch
        {
            SettingsSection.General => "\uE722",
            SettingsSection.Output => "\uE734",
            SettingsSection.Autostep => "\uEA18",
            SettingsSection.Storage => "\uEDA2",
            SettingsSection.License => "\uE192",
            SettingsSection.Ai => "\uE790",
            SettingsSection.Privacy => "\uE71B",
            _ => "\uE713",
        };
        panel.Children.Add(new FontIcon { Glyph = glyph, Width = 18, FontSize = 14 });
        panel.Children.Add(new TextBlock { Text = entry.Title, FontSize = 13, TextTrimming = TextTrimming.CharacterEllipsis });
        return panel;
    }

    private void ShowSettingsSection(SettingsSection section)
    {
        // First throws if the section is not in _settingsSections, so every section passed in must
        // be listed there.
        var current = _settingsSections.First(value => value.Section == section);
        // The comparison is taken before the field is overwritten, so the cleanup below runs only
        // on a real switch and not when the same section is shown again.
        var changed = _settingsSection != section;
        _settingsSection = section;
        foreach (var (paneSection, pane) in _settingsPanes)
        {
            pane.Visibility = paneSection == section ? Visibility.Visible : Visibility.Collapsed;
        }
        SettingsTitleText.Text = current.Title;
        SettingsSummaryText.Text = current.Subtitle;
        if (changed)
        {
            // Switching to any section other than About cancels a running update install. Hotkey
            // recording then ends, an active storage measurement is reset, and the retention
            // review is discarded unless Storage is the target. The detail scroll returns to the
            // top without animation.
            if (section != SettingsSection.About) _updateInstallCancellation?.Cancel();
            EndCaptureHotkeyRecording();
            if (_settingsStorageMeasurement is not null) ResetSettingsStorageMeasurement(true);
            if (section != SettingsSection.Storage) ResetRetentionReview();
            SettingsDetailScroll.ChangeView(null, 0, null, true);
        }
        UpdateSettingsActions();
    }

    private void ApplySettingsLayout(double width)
    {
        if (width <= 0) return;
        // The sidebar takes 29% of the width, kept between 152 and 248. At width 600 the sidebar
        // is 174; 426 remaining is below 510, so the narrow layout applies with content width 366.
        // At width 1000 the sidebar is clamped to 248, 752 fits, and content is clamped to 680.
        var sidebar = Math.Clamp(width * 0.29, 152, 248);
        SettingsSidebarColumn.Width = new GridLength(sidebar);
        var fits = width - sidebar >= 510;
        SettingsPaneContent.Width = Math.Clamp(width - sidebar - 60, 1, 680);
        // When it fits, feedback and footer buttons share row 0 in two columns. Otherwise the
        // buttons move to row 1 under the feedback, spanning both columns.
        Grid.SetColumnSpan(SettingsSaveFeedback, fits ? 1 : 2);
        Grid.SetRow(SettingsFooterButtons, fits ? 0 : 1);
        Grid.SetColumn(SettingsFooterButtons, fits ? 1 : 0);
        Grid.SetColumnSpan(SettingsFooterButtons, fits ? 1 : 2);
        // Footer buttons stack vertically below 310 remaining; at width 400 the sidebar is 152 and
        // 248 remains, so they stack.
        SettingsFooterButtons.Orientation = width - sidebar < 310 ? Orientation.Vertical : Orientation.Horizontal;
        SettingsRetentionActions.Orientation = fits ? Orientation.Horizontal : Orientation.Vertical;
        SettingsStorageLocationActions.Orientation = fits ? Orientation.Horizontal : Orientation.Vertical;
        SettingsStorageMeasurementActions.Orientation = fits ? Orientation.Horizontal : Orientation.Vertical;
        SettingsPrivacyActions.Orientation = fits ? Orientation.Horizontal : Orientation.Vertical;
    }

    private async void SettingsPanel_KeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs args)
    {
        // Escape is left to other handlers while a hotkey is being recorded, a text composition in
        // the search box is active, or a focused combo box has its drop-down open.
        if (!SettingsInputAvailable || args.Key != VirtualKey.Escape || _recordingCaptureHotkey.HasValue ||
            (_settingsSearchComposition?.IsActive ?? false) ||
            FocusManager.GetFocusedElement(RootLayout.XamlRoot) is ComboBox { IsDropDownOpen: true })
        {
            return;
        }
        // The key is marked handled before the await, so it is consumed even if closing is later
        // refused.
        args.Handled = true;
        // The first Escape clears a non-empty search and refocuses the box. A later one closes the
        // view only when ResolvePendingSettingsBeforeNavigationAsync returns true.
        if (!string.IsNullOrEmpty(SettingsSearchBox.Text))
        {
            SettingsSearchBox.Text = string.Empty;
            SettingsSearchBox.Focus(FocusState.Keyboard);
        }
        else if (await ResolvePendingSettingsBeforeNavigationAsync()) CloseSettingsView();
    }
}
