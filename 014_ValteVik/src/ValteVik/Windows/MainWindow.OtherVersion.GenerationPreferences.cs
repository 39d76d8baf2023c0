using System.IO;
using System.Text.Json;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI;
using Microsoft.UI.Content;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using ValteVik.Windows.Capture;
using Microsoft.Web.WebView2.Core;
using global::Windows.Foundation;
using global::Windows.Graphics.DirectX;
using global::Windows.Graphics;
using global::Windows.Graphics.Imaging;
using global::Windows.Media.Playback;
using global::Windows.Storage;
using global::Windows.Storage.Pickers;
using global::Windows.UI;
using ValteVik.Contracts;
using ValteVik.Windows.Project;
using ValteVik.Windows.Export;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Services;
using ValteVik.Windows.Settings;
using ValteVik.Windows.VideoCompositing;
using ValteVik.Intelligence;
using WinRT.Interop;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Shows the design, audience and scope dialog and saves the choice into the stored
    /// preferences. Returns null on cancel, on an empty selection, or when the request is
    /// incomplete. Nothing is saved in those cases.
    /// </summary>
    private async Task<IntelligencePreferences?> ChooseGenerationPreferencesAsync(
        IntelligencePreferences? initial, XamlRoot root)
    {
        // With no initial set, the document's own generation preferences come first, then the
        // loaded preferences.
        initial ??= _documentGenerationPreferences ?? _preferences;
        var design = new ComboBox();
        FillGenerationDesignRenditions(design);
        // Renditions are compared by their canonical form from ForDesign. If none matches, the
        // default rendition is selected.
        design.SelectedItem = design.Items.OfType<string>()
            .FirstOrDefault(rendition => string.Equals(
                DocumentGenerationPreferences.ForDesign(rendition).DesignRendition,
                initial.DesignRendition, StringComparison.Ordinal))
            ?? DocumentGenerationPreferences.DefaultDesignRendition;
        var audience = new ComboBox();
        FillGenerationAudiences(audience, initial.Audience);
        // Any scope other than CompleteGuide opens on index 0, the selected steps.
        var scope = new ComboBox { ItemsSource = new[]
        {
            LicenseText("DocumentAIGenerationScopeSelected"),
            LicenseText("DocumentAIGenerationScopeComplete")
        }, SelectedIndex = initial.ExportScope == ExportScope.CompleteGuide ? 1 : 0 };
        var panel = new StackPanel { Spacing = 12 };
        panel.Children.Add(new TextBlock { Text = LicenseText("DocumentAIGenerationDesign"), FontWeight = global::Windows.UI.Text.FontWeights.SemiBold });
        panel.Children.Add(design);
        panel.Children.Add(new TextBlock { Text = LicenseText("DocumentAIGenerationAudience"), FontWeight = global::Windows.UI.Text.FontWeights.SemiBold });
        panel.Children.Add(audience);
        panel.Children.Add(new TextBlock { Text = LicenseText("DocumentAIGenerationScope"), FontWeight = global::Windows.UI.Text.FontWeights.SemiBold });
        panel.Children.Add(scope);
        var dialog = new ContentDialog
        {
            XamlRoot = root, Title = LicenseText("DocumentAIGenerationOptionsTitle"),
            Content = panel, PrimaryButtonText = LicenseText("DocumentAIGeneratePrimary"),
            SecondaryButtonText = LicenseText("ProjectExportCancel"),
            DefaultButton = ContentDialogButton.Primary
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary
            || design.SelectedItem is not string selectedDesign
            || audience.SelectedItem is not string selectedAudienceId)
        {
            return null;
        }
        // Scope index 1 is the complete guide and index 0 the selected steps, matching the order
        // of ItemsSource.
        var exportScope = scope.SelectedIndex == 1
            ? ExportScope.CompleteGuide : ExportScope.SelectedSteps;
        // The custom audience id keeps the custom text, or the current audience when no custom
        // text exists. Every other id is stored in its canonical form.
        var chosen = initial with
        {
            DesignRendition = selectedDesign,
            Audience = selectedAudienceId is DocumentStyleProtocol.CustomAudience
                ? initial.CustomAudience ?? initial.Audience
                : DocumentStyleProtocol.CanonicalAudience(selectedAudienceId),
            ExportScope = exportScope
        };
        // An incomplete request only sets the status text. The stored preferences stay as they
        // were.
        if (!chosen.HasCompletePolishRequest)
        {
            StatusText.Text = LicenseText("DocumentAIGenerationIncomplete");
            return null;
        }
        // Only the generation fields are merged into the stored preferences. The chosen set is
        // re-derived from the applied settings only when the save loaded and applied. Otherwise it
        // is returned unchanged.
        var saved = await _settingsStore.SaveIntelligenceAsync(
            _preferences with
            {
                DesignRendition = chosen.DesignRendition, Audience = chosen.Audience,
                CustomAudience = chosen.CustomAudience, ExportScope = chosen.ExportScope
            });
        // A save that did not load or apply leaves _preferences untouched, so
        // ApplyIntelligenceSettings is skipped.
        if (saved.LoadCompleted && saved.Applied is not null)
        {
            ApplyIntelligenceSettings(saved.Applied);
            chosen = DocumentGenerationPreferences.ForGenerationOverride(
                _preferences, chosen.DesignRendition, chosen.Audience,
                chosen.CustomAudience, chosen.ExportScope);
        }
        return chosen;
    }
}
