/*
 * Tracks unsaved edits in the settings view. Each listed editor control reports its changes to
 * SettingsDraftEdited, which compares the draft read from the controls against the saved
 * preferences and updates the feedback text. UpdateSettingsActions then shows or hides the save
 * bar for the current section. It also disables reset while a save, a retention pass or a media
 * cleanup runs. ShowSettingsSaveError clears the search filter, switches to the failing section
 * and shows the message for the given resource key.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Windows.Settings;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Handlers are added with +=, so each call adds one more handler to every control.
    /// </summary>
    private void ConnectSettingsDraftControls()
    {
        foreach (var textBox in new TextBox[] { CloudEndpointEditor, CloudModelEditor, BrandNameEditor, FooterNoteEditor, WatermarkTextEditor })
        {
            textBox.TextChanged += (_, _) => SettingsDraftEdited();
        }
        foreach (var toggle in new ToggleSwitch[] { CaptureDefaultMergeToggle, CaptureDefaultHighlightToggle, AutoFramingToggle, AutomaticRedactionToggle, CloudVisualConsentToggle, IncludesWatermarkToggle, PdfLayoutCoverToggle, SettingsOpenEditorAfterCapture, SettingsNotificationIconToggle })
        {
            toggle.Toggled += (_, _) => SettingsDraftEdited();
        }
        foreach (var combo in new ComboBox[] { CaptureDefaultModePicker, CaptureDefaultTargetPicker, OutputLanguagePicker, ImageQualityPicker, DefaultExportFormatPicker, PdfLayoutPresetPicker, PdfLayoutPaperPicker, PdfLayoutDensityPicker, SettingsLanguagePicker })
        {
            combo.SelectionChanged += (_, _) => SettingsDraftEdited();
        }
        CloudApiKeyEditor.PasswordChanged += (_, _) => SettingsDraftEdited();
        CloudTimeoutEditor.ValueChanged += (_, _) => SettingsDraftEdited();
        FramingTightnessSlider.ValueChanged += (_, _) => SettingsDraftEdited();
        // The accent preview is refreshed before the draft check, so it still updates while
        // SettingsDraftEdited returns early during loading or saving.
        AccentColorPicker.ColorChanged += (_, _) =>
        {
            ApplyBrandAccentPresentation();
            SettingsDraftEdited();
        };
    }

    private void ShowSettingsSaveError(SettingsSection section, string resourceKey)
    {
        // With the search text cleared, the navigation list rebuilt by FilterSettingsNavigation is
        // unfiltered before the feedback is written.
        SettingsSearchBox.Text = string.Empty;
        ShowSettingsSection(section);
        FilterSettingsNavigation();
        SettingsSaveFeedback.Text = LicenseText(resourceKey);
    }

    private void SettingsDraftEdited()
    {
        // Changes raised while controls are filled from preferences, or while a save runs, are not
        // counted as user edits.
        if (!SettingsInputAvailable || _loadingSettingsControls || _savingSettings) return;
        // The result is computed once and passed on, so UpdateSettingsActions does not read the
        // draft a second time.
        var pending = HasPendingSettingsDraft();
        SettingsLanguageFeedback.Visibility = Visibility.Collapsed;
        SettingsSaveFeedback.Text = LicenseText(pending ? "SettingsDraftPending" : "SettingsSaveHint");
        UpdateSettingsActions(pending);
    }

    private bool HasPendingSettingsDraft()
    {
        // A draft counts only while the settings view is open. A capture-defaults reset counts as
        // pending even when the values read back match the saved preferences.
        return SettingsViewIsOpen &&
            (_captureDefaultsWereReset ||
             ReadSettingsDraft(CurrentExportEntitlement()).IsPendingComparedWith(_preferences));
    }

    private void UpdateSettingsActions(bool? hasDraft = null)
    {
        // When no value is passed, the draft comparison is recomputed here.
        SettingsActionBar.Visibility = SettingsNavigation
            .ShowsSaveActions(_settingsSection, hasDraft ?? HasPendingSettingsDraft()) ? Visibility.Visible : Visibility.Collapsed;
        // Reset stays disabled while a save, a retention pass or an unreferenced-media cleanup is
        // running.
        SettingsResetButton.IsEnabled = !_savingSettings && !_applyingRetention && !_cleaningUnreferencedMedia && SettingsNavigation.CanReset(_settingsSection);
    }
}
