/*
 * Saves the settings panel as one guarded operation. It locks the settings controls, reads a draft
 * from the editors, and checks the cloud fields, a changed project location and the capture
 * shortcut. It then hands the normalized preferences and any credential update to the settings
 * commit coordinator, and applies side effects only for values that differ from the previous
 * preferences. When cloud preferences change, cloud planning is paused for the commit and resumed
 * in the finally block, which also clears the busy flag and re-enables the controls unless the
 * window has closed. The two video methods check editing access and that the trim state is still
 * current, then save through the trim and edit paths.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Text.Json.Serialization.Metadata;
using System.Threading.Tasks;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Services;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Update;
using ValteVik.Windows.VideoCompositing;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics;
using Windows.Security.Credentials;
using Windows.UI.ViewManagement.Core;
using global::Windows.Foundation;
using global::Windows.Foundation.Metadata;
using Windows.Graphics.Imaging;
using global::Windows.Media.Core;
using global::Windows.Media.MediaProperties;
using global::Windows.Media.Playback;
using Windows.Storage;
using global::Windows.Storage.Streams;
using WinRT.Interop;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Media;
using Windows.Data.Pdf;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Media.Ocr;
using SkiaSharp;
using System.Runtime.InteropServices.WindowsRuntime;
namespace ValteVik.Windows;
public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Returns true only after a commit whose credential state needs no recovery; guard refusals,
    /// validation errors and handled exceptions all return false.
    /// </summary>
    private async Task<bool> SaveSettingsAsync()
    {
        // Refuses to start while another save, a retention pass or a media cleanup is running, or
        // after the window has closed, so two commits never overlap.
        if (_savingSettings || _applyingRetention || _cleaningUnreferencedMedia || !SettingsInputAvailable || _windowClosed)
        {
            return false;
        }

        // The busy flag is set before the try so the finally always clears it; changedCloud is
        // declared outside the try because the finally needs it to decide whether to resume cloud
        // planning.
        _savingSettings = true;
        bool changedCloud = false;
        try
        {
            // The controls stay disabled across every await below so the draft cannot be edited
            // while it is being validated and committed.
            SaveSettingsButton.IsEnabled = false;
            SettingsDetailScroll.IsEnabled = false;
            SettingsResetButton.IsEnabled = false;
            SettingsCloseButton.IsEnabled = false;
            SettingsSearchBox.IsEnabled = false;
            SettingsNavigationList.IsEnabled = false;
            EndCaptureHotkeyRecording();
            SettingsSaveFeedback.Text = LicenseText("SettingsSaving");
            ExportEntitlement settingsEntitlement = CurrentExportEntitlement();
            bool pdfAllowed = ExportEntitlementPolicy.Allows(
                settingsEntitlement,
                ProjectExportFormat.Pdf);
            // The current entitlement is applied to the brand and PDF controls before the draft is
            // read, so the draft is built against controls that match the license.
            ApplyBrandFilePresentation(settingsEntitlement);
            ApplyPdfLayoutAccess(pdfAllowed);
            SettingsPreferenceDraft candidateDraft = ReadSettingsDraft(settingsEntitlement);
            // Validated on the raw draft before normalization: the endpoint must parse, a model
            // name is required and the timeout must lie in 10 to 600 seconds inclusive, so 5 is
            // rejected while 600 passes.
            if (CloudPlanningEnabled &&
                (ReadCloudTestEndpoint() is null ||
                    string.IsNullOrWhiteSpace(CloudModelEditor.Text) ||
                    candidateDraft.Preferences.PlanningTimeoutSeconds is < 10 or > 600))
            {
                ShowSettingsSaveError(SettingsSection.Cloud, "SettingsSaveCloudInvalid");
                return false;
            }
            AppPreferences candidate =
                AppPreferencesStore.Normalize(candidateDraft.Preferences);
            Action? validateLocation = null;
            // A non-null validateLocation also records that the location changed, which later
            // decides whether the output callback is passed to the commit.
            if (candidate.ProjectLocation != _preferences.ProjectLocation)
            {
                // The default root and the other folders are gathered on the UI thread and
                // captured, so the delegate run by Task.Run touches no window state; anything it
                // throws surfaces through the await into the catch blocks.
                string standard = WindowsVideoRecorder.DefaultStorageRoot;
                IReadOnlyList<string> otherFolders =
                    OtherProjectFolders();
                validateLocation =
                    () => AppPreferencesStore.ValidateProposedProjectLocation(
                        candidate,
                        standard,
                        otherFolders);
                await Task.Run(validateLocation, _lifetimeCancellation.Token);
            }
            // The shortcut is only prepared here; CommitCaptureHotkeySave runs after the commit
            // succeeds.
            if (!PrepareCaptureHotkeySave(candidate))
            {
                ShowSettingsSaveError(
                    SettingsSection.Shortcut,
                    "SettingsSaveShortcutError");
                return false;
            }
            SecretUpdate cloudCredential = candidateDraft.Credential;
            // Counts as a PDF change when the layout differs or the default format switches to
            // "pdf"; switching away from "pdf" with the same layout does not count.
            bool pdfSettingsChanged =
                candidate.PdfLayout != _preferences.PdfLayout ||
                (candidate.DefaultExportFormat == "pdf" &&
                    _preferences.DefaultExportFormat != "pdf");
            bool brandSettingsChanged =
                candidate.BrandName != _preferences.BrandName ||
                candidate.AccentHex != _preferences.AccentHex ||
                candidate.FooterNote != _preferences.FooterNote ||
                candidate.IncludesWatermark != _preferences.IncludesWatermark ||
                candidate.WatermarkText != _preferences.WatermarkText;
            // The credential update kind is part of the comparison, so a new or cleared key alone
            // can mark cloud settings as changed.
            changedCloud = CloudPreferencesChanged(
                _preferences,
                candidate,
                cloudCredential.Kind);
            if (changedCloud)
            {
                await PauseCloudPlanningForSettingsAsync();
            }
            // The first flag holds only when PDF settings changed and PDF is the default format;
            // the second holds when any PDF or brand setting changed. It is set before the commit,
            // which receives RecordingOutputSettingsChanged only when PDF, brand or location
            // settings changed.
            _pendingOutputChange = (pdfSettingsChanged && candidate.DefaultExportFormat == "pdf", pdfSettingsChanged || brandSettingsChanged);
            AppPreferences saved = await _settingsCommitCoordinator.SaveAsync(
                candidate,
                cloudCredential,
                _lifetimeCancellation.Token,
                pdfSettingsChanged ||
                    brandSettingsChanged ||
                    validateLocation is not null
                    ? RecordingOutputSettingsChanged
                    : null);
            // The window may close during the commit; the method then returns without touching any
            // controls.
            if (_windowClosed)
            {
                return false;
            }
            // The remembered capture region and display are dropped when capture defaults were
            // reset or capture settings differ, so the next capture does not reuse an outdated
            // region.
            if (_captureDefaultsWereReset ||
                saved.Capture != _preferences.Capture)
            {
                _lastCaptureRegion = null;
                _lastCaptureRegionDisplay = null;
            }
            CommitCaptureHotkeySave();
            // The old preferences are kept for comparison; _preferences is replaced first so the
            // refreshes below read the saved values.
            AppPreferences previous = _preferences;
            _preferences = saved;
            if (saved.ShowsNotificationIcon != previous.ShowsNotificationIcon)
            {
                RefreshNotificationIcon();
            }
            if (saved.ProjectLocation != previous.ProjectLocation)
            {
                ApplyCaptureLibraryLocation();
                ResetSettingsStorageMeasurement();
                RefreshProjectLibraryAsync();
            }
            if (!saved.AutomaticRedactionEnabled)
            {
                CancelAutomaticRedaction();
            }
            ApplyPreferencesToSettings();
            // The preferences are already committed at this point, yet a changed credential that
            // still needs recovery reports a cloud error and returns false.
            if (cloudCredential.Kind != SecretUpdateKind.Preserve &&
                CloudCredentialRecoveryRequired)
            {
                ShowSettingsSaveError(
                    SettingsSection.Cloud,
                    "CloudPrivacyCredentialRecovery");
                return false;
            }
            SettingsSaveFeedback.Text = LicenseText("SettingsSaved");
            StatusText.Text = SettingsSaveFeedback.Text;
            return true;
        }
        catch (ValteVik.Windows.Storage.CaptureFolderUnavailableException)
        {
            if (!_windowClosed)
            {
                ShowSettingsSaveError(
                    SettingsSection.Storage,
                    "CaptureProjectFolderUnavailable");
            }
        }
        catch (ValteVik.Windows.Export.ExportEntitlementChangedException)
        {
            // The entitlement changed during the save, so the license presentation is refreshed
            // and a locked-brand message is shown.
            ApplyLicensePresentation();
            StatusText.Text = LicenseText("TutorialExportBrandLocked");
            SettingsSaveFeedback.Text = StatusText.Text;
        }
        catch (ValteVik.Windows.Export.ExportLicenseRequiredException)
        {
            // The PDF layout controls revert to the stored layout before the Pro-required message
            // is shown.
            SetPdfLayoutControls(_preferences.PdfLayout);
            ApplyLicensePresentation();
            StatusText.Text = LicenseText(
                "ExportProRequired",
                "PDF");
            SettingsSaveFeedback.Text = StatusText.Text;
        }
        catch (Exception ex) when (ex is OperationCanceledException && _windowClosed)
        {
        }
        catch (SettingsCommitException)
        {
            // A commit failure is treated as a lost stored key, so the cloud credential, test and
            // optimization controls are refreshed to match.
            _hasStoredApiKey = false;
            if (!_windowClosed)
            {
                RefreshCloudCredentialStatus();
                RefreshCloudTestButton();
                RefreshDocumentOptimizationButton();
                ShowSettingsSaveError(
                    SettingsSection.Cloud,
                    "CloudPrivacyCredentialRecovery");
            }
        }
        catch (Exception ex)
        {
            if (!_windowClosed)
            {
                // Cancellation after the window has closed is swallowed by the earlier filter; any
                // other failure, including cancellation while the window is open, shows its
                // message here.
                SettingsSaveFeedback.Text = LicenseText("SettingsSaveFailed", ex.Message);
                StatusText.Text = SettingsSaveFeedback.Text;
            }
        }
        finally
        {
            // changedCloud becomes true only after the early validation returns, so planning is
            // resumed only when it was paused, on success and failure alike.
            if (changedCloud)
            {
                await ResumeCloudPlanningAfterSettingsAsync();
            }
            _savingSettings = false;
            var nativeHotkeys = _captureNativeHotkeys;
            if (nativeHotkeys is not null) nativeHotkeys.Registration.Cancel();
            if (!_windowClosed)
            {
                SaveSettingsButton.IsEnabled = true;
                SettingsDetailScroll.IsEnabled = true;
                SettingsCloseButton.IsEnabled = true;
                SettingsSearchBox.IsEnabled = true;
                SettingsNavigationList.IsEnabled = true;
                UpdateSettingsActions();
                UpdateCaptureHotkeyControls();
                ApplyLicensePresentation();
            }
        }
        // Reached only after one of the catch blocks has handled an exception.
        return false;
    }

    /// <summary>
    /// Access is awaited first, which may prompt the user, so the trim state identity and the
    /// current project are checked again afterwards. Only then is the state saved with the new
    /// focus clips, and the media file's RequireCurrent check is passed along when one was given.
    /// </summary>
    private async Task<bool> EnsureProjectVideoEditingAccessAsync(
        RecordingTrimState state,
        OpenedProject project,
        RecordingFocusClips updated,
        RecordingMediaFile? input)
    {
        bool accessAllowed = await RequireVideoEditingAccessAsync();
        if (!accessAllowed ||
            !CanUseVideoFocus ||
            !ReferenceEquals(_videoTrimState, state) ||
            !IsCurrentRecordingExportProject(project))
        {
            return false;
        }
        VideoFocusFeedback.Visibility = Visibility.Collapsed;
        return await SaveVideoEditAsync(
            project,
            state with { Focus = updated },
            "VideoFocusSaveFailed",
            recordHistory: true,
            showAccessPrompt: true,
            reportFailure: error => ShowVideoFocusMessage("VideoFocusSaveFailed", error),
            null,
            null,
            input is { } media ? new Action(media.RequireCurrent) : null);
    }

    /// <summary>
    /// Moves the trim start or end to the current playback point; does nothing with no trim state,
    /// no session, a pending playback transition or denied editing access.
    /// </summary>
    private async Task NudgePlaybackWithInterlockAsync(bool start)
    {
        if (_videoTrimState is not { } trimState ||
            VideoPlaybackTransitionPending ||
            _playbackSession is not { } session ||
            !await RequireVideoEditingAccessAsync())
        {
            return;
        }
        // The session position is mapped to the source timeline before the boundary is set against
        // the original duration; a rejected boundary only shows the invalid-trim status.
        TimeSpan actual = SourcePositionForPlayback(session.Position);
        double playback = actual.TotalSeconds;
        if (trimState.Trim.TrySetBoundary(
            OriginalVideoDuration(),
            playback,
            start,
            out RecordingTrim updated))
        {
            await SaveVideoTrimAsync(updated);
        }
        else StatusText.Text = LicenseText("VideoTrimInvalid");
    }
}
