/*
 * Builds the PDF layout controls (preset, paper, density and cover) from localized text and tagged
 * items, and keeps them consistent with one PdfPageLayout value. When the user changes a control,
 * ReadPdfLayoutControls collects the selections into a layout and SetPdfLayoutControls writes it
 * back, which also recomputes the matching preset and the hint texts. The _applyingPdfLayout flag
 * is raised during that write-back so the SelectionChanged and Toggled handlers it triggers do
 * nothing. A separate access step enables the controls only when PDF export is allowed and
 * settings can be saved.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Contracts;
using ValteVik.Windows.Export;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    void InitializePdfLayoutSettings()
    {
        PdfLayoutHeading.Text = LicenseText("PdfSettingsHeading");
        PdfLayoutPresetPicker.Header = LicenseText("PdfSettingsPreset");
        foreach (var preset in Enum.GetValues<PdfLayoutPreset>())
            PdfLayoutPresetPicker.Items.Add(new ComboBoxItem
            {
                Content = LicenseText(PdfPresetName(preset)), Tag = preset
            });

        // The untagged "custom" entry is added after every preset, so its index is always
        // Items.Count - 1, which SetPdfLayoutControls relies on; selecting it fails the Tag
        // pattern in the handler below, so it applies nothing.
        PdfLayoutPresetPicker.Items.Add(new ComboBoxItem { Content = LicenseText("PdfLayoutCustom") });
        PdfLayoutPaperPicker.Header = LicenseText("PdfSettingsPaper");
        PdfLayoutPaperPicker.Items.Add(new ComboBoxItem
            { Content = LicenseText("PdfPaperA4"), Tag = PdfPaper.A4 });
        PdfLayoutPaperPicker.Items.Add(new ComboBoxItem
            { Content = LicenseText("PdfPaperLetter"), Tag = PdfPaper.UsLetter });
        PdfLayoutPaperHint.Text = LicenseText("PdfSettingsPaperHint");
        PdfLayoutDensityPicker.Header = LicenseText("PdfSettingsDensity");
        PdfLayoutDensityPicker.Items.Add(new ComboBoxItem
        {
            Content = LicenseText("PdfDensityOnePerPage"), Tag = PdfPageDensity.OnePerPage
        });
        PdfLayoutDensityPicker.Items.Add(new ComboBoxItem
            { Content = LicenseText("PdfDensityCompact"), Tag = PdfPageDensity.Compact });
        PdfLayoutCoverToggle.Header = LicenseText("PdfSettingsCover");
        PdfLayoutCoverToggle.OnContent = LicenseText("PdfSettingsOn");
        PdfLayoutCoverToggle.OffContent = LicenseText("PdfSettingsOff");
        PdfLayoutCoverHint.Text = LicenseText("PdfSettingsCoverHint");
        PdfLayoutPresetPicker.SelectionChanged += (_, _) =>
        {
            // Ignores selection changes raised by SetPdfLayoutControls itself, and any selection
            // that is not a tagged preset.
            if (_applyingPdfLayout ||
                PdfLayoutPresetPicker.SelectedItem is not ComboBoxItem { Tag: PdfLayoutPreset preset })
                return;
            // The preset is applied on top of the current control values, and the result goes back
            // through SetPdfLayoutControls so every picker and hint reflects it.
            SetPdfLayoutControls(ReadPdfLayoutControls().Applying(preset));
        };
        PdfLayoutDensityPicker.SelectionChanged +=
            (_, _) => UpdatePdfLayoutFromControls();
        PdfLayoutCoverToggle.Toggled += (_, _) => UpdatePdfLayoutFromControls();
        // The initial state comes from the saved preferences.
        SetPdfLayoutControls(_preferences.PdfLayout);
    }

    /// <summary>
    /// Any picker with no tagged selection falls back to the value in the saved preferences, so the
    /// result always has a paper and a density.
    /// </summary>
    PdfPageLayout ReadPdfLayoutControls()
    {
        var paper = PdfLayoutPaperPicker.SelectedItem is ComboBoxItem { Tag: PdfPaper selectedPaper }
            ? selectedPaper
            : _preferences.PdfLayout.Paper;
        var includesCover = PdfLayoutCoverToggle.IsOn;
        var density = PdfLayoutDensityPicker.SelectedItem is ComboBoxItem
        {
            Tag: PdfPageDensity selectedDensity
        }
            ? selectedDensity
            : _preferences.PdfLayout.Density;
        return new PdfPageLayout(paper, includesCover, density);
    }

    void SetPdfLayoutControls(PdfPageLayout layout)
    {
        _applyingPdfLayout = true;
        try
        {
            // The enum value is used directly as the index, so the picker items must be added in
            // the order of those numeric values, for example A4 at index 0.
            PdfLayoutPaperPicker.SelectedIndex = (int)layout.Paper;
            PdfLayoutDensityPicker.SelectedIndex = (int)layout.Density;
            PdfLayoutCoverToggle.IsOn = layout.IncludesCover;
            var preset = layout.MatchingPreset();
            // When no preset matches the layout, the custom entry is shown and selected. When a
            // preset does match, the entry is collapsed so it is not offered.
            var custom = PdfLayoutPresetPicker.Items.Count - 1;
            ((ComboBoxItem)PdfLayoutPresetPicker.Items[custom]).Visibility = preset is null
                ? Visibility.Visible
                : Visibility.Collapsed;
            // Presets were added in Enum.GetValues order, so casting a preset to int gives its
            // index only while the preset values run from zero without gaps.
            PdfLayoutPresetPicker.SelectedIndex = preset is null
                ? custom
                : (int)preset.Value;
            PdfLayoutPresetHint.Text =
                LicenseText(preset is null ? "PdfLayoutCustomSummary" : PdfPresetSummary(preset.Value));
            PdfLayoutDensityHint.Text = LicenseText(layout.Density == PdfPageDensity.Compact
                ? "PdfDensityCompactSummary"
                : "PdfDensityOnePerPageSummary");
        }
        finally
        {
            // Clearing the flag in finally keeps the handlers working even if a write above
            // throws.
            _applyingPdfLayout = false;
        }
    }

    /// <summary>
    /// Shared by the density and cover handlers. The re-entry check stops the write-back from
    /// recursing into itself.
    /// </summary>
    void UpdatePdfLayoutFromControls()
    {
        if (_applyingPdfLayout)
            return;
        SetPdfLayoutControls(ReadPdfLayoutControls());
    }

    void ApplyPdfLayoutAccess(bool canUsePdf)
    {
        PdfLayoutUpgradeButton.Content = LicenseText("ExportProRequired", "PDF");
        PdfLayoutUpgradeButton.Visibility = canUsePdf ? Visibility.Collapsed : Visibility.Visible;
        // The controls also stay disabled whenever the save-settings button is disabled, even if
        // PDF export is licensed.
        var enabled = canUsePdf && SaveSettingsButton.IsEnabled;
        PdfLayoutPresetPicker.IsEnabled = enabled;
        PdfLayoutPaperPicker.IsEnabled = enabled;
        PdfLayoutDensityPicker.IsEnabled = enabled;
        PdfLayoutCoverToggle.IsEnabled = enabled;
    }

    /// <summary>
    /// A cancellation is swallowed only when the window's lifetime token has been cancelled. Any
    /// other exception escapes this async void handler.
    /// </summary>
    async void PdfLayoutUpgrade_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        try
        {
            await ShowLicenseCenterAsync(LicenseText("ExportProRequired", "PDF"));
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
        }
    }

    /// <summary>
    /// Throws instead of returning false, so callers can check entitlement at the point where a PDF
    /// export would start.
    /// </summary>
    void RequirePdfLayoutAccess()
    {
        if (!ExportEntitlementPolicy.Allows(CurrentExportEntitlement(), ProjectExportFormat.Pdf))
            throw new ExportLicenseRequiredException(ProjectExportFormat.Pdf);
    }
}
