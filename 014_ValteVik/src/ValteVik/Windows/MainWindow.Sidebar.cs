/*
 * Decides whether the application may exit and builds the application menu. AppWorkBlocksExit
 * combines many in-progress flags. RequestApplicationExitAsync checks them both before and after
 * asking the window to close, joins an exit that is already running, and then coordinates through
 * BeginApplicationExitAsync and _exitCoordinator. InitializeApplicationMenu attaches a flyout to
 * SettingsButton whose items route to the settings, permissions, updates, feedback, project
 * folder, help and about handlers, most of which first test ApplicationMenuAvailable. The flags
 * _revealingCaptureFolder and _openingFeedback are set before awaiting and cleared in finally, so
 * each of those actions runs once at a time.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Services;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Update;

namespace ValteVik.Windows;

public sealed partial class MainWindow {
    /// <summary>
    /// True while a recording export runs or while either a video media import or a music import
    /// object is set.
    /// </summary>
    private bool VideoExportOrImportActive => RecordingExportInProgress || _videoMediaImport is not null
        || _videoMusicImport is not null;

    /// <summary>
    /// True while any of the project editor's modal overlays is open.
    /// </summary>
    private bool ProjectEditorModalActive => _manualCaptionDraftOpen || _videoMediaPreviewOpen
        || _cameraExamplesOpen || _videoPresetDialogOpen;
    /// <summary>
    /// A restart for a language change blocks exit in addition to any running application work.
    /// </summary>
    private bool ExitBlockedByOperation => _restartingForLanguage || AppWorkBlocksExit;
    /// <summary>
    /// Any single true flag blocks exit, including an active or stopping recording, project
    /// navigation that is not idle, and activated project files still opening.
    /// </summary>
    private bool AppWorkBlocksExit => _captureSetupOpen || _screenshotPickerOpen
        || _openingScreenshotReply || _trashingScreenshotReplies
        || _screenshotPreview?.IsTransferring == true || _savingSettings || _resettingSettingsPage
        || _resolvingSettingsExit || _savingDocumentStep || _savingProjectStepText
        || _savingProjectTags || _resolvingDocumentTextExit || _annotationCanvasSaving
        || _savingStepFraming || _confirmingPrivacyReview || _licenseDialogOpen
        || _applicationMenuDialogOpen || _savingOnboardingMode || _checkingOnboardingCamera
        || _tutorialExportInProgress || ProjectEditorModalActive
        || _videoPresetLibraryBusy || _savingVideoEdit || VideoExportOrImportActive
        || UsingVideoExportResult || !IsProjectNavigationIdle()
        || _activatedProjectFiles.IsOpening
        || _recordingState.Phase is RecordingSessionPhase.Active or RecordingSessionPhase.Stopping;

    private async Task RequestApplicationExitAsync(long? requestedBeforeProjectOpen = null) {
        if (_windowClosed) return;
        // A second request while an exit is already under way starts nothing new: it records its
        // activation version with project navigation, then waits for the pending exit to complete.
        if (_applicationExitInProgress) {
            if (requestedBeforeProjectOpen is { } requestedVersion)
                _projectNavigation.RequestExitAfterActivation(requestedVersion);
            if (_applicationExitCompletion?.Task is { } pendingExit) await pendingExit;
            return;
        }
        if (ExitBlockedByOperation) {
            // A copy or share of the exported video is cancelled; the exit is asked again when it ends.
            if (TryCancelVideoHandoffForExit(requestedBeforeProjectOpen ?? _activatedProjectFiles.RequestRevision)) return;
            ShowQuitFeedback("QuitBusyMessage");
            return;
        }
        // Without a XamlRoot the confirmation dialog cannot be shown, so the user is told that
        // quitting is unavailable.
        if (ConfirmationDialog.XamlRoot is null) {
            ShowQuitFeedback("QuitUnavailableMessage");
            return;
        }
        // The close request awaits, so other work can run meanwhile; every exit condition is
        // therefore checked again afterwards.
        await RequestMainWindowCloseAsync();
        if (_windowClosed) return;
        // The same join as above, for an exit that started while the close request was pending.
        if (_applicationExitInProgress) {
            if (requestedBeforeProjectOpen is { } requestedActivation)
                _projectNavigation.RequestExitAfterActivation(requestedActivation);
            if (_applicationExitCompletion?.Task is { } exitAlreadyCoordinated)
                await exitAlreadyCoordinated;
            return;
        }
        if (ExitBlockedByOperation || ConfirmationDialog.XamlRoot is null) {
            ShowQuitFeedback(ExitBlockedByOperation
                ? "QuitBusyMessage" : "QuitUnavailableMessage");
            return;
        }

        // RunContinuationsAsynchronously keeps anything awaiting this task from running inline
        // inside SetResult.
        var completion = new TaskCompletionSource<bool>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        try {
            // BeginApplicationExitAsync receives the completion task and returns a decision along
            // with an object that needs cleaning up when the exit does not proceed.
            var (decision, completed) = await BeginApplicationExitAsync(
                requestedBeforeProjectOpen, completion.Task);
            if (decision != ApplicationExitDecision.Proceed) {
                // The returned object is handed to COMHelper for cleanup before the busy or
                // unavailable feedback is shown.
                if (completed is not null) await COMHelper.CleanupWinRTObjectsAsync(completed);
                ShowQuitFeedback(decision == ApplicationExitDecision.Busy
                    ? "QuitBusyMessage" : "QuitUnavailableMessage");
                return;
            }
        } finally {
            // Whatever the outcome, including an exception, anything waiting on the completion
            // task is released with false unless something else has already completed it, and the
            // release is recorded in _applicationExitCoordinationReleased.
            if (!completion.Task.IsCompleted) {
                completion.SetResult(false);
                _applicationExitCoordinationReleased = true;
            }
        }
        // Only a Proceed decision reaches this point; the exit is finished inside
        // _exitCoordinator, and ConfigureAwait(true) keeps the continuation on the UI context.
        await _exitCoordinator.RunAsync(async () => await FinishApplicationExitAsync().ConfigureAwait(true))
            .ConfigureAwait(true);
    }

    private async Task RequestMainWindowCloseAsync() {
        // The task resolves true after Close has run on the dispatcher, or false if lifetime
        // cancellation fires first.
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        CancellationTokenRegistration registration = default;
        // Once lifetime cancellation has been requested, no close is attempted.
        if (_lifetimeCancellation.IsCancellationRequested) return;
        try {
            registration = _lifetimeCancellation.Token.Register(() => tcs.TrySetResult(false));
            // If the dispatcher refuses the work item, the method returns at once instead of
            // awaiting a task that nothing would complete.
            if (!DispatcherQueue.TryEnqueue(() => {
                // If cancellation has already completed the task, Close is skipped.
                if (tcs.Task.IsCompleted) return;
                Close();
                tcs.TrySetResult(true);
            })) return;
            await tcs.Task.ConfigureAwait(true);
        } catch (InvalidOperationException) {
            return;
        } finally {
            // Disposing the registration stops the cancellation callback from firing after the
            // method returns; disposing a default registration does nothing.
            registration.Dispose();
        }
    }

    private void ShowQuitFeedback(string key) {
        // The window is shown first so the status message can be seen, and the text is set only if
        // the window is still open.
        ShowMainWindow();
        if (!_windowClosed) StatusText.Text = LicenseText(key);
    }

    /// <summary>
    /// The menu works only while the window is visible and not exiting, the main content is shown
    /// and no video is full screen, and either the sidebar is visible or the project panel is
    /// showing a video.
    /// </summary>
    private bool ApplicationMenuAvailable => !_windowClosed && !_applicationExitInProgress
        && AppWindow.IsVisible
        && MainContent.Visibility == Visibility.Visible
        && !VideoIsFullScreen
        && (MainSidebar.Visibility == Visibility.Visible
            || (ProjectPanel.Visibility == Visibility.Visible && ShowingProjectVideo));

    private void InitializeApplicationMenu() {
        // The native button keeps an accessible name while its visual label is supplied by Localization.
        var settingsText = LicenseText("BetaFeedbackButton");
        BetaFeedbackButton.Content = settingsText;
        AutomationProperties.SetName(BetaFeedbackButton, settingsText);
        // Both brand marks use the same cached artwork task as the About dialog, so the asset is
        // decoded once.
        LibraryBrandMark.Loaded += async (_, _) => await LoadApplicationArtworkAsync(LibraryBrandMark);
        OnboardingBrandMark.Loaded += async (_, _) => await LoadApplicationArtworkAsync(OnboardingBrandMark);
        // Windows may keep its default taskbar icon until a shortcut or resource cache refreshes.
        // Apply the package icon explicitly when it is available.
        var icon = Path.Combine(AppContext.BaseDirectory, "ValteVik.ico");
        // When the icon file is missing this step is skipped; argument and external errors from
        // SetIcon are traced and ignored.
        if (File.Exists(icon)) {
            try {
                AppWindow.SetIcon(icon);
            } catch (Exception ex) when (ex is ArgumentException or ExternalException) {
                Trace.TraceWarning("Could not set the ValteVik window icon: {0}", ex.Message);
            }
        }

        var menu = new MenuFlyout { Placement = FlyoutPlacementMode.TopEdgeAlignedLeft };
        // The first entry shows the installed version and is disabled, so it cannot be clicked.
        menu.Items.Add(new MenuFlyoutItem {
            Text = LicenseText("AboutVersion", InstalledAppBuild.Current.DisplayVersion),
            IsEnabled = false
        });
        menu.Items.Add(ApplicationMenuItem(
            "ApplicationMenuSettings", "\uE713", SettingsButton_Click));
        menu.Items.Add(ApplicationMenuItem(
            "ApplicationMenuPermissions", "\uE72E", CheckPermissionsButton_Click));
        menu.Items.Add(ApplicationMenuItem(
            "ApplicationMenuUpdates", "\uE72C", ApplicationMenuUpdates_Click));
        menu.Items.Add(ApplicationMenuItem(
            "ApplicationMenuFeedback", "\uE90A", BetaFeedback_Click));
        menu.Items.Add(new MenuFlyoutSeparator());
        menu.Items.Add(ApplicationMenuItem(
            "ApplicationMenuProjectFolder", "\uE8B7", ApplicationMenuProjectFolder_Click));
        menu.Items.Add(new MenuFlyoutSeparator());
        menu.Items.Add(ApplicationMenuItem("ApplicationMenuHelp", "\uE897", ApplicationMenuHelp_Click));
        menu.Items.Add(ApplicationMenuItem("ApplicationMenuAbout", "\uE946", ApplicationMenuAbout_Click));
        // Assigning the flyout makes SettingsButton open this menu; the Settings view itself is
        // reached through the Settings item.
        SettingsButton.Flyout = menu;
        AutomationProperties.SetName(SettingsButton, LicenseText("SettingsTitle"));
        AutomationProperties.SetHelpText(SettingsButton, LicenseText("ApplicationMenuHint"));
        ToolTipService.SetToolTip(SettingsButton, LicenseText("ApplicationMenuHint"));
    }

    private MenuFlyoutItem ApplicationMenuItem(string key, string glyph, RoutedEventHandler click) {
        var item = new MenuFlyoutItem { Text = LicenseText(key), Icon = new FontIcon { Glyph = glyph } };
        // The automation id is the resource key, so each item keeps the same id whatever language
        // is in use.
        AutomationProperties.SetAutomationId(item, key);
        item.Click += click;
        return item;
    }

    private async void ApplicationMenuUpdates_Click(object sender, RoutedEventArgs args) {
        if (!ApplicationMenuAvailable) return;
        // Opening the Settings view may not make settings input available, so that is checked
        // before going to the General page.
        OpenSettingsView();
        if (!SettingsInputAvailable) return;
        // The update controls sit on the General page (no page is built for Updates).
        ShowSettingsSection(SettingsSection.General);
        FilterSettingsNavigation();
        (SettingsNavigationList.SelectedItem as Control)?.Focus(FocusState.Programmatic);
        // Scrolling is deferred to the dispatcher so the General page is laid out first; the
        // section is checked again because it may have changed by then.
        DispatcherQueue.TryEnqueue(() => {
            if (SettingsInputAvailable && _settingsSection == SettingsSection.General)
                SettingsUpdatesHeading.StartBringIntoView();
        });
        // This check passes true, while the due-time check in CheckForUpdatesIfDueAsync passes
        // false.
        await CheckForUpdatesAsync(true);
    }

    private async void ApplicationMenuProjectFolder_Click(object sender, RoutedEventArgs args) {
        // The flag rejects a second click while the folder is still being revealed.
        if (!ApplicationMenuAvailable || _revealingCaptureFolder) return;
        _revealingCaptureFolder = true;
        try {
            var opened = await TryRevealCaptureFolderAsync(_preferences.ProjectLocation);
            if (!opened) await ShowApplicationMenuMessageAsync(
                "ApplicationMenuProjectFolder", LicenseText("SettingsStorageOpenFailed"));
        } finally {
            _revealingCaptureFolder = false;
        }
    }

    private async void BetaFeedback_Click(object sender, RoutedEventArgs args) {
        // This handler uses its own checks instead of ApplicationMenuAvailable, so it does not
        // need the sidebar or main content to be visible.
        if (_windowClosed || _applicationExitInProgress || !AppWindow.IsVisible
            || VideoIsFullScreen || _openingFeedback) return;
        _openingFeedback = true;
        try {
            var panel = new StackPanel { Spacing = 12, MaxWidth = 360 };
            panel.Children.Add(new TextBlock {
                Text = LicenseText("BetaFeedbackInstructions"), TextWrapping = TextWrapping.Wrap
            });
            var email = new TextBlock { Text = "support@product.example", IsTextSelectionEnabled = true };
            AutomationProperties.SetAutomationId(email, "BetaFeedbackEmail");
            panel.Children.Add(email);
            // Only the primary button leads on to the draft; any other result returns, and finally
            // clears the flag.
            if (await ShowApplicationMenuDialogAsync(LicenseText("BetaFeedbackButton"), panel, true,
                LicenseText("BetaFeedbackOpenDraft"), "BetaFeedbackDialog") != ContentDialogResult.Primary)
                return;
            var build = InstalledAppBuild.Current;
            // The draft body carries the release version, the build number and the OS description.
            var body = LicenseText("ApplicationFeedbackBody", build.ReleaseVersion, build.BuildNumber,
                RuntimeInformation.OSDescription);
            // OpenFeedbackAsync is given TryLaunchApplicationUriAsync as its launcher; if it
            // returns false, a message with the contact details is shown instead.
            if (!await ApplicationSupport.OpenFeedbackAsync(LicenseText("ApplicationFeedbackSubject"),
                    body, TryLaunchApplicationUriAsync)) {
                await ShowApplicationMenuMessageAsync("ApplicationMenuFeedback",
                    LicenseText("ApplicationFeedbackUnavailable", "support@product.example",
                        ApplicationSupport.Contact));
            }
        } finally {
            _openingFeedback = false;
        }
    }

    private async void ApplicationMenuHelp_Click(object sender, RoutedEventArgs args) {
        // The launch is attempted only when the menu is available, and the message appears only
        // when the launch reports false.
        if (ApplicationMenuAvailable && !await TryLaunchApplicationUriAsync(ApplicationSupport.Help))
            await ShowApplicationMenuMessageAsync("ApplicationMenuHelp",
                LicenseText("ApplicationLinkUnavailable", ApplicationSupport.Help));
    }

    private async void ApplicationMenuAbout_Click(object sender, RoutedEventArgs args) {
        if (ApplicationMenuAvailable) await ShowAboutAsync();
    }
}
