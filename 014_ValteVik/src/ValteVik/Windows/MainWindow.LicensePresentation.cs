/*
 * Projects the license manager's current status onto the main window's controls: the version
 * label, the plan text in settings, branding and PDF export availability, and the video
 * inspectors, screenshot windows and dialogs that depend on the export tier. At launch, the stored
 * license is initialized and shown, and then shown again after a due check-in. Later status-change
 * events are queued onto the window's dispatcher and redrawn only when the status differs from
 * `_presentedLicenseStatus`, the last status applied. While a trial license is active, a 30-second
 * repeating timer runs the same changed-status check.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Export;
using ValteVik.Windows.Update;
using ValteVik.Windows.VideoCompositing;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// A missing license gives a null `Tier`, which falls to the default arm, so an unlicensed
    /// window is treated exactly like an unknown tier: Trial.
    /// </summary>
    static ExportEntitlement ExportAccess(LicenseStatus status) => status.ActiveLicense?.Tier switch
    {
        LicenseTier.Pro => ExportEntitlement.Pro,
        LicenseTier.Team => ExportEntitlement.Team,
        _ => ExportEntitlement.Trial
    };

    async Task RefreshLicenseAtLaunchAsync()
    {
        try
        {
            await _licenseManager.InitializeAsync(_lifetimeCancellation.Token);
            // The window can close while initialization is awaited, so this returns before any
            // control is touched.
            if (_windowClosed)
            {
                return;
            }

            // The stored status is shown first, without waiting on the check-in. It is applied
            // again afterwards because the check-in can replace `Current`.
            ApplyLicensePresentation();
            await _licenseManager.CheckInIfDueAsync(_lifetimeCancellation.Token);
            if (!_windowClosed)
            {
                ApplyLicensePresentation();
            }
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
        }
    }

    void ApplyLicensePresentation()
    {
        var status = _licenseManager.Current;
        // The flag is true only when the previous presentation had an active license and the new
        // one has none. On the first call `_presentedLicenseStatus` is null, so it is false.
        var licenseRemoved = _presentedLicenseStatus?.ActiveLicense is not null &&
            status.ActiveLicense is null;
        // The status is recorded before anything else so that
        // `RefreshLicensePresentationIfChanged` compares against exactly what is being presented.
        _presentedLicenseStatus = status;
        if (status.ActiveLicense?.IsTrial == true)
        {
            // The timer is created once and reused. The Tick handler is attached only at creation,
            // so repeated trial presentations never stack handlers.
            if (_trialPresentationTimer is null)
            {
                _trialPresentationTimer = DispatcherQueue.CreateTimer();
                _trialPresentationTimer.Interval = TimeSpan.FromSeconds(30);
                _trialPresentationTimer.IsRepeating = true;
                _trialPresentationTimer.Tick += (_, _) => RefreshLicensePresentationIfChanged();
            }
            if (!_trialPresentationTimer.IsRunning)
            {
                _trialPresentationTimer.Start();
            }
        }
        else
        {
            // A non-trial status stops polling. The timer is null here if no trial was ever
            // presented.
            _trialPresentationTimer?.Stop();
        }

        var access = ExportAccess(status);
        // Losing the license cancels every in-progress video or background edit, so no draft
        // outlives the entitlement that allowed it.
        if (licenseRemoved)
        {
            EndProjectBackgroundPreview(true);
            CancelVideoFocusPick();
            CancelVideoFocusResize();
            CancelVideoStyleSliderDraft();
            CancelVideoPlacementDrag();
            CancelVideoTrimDrag();
            CancelVideoClipResize();
            CancelVideoTrackMove();
            CancelVideoCaptionDrag();
        }
        if (ProjectPanel.Visibility == Visibility.Visible)
        {
            RefreshProjectScreenshotBackground();
        }

        var versionState = access switch
        {
            ExportEntitlement.Pro => "LicenseVersionPro",
            ExportEntitlement.Team => "LicenseVersionTeam",
            _ => "LicenseVersionFree"
        };
        var versionText = LicenseText(versionState, InstalledAppBuild.Current.DisplayVersion);
        LicenseVersionLabel.Text = versionText;
        LicenseVersionCheck.Visibility = status.ActiveLicense is null
            ? Visibility.Collapsed : Visibility.Visible;
        AutomationProperties.SetName(LicenseVersionButton, versionText);
        ToolTipService.SetToolTip(LicenseVersionButton,
            LicenseText("LicenseVersionHelp"));
        SettingsLicensePlanName.Text = LicenseText(access switch
        {
            ExportEntitlement.Pro => "SettingsLicensePlanPro",
            ExportEntitlement.Team => "SettingsLicensePlanTeam",
            _ => "SettingsLicensePlanFree"
        });
        SettingsLicensePlanDetail.Text = status.ActiveLicense is { } license
            ? LicenseText("SettingsLicensePlanActive", license.LicensedTo)
            : LicenseText(status.StorageUnavailable
                ? "LicenseStorageUnavailable" : "SettingsLicensePlanInactive");
        var allowsBranding = ExportEntitlementPolicy.AllowsBranding(access);
        BrandUpgradeButton.Content = LicenseText("LicenseBrandLocked");
        BrandUpgradeButton.Visibility =
            allowsBranding ? Visibility.Collapsed : Visibility.Visible;
        BrandNameEditor.IsEnabled = allowsBranding;
        AccentColorPicker.IsEnabled = allowsBranding;
        FooterNoteEditor.IsEnabled = allowsBranding;
        IncludesWatermarkToggle.IsEnabled = allowsBranding;
        WatermarkTextEditor.IsEnabled = allowsBranding;
        var pdfAllowed = ExportEntitlementPolicy.Allows(access, ProjectExportFormat.Pdf);
        DefaultExportFormatPicker.PlaceholderText = LicenseText("ExportDefaultLockedPdf",
            ExportFormatName(ExportEntitlementPolicy.ResolveDefaultFormat(
                access, _preferences.DefaultExportFormat)));
        // The selection is cleared before the PDF item is disabled, so a picker never keeps a
        // disabled choice. The placeholder then shows the resolved fallback format.
        if (!pdfAllowed && DefaultExportFormatPicker.SelectedItem == DefaultPdfFormatItem)
        {
            DefaultExportFormatPicker.SelectedIndex = -1;
        }

        DefaultPdfFormatItem.IsEnabled = pdfAllowed;
        // When PDF is allowed and nothing is selected, PDF is chosen. After a downgrade and a
        // later upgrade, the picker therefore returns to PDF.
        if (pdfAllowed && DefaultExportFormatPicker.SelectedIndex < 0)
        {
            DefaultExportFormatPicker.SelectedItem = DefaultPdfFormatItem;
        }
        ApplyPdfLayoutAccess(pdfAllowed);
        ApplyBrandFilePresentation(access);
        ApplyVideoInspector();
        UpdateVideoTrimControls();
        UpdateVideoClipControls();
        UpdateCameraInspector();
        UpdateVideoCaptionInspector();
        // A snapshot is taken with `ToArray` so the loop is unaffected if the reply collection
        // changes during a refresh.
        foreach (var window in _screenshotReplies.Values.ToArray())
        {
            window.RefreshBackgroundAccess();
            window.RefreshScreenshotShareControls();
        }

        _screenshotPreview?.RefreshSharingAccess();
        _refreshCaptionDraftAccess?.Invoke();
        _refreshVideoExportAccess?.Invoke();
        _refreshLicenseDialog?.Invoke(status);
    }

    void RefreshLicensePresentationIfChanged()
    {
        // A null `_presentedLicenseStatus` means nothing has been presented yet. Skipping in that
        // case leaves the first presentation to the launch path.
        if (!_windowClosed && _presentedLicenseStatus is not null &&
            _licenseManager.Current != _presentedLicenseStatus)
        {
            ApplyLicensePresentation();
        }
    }

    /// <summary>
    /// The refresh is queued on the window's dispatcher instead of running in the caller's context,
    /// so controls are only updated from their own queue.
    /// </summary>
    void LicenseStatusChanged(object? sender, EventArgs args) =>
        DispatcherQueue.TryEnqueue(RefreshLicensePresentationIfChanged);

    async void LicenseCenter_Click(object sender, RoutedEventArgs e)
    {
        // A second click while the dialog is open, or after the window closes, does nothing.
        if (_windowClosed || _licenseDialogOpen)
        {
            return;
        }

        // The navigation revision is captured so that focus returns to the button only if no
        // project navigation happened while the dialog was open.
        var navigation = _projectNavigationRevision;
        try
        {
            await ShowLicenseCenterAsync();
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
        }
        finally
        {
            // Focus is restored only if the app is still running and the sender is still an
            // enabled, visible control attached to a XAML tree.
            if (!_windowClosed && !_applicationExitInProgress &&
                navigation == _projectNavigationRevision &&
                sender is Control { IsEnabled: true, Visibility: Visibility.Visible } focusTarget &&
                focusTarget.XamlRoot is not null)
            {
                focusTarget.Focus(FocusState.Programmatic);
            }
        }
    }
}
