/*
 * Sets up the update section of Settings and, at startup, decides whether a saved check result can
 * be reused. InitializeAppUpdates chooses its labels according to whether the build is a
 * development build and whether an update publisher exists. CheckForUpdatesIfDueAsync loads the
 * stored state. When that state matches the current publisher and is not yet due, it displays the
 * stored result and schedules the next automatic check; in every other case it calls
 * CheckForUpdatesAsync(false).
 */
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Windows.Storage.Pickers;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.Storage;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Update;

namespace ValteVik.Windows;

public sealed partial class MainWindow {
    private void InitializeAppUpdates() {
        SettingsUpdatesHeading.Text = LicenseText("SettingsUpdatesHeading");
        CurrentVersionText.Text = LicenseText(
            "SettingsUpdatesCurrent", InstalledAppBuild.Current.UpdateDisplayVersion);
        // Status changes are delivered once politely rather than stealing Narrator focus.
        AutomationProperties.SetLiveSetting(UpdateStatusText, Microsoft.UI.Xaml.Automation.Peers.AutomationLiveSetting.Polite);
        var development = InstalledAppBuild.Current.IsDevelopment;
        // Without a publisher the button shows the downloads label and the status line stays
        // empty.
        var installable = InstalledAppBuild.UpdatePublisher is not null;
        CheckUpdatesLabel.Text = LicenseText(installable ? "SettingsUpdatesCheck" : "SettingsUpdatesDownloads");
        AutomationProperties.SetName(CheckUpdatesButton, CheckUpdatesLabel.Text);
        // The development hint takes precedence over both the installable and manual-download
        // hints.
        SettingsUpdaterHint.Text = LicenseText(development ? "SettingsUpdatesDevelopment"
            : installable ? "SettingsUpdatesHint" : "SettingsUpdatesManualDownload");
        UpdateStatusText.Text = installable ? LicenseText("SettingsUpdatesUnchecked") : string.Empty;
        ApplyUpdateButtonState();
    }

    [SuppressMessage("Reliability", "CA2007", Justification = "Cancellation-only shutdown and one foreground version probe are intentionally caught explicitly.")]
    private async Task CheckForUpdatesIfDueAsync() {
        var publisher = InstalledAppBuild.UpdatePublisher;
        // Builds without a publisher never run the automatic check.
        if (publisher is null) return;
        try {
            var state = await _updateCheckStateStore.LoadAsync(_lifetimeCancellation.Token);
            // Checked again after loading, because the window may have closed or a manual check
            // may have started during the await.
            if (_windowClosed || _checkingForUpdates) return;
            // State saved for a different publisher is ignored and a fresh check runs.
            if (state is not null && state.Publisher == publisher) {
                var latestVersion = Version.Parse(state.LatestVersion);
                var packageUri = state.PackageUri is null ? null : new Uri(state.PackageUri);
                var wait = UpdateCheckPolicy.DelayUntilDue(state, DateTimeOffset.UtcNow);
                // Stored state is reused only while it is not yet due and it has a package URI, or
                // manual handoff is not supported, or the latest version is not newer than the
                // installed one. For example, manual-handoff state with a newer version but no
                // package URI falls through to a fresh check.
                if (wait > TimeSpan.Zero && (packageUri is not null || !state.SupportsManualHandoff
                    || latestVersion <= InstalledAppBuild.Current.Version)) {
                    ApplyUpdateStatus(latestVersion, state.LastCheckedAt,
                        state.SupportsManualHandoff, packageUri);
                    ScheduleAutomaticUpdate(wait);
                    return;
                }
            }
        } catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested) {
            return;
        } catch (Exception ex) when (ex is IOException or InvalidDataException
            or UnauthorizedAccessException or JsonException) {
            // Treat damaged or unreadable state as absent and probe the update service.
        }
        // Reached when there is no usable stored state, when it is already due, or when it could
        // not be read.
        await CheckForUpdatesAsync(false);
    }
}
