/*
 * Resets the open settings page to defaults after a confirmation dialog, opens Explorer with a
 * library project's manifest file selected, and exports a tutorial to a local file. The export
 * runs as a loop. When the export entitlement changes it asks for reauthorization, records the
 * export choice once, asks for a destination, and then shows a progress dialog that writes the
 * file and verifies it. Several methods check `_windowClosed` after each await and stop quietly if
 * the window closed. They also share `_lifetimeCancellation` and report results through
 * `StatusText`.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using WinRT.Interop;
using Windows.Storage;
using Windows.System;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private async void ResetSettingsPage_Click(object sender, RoutedEventArgs e)
    {
        // Resetting is refused while a save, another reset, retention or media cleanup is running,
        // or when the page cannot reset. The pattern also captures a non-null XamlRoot for the
        // dialog.
        if (_savingSettings ||
            _resettingSettingsPage ||
            _applyingRetention ||
            _cleaningUnreferencedMedia ||
            !SettingsInputAvailable ||
            !SettingsNavigation.CanReset(_settingsSection) ||
            RootLayout.XamlRoot is not { } xamlRoot)
        {
            return;
        }

        // The section is captured before the dialog is awaited, so the reset applies to the page
        // the user confirmed.
        var section = _settingsSection;
        // This flag is part of the guard above and blocks a second reset while the dialog is open.
        // The finally clears it on every exit.
        _resettingSettingsPage = true;
        try
        {
            var dialog = new ContentDialog
            {
                XamlRoot = xamlRoot,
                RequestedTheme = ElementTheme.Dark,
                Title = LicenseText("SettingsResetTitle", SettingsTitleText.Text),
                Content = LicenseText(section == SettingsSection.General ? "SettingsGeneralResetDetail" : "SettingsResetDetail"),
                PrimaryButtonText = LicenseText("SettingsResetAction"),
                CloseButtonText = LicenseText("LibraryCancel"),
                DefaultButton = ContentDialogButton.Close
            };
            // The window or settings view may have closed while the dialog was shown. In that case
            // nothing is applied.
            if (await dialog.ShowAsync() != ContentDialogResult.Primary || _windowClosed || !SettingsViewIsOpen)
            {
                return;
            }

            // A new AppPreferences supplies the default values. Only the current section's draft
            // controls change, and nothing is saved here.
            var defaults = new AppPreferences();
            switch (section)
            {
                case SettingsSection.Capture:
                    ApplyCaptureSettings(defaults.Capture);
                    _captureDefaultsWereReset = true;
                    break;
                case SettingsSection.Intelligence:
                    ApplyIntelligenceSettingsDraft(defaults);
                    break;
                case SettingsSection.Storage:
                    // "standard" selects index 0. Any other default quality selects index 1.
                    ImageQualityPicker.SelectedIndex = defaults.ImageQuality == "standard" ? 0 : 1;
                    ApplyRetentionSettingsDraft(defaults.Retention);
                    StageDefaultCaptureFolder();
                    break;
                case SettingsSection.General:
                    ApplyGeneralSettingsDraft(defaults);
                    ResetCaptureHotkeyDraft();
                    break;
            }
            // The reset is marked as a draft edit, so it still has to go through the normal save.
            SettingsDraftEdited();
            SettingsSaveFeedback.Text = LicenseText("SettingsResetPending");
        }
        finally
        {
            _resettingSettingsPage = false;
        }
    }

    /// <summary>
    /// Finds the file's parent folder and launches it with the file preselected. Returns false if
    /// the window closed after the folder lookup. Otherwise it returns the launcher's result.
    /// </summary>
    private async Task<bool> RevealFileInExplorerAsync(StorageFile file, CancellationToken token)
    {
        var folder = await StorageFolder.GetFolderFromPathAsync(Path.GetDirectoryName(file.Path)).AsTask(token);
        token.ThrowIfCancellationRequested();
        if (_windowClosed)
        {
            return false;
        }

        var options = new FolderLauncherOptions();
        // The launcher options are tied to this window's handle before launching.
        InitializeWithWindow.Initialize(options, _windowHandle);
        options.ItemsToSelect.Add(file);
        return await Launcher.LaunchFolderAsync(folder, options);
    }

    private async Task RevealLibraryProjectAsync(ProjectLibraryRow row)
    {
        var visible = VisibleLibraryProject(row);
        if (visible is null)
        {
            return;
        }

        try
        {
            // The manifest path lookup can be cancelled by the window lifetime token. The file
            // lookup that follows has no token.
            var manifestPath = await _projectLibrary.GetManifestPathForRevealAsync(visible.Project, _lifetimeCancellation.Token);
            var file = await StorageFile.GetFileFromPathAsync(manifestPath);
            // The failure text is shown only when the launch returns false and the window is still
            // open before and after the launch.
            if (!_windowClosed &&
                !await RevealFileInExplorerAsync(file, default) &&
                !_windowClosed)
            {
                StatusText.Text = LicenseText("LibraryRevealFailed");
            }
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
        }
        catch (Exception)
        {
            // A cancellation caused by the window lifetime is swallowed above. Any other error
            // shows the same failure text as a refused launch.
            if (!_windowClosed)
            {
                StatusText.Text = LicenseText("LibraryRevealFailed");
            }
        }
    }

    private async Task ExportTutorialToLocalFileAsync(
        TutorialExportChoice choice,
        ExportEntitlement entitlement,
        TutorialExportSnapshot snapshot,
        OpenedProject project,
        long navigation)
    {
        // Compares entitlements against the one this export started with.
        bool EntitlementMatches(ExportEntitlement current) => current.Equals(entitlement);

        var xamlRoot = RootLayout.XamlRoot;
        // Only one local export can run at a time. A progress dialog that is still set blocks a
        // new one.
        if (xamlRoot is null || _localExportProgress is not null)
        {
            return;
        }

        var formatName = ExportFormatName(choice.Format);
        var remembered = false;
        var cancellation = _lifetimeCancellation.Token;
        while (CanContinueProjectExport(project, navigation))
        {
            if (!EntitlementMatches(CurrentExportEntitlement()))
            {
                // A null result ends the export. A non-null result leads to the snapshot's
                // delivery form being checked on the thread pool before continuing.
                var authorized = await AuthorizeProjectExportAsync(
                    project,
                    navigation,
                    LicenseText("TutorialExportReauthorize"),
                    EntitlementMatches);
                if (authorized is null)
                {
                    return;
                }

                var delivery = snapshot.ForDelivery();
                await Task.Run(delivery.RequireOutputCurrent, cancellation);
                if (!CanContinueProjectExport(project, navigation))
                {
                    return;
                }
            }

            if (!remembered)
            {
                try
                {
                    // The choice is recorded once. If the entitlement changes during this call,
                    // `continue` restarts the loop so reauthorization happens first.
                    await RememberTutorialExportAsync(choice, entitlement);
                }
                catch (ExportEntitlementChangedException)
                {
                    continue;
                }
                remembered = true;
            }

            var target = await PickLocalTutorialDestinationAsync(project, choice.Format, navigation);
            if (target is null)
            {
                return;
            }
            // The entitlement may have changed while the picker was open. In that case the loop
            // repeats from reauthorization.
            if (!EntitlementMatches(CurrentExportEntitlement()))
            {
                continue;
            }

            // This status is restored when the write does not succeed.
            var previousStatus = StatusText.Text;
            var progress = new LocalExportProgressDialog(
                xamlRoot,
                formatName,
                Path.GetFileName(target.Path),
                LicenseText,
                token => WriteLocalTutorialExportAsync(snapshot, choice, entitlement, target, token),
                token => VerifyLocalTutorialExportAsync(target, token),
                cancellation,
                "TutorialExportProgressTitle",
                "TutorialExportProgressWritingDetail",
                true,
                true);
            StatusText.Text = LicenseText("ExportWriteBusy", formatName);
            await ShowLocalExportProgressAsync(progress);
            if (!CanContinueProjectExport(project, navigation))
            {
                return;
            }

            StatusText.Text = progress.Succeeded
                ? LicenseText("ExportWriteComplete", formatName, target.Path)
                : previousStatus;
            // A changed source is rethrown to the caller instead of being reported here.
            if (progress.Failure is TutorialExportSourceChangedException)
            {
                throw new TutorialExportSourceChangedException();
            }
            // The loop repeats only after an entitlement change during the write or when the user
            // asks for another location. Every other outcome ends the export.
            if (progress.Failure is not ExportEntitlementChangedException && !progress.ChooseAnotherLocation)
            {
                return;
            }
        }
    }
}
