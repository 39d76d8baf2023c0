/*
 * Builds the license benefit rows and license error messages, and runs cloud planning during and
 * after a recording. Recorder planning-state events are forwarded to the HUD and live document on
 * the window's dispatcher. Cloud options are built from preferences plus a stored secret. Live
 * planning is switched off and on again around settings changes by cancelling a shared preferences
 * token source. After a recording stops, the redactions are awaited, evidence is analyzed, and the
 * cloud planner refines the finalized manifest; the result is merged and an open editor is rebound
 * without losing the user's pending step text or caret ranges.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using ValteVik.Windows.Services;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Update;
using ValteVik.Windows.VideoCompositing;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Licensing;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.Win32;
using Windows.Foundation;
using Windows.Storage;
using Windows.UI;
using WinRT.Interop;
using Windows.System;
using System.Security.Cryptography;
using Windows.Storage.Pickers;
using Windows.Graphics;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Graphics.Dwm;
using Windows.Win32.UI.WindowsAndMessaging;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Each tuple gives a glyph, a title key, a first detail key and an optional second detail key,
    /// all resolved through LicenseText. Each row is a Grid with a 24-pixel icon column and a star
    /// column holding the stacked text.
    /// </summary>
    private StackPanel BuildLicenseBenefits()
    {
        var container = new StackPanel { Spacing = 14 };
        var resources =
            global::Microsoft.UI.Xaml.Application.Current.Resources;
        // Both styles are looked up once and shared by every row's icon and secondary copy.
        var iconStyle = (Style)resources["LicenseBenefitIconStyle"];
        var copyStyle = (Style)resources["LicenseSecondaryCopyStyle"];
        // Only the first entry has a second detail key; the rest pass null and get a single copy
        // line.
        foreach ((string glyph, string title, string first, string? second) in new
                 (string, string, string, string?)[]
                 {
                     ("\uE774", "LicenseBenefitBrowserTitle",
                      "LicenseBenefitBrowserFree", "LicenseBenefitBrowserPro"),
                     ("\uE714", "LicenseBenefitVideoTitle",
                      "LicenseBenefitVideoDetail", null),
                     ("\uEB9F", "LicenseBenefitRepliesTitle",
                      "LicenseBenefitRepliesDetail", null),
                     ("\uE8A5", "LicenseBenefitGuidesTitle",
                      "LicenseBenefitGuidesDetail", null),
                     ("\uE73E", "LicenseBenefitUpdatesTitle",
                      "LicenseBenefitUpdatesDetail", null)
                 })
        {
            var row = new Grid { ColumnSpacing = 12 };
            row.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(24)
            });
            // The default star width lets the text column take the remaining width, so the
            // wrapping title has room.
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.Children.Add(new FontIcon { Glyph = glyph, Style = iconStyle });
            var text = new StackPanel { Spacing = 3 };
            text.Children.Add(new TextBlock
                              {
                                  Text = LicenseText(title),
                                  FontSize = 13.5, TextWrapping = TextWrapping.Wrap,
                                  FontWeight = FontWeights.SemiBold
                              });
            text.Children.Add(new TextBlock
                              { Text = LicenseText(first), Style = copyStyle });
            if (second != null)
            {
                text.Children.Add(new TextBlock
                                  { Text = LicenseText(second), Style = copyStyle });
            }
            // The icon stays in column 0 by default; only the text panel needs an explicit column.
            Grid.SetColumn(text, 1);
            row.Children.Add(text);
            container.Children.Add(row);
        }
        return container;
    }

    /// <summary>
    /// Picks the message in a fixed priority: an activation rejection first, then a recognized
    /// validation error, then the local error. A validation value outside the listed cases maps to
    /// null and falls through to the local mapping. A local value outside its listed cases shows
    /// the invalid-format message.
    /// </summary>
    private string DescribeLicenseError(LicenseActionError error)
    {
        if (error.Activation is { } rejection)
        {
            // For Expired, a known date is formatted as a short date in the current culture;
            // without a date a generic expiry message is used.
            return rejection.Reason switch
            {
                ActivationFailure.Unreachable => LicenseText("LicenseOffline"),
                ActivationFailure.InvalidSerial => LicenseText("LicenseSignature"),
                ActivationFailure.InvalidFingerprint =>
                    LicenseText("LicenseDeviceUnavailable"),
                ActivationFailure.Revoked => LicenseText("LicenseRevoked"),
                ActivationFailure.Expired => rejection.ExpiresAt is { } date
                    ? LicenseText("LicenseExpiredOn",
                                  date.ToString("d",
                                                CultureInfo.CurrentCulture))
                    : LicenseText("LicenseExpired"),
                ActivationFailure.EmailMismatch =>
                    LicenseText("LicenseWrongEmail"),
                ActivationFailure.NotActivated =>
                    LicenseText("LicenseNotActivated"),
                ActivationFailure.SeatsFull =>
                    string.Join("\n",
                                new[]
                                {
                                    LicenseText("LicenseSeatsFull", rejection.Used,
                                                rejection.Seats)
                                }.Concat(
                                    rejection.Devices?.OfType<
                                        ActivationDevice>().Select(
                                        device => device.Name ?? string.Empty) ??
                                    Array.Empty<string>())),
                _ => LicenseText("LicenseInvalidFormat")
            };
        }
        // Reached only when no activation rejection is present.
        if (error.Validation is { } validation)
        {
            var validationKey = validation switch
            {
                LicenseValidationError.VerifierUnavailable =>
                    "LicenseVerifierUnavailable",
                LicenseValidationError.InvalidSignature => "LicenseSignature",
                LicenseValidationError.UnsupportedVersion =>
                    "LicenseVersionUnsupported",
                LicenseValidationError.InvalidFields =>
                    "LicenseInvalidFields",
                LicenseValidationError.EmailMismatch => "LicenseWrongEmail",
                LicenseValidationError.Revoked => "LicenseRevoked",
                _ => null
            };
            if (validationKey != null)
            {
                return LicenseText(validationKey);
            }
        }
        // Also the final fallback when neither activation nor validation produced text.
        return LicenseText(error.Local switch
        {
            LocalLicenseError.DeviceUnavailable => "LicenseDeviceUnavailable",
            LocalLicenseError.NoLicense => "LicenseNotActivated",
            LocalLicenseError.StorageUnavailable => "LicenseStorageUnavailable",
            LocalLicenseError.InconsistentGrant => "LicenseInconsistentGrant",
            LocalLicenseError.PreviousSeatNotReleased =>
                "LicensePreviousSeatNotReleased",
            _ => "LicenseInvalidFormat"
        });
    }

    /// <summary>
    /// Each call adds another handler, so repeated calls would forward every planning-state change
    /// more than once.
    /// </summary>
    private void InitializeCloudPlanningPresentation()
    {
        _recorder.CloudPlanningStateChanged += HandleRecordingCloudPlanningState;
    }

    private void HandleRecordingCloudPlanningState(Guid sessionId)
    {
        // The checks and UI updates run at dispatch time on the window's queue. A state change for
        // a session that ended or was replaced before dispatch is therefore ignored.
        DispatcherQueue.TryEnqueue(() =>
        {
            if (_windowClosed || _activeSessionID != sessionId ||
                !_recordingState.CanStop)
            {
                return;
            }
            // The state is read fresh when the queued work runs rather than carried with the
            // event, so the latest state is shown.
            var state = _recorder.ReadCloudPlanningState(sessionId);
            _recordingHud?.SetCloudPlanningState(state);
            _liveDocument?.SetCloudPlanningState(state);
        });
    }

    /// <summary>
    /// Returns options only when no settings change is in progress, cloud planning is enabled, no
    /// credential recovery is pending, the endpoint parses as an absolute URI, and the stored key
    /// is not blank. In every other case it returns null, which callers pass on as planning off.
    /// </summary>
    private RecordingCloudPlanningOptions? ReadRecordingCloudPlanningOptions()
    {
        if (_changingCloudPreferences) return null;
        if (!_preferences.CloudPlanningEnabled ||
            CloudCredentialRecoveryRequired ||
            !Uri.TryCreate(
                _preferences.CloudEndpoint, UriKind.Absolute, out var endpoint))
        {
            return null;
        }
        try
        {
            var key = _secretStore.Read();
            return string.IsNullOrWhiteSpace(key)
                ? null
                : CreateCloudPlanningOptions(endpoint, key);
        }
        catch (Exception error) when (
            error is IOException or UnauthorizedAccessException
                or System.Security.Cryptography.CryptographicException
                or InvalidDataException or InvalidOperationException
                or Win32Exception)
        {
            // Only the exception type name is logged, keeping the message text out of the trace.
            Trace.TraceWarning(
                "Could not read the cloud planning credential ({0}).",
                error.GetType().Name);
            return null;
        }
    }

    /// <summary>
    /// The PreferencesLifetime token comes from _cloudPreferencesLifetime, which is created lazily
    /// here. It is shared by every options object built until CancelCloudPreferenceLifetime cancels
    /// and clears it; the next call then creates a fresh source. Audience, detail level and tone
    /// are fixed, and only the output language comes from preferences.
    /// </summary>
    private RecordingCloudPlanningOptions CreateCloudPlanningOptions(
        Uri endpoint, string key)
    {
        return new RecordingCloudPlanningOptions(
            new CloudIntelligenceConfiguration
            {
                Endpoint = endpoint,
                ApiKey = key,
                Model = _preferences.CloudModel,
                AllowsVisualAnalysis =
                    _preferences.AllowsCloudVisualAnalysis,
                PlanningTimeout = TimeSpan.FromSeconds(
                    _preferences.PlanningTimeoutSeconds),
                PreferencesLifetime = (_cloudPreferencesLifetime ??= new())
                .Token
            },
            new IntelligencePreferences
            {
                Audience = DocumentAudience.General,
                DetailLevel = DocumentDetailLevel.Balanced,
                Tone = DocumentTone.Helpful,
                OutputLanguage = _preferences.OutputLanguage
            },
            _cloudPlanner,
            CreateCloudVisualLoader);
    }

    /// <summary>
    /// For each project directory, builds an asset reader whose scanner callback creates a new
    /// WindowsSensitiveContentScanner for the requested language on every scanned PNG.
    /// </summary>
    private static CloudVisualSampleLoader CreateCloudVisualLoader(string directory)
    {
        return new CloudVisualSampleLoader(new ProjectCloudVisualAssets(
                                               directory,
                                               (language, png, token) =>
                                                   new WindowsSensitiveContentScanner(
                                                           language)
                                                       .ScanVisualSampleAsync(
                                                           png, token))
                                          .LoadAsync);
    }

    /// <summary>
    /// True if the secret is changed in any way or any cloud-related preference differs. Example:
    /// identical preferences with Preserve gives false, while only the timeout moving from 30 to 60
    /// gives true.
    /// </summary>
    private static bool CloudPreferencesChanged(
        AppPreferences previous, AppPreferences candidate,
        SecretUpdateKind secretUpdate)
    {
        return secretUpdate != SecretUpdateKind.Preserve ||
               previous.CloudPlanningEnabled !=
                   candidate.CloudPlanningEnabled ||
               previous.AllowsCloudVisualAnalysis !=
                   candidate.AllowsCloudVisualAnalysis ||
               previous.CloudEndpoint != candidate.CloudEndpoint ||
               previous.CloudModel != candidate.CloudModel ||
               previous.PlanningTimeoutSeconds !=
                   candidate.PlanningTimeoutSeconds ||
               previous.OutputLanguage != candidate.OutputLanguage;
    }

    /// <summary>
    /// The flag is set first so ReadRecordingCloudPlanningOptions yields null for the whole change.
    /// Next the preference token, the final refinement and document optimization are cancelled.
    /// With an active recording, live planning is then switched off by passing null options.
    /// Cancellation from the update is not caught here.
    /// </summary>
    private async Task PauseCloudPlanningForSettingsAsync()
    {
        _changingCloudPreferences = true;
        CancelCloudPreferenceLifetime();
        CancelFinalCloudPlanning();
        CancelDocumentOptimization();
        RefreshCloudPrivacyDisclosure();
        if (_activeSessionID is { } sessionId && _recordingState.CanStop)
        {
            await _recorder.UpdateLivePlanningAsync(
                sessionId, null, _lifetimeCancellation.Token);
        }
    }

    private async Task ResumeCloudPlanningAfterSettingsAsync()
    {
        // The flag is cleared before options are read so the new preferences are used. It is
        // cleared even when the window has closed.
        _changingCloudPreferences = false;
        if (_windowClosed)
        {
            return;
        }
        RefreshCloudPrivacyDisclosure();
        if (_activeSessionID is not { } sessionId || !_recordingState.CanStop)
        {
            return;
        }
        try
        {
            await _recorder.UpdateLivePlanningAsync(
                sessionId, ReadRecordingCloudPlanningOptions(),
                _lifetimeCancellation.Token);
        }
        catch (OperationCanceledException) when (
            _lifetimeCancellation.IsCancellationRequested)
        {
        }
    }

    /// <summary>
    /// The field is cleared before Cancel, so the next CreateCloudPlanningOptions builds a fresh
    /// source instead of reusing a cancelled one. The using disposes the old source after Cancel
    /// runs.
    /// </summary>
    private void CancelCloudPreferenceLifetime()
    {
        using var previous = _cloudPreferencesLifetime;
        _cloudPreferencesLifetime = null;
        previous?.Cancel();
    }

    /// <summary>
    /// Same swap-then-cancel pattern; RefineFinalizedRecordingAsync lazily creates the next source.
    /// </summary>
    private void CancelFinalCloudPlanning()
    {
        using var previous = _finalCloudPlanning;
        _finalCloudPlanning = null;
        previous?.Cancel();
    }

    /// <summary>
    /// Analysis starts only after the redaction manifest is ready, and is skipped if the window
    /// closed meanwhile. Evidence analysis and refinement then run one after the other.
    /// </summary>
    private async Task EnrichFinalizedCaptureAsync(
        RecordingStopResult recording, Task<SessionManifest> redactions)
    {
        var redacted = await redactions;
        if (_windowClosed)
        {
            return;
        }
        var evidence = await AnalyzeFinalizedRecordingAsync(recording);
        await RefineFinalizedRecordingAsync(recording, redacted, evidence);
    }

    private async Task RefineFinalizedRecordingAsync(
        RecordingStopResult recording,
        SessionManifest redactions,
        SessionManifest evidence)
    {
        // Nothing happens unless the window is open, the finalized manifest has at least one step
        // and cloud options are available.
        if (_windowClosed || recording.FinalizedManifest is not { } baseline ||
            baseline.Steps is not { Count: > 0 } ||
            ReadRecordingCloudPlanningOptions() is not { } options)
        {
            return;
        }
        // The job token is linked to both the window lifetime and the shared final-planning
        // source, so closing the window or CancelFinalCloudPlanning stops it. Only the linked
        // source is disposed when the method ends.
        var job = CancellationTokenSource.CreateLinkedTokenSource(
            _lifetimeCancellation.Token, (_finalCloudPlanning ??= new()).Token);
        using var _ = job;
        var token = job.Token;
        try
        {
            var source = ProjectManifestStore.FinalizedCapturePlanningSource(
                baseline, redactions, evidence);
            // The project directory is taken from the video path; the null-forgiving operator
            // assumes that path has a directory part.
            var directory = Path.GetDirectoryName(recording.VideoPath)!;
            var refined = await _cloudPlanner.RefineFinalizedAsync(
                source, options.ConfigurationForProject(directory),
                options.Preferences, token);
            // The result is dropped if the planner returned nothing, the window closed or the job
            // was cancelled during the await.
            if (refined is null || _windowClosed || token.IsCancellationRequested)
            {
                return;
            }
            var editor = CurrentEditorForCapture(directory, baseline);
            // If the same capture is open in the editor while a tutorial update is open, the
            // refinement is abandoned rather than merged.
            if (editor != null && _tutorialUpdateOpen)
            {
                return;
            }
            // A pending step id reaches the merge only when its text has changes; otherwise null
            // is passed.
            var selection = editor == null ? null : ReadPendingStepText(editor);
            var merged = await ProjectManifestStore.ApplyFinalizedCloudPlanAsync(
                directory, source, refined.Session,
                selection is { HasChanges: true } ? selection.Id : (Guid?)null,
                token, refined.VisualSourceChecks);
            if (merged is null || _windowClosed)
            {
                return;
            }
            // The editor is rebound only if the same editor object is still current after the
            // awaited merge. Otherwise only the project library is refreshed.
            if (editor != null && ReferenceEquals(
                    editor, CurrentEditorForCapture(directory, baseline)))
            {
                UpdateEditorAfterBackgroundSave(editor, merged);
            }
            await RefreshProjectLibraryAsync();
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            return;
        }
        catch (Exception error) when (
            error is IOException or InvalidDataException
                or UnauthorizedAccessException or JsonException
                or InvalidOperationException or COMException or ArgumentException)
        {
            Trace.TraceWarning(
                "Final recording refinement skipped ({0}).",
                error.GetType().Name);
        }
    }

    /// <summary>
    /// A capture matches only on the same manifest id, the same creation time and a
    /// case-insensitive equal directory. If no project is open or any of these differs, the result
    /// is null.
    /// </summary>
    private OpenedProject? CurrentEditorForCapture(string directory,
                                                   SessionManifest capture)
    {
        var editor = _openedProject;
        return editor is null ||
               editor.Manifest.Id != capture.Id ||
               editor.Manifest.CreatedAt != capture.CreatedAt ||
               !string.Equals(editor.ProjectDirectory, directory,
                              StringComparison.OrdinalIgnoreCase)
            ? null
            : editor;
    }

    /// <summary>
    /// Applies only in single-step mode with a primary row whose id exists in the project's
    /// manifest. Title and caption come from that row's draft, or are null when no draft exists.
    /// </summary>
    private PendingStepText? ReadPendingStepText(OpenedProject project)
    {
        if (!UsingProjectStepBatchActions &&
            PrimaryProjectStepRow() is { } projectRow &&
            project.Manifest.Steps.Any(step => step.Id == projectRow.Id))
        {
            var projectDraft =
                _documentTextDrafts.GetValueOrDefault(projectRow.Id);
            return new(projectRow.Id, projectDraft?.Title, projectDraft?.Caption);
        }
        return null;
    }

    /// <summary>
    /// Always swaps in the merged manifest and rebuilds the timeline. In batch mode the list is
    /// rebound only when the panel is visible and no step save is running. In single mode rebinding
    /// is skipped while the panel is hidden or any annotation, framing, crop, step save or tag save
    /// is in progress.
    /// </summary>
    private void UpdateEditorAfterBackgroundSave(
        OpenedProject editor, SessionManifest merged)
    {
        // The pending selection is read before the swap, against the rows still showing the old
        // manifest.
        var selection = ReadPendingStepText(editor);
        var updated = editor with { Manifest = merged };
        _openedProject = updated;
        ProjectNameText.Text = merged.Name;
        _recordingTimeline = RecordingTimeline.Create(
            merged, updated.RecordingPath != null,
            updated.VerifiedRecordingDuration);
        UpdateDocumentRecordingTimeline();
        if (UsingProjectStepBatchActions)
        {
            if (ProjectPanel.Visibility == Visibility.Visible &&
                !_savingDocumentStep)
            {
                BindProjectStepItems(updated, true);
                RefreshProjectStepSelection();
            }
            return;
        }
        if (ProjectPanel.Visibility != Visibility.Visible ||
            _annotationPointerID != null || _projectAnnotationText != null ||
            _annotationCanvasSaving || _savingStepFraming ||
            _framingCropStart != null ||
            PrimaryProjectStepRow() != null && !SaveStepButton.IsEnabled ||
            !SaveProjectTagsButton.IsEnabled)
        {
            return;
        }
        // Caret and selection ranges are captured before rebinding so they can be put back on the
        // same step afterwards.
        var titleSelection = (SelectedStepTitleEditor.SelectionStart,
                              SelectedStepTitleEditor.SelectionLength);
        var captionSelection = (SelectedStepCaptionEditor.SelectionStart,
                                SelectedStepCaptionEditor.SelectionLength);
        var previousSync = _syncingStepFromPlayback;
        // The flag is raised during rebinding and selection, then restored to its prior value in
        // finally, even if binding throws.
        _syncingStepFromPlayback = true;
        try
        {
            var items = BindProjectStepItems(updated, true);
            var selected = items.FirstOrDefault(item => item.Id == selection?.Id);
            // If the selected step with pending changes became skipped and is hidden from the
            // list, skipped steps are shown and the list is rebound so that step stays selected.
            if (selected is null && selection?.HasChanges == true &&
                merged.Steps.Any(step => step.Id == selection.Id &&
                                         step.IsSkipped))
            {
                _showSkippedProjectSteps = true;
                items = BindProjectStepItems(updated, true);
                selected = items.FirstOrDefault(item => item.Id == selection.Id);
            }
            // Falls back to the first item; with an empty list null is passed.
            SelectProjectStep(selected ?? items.FirstOrDefault());
            // Ranges are restored only for fields that had a draft value.
            if (selected != null && selection?.Title != null)
            {
                SelectedStepTitleEditor.Select(titleSelection.Item1,
                                               titleSelection.Item2);
            }
            if (selected != null && selection?.Caption != null)
            {
                SelectedStepCaptionEditor.Select(captionSelection.Item1,
                                                 captionSelection.Item2);
            }
        }
        finally
        {
            _syncingStepFromPlayback = previousSync;
        }
    }

    /// <summary>
    /// Requires a stoppable recording with a HUD, current steps and a project directory. An
    /// existing window is just shown again without activation.
    /// </summary>
    private void OpenLiveDocument()
    {
        if (!_recordingState.CanStop || _recordingHud is null ||
            _currentRecordingSteps is null || _recordingProjectDirectory is null)
        {
            return;
        }
        LiveDocumentWindow? controller = null;
        try
        {
            if (_liveDocument is not null)
            {
                _liveDocument.AppWindow.Show(false);
                return;
            }
            var window = new LiveDocumentWindow(
                LicenseText, _recordingProjectDirectory, _recordingHud);
            controller = window;
            window.RestoreRequested += RestoreCapturedStep;
            // The close handler clears the field only if it still refers to this window, so a
            // newer window is never cleared by an older one closing.
            window.Closed += (_, _) =>
            {
                if (ReferenceEquals(_liveDocument, window))
                {
                    _liveDocument = null;
                }
            };
            window.ApplyDraft(_currentRecordingSteps);
            window.SetCloudPlanningState(
                _recorder.ReadCloudPlanningState(
                    _currentRecordingSteps.SessionID));
            window.SetRestoreEnabled(!_captureStepEditBusy);
            window.AppWindow.Show(false);
            _liveDocument = window;
        }
        catch (Exception error)
        {
            controller?.Close();
            StatusText.Text = LicenseText("LiveDocumentOpenFailed",
                                          error.Message);
        }
    }

    /// <summary>
    /// Clearing the steps and directory as well makes OpenLiveDocument refuse to open until they
    /// are set again.
    /// </summary>
    private void CloseLiveDocument()
    {
        _liveDocument?.Close();
        _liveDocument = null;
        _currentRecordingSteps = null;
        _recordingProjectDirectory = null;
    }

    /// <summary>
    /// async void, so an exception not handled inside RunCaptureStepEditAsync is not observed by a
    /// caller.
    /// </summary>
    private async void UndoLastCapturedStep()
    {
        await RunCaptureStepEditAsync(
            session => _recorder.UndoLastStepAsync(
                session, _lifetimeCancellation.Token),
            "CaptureUndoFailure");
    }

    /// <summary>
    /// Wired to the live document's RestoreRequested; the restore note attached to the step is
    /// localized.
    /// </summary>
    private async void RestoreCapturedStep(Guid stepID)
    {
        await RunCaptureStepEditAsync(
            session => _recorder.RestoreStepAsync(
                session, stepID,
                LicenseText("LiveDocumentRestoredByAuthor"),
                _lifetimeCancellation.Token),
            "LiveDocumentRestoreFailed");
    }

    /// <summary>
    /// The dialog is tracked in _localExportProgress only while showing; the finally clears it even
    /// if ShowAsync throws. An exit requested during the export is queued only after the dialog
    /// returns, and only while the window is open; the stored revision is cleared first so the exit
    /// is requested once.
    /// </summary>
    private async Task ShowLocalExportProgressAsync(
        LocalExportProgressDialog progress)
    {
        _localExportProgress = progress;
        try
        {
            await progress.ShowAsync();
        }
        finally
        {
            _localExportProgress = null;
            if (_exitAfterLocalExportRequestRevision is { } revision &&
                !_windowClosed)
            {
                _exitAfterLocalExportRequestRevision = null;
                DispatcherQueue.TryEnqueue(async () =>
                    await RequestApplicationExitAsync(revision));
            }
        }
    }
}
