/*
 * Exports edited recordings as video or SRT captions, installs the example project, manages
 * general and language-restart settings, and builds the Google Drive connection panel. Both export
 * paths follow the same order: choose settings or a target, read the duration off the UI thread,
 * then hand a per-attempt callback to RunRecordingExportWithProgressAsync. That callback picks the
 * browser-tutorial or trimmed-recording exporter. After every await, the navigation stamp and the
 * current project are checked again, so a stale export stops quietly. The Drive panel shares
 * _driveConnection and _driveAuthorization: ReloadGoogleDriveConnection refreshes the first, and
 * PresentGoogleDriveSettings renders both into the controls.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Globalization;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Interop;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.Win32;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Update;
using Windows.ApplicationModel.DataTransfer;
using Windows.Data.Json;
using Windows.Graphics;
using Windows.Media;
using Windows.Media.MediaProperties;
using Windows.Media.Transcoding;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Graphics.Gdi;
using Windows.Win32.UI.Input.KeyboardAndMouse;
using Windows.Win32.UI.WindowsAndMessaging;
using Microsoft.Graphics.Canvas;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Text;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using ApplicationSplitView = Microsoft.UI.Xaml.Controls.SplitView;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Web.WebView2.Core;
using Microsoft.Windows.AppNotifications;
using Microsoft.Windows.AppNotifications.Builder;
using Microsoft.Windows.AppLifecycle;
using Microsoft.Windows.Storage.Pickers;
using Color = Windows.UI.Color;
using FrameworkElementOffset = Microsoft.UI.Xaml.FrameworkElement;
using RoundedRectangle = Microsoft.UI.Xaml.Shapes.Rectangle;
using MediaBrush = Microsoft.UI.Xaml.Media.Brush;
using MediaColor = Windows.UI.Color;
using MediaFontFamily = Microsoft.UI.Xaml.Media.FontFamily;
using MediaPointer = Microsoft.UI.Xaml.Input.Pointer;
using MediaPoint = Windows.Foundation.Point;
using MediaStretch = Microsoft.UI.Xaml.Media.Stretch;
using CanvasStroke = Windows.UI.Input.Inking.InkStroke;
using Thickness = Microsoft.UI.Xaml.Thickness;
using HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment;
using Visibility = Microsoft.UI.Xaml.Visibility;
using TextWrapping = Microsoft.UI.Xaml.TextWrapping;
using FontWeights = Microsoft.UI.Text.FontWeights;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Renders the edited recording to a user-chosen file. It runs four steps in order: settings
    /// dialog, save target, duration read, then the progress-wrapped render. The navigation value
    /// is rechecked by CanContinueProjectExport after each dialog, so leaving the project while a
    /// picker is open ends the export without a message. preserveSelection is handed to the
    /// settings chooser only.
    /// </summary>
    private async Task PublishEditedVideoAsync(
        OpenedProject project,
        RecordingExportSource source,
        long navigation,
        RecordingOverlaySelection overlays,
        RecordingVideoExportSettings draft,
        Action<RecordingVideoExportSettings> preserveSelection)
    {
        var browser = HasBrowserTutorial(project);
        // Only browser tutorials pass skipped steps to the renderer. OfType<double> keeps only
        // steps that carry a time, so a skipped step with no recording time is dropped.
        var skippedSteps = browser
            ? project.Manifest.Steps.Where(step => step.IsSkipped)
                .Select(step => step.RecordingTime).OfType<double>().ToArray()
            : [];
        // The render lambdas below read this local rather than the source object.
        var path = source.Path;
        var settings = await ChooseVideoExportSettingsAsync(source, project, false, draft, preserveSelection);
        // A null result means the settings dialog was dismissed. Returning here leaves nothing on
        // disk.
        if (settings is null || !CanContinueProjectExport(project, navigation)) return;
        var target = await ChooseRecordingExportTargetAsync(source, project, settings.Extension, false);
        if (target is null || !CanContinueProjectExport(project, navigation)) return;
        var lifetime = _lifetimeCancellation.Token;
        // The duration is read on the thread pool with the window-lifetime token, so closing the
        // window cancels both the read and the Task.Run.
        var duration = await Task.Run(() => source.ReadDuration(lifetime), lifetime);
        // After the background read, the project must also still be the one the export was started
        // for.
        if (!CanContinueProjectExport(project, navigation) || !IsCurrentRecordingExportProject(project)) return;
        // The callback runs once per attempt and writes to attempt.Path. The browser branch
        // renders with pointer, keystroke and subtitle overlays and the skipped-step times. The
        // trimmed branch hands subtitles to the exporter and passes a music-duration probe.
        var rendered = await RunRecordingExportWithProgressAsync(project, source, target, false,
            "ExportEditedVideo", "ExportEditedVideoBusy", (attempt, token) => browser
                ? BrowserTutorialExporter.SaveAsync(path, duration, attempt.Path,
                    CurrentExportEntitlement, (original, plan, g, cancellation) =>
                        RecordingMp4Composition.RenderBrowserMp4Async(original, plan, g,
                            project.Manifest.SourceLanguage, overlays.Subtitles, cancellation, overlays.Pointer,
                            overlays.Pointer, overlays.Keystrokes, skippedSteps), token,
                    RecordingMp4Composition.HasPlacedMediaAudioAsync, settings, attempt)
                : TrimmedRecordingExporter.SaveAsync(path, duration, attempt.Path, overlays.Subtitles,
                    CurrentExportEntitlement, (original, plan, e, cancellation) =>
                        RecordingMp4Composition.RenderTrimmedMp4Async(original, plan, e,
                            project.Manifest.SourceLanguage, cancellation, overlays.Pointer, overlays.Keystrokes),
                        token, RecordingMusicInput.DurationAsync, RecordingMp4Composition.HasPlacedMediaAudioAsync, settings, attempt));
        // A null result from the progress runner means no file was produced, so no completion
        // report is shown.
        if (rendered is not null) ReportVideoExportResult(project, rendered, "ExportEditedVideoComplete");
    }

    /// <summary>
    /// Writes the edited recording's captions as an .srt file. Captions are loaded before any file
    /// dialog appears, so an empty result only updates the status text and never asks for a target.
    /// </summary>
    private async Task PublishEditedRecordingCaptionsAsync(
        OpenedProject project,
        RecordingExportSource source,
        long navigation)
    {
        var token = _lifetimeCancellation.Token;
        var browser = HasBrowserTutorial(project);
        var path = source.Path;
        var duration = await Task.Run(() => source.ReadDuration(token), token);
        if (!CanContinueProjectExport(project, navigation) || !IsCurrentRecordingExportProject(project)) return;
        var captions = await Task.Run(async () =>
        {
            // The confirmed-contents handle stays open for the whole load and is disposed when the
            // lambda returns.
            using var _ = await source.OpenConfirmedContentsAsync(token);
            // A browser project with no readable tutorial edits is an error, not an empty caption
            // list. Trimmed recordings may legitimately return zero captions.
            return browser
                ? (await RecordingTutorialPreview.LoadAsync(path, duration, token))?.Captions
                    ?? throw new InvalidDataException(
                        "The project does not contain supported browser tutorial edits.")
                : await TrimmedRecordingExportPlan.LoadCaptionsAsync(path, duration, token,
                    RecordingMusicInput.DurationAsync, source.UsesUnsavedStandardCanvas);
        }, token);
        if (!CanContinueProjectExport(project, navigation) || !IsCurrentRecordingExportProject(project)) return;
        // RequireCurrent and the entitlement check run after the background load, because either
        // may have changed during the await. A lost video-editing entitlement surfaces as
        // ExportEntitlementChangedException.
        source.RequireCurrent();
        if (!ExportEntitlementPolicy.AllowsVideoEditing(CurrentExportEntitlement()))
            throw new ExportEntitlementChangedException();
        if (captions.Count == 0)
        {
            StatusText.Text = LicenseText("ExportCaptionsEmpty");
            return;
        }
        // The extension is fixed to .srt, so no settings dialog is involved.
        var target = await ChooseRecordingExportTargetAsync(source, project, ".srt", false);
        if (target is null || !CanContinueProjectExport(project, navigation)) return;
        var saved = await RunRecordingExportWithProgressAsync(project, source, target, false,
            "ExportCaptions", "ExportCaptionsBusy", async (attempt, cancellation) =>
            {
                // Re-reads the source only while the explicit save target is open and progress UI runs.
                var exported = browser
                    ? await BrowserTutorialExporter.SaveCaptionsAsync(path, duration, attempt.Path,
                        CurrentExportEntitlement, cancellation, attempt)
                    : await TrimmedRecordingExporter.SaveCaptionsAsync(path, duration, attempt.Path,
                        CurrentExportEntitlement, cancellation, RecordingMusicInput.DurationAsync, attempt);
                // A false result from either exporter is reported as a changed source and thrown,
                // so the progress runner treats it as failure rather than success.
                if (!exported) throw new RecordingExportSourceChangedException();
            });
        // The saved path is shown only if the user is still on the same project.
        if (saved is not null && IsCurrentRecordingExportProject(project))
            StatusText.Text = $"{LicenseText("ExportCaptionsSaved")} · {saved.Path}";
    }

    // SAFETY: Snapshot every edit on the direct UI workspace once. The off-thread validator/render then
    // consumes this immutable capture; `_videoTrimState` can be mutated by preview events while the
    // blocking confirmation and render still run, and direct export is excluded during commit.
    private async Task<RecordingExportSource> CaptureEditedRecordingSourceAsync(OpenedProject project)
    {
        // Both fields are read before the first await. This pins the workspace state as it was at
        // the call, even if preview events replace _videoTrimState later.
        var recording = _editorRecordingFile;
        var edits = _videoTrimState;
        var token = _lifetimeCancellation.Token;
        // The recording is read synchronously and narration asynchronously, both under the
        // lifetime token. Their results are handed to CaptureEdited as the expected inputs.
        var opened = ReadEditorRecording(project, token);
        var narration = await ReadEditorNarrationAsync(project, token);
        var source = await Task.Run(() => RecordingExportSource.CaptureEdited(
            project, recording, edits, token, openedRecording: opened, expectedNarration: narration), token);
        // The snapshot is confirmed before it is returned, so callers receive a source whose
        // contents have already been checked.
        await source.ConfirmContentsAsync(token);
        return source;
    }

    /// <summary>
    /// Builds the localized example text with exactly three steps. The keys run ExampleStep1Target
    /// through ExampleStep3Caption.
    /// </summary>
    private ExampleProjectText ReadExampleProjectText() => new(
        LicenseText("ExampleProjectLocale"),
        LicenseText("ExampleProjectName"),
        LicenseText("ExampleProjectTag"),
        Enumerable.Range(1, 3).Select(step => new ExampleStepText(
            LicenseText($"ExampleStep{step}Target"),
            LicenseText($"ExampleStep{step}Title"),
            LicenseText($"ExampleStep{step}Caption"))).ToArray());

    /// <summary>
    /// Installs and opens the example project, but only while the library has no projects.
    /// _openingLibraryProject and the disabled button block re-entry until the finally block runs.
    /// </summary>
    private async void OpenExampleProjectButton_Click(object sender, RoutedEventArgs e)
    {
        if (!CanManageLibraryProjects() || _librarySnapshot.Projects.Count != 0) return;
        _openingLibraryProject = true;
        OpenExampleProjectButton.IsEnabled = false;
        try
        {
            StatusText.Text = LicenseText("LibraryOpening");
            var opened = await _projectLibrary.InstallExampleAsync(
                ReadExampleProjectText(),
                _lifetimeCancellation.Token);
            // The window or library panel may have gone during the install. In that case the
            // result is neither opened nor refreshed.
            if (_windowClosed || LibraryPanel.Visibility != Visibility.Visible) return;
            // A null install result refreshes the library list instead of opening anything.
            if (opened is null)
            {
                await RefreshProjectLibraryAsync();
                return;
            }
            await OpenProjectInEditorAsync(opened);
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested) { }
        catch (Exception ex)
        {
            if (!_windowClosed && LibraryPanel.Visibility == Visibility.Visible)
                StatusText.Text = LicenseText("LibraryExampleFailed", ex.Message);
        }
        finally
        {
            _openingLibraryProject = false;
            if (!_windowClosed) OpenExampleProjectButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// The tag of the language currently selected in the picker. It falls back to the saved
    /// preference when nothing is selected or the tag is not a string.
    /// </summary>
    private string DraftInterfaceLanguage =>
        (SettingsLanguagePicker.SelectedItem as ComboBoxItem)?.Tag as string ?? _preferences.InterfaceLanguage;

    /// <summary>
    /// True when the saved language differs, by ordinal comparison, from the language the app
    /// launched with. This means a restart is needed for the choice to take effect.
    /// </summary>
    private bool HasSavedLanguageChange =>
        !string.Equals(_preferences.InterfaceLanguage, App.LaunchInterfaceLanguage, StringComparison.Ordinal);
    /// <summary>
    /// Fills in the general-settings labels and the language picker. The picker tags are "system",
    /// "zh-Hans", "en" and "ja"; the language names are shown in their own script rather than
    /// localized. Each call appends the four items and another Click handler.
    /// </summary>
    private void InitializeGeneralSettings()
    {
        SettingsNotificationHeading.Text = LicenseText("SettingsNotificationHeading");
        SettingsNotificationIconToggle.Header = LicenseText("SettingsNotificationToggle");
        SettingsNotificationHint.Text = LicenseText("SettingsNotificationHint");
        SettingsAfterCaptureHeading.Text = LicenseText("SettingsAfterCaptureHeading");
        SettingsOpenEditorAfterCapture.Header = LicenseText("SettingsOpenEditorAfterCapture");
        SettingsOpenEditorAfterCaptureHint.Text = LicenseText("SettingsOpenEditorAfterCaptureHint");
        SettingsLanguageHeading.Text = LicenseText("SettingsLanguageHeading");
        SettingsLanguagePicker.Header = LicenseText("SettingsLanguageLabel");
        SettingsLanguageHint.Text = LicenseText("SettingsLanguageHint");
        SettingsLanguagePicker.Items.Add(new ComboBoxItem { Tag = "system", Content = LicenseText("SettingsLanguageSystem") });
        SettingsLanguagePicker.Items.Add(new ComboBoxItem { Tag = "zh-Hans", Content = "简体中文" });
        SettingsLanguagePicker.Items.Add(new ComboBoxItem { Tag = "en", Content = "English" });
        var japanese = new ComboBoxItem { Tag = "ja", Content = "日本語" };
        AutomationProperties.SetAutomationId(japanese, "SettingsLanguageJapanese");
        SettingsLanguagePicker.Items.Add(japanese);
        SettingsRestartForLanguageButton.Content = LicenseText("SettingsLanguageRestart");
        SettingsRestartForLanguageButton.Click += async (_, _) => await OfferLanguageRestartAsync();
    }

    private void ApplyGeneralSettingsDraft(AppPreferences preferences)
    {
        // If no item's tag equals the stored preference, FirstOrDefault yields null and the picker
        // shows no selection.
        SettingsLanguagePicker.SelectedItem = SettingsLanguagePicker.Items.OfType<ComboBoxItem>()
            .FirstOrDefault(item => Equals(item.Tag, preferences.InterfaceLanguage));
        SettingsOpenEditorAfterCapture.IsOn = preferences.OpensEditorAfterCapture;
        SettingsNotificationIconToggle.IsOn = preferences.ShowsNotificationIcon;
    }

    /// <summary>
    /// Shows the restart button only while the saved language differs from the launch language. Any
    /// earlier feedback message is hidden.
    /// </summary>
    private void UpdateLanguageRestartAction()
    {
        SettingsRestartForLanguageButton.Visibility =
            HasSavedLanguageChange ? Visibility.Visible : Visibility.Collapsed;
        SettingsLanguageFeedback.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Offers a restart only when three things hold: the save succeeded, it changed the stored
    /// language, and that language differs from the launch one. For example, with launch "en" and
    /// stored "en", saving "ja" offers a restart. Saving "ja" again does not offer it a second
    /// time.
    /// </summary>
    private async Task SaveSettingsAndOfferLanguageRestartAsync()
    {
        if (_restartingForLanguage || _applicationExitInProgress) return;
        var previousChoice = _preferences.InterfaceLanguage;
        if (await SaveSettingsAsync()
            && !string.Equals(_preferences.InterfaceLanguage, previousChoice, StringComparison.Ordinal)
            && HasSavedLanguageChange)
            await OfferLanguageRestartAsync();
    }

    /// <summary>
    /// Checks run in a fixed order. A closed window, unavailable settings or no saved change
    /// returns false silently. An unsaved draft or a save in progress asks the user to save first.
    /// Any capture, recording, picker, export, update install, window close or browser capture that
    /// cannot close reports busy.
    /// </summary>
    private bool CanRestartForLanguage()
    {
        if (_windowClosed || !SettingsInputAvailable || !HasSavedLanguageChange) return false;
        if (_savingSettings || HasPendingSettingsDraft())
        {
            ShowLanguageRestartFeedback("SettingsLanguageSaveBeforeRestart");
            return false;
        }
        if (AppWorkBlocksExit || _activeSessionID.HasValue || !_recordingState.CanStart
            || _stopRecordingTask is { IsCompleted: false }
            || _projectPackagePickerOpen || _localExportProgress is not null
            || _updateInstallCancellation is not null || _closingMainWindow
            || _browserCaptureWindow?.CanCloseCaptureBrowser() == false)
        {
            ShowLanguageRestartFeedback("SettingsLanguageRestartBusy");
            return false;
        }
        return true;
    }

    /// <summary>
    /// When project files are still queued from activation, the failure message says so instead of
    /// giving a generic failure.
    /// </summary>
    private void ShowLanguageRestartFailure() =>
        ShowLanguageRestartFeedback(_activatedProjectFiles.Count > 0
            ? "SettingsLanguageRestartProjectQueue"
            : "SettingsLanguageRestartFailed");

    /// <summary>
    /// Clears the search and switches to the Advanced section, then refilters the navigation. This
    /// makes the language feedback visible wherever the user was.
    /// </summary>
    private void ShowLanguageRestartFeedback(string key)
    {
        if (_windowClosed || !SettingsInputAvailable) return;
        SettingsSearchBox.Text = string.Empty;
        ShowSettingsSection(SettingsSection.Advanced);
        FilterSettingsNavigation();
        SettingsLanguageFeedback.Text = LicenseText(key);
        SettingsLanguageFeedback.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Builds the Drive panel in display order: heading, description, state, account, a row with
    /// progress and action, the unavailable note, the notice, and a link for managing access. State
    /// and notice are polite live regions, so screen readers announce changes. The action handler
    /// is attached here, and the initial state is loaded at the end.
    /// </summary>
    private void InitializeGoogleDriveSettings()
    {
        var panel = GoogleDriveIntegrationSettings.Children;
        panel.Add(new TextBlock
        {
            Text = "Google Drive",
            FontWeight = FontWeights.SemiBold
        });
        panel.Add(new TextBlock
        {
            Text = LicenseText("DriveSettingsDescription"),
            TextWrapping = TextWrapping.Wrap,
            FontSize = 11
        });
        AutomationProperties.SetLiveSetting(_driveState, AutomationLiveSetting.Polite);
        panel.Add(_driveState);
        panel.Add(_driveAccount);
        var actionRow = new StackPanel
        {
            Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal,
            Spacing = 8
        };
        actionRow.Children.Add(_driveProgress);
        actionRow.Children.Add(_driveAction);
        panel.Add(actionRow);
        _driveUnavailable.Text = LicenseText("DriveSettingsUnavailable");
        panel.Add(_driveUnavailable);
        AutomationProperties.SetLiveSetting(_driveNotice, AutomationLiveSetting.Polite);
        panel.Add(_driveNotice);
        var manage = new HyperlinkButton
        {
            Content = LicenseText("DriveSettingsManageAccess"),
            NavigateUri = new Uri("https://myaccount.google.com/connections"),
            Padding = new Thickness(0),
            FontSize = 11
        };
        panel.Add(manage);
        _driveAction.Click += GoogleDriveAction_Click;
        ReloadGoogleDriveConnection();
    }

    private void ReloadGoogleDriveConnection()
    {
        if (_windowClosed) return;
        try
        {
            // GetConnection also fills the account used for uploads.
            _driveConnection = _googleDrive.GetConnection(out _driveUploadAccount);
        }
        catch (Exception ex) when (IsDriveCredentialError(ex) || ex is GoogleDriveConnectionException)
        {
            _driveConnection = new GoogleDriveConnectionState(_googleDrive.IsAvailable, null);
            _driveUploadAccount = null;
            _driveNotice.Text = LicenseText("DriveErrorCredentialStorage");
        }
        PresentGoogleDriveSettings();
    }

    /// <summary>
    /// Renders only from _driveConnection and whether an authorization is in flight. The notice is
    /// hidden while its text is empty. The action button reads Cancel during authorization,
    /// otherwise Disconnect or Connect, and it is disabled when Drive is unavailable.
    /// </summary>
    private void PresentGoogleDriveSettings()
    {
        var authorizing = _driveAuthorization is not null;
        _driveState.Text = LicenseText(_driveConnection.Connected
            ? "DriveSettingsConnected" : "DriveSettingsNotConnected");
        _driveAccount.Text = _driveConnection.AccountEmail ?? string.Empty;
        _driveAccount.Visibility = _driveConnection.Connected
            ? Visibility.Visible : Visibility.Collapsed;
        _driveUnavailable.Visibility = _driveConnection.Available
            ? Visibility.Collapsed : Visibility.Visible;
        _driveNotice.Visibility = _driveNotice.Text.Length == 0
            ? Visibility.Collapsed : Visibility.Visible;
        _driveProgress.IsActive = authorizing;
        _driveProgress.Visibility = authorizing ? Visibility.Visible : Visibility.Collapsed;
        _driveAction.IsEnabled = _driveConnection.Available;
        _driveAction.Content = LicenseText(
            authorizing ? "LibraryCancel"
                : _driveConnection.Connected ? "DriveSettingsDisconnect" : "DriveSettingsConnect");
    }

    /// <summary>
    /// One button serves three modes. During authorization it cancels the pending attempt and
    /// returns; the original invocation's finally block then cleans up. When connected it
    /// disconnects. Otherwise it starts a connection.
    /// </summary>
    private async void GoogleDriveAction_Click(object sender, RoutedEventArgs args)
    {
        if (_windowClosed || !_driveConnection.Available) return;
        if (_driveAuthorization is { } authorizing)
        {
            authorizing.Cancel();
            return;
        }
        _driveNotice.Text = string.Empty;
        if (_driveConnection.Connected)
        {
            try
            {
                _googleDrive.Disconnect();
                _driveNotice.Text = LicenseText("DriveSettingsDisconnected");
            }
            catch (Exception ex) when (IsDriveCredentialError(ex))
            {
                _driveNotice.Text = LicenseText("DriveErrorCredentialStorage");
            }
            // Reloading after a disconnect replaces the connected state, even when credential
            // removal failed.
            ReloadGoogleDriveConnection();
            return;
        }
        // The linked source lets either a Cancel click or window shutdown end the attempt. The
        // using scope outlasts the finally block, so _driveAuthorization is cleared before the
        // source is disposed and a later click cannot cancel a disposed source.
        using var attempt = CancellationTokenSource.CreateLinkedTokenSource(_lifetimeCancellation.Token);
        try
        {
            // Storing the source first is what turns a second click into a cancel.
            _driveAuthorization = attempt;
            // Reflect cancellation on the control that was clicked before its first await.
            PresentGoogleDriveSettings();
            var notice = await ConnectGoogleDriveAsync(attempt.Token);
            if (!_windowClosed) _driveNotice.Text = notice;
        }
        finally
        {
            // Clearing the flag and reloading restores the Connect or Disconnect label and hides
            // the progress ring, whether connecting succeeded, failed or was cancelled.
            _driveAuthorization = null;
            ReloadGoogleDriveConnection();
        }
    }

    private GoogleDriveCallbackText DriveCallbackText()
    {
        var culture = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        // Only the two-letter culture name is used, so every Chinese UI culture maps to "zh-Hans".
        // Cultures other than Japanese and Chinese map to "en"; for example, "de-DE" gives "en".
        var language = culture switch { "ja" => "ja", "zh" => "zh-Hans", _ => "en" };
        return new(
            language,
            new(LicenseText("DriveBrowserReceivedTitle"), LicenseText("DriveBrowserReceivedDetail")),
            new(LicenseText("DriveBrowserCancelledTitle"), LicenseText("DriveBrowserCancelledDetail")),
            new(LicenseText("DriveBrowserFailedTitle"), LicenseText("DriveBrowserFailedDetail")),
            new(LicenseText("DriveBrowserInvalidTitle"), LicenseText("DriveBrowserInvalidDetail")),
            LicenseText("DriveBrowserReturn"),
            LicenseText("DriveBrowserNext"),
            LicenseText("DriveBrowserClose"));
    }

    /// <summary>
    /// Shows the dialog that creates a Google document from a screenshot reply. It receives the
    /// Drive client, the entitlement callback, the localized step template and the browser callback
    /// text.
    /// </summary>
    private async Task ShowScreenshotReplyGoogleDocumentAsync(
        XamlRoot root, ScreenshotReplyDelivery reply, bool confirmBeforeCreating, CancellationToken lifetime)
    {
        try
        {
            var dialog = new GoogleDriveExportDialog(
                root, _googleDrive, reply,
                CurrentExportEntitlement, ReadLocalizedTemplate("ScreenshotStep"), DriveCallbackText(),
                LicenseText, GoogleDriveErrorText, lifetime, confirmBeforeCreating);
            await dialog.ShowAsync();
        }
        finally
        {
            // Reloading in finally keeps the settings panel in step with the Drive connection
            // after the dialog closes, even if it throws.
            ReloadGoogleDriveConnection();
        }
    }
}
