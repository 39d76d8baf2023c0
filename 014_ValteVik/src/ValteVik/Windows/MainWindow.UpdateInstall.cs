/*
 * Runs the in-app update flow and fills in the privacy and branding settings panels. Update checks
 * go through CheckForUpdatesAsync, started either by the button or by a one-shot dispatcher timer
 * that is rearmed after each check. Each check result is stored and shown, and it sets
 * _offeredUpdate. ApplyUpdateButtonState then derives both update buttons from
 * _checkingForUpdates, _updateInstallCancellation and _offeredUpdate. Installing prepares the
 * offered package, checks again that the window is idle, and then hands the file off; a second
 * click on the same button cancels the install. Automatic redaction scans captured screenshots off
 * the UI thread and merges what it finds into the saved manifest, with one scan per session id,
 * while the branding code loads logo previews and discards stale ones.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI.Popups;
using SkiaSharp;
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Services;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Update;
using ValteVik.Windows.VideoCompositing;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using WinRT.Interop;
using DispatcherQueueTimer = Microsoft.UI.Dispatching.DispatcherQueueTimer;
using Path = System.IO.Path;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    private async Task CheckForUpdatesAsync(bool manual)
    {
        // Skips re-entrant checks, checks while an install runs, checks after close, and every
        // check on a development build. This return comes before the try, so the finally block
        // does not rearm the timer here.
        if (_checkingForUpdates
            || _updateInstallCancellation is not null
            || _windowClosed
            || InstalledAppBuild.Current.IsDevelopment)
        {
            return;
        }

        // The flag is set before ApplyUpdateButtonState so that the check button is disabled for
        // the whole check.
        _checkingForUpdates = true;
        ApplyUpdateButtonState();
        // Uses the window lifetime token, so closing the window cancels any download or save still
        // in flight.
        CancellationToken token = _lifetimeCancellation.Token;
        try
        {
            string? publisher = InstalledAppBuild.UpdatePublisher;
            // With no update publisher there is no feed to query. A manual click opens the setup
            // download page instead, and a background tick does nothing. The finally block also
            // skips rescheduling in this case, so such builds never poll.
            if (publisher is null)
            {
                if (manual)
                {
                    UpdateStatusText.Text = string.Empty;
                    // LaunchUriAsync returns false when no handler opened the URI, and only then
                    // is the download-failed text shown.
                    if (!await Launcher.LaunchUriAsync(UpdateFeedClient.SetupDownloadUri).AsTask(token)
                        && !_windowClosed)
                    {
                        UpdateStatusText.Text = LicenseText("SettingsUpdatesDownloadFailed");
                    }
                }
                return;
            }

            UpdateStatusText.Text = LicenseText("SettingsUpdatesChecking");
            var result = await _updateFeedClient.CheckAsync(
                InstalledAppBuild.Current.Version,
                token,
                publisher);
            // Storing and displaying the result go through one helper, which the install path
            // shares.
            await RecordUpdateCheckAsync(result, token);
            // Only manual checks also write the outcome to the main status bar.
            if (!_windowClosed && manual)
                StatusText.Text = UpdateAvailabilityText(result.LatestVersion);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
        catch (Exception error) when (
            error is HttpRequestException or TimeoutException or IOException
            or InvalidDataException or UnauthorizedAccessException
            or InvalidOperationException or System.Runtime.InteropServices.COMException)
        {
            // A manual check shows the exception message, while a background check shows only a
            // generic failure line. Exception types not listed in the filter propagate.
            if (!_windowClosed)
            {
                UpdateStatusText.Text = manual
                    ? LicenseText("SettingsUpdatesFailed", error.Message)
                    : LicenseText("SettingsUpdatesBackgroundFailed");
                if (manual)
                    StatusText.Text = LicenseText("SettingsUpdatesCheckFailed");
            }
        }
        finally
        {
            // The flag is cleared on every path after the try starts, including cancellation and
            // failure, so the buttons come back. The timer is rearmed only when a publisher
            // exists.
            _checkingForUpdates = false;
            if (!_windowClosed)
            {
                ApplyUpdateButtonState();
                if (InstalledAppBuild.UpdatePublisher is not null)
                {
                    ScheduleAutomaticUpdate(UpdateCheckPolicy.DefaultInterval);
                }
            }
        }
    }

    /// <summary>
    /// Saves the check result and then shows it. A failed save does not hide the result; it only
    /// adds a note that the state was not saved.
    /// </summary>
    private async Task RecordUpdateCheckAsync(
        UpdateCheckResult result,
        CancellationToken token)
    {
        bool saved = true;
        try
        {
            await _updateCheckStateStore.SaveAsync(result, token);
        }
        catch (Exception error) when (
            error is IOException or InvalidDataException or UnauthorizedAccessException
                or System.Text.Json.JsonException)
        {
            saved = false;
        }

        // Cancellation is checked after the save, so a cancelled check never updates the UI.
        token.ThrowIfCancellationRequested();
        if (_windowClosed)
        {
            return;
        }
        ApplyUpdateStatus(
            result.LatestVersion,
            result.CheckedAt,
            result.SupportsManualHandoff,
            result.PackageUri);
        if (!saved)
        {
            UpdateStatusText.Text += " " + LicenseText("SettingsUpdatesStateNotSaved");
        }
    }

    /// <summary>
    /// Creates the timer lazily, once, as non-repeating, and stops it when the window closes. Every
    /// call stops and restarts the timer, so only one tick is pending and the most recent delay
    /// wins. Each tick runs a background (non-manual) check.
    /// </summary>
    private void ScheduleAutomaticUpdate(TimeSpan delay)
    {
        if (_windowClosed)
        {
            return;
        }
        if (_updateCheckTimer is null)
        {
            DispatcherQueueTimer timer = DispatcherQueue.CreateTimer();
            timer.IsRepeating = false;
            timer.Tick += async (_, _) => await CheckForUpdatesAsync(manual: false);
            Closed += (_, _) => timer.Stop();
            _updateCheckTimer = timer;
        }
        _updateCheckTimer.Stop();
        _updateCheckTimer.Interval = delay;
        _updateCheckTimer.Start();
    }

    /// <summary>
    /// An update is offered for install only if it is newer, the feed supports manual handoff, and
    /// a package URI is present. For example, with 1.2.0 installed and 1.3.0 reported without
    /// handoff support, no install button appears and the legacy-feed note is appended.
    /// </summary>
    private void ApplyUpdateStatus(
        Version latest,
        DateTimeOffset checkedAt,
        bool supportsManualHandoff,
        Uri? packageUri)
    {
        bool available = latest > InstalledAppBuild.Current.Version;
        _offeredUpdate = available && supportsManualHandoff && packageUri is not null
            ? (latest, packageUri)
            : null;
        ApplyUpdateButtonState();
        string availability = UpdateAvailabilityText(latest);
        // The check time is converted to local time and formatted with the "g" pattern, which is
        // the short date and short time of the current culture.
        UpdateStatusText.Text = LicenseText(
            "SettingsUpdatesChecked", availability, checkedAt.ToLocalTime().ToString("g"));
        if (available && !supportsManualHandoff)
        {
            UpdateStatusText.Text += " " + LicenseText("SettingsUpdatesLegacyFeed");
        }
    }

    private string UpdateAvailabilityText(Version latest)
    {
        // An equal or older reported version counts as up to date.
        if (latest <= InstalledAppBuild.Current.Version)
            return LicenseText("SettingsUpdatesLatest");
        return LicenseText(
            "SettingsUpdatesFound",
            AppBuildInformation.FormatUpdateVersion(latest));
    }

    /// <summary>
    /// The check button is disabled while checking, while installing, and on development builds.
    /// The install button stays visible while an install runs even if the offer is cleared, because
    /// it doubles as the cancel button.
    /// </summary>
    private void ApplyUpdateButtonState()
    {
        CheckUpdatesButton.IsEnabled = !_checkingForUpdates
            && _updateInstallCancellation is null
            && !InstalledAppBuild.Current.IsDevelopment;
        InstallUpdateButton.IsEnabled = !_checkingForUpdates;
        InstallUpdateButton.Visibility = _offeredUpdate is null && _updateInstallCancellation is null
            ? Visibility.Collapsed
            : Visibility.Visible;
        // The label switches to the cancel text during an install, and the automation name is
        // copied from it so screen readers announce the current action.
        InstallUpdateLabel.Text = LicenseText(_updateInstallCancellation is null
            ? "SettingsUpdatesInstall" : "LibraryCancel");
        AutomationProperties.SetName(InstallUpdateButton, InstallUpdateLabel.Text);
    }

    private async void CheckUpdatesButton_Click(object sender, RoutedEventArgs e)
    {
        await CheckForUpdatesAsync(manual: true);
    }

    /// <summary>
    /// Every condition must hold: the window is open and idle, the General settings section is
    /// shown, no recording, export, picker or stop is in progress, and no unsaved settings or
    /// document text exist. All() over an empty editor collection is true. This is checked before
    /// preparing the package and again after it, because state can change during the download.
    /// </summary>
    private bool CanStartUpdateInstall()
    {
        return !_windowClosed
               && SettingsInputAvailable
               && _settingsSection == SettingsSection.General
               && !_applicationExitInProgress
               && !_closingMainWindow
               && !ExitBlockedByOperation
               && _recordingState.CanStart
               && (_stopRecordingTask is null || _stopRecordingTask.IsCompleted)
               && (_browserCaptureWindow?.CanCloseCaptureBrowser() ?? true)
               && !_projectPackagePickerOpen
               && _localExportProgress is null
               && !HasPendingSettingsDraft()
               && !HasPendingDocumentText
               && _screenshotReplies.Values.All(editor => editor.CanCloseAfterSaving);
    }

    private async void InstallUpdateButton_Click(object sender, RoutedEventArgs e)
    {
        // While an install runs, a click only cancels it.
        if (_updateInstallCancellation is { } active)
        {
            active.Cancel();
            return;
        }
        // The offer and the publisher are deconstructed here; the method returns if either is
        // missing or a check is running.
        if (_checkingForUpdates || _offeredUpdate is not (var version, var packageUri)
            || InstalledAppBuild.UpdatePublisher is not { } publisher)
        {
            return;
        }
        if (!CanStartUpdateInstall())
        {
            UpdateStatusText.Text = LicenseText("SettingsUpdatesInstallerBusy");
            return;
        }

        // The linked source also cancels when the window closes. The finally block clears the
        // field before the using disposes the source at the end of the method.
        using var operation = CancellationTokenSource.CreateLinkedTokenSource(_lifetimeCancellation.Token);
        _updateInstallCancellation = operation;
        CancellationToken token = operation.Token;
        ApplyUpdateButtonState();
        UpdateStatusText.Text = LicenseText("SettingsUpdatesPreparingInstaller");

        try
        {
            // The prepared update is disposable and is released on every exit from the try.
            using var update = await _updateFeedClient.PrepareInstallAsync(
                InstalledAppBuild.Current.Version,
                version,
                packageUri,
                publisher,
                token);
            // The fresh result can replace or clear _offeredUpdate, so that check is done before
            // deciding whether to open the package.
            await RecordUpdateCheckAsync(update.Result, token);
            if (!update.CanOpen)
            {
                // The offer-changed note is appended only when an offer still exists after the new
                // result.
                if (!_windowClosed && _offeredUpdate is not null)
                    UpdateStatusText.Text += " " + LicenseText("SettingsUpdatesOfferChanged");
                return;
            }
            if (!CanStartUpdateInstall())
            {
                if (!_windowClosed && SettingsViewIsOpen)
                {
                    SetInstallerStatus("SettingsUpdatesInstallerBusy");
                }
                return;
            }

            string? handoffStatus = null;
            // The callback stores the status key returned by the media handoff and reports success
            // when that key is non-null. A null key afterwards falls back to the failed-installer
            // key.
            await update.OpenAsync(async (path, cancellation) =>
            {
                handoffStatus = await OpenMediaForUpdateInstallAsync(path, cancellation);
                return handoffStatus is not null;
            }, token);
            if (!_windowClosed)
            {
                SetInstallerStatus(handoffStatus ?? "SettingsUpdatesInstallerFailed");
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            // Cancellation shows a message only while the settings view is open.
            if (!_windowClosed && SettingsViewIsOpen)
            {
                SetInstallerStatus("SettingsUpdatesInstallerCancelled");
            }
        }
        catch (UpdateDescriptorChangedException)
        {
            if (!_windowClosed)
            {
                SetInstallerStatus("SettingsUpdatesInstallerChanged");
            }
        }
        catch (Exception error) when (
            error is HttpRequestException or TimeoutException or IOException
            or InvalidDataException or UnauthorizedAccessException
            or InvalidOperationException or System.Runtime.InteropServices.COMException)
        {
            if (!_windowClosed)
            {
                SetInstallerStatus("SettingsUpdatesInstallerError", error.Message);
            }
        }
        finally
        {
            // Clearing the field first lets ApplyUpdateButtonState restore the install label and
            // re-enable checks. The timer is then rearmed for the default interval.
            _updateInstallCancellation = null;
            if (!_windowClosed)
            {
                ApplyUpdateButtonState();
                ScheduleAutomaticUpdate(UpdateCheckPolicy.DefaultInterval);
            }
        }
    }

    /// <summary>
    /// Runs the launch on the dispatcher thread and reports back through a TaskCompletionSource.
    /// The result is null on success or a status key on failure, and cancellation or listed errors
    /// are forwarded to the task. RunContinuationsAsynchronously keeps the awaiting code from
    /// running inline inside the dispatcher callback.
    /// </summary>
    private Task<string?> OpenInstallerFileAsync(string path, CancellationToken token)
    {
        var operation = new TaskCompletionSource<string?>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        bool queued = DispatcherQueue.TryEnqueue(async () =>
        {
            try
            {
                StorageFile file = await StorageFile.GetFileFromPathAsync(path).AsTask(token);
                token.ThrowIfCancellationRequested();
                var options = new LauncherOptions
                {
                    TargetApplicationPackageFamilyName = AppInstallerPackageFamily
                };
                // When the target package family equals this app's own family, the method reports
                // the already-running key and does not launch.
                if (options.TargetApplicationPackageFamilyName
                    == global::Windows.ApplicationModel.Package.Current.Id.FamilyName)
                {
                    operation.TrySetResult("SettingsUpdatesInstallerAlreadyRunning");
                    return;
                }
                bool launched = await Launcher.LaunchFileAsync(file, options).AsTask(token);
                operation.TrySetResult(launched ? null : "SettingsUpdatesInstallerLaunchFailed");
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                operation.TrySetCanceled(token);
            }
            catch (Exception error) when (
                error is IOException or InvalidDataException or UnauthorizedAccessException
                    or System.Runtime.InteropServices.COMException
                    or InvalidOperationException)
            {
                operation.TrySetException(error);
            }
        });
        // If the dispatcher queue rejects the work item, the task still completes, with the
        // launch-failed key.
        if (!queued)
        {
            operation.TrySetResult("SettingsUpdatesInstallerLaunchFailed");
        }
        return operation.Task;
    }

    /// <summary>
    /// Shows the localized text in the settings panel and copies it to the main status bar.
    /// </summary>
    private void SetInstallerStatus(string key, params object?[] args)
    {
        UpdateStatusText.Text = LicenseText(key, args);
        StatusText.Text = UpdateStatusText.Text;
    }
    private void InitializeAutomaticRedactionSettings()
    {
        PrivacyLocalHeading.Text = LicenseText("PrivacyLocalHeading");
        AutomaticRedactionToggle.Header = LicenseText("PrivacyAutomaticRedaction");
        AutomaticRedactionDescription.Text = LicenseText("PrivacyAutomaticRedactionDetail");
        PrivacyPasswordTitle.Text = LicenseText("PrivacyPasswordTitle");
        PrivacyPasswordDetail.Text = LicenseText("PrivacyPasswordDetail");
        PrivacyExportRedactionTitle.Text = LicenseText("PrivacyExportRedactionTitle");
        PrivacyExportRedactionDetail.Text = LicenseText("PrivacyExportRedactionDetail");
        PrivacySystemHeading.Text = LicenseText("PrivacySystemHeading");
        PrivacySystemDetail.Text = LicenseText("PrivacySystemDetail");
        OpenPrivacySettingsButton.Content = LicenseText("PrivacyOpenSystemSettings");
        OpenPrivacySettingsButton.Click += async (_, _) =>
        {
            bool opened = await TryLaunchApplicationUriAsync(
                new Uri("ms-settings:privacy"));
            // The window may close while the settings app is launching, so the UI is left
            // untouched then.
            if (_windowClosed)
            {
                return;
            }
            // The error line is visible only when the launch returned false.
            PrivacySettingsError.Text = opened
                ? string.Empty
                : LicenseText("PrivacySystemSettingsUnavailable");
            PrivacySettingsError.Visibility = opened
                ? Visibility.Collapsed
                : Visibility.Visible;
        };
    }
    /// <summary>
    /// The field is detached before cancelling, so a later BeginAutomaticRedaction creates a new
    /// source. Every running scan that shares the old token is cancelled.
    /// </summary>
    private void CancelAutomaticRedaction()
    {
        CancellationTokenSource? policy = _automaticRedactionPolicy;
        _automaticRedactionPolicy = null;
        policy?.Cancel();
        policy?.Dispose();
    }

    /// <summary>
    /// Starts a background scan only when the preference is on, the window is open, and at least
    /// one captured step has a screenshot. Otherwise it returns a task that has already completed
    /// with null.
    /// </summary>
    private Task<SessionManifest?> BeginAutomaticRedaction(RecordingStopResult capture)
    {
        SessionManifest? baseline = capture.FinalizedManifest;
        bool recognitionRequired = baseline?.Steps.Any(step =>
            step.ScreenshotFile is not null
            && RecordingStepUpdate.IsCapturedStep(step)) == true;
        if (!_preferences.AutomaticRedactionEnabled
            || _windowClosed
            || !recognitionRequired)
        {
            return Task.FromResult<SessionManifest?>(null);
        }

        // At most one scan runs per manifest id; a repeated call returns the pending task.
        if (_pendingRedactionScans.TryGetValue(baseline!.Id, out Task<SessionManifest?>? pending))
        {
            return pending;
        }
        var completion = new TaskCompletionSource<SessionManifest?>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        // The entry is registered before the scan starts, so any call made meanwhile reuses this
        // task.
        _pendingRedactionScans.Add(baseline.Id, completion.Task);
        // All scans share one policy source until CancelAutomaticRedaction replaces it.
        CancellationTokenSource policy =
            _automaticRedactionPolicy ?? (_automaticRedactionPolicy = new CancellationTokenSource());
        // Started without awaiting; the caller sees the outcome only through the completion task.
        _ = ApplyAutomaticRedactionAsync(
            Path.GetDirectoryName(capture.VideoPath)!,
            baseline,
            policy.Token,
            completion);
        return completion.Task;
    }

    /// <summary>
    /// Cancelled either by the window lifetime or by the shared redaction policy.
    /// </summary>
    private async Task ApplyAutomaticRedactionAsync(
        string directory,
        SessionManifest baseline,
        CancellationToken policy,
        TaskCompletionSource<SessionManifest?> complete)
    {
        using CancellationTokenSource job =
            CancellationTokenSource.CreateLinkedTokenSource(_lifetimeCancellation.Token, policy);
        CancellationToken token = job.Token;
        SessionManifest? saved = null;
        try
        {
            string manifestPath = Path.Combine(directory, "session.json");
            OpenedProject project = await _projectLibrary.OpenSavedCaptureAsync(
                new SavedCaptureProject(manifestPath, baseline),
                token);
            (bool hasOcr, Dictionary<Guid, DetectedRedactions> detected) = await Task.Run(
                () => ScanRecordingScreenshotsAsync(project, baseline, token),
                token);
            if (_windowClosed || token.IsCancellationRequested)
            {
                return;
            }
            if (detected.Count > 0)
            {
                // When an editor for this capture is open and the user is mid-edit (a pointer,
                // annotation text, a canvas save, a framing save or a crop start), the current
                // primary step id is passed to the store; otherwise null is passed.
                Guid? targetStepId = CurrentEditorForCapture(directory, baseline) is not null
                    && (_annotationPointerID is not null
                        || _projectAnnotationText is not null
                        || _annotationCanvasSaving
                        || _savingStepFraming
                        || _framingCropStart is not null)
                    ? PrimaryProjectStepRow()?.Id
                    : null;
                saved = await ProjectManifestStore.ApplyFinalizedRedactionsAsync(
                    directory,
                    baseline,
                    detected,
                    targetStepId,
                    token);
                if (saved is not null && !_windowClosed)
                {
                    OpenedProject? editor =
                        CurrentEditorForCapture(directory, baseline);
                    // The editor is refreshed only if its manifest is older than the saved one, so
                    // newer in-memory state is not replaced.
                    if (editor is not null && editor.Manifest.UpdatedAt < saved.UpdatedAt)
                    {
                        UpdateEditorAfterBackgroundSave(editor, saved);
                    }
                    await RefreshProjectLibraryAsync();
                }
            }
            // The OCR-unavailable notice appears only when the user is viewing this capture.
            if (!hasOcr && !_windowClosed
                && CurrentEditorForCapture(directory, baseline) is not null)
            {
                StatusText.Text = LicenseText("PrivacyOcrUnavailable");
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
        catch (Exception error) when (error is IOException or InvalidDataException
            or UnauthorizedAccessException or System.Text.Json.JsonException
            or InvalidOperationException or System.Runtime.InteropServices.COMException)
        {
            // Only the exception type name is logged.
            Trace.TraceWarning("Automatic recording redaction skipped ({0}).",
                error.GetType().Name);
        }
        finally
        {
            // The entry is always removed and the completion always set, with null after a cancel,
            // a failure or no detections, so awaiting callers never hang.
            _pendingRedactionScans.Remove(baseline.Id);
            complete.TrySetResult(saved);
        }
    }

    /// <summary>
    /// Returns whether text recognition is available, plus detected regions keyed by step id.
    /// </summary>
    private static async Task<(bool HasOcr, Dictionary<Guid, DetectedRedactions> Detected)>
        ScanRecordingScreenshotsAsync(
            OpenedProject project,
            SessionManifest baseline,
            CancellationToken token)
    {
        var scanner = new WindowsSensitiveContentScanner(baseline.SourceLanguage);
        var detected = new Dictionary<Guid, DetectedRedactions>();
        foreach (CaptureStep step in baseline.Steps
            .Where(RecordingStepUpdate.IsCapturedStep))
        {
            token.ThrowIfCancellationRequested();
            // Steps are skipped unless the project maps them to a screenshot whose file name
            // matches the manifest entry, compared case-insensitively.
            if (!project.ScreenshotPaths.TryGetValue(step.Id, out string? screenshot)
                || !string.Equals(Path.GetFileName(screenshot), step.ScreenshotFile,
                    StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            try
            {
                // The media version is read before and after detection, and results are kept only
                // if it did not change. For example, if v1 is read, the file is rewritten to v2
                // during OCR, and v2 is read after, the regions are dropped.
                if (ProjectMediaVersion.Read(screenshot) is not { } version)
                {
                    continue;
                }
                var regions = await scanner.DetectAsync(step, screenshot, token)
                    .ConfigureAwait(false);
                if (regions.Count > 0)
                {
                    if (ProjectMediaVersion.Read(screenshot) == version)
                    {
                        detected.Add(step.Id, new DetectedRedactions(version, regions));
                    }
                }
            }
            catch (Exception error) when (error is IOException
                or InvalidDataException or UnauthorizedAccessException
                or System.Runtime.InteropServices.COMException)
            {
                // A failure on one screenshot is logged and the loop moves on to the next step.
                Trace.TraceWarning("Local OCR skipped one screenshot ({0}).",
                    error.GetType().Name);
            }
        }
        return (scanner.CanRecognizeText, detected);
    }

    private void ApplyBrandFilePresentation(ExportEntitlement entitlement)
    {
        // Accent first, then presets, then the logo.
        ApplyBrandAccentPresentation();
        ApplyBrandPresetPresentation(entitlement);
        ApplyBrandLogoPresentation(entitlement);
    }

    /// <summary>
    /// The logo buttons need the branding entitlement and also follow whether SaveSettingsButton is
    /// enabled. The remove button is shown only while a logo is stored.
    /// </summary>
    private void ApplyBrandLogoPresentation(ExportEntitlement entitlement)
    {
        bool allowed = ExportEntitlementPolicy.AllowsBranding(entitlement);
        // Preferences store "no logo" as an empty string.
        string? encoded = _preferences.BrandLogoBase64 is { Length: > 0 } logo ? logo : null;
        BrandLogoTitle.Text = LicenseText("BrandLogoTitle");
        BrandLogoHint.Text = LicenseText("BrandLogoHint");
        BrandLogoStatusText.Text = LicenseText(encoded is null ? "BrandLogoNone" : "BrandLogoConfigured");
        ChooseBrandLogoButton.Content = LicenseText("BrandLogoChoose");
        RemoveBrandLogoButton.Content = LicenseText("BrandLogoRemove");
        ChooseBrandLogoButton.IsEnabled = allowed && SaveSettingsButton.IsEnabled;
        RemoveBrandLogoButton.IsEnabled = ChooseBrandLogoButton.IsEnabled;
        RemoveBrandLogoButton.Visibility = encoded is null
            ? Visibility.Collapsed
            : Visibility.Visible;

        // Without the entitlement the preview value is null, which hides the preview even when a
        // logo is stored.
        string? previewValue = allowed ? encoded : null;
        // An unchanged value skips the reload, so repeated refreshes do not decode the logo again.
        if (_brandLogoPreviewValue == previewValue)
        {
            return;
        }
        _brandLogoPreviewValue = previewValue;
        // The preview stays hidden and the status text visible until loading succeeds.
        BrandLogoPreview.Source = null;
        BrandLogoPreview.Visibility = Visibility.Collapsed;
        BrandLogoStatusText.Visibility = Visibility.Visible;
        if (previewValue is not null)
        {
            _ = LoadBrandLogoPreviewAsync(previewValue);
        }
    }

    /// <summary>
    /// After each await the stored preference is compared with the value being loaded, and a load
    /// that is out of date returns without touching the UI.
    /// </summary>
    private async Task LoadBrandLogoPreviewAsync(string encoded)
    {
        try
        {
            using BrandLogoImage preview = BrandLogoImage.Decode(encoded);
            if (_preferences.BrandLogoBase64 != encoded || _windowClosed)
            {
                return;
            }
            using var stream = new InMemoryRandomAccessStream();
            // PNG encoding of the decoded BGRA pixels runs on the thread pool and writes into the
            // in-memory stream.
            global::Windows.Graphics.Imaging.BitmapEncoder encoder = await Task.Run(async () =>
            {
                global::Windows.Graphics.Imaging.BitmapEncoder encoder =
                    await global::Windows.Graphics.Imaging.BitmapEncoder.CreateAsync(
                        global::Windows.Graphics.Imaging.BitmapEncoder.PngEncoderId,
                        stream);
                encoder.SetPixelData(
                    global::Windows.Graphics.Imaging.BitmapPixelFormat.Bgra8,
                    global::Windows.Graphics.Imaging.BitmapAlphaMode.Straight,
                    (uint)preview.BitmapSize.Width,
                    (uint)preview.BitmapSize.Height,
                    BrandLogoImage.LogicalSize,
                    BrandLogoImage.LogicalSize,
                    preview.DecodePixels());
                await encoder.FlushAsync();
                return encoder;
            });
            _ = encoder;
            if (_preferences.BrandLogoBase64 != encoded || _windowClosed)
            {
                return;
            }
            // The stream is rewound because encoding left its position at the end.
            stream.Seek(0);
            var bitmap = new BitmapImage();
            await bitmap.SetSourceAsync(stream);
            if (_preferences.BrandLogoBase64 != encoded || _windowClosed)
            {
                return;
            }
            BrandLogoPreview.Source = bitmap;
            BrandLogoPreview.Visibility = Visibility.Visible;
            BrandLogoStatusText.Visibility = Visibility.Collapsed;
        }
        catch (Exception error) when (IsBrandLogoError(error))
        {
            Trace.TraceWarning("Branding settings preview skipped ({0}).",
                error.GetType().Name);
        }
    }

    private async void ChooseBrandLogo_Click(object sender, RoutedEventArgs e)
    {
        await ChangeBrandLogoAsync(removing: false);
    }

    private async void RemoveBrandLogo_Click(object sender, RoutedEventArgs e)
    {
        await ChangeBrandLogoAsync(removing: true);
    }

    /// <summary>
    /// Lists the exception types treated as recoverable logo failures.
    /// </summary>
    private static bool IsBrandLogoError(Exception error)
    {
        return error is IOException or InvalidDataException or UnauthorizedAccessException
            or InvalidOperationException or ArgumentException or FormatException
            or System.Runtime.InteropServices.COMException;
    }

    /// <summary>
    /// Throws BrandLogoLicenseRequiredException when the current entitlement does not allow
    /// branding.
    /// </summary>
    private void RequireBranding()
    {
        if (!ExportEntitlementPolicy.AllowsBranding(CurrentExportEntitlement()))
        {
            throw new BrandLogoLicenseRequiredException();
        }
    }

    private void SetBrandLogoMessage(string text)
    {
        BrandLogoMessageText.Text = text;
        // Empty text hides the message line.
        BrandLogoMessageText.Visibility = text.Length == 0
            ? Visibility.Collapsed
            : Visibility.Visible;
    }

    private void ApplyBrandPresetPresentation(ExportEntitlement entitlement)
    {
        // Without shared-preset entitlement, the import and export actions are hidden and an
        // upgrade button is shown in their place. The import and export buttons also follow
        // whether SaveSettingsButton is enabled.
        bool shared = ExportEntitlementPolicy.AllowsSharedBrandPresets(entitlement);
        BrandPresetTitle.Text = LicenseText("BrandPresetTitle");
        BrandPresetSharedLabel.Text = LicenseText("BrandPresetSharedLabel");
        BrandPresetHint.Text = LicenseText(shared ? "BrandPresetHint" : "BrandPresetLocked");
        BrandPresetActions.Visibility = shared ? Visibility.Visible : Visibility.Collapsed;
        BrandPresetUpgradeButton.Visibility = shared ? Visibility.Collapsed : Visibility.Visible;
        BrandPresetUpgradeButton.Content = LicenseText("BrandPresetUpgrade");
        ImportBrandPresetButton.Content = LicenseText("BrandPresetImport");
        ExportBrandPresetButton.Content = LicenseText("BrandPresetExport");
        ImportBrandPresetButton.IsEnabled = shared && SaveSettingsButton.IsEnabled;
        ExportBrandPresetButton.IsEnabled = ImportBrandPresetButton.IsEnabled;
    }
}
