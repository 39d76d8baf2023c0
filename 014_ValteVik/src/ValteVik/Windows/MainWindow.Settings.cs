/*
 * Decides whether navigation away from settings may go ahead when a settings draft is unsaved. It
 * returns false while a save, reset, retention, media cleanup or another exit prompt is running,
 * and true at once when there is no draft. Otherwise a dialog asks: discard allows navigation,
 * save allows it only if SaveSettingsAsync returns true, and cancel or dismissal blocks it.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private async Task<bool> ResolvePendingSettingsBeforeNavigationAsync()
    {
        if (_savingSettings || _resolvingSettingsExit || _resettingSettingsPage || _applyingRetention || _cleaningUnreferencedMedia)
        {
            return false;
        }
        if (!HasPendingSettingsDraft())
        {
            return true;
        }

        var xamlRoot = RootLayout.XamlRoot;
        // Without a root the dialog cannot be shown, so navigation is blocked rather than dropping
        // the draft.
        if (xamlRoot is null)
        {
            return false;
        }

        // Makes the guard at the top reject calls made while this dialog is open.
        _resolvingSettingsExit = true;
        try
        {
            EndCaptureHotkeyRecording();
            var dialog = new ContentDialog
            {
                XamlRoot = xamlRoot,
                RequestedTheme = ElementTheme.Dark,
                Title = LicenseText("SettingsUnsavedTitle"),
                Content = new TextBlock
                {
                    Text = LicenseText("SettingsUnsavedDetail"),
                    TextWrapping = TextWrapping.Wrap
                },
                PrimaryButtonText = LicenseText("SettingsSaveAction"),
                SecondaryButtonText = LicenseText("SettingsDiscard"),
                CloseButtonText = LicenseText("LibraryCancel"),
                DefaultButton = ContentDialogButton.Primary
            };
            // Gives UI automation a stable id for locating the dialog.
            AutomationProperties.SetAutomationId(dialog, "SettingsUnsavedDialog");
            var result = await dialog.ShowAsync();
            return result switch
            {
                ContentDialogResult.Secondary => true,
                ContentDialogResult.Primary => await SaveSettingsAsync(),
                _ => false
            };
        }
        finally
        {
            _resolvingSettingsExit = false;
        }
    }
}
