/*
 * Launches captures from the main window and drives the cloud-planning part of Settings. The entry
 * buttons and shortcut open capture setup. LaunchSelectedCaptureAsync then confirms the target and
 * checks the chosen devices, focuses a window target, minimizes the main window and waits out a
 * countdown. It re-checks the target and device permissions before starting the recording, and
 * restores the window on exit unless a recording is now running; _windowStateBeforeCapture links
 * the minimize and restore steps. The cloud handlers keep a draft in the controls apart from the
 * saved _preferences. They share the credential flags read by RefreshCloudCredentialStatus, and
 * the credential-store probe waits until the remote provider is chosen.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Export;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.Services;
using ValteVik.Windows.Settings;
using Windows.Graphics;
using ValteVik.Windows.VideoCompositing;
using ValteVik.Windows.Storage;
using Windows.Storage;
using Windows.Storage.Pickers;
using ValteVik.Windows.Update;
using WindowsRect = Windows.Foundation.Rect;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Switches the four capture entry buttons together, so they always share one enabled state.
    /// </summary>
    private void SetCaptureEntryEnabled(bool enabled)
    {
        StartButton.IsEnabled = enabled;
        EmptyNewCaptureButton.IsEnabled = enabled;
        ScreenshotCaptureButton.IsEnabled = enabled;
        AddProjectScreenshotButton.IsEnabled = enabled;
    }

    /// <summary>
    /// Only the empty-state button, pressed while the video editor library shows, forces Video
    /// mode; every other sender passes null and leaves the mode to setup, and a sender that is not
    /// a Control gives a null launcher.
    /// </summary>
    private async void NewCapture_Click(object sender, RoutedEventArgs e)
    {
        await ShowCaptureSetupAsync(
            launcher: sender as Control,
            modeOverride: sender == EmptyNewCaptureButton && ShowingVideoEditorLibrary
                ? CaptureMode.Video
                : null);
    }

    private async void NewCapture_Invoked(
        KeyboardAccelerator sender,
        KeyboardAcceleratorInvokedEventArgs e)
    {
        // Returning before setting Handled leaves the accelerator unhandled when setup cannot
        // open.
        if (!CanOpenCaptureSetup()) return;
        e.Handled = true;
        await ShowCaptureSetupAsync();
    }

    /// <summary>
    /// Returns null when a recording starts or the launch is abandoned quietly, otherwise a message
    /// to show: localized text for known failures, or the exception message for anything
    /// unexpected.
    /// </summary>
    private async Task<string?> LaunchSelectedCaptureAsync(
        RecordingRequest request,
        OpenedProject? tutorialOriginal,
        bool fromHotkey = false)
    {
        try
        {
            // ConfirmDisplayTarget may hand back a different request, and every later step uses
            // the returned one.
            request = WindowsVideoRecorder.ConfirmDisplayTarget(request);
            // Device checks run before the window is minimized, so a device problem is reported
            // with the main window still in place; the returned key is localized here.
            var blocked = await VerifySelectedMediaAsync(request.Options);
            if (blocked != null) return LicenseText(blocked);
            // CanStartCapture and the browser-capture block are checked both before and after the
            // countdown, because either can change while the countdown runs.
            if (!CanStartCapture(tutorialOriginal, fromHotkey)
                || _browserCaptureWindow?.BlocksQuickScreenshot == true)
                return null;
            // Stays true for region and display targets; for a window target it records whether
            // focusing worked, which picks the countdown label.
            var focused = true;
            if (request.Kind == RecordingSourceKind.Window)
            {
                if (!WindowCaptureProtection.IsWindowAvailable(
                    request.WindowHandle, request.WindowIdentity))
                    return LicenseText("OnboardingIssue_invalidCaptureTarget");
                focused = WindowCaptureProtection.TryFocusSelectedWindow(
                    request.WindowHandle, request.WindowIdentity);
            }
            MinimizeMainWindowForCapture();
            var countdown = await CaptureCountdownWindow.WaitAsync(
                request,
                LicenseText(focused ? "CaptureCountdownLabel" : "CaptureFocusWindowHint"),
                LicenseText("LibraryCancel"),
                _lifetimeCancellation.Token);
            // A false countdown result means the user cancelled, which ends the launch with null
            // rather than a message.
            if (!countdown || !CanStartCapture(tutorialOriginal, fromHotkey)
                || _browserCaptureWindow?.BlocksQuickScreenshot == true)
                return null;
            // A target that changed during the countdown throws
            // RecordingCaptureTargetChangedException, which is turned into the invalid-target
            // message below.
            WindowsVideoRecorder.VerifyCaptureTarget(request);
            // Camera and microphone privacy blocks are checked again immediately before recording,
            // after the delay of the countdown.
            if (request.Options.RecordsCamera && CaptureMediaPrivacy.IsCameraBlocked())
                return LicenseText("CaptureCameraPermission");
            if (request.Options.RecordsMicrophone && CaptureMicrophoneAccess.IsBlocked())
                return LicenseText("CaptureMicrophonePermission");
            return await StartRecordingAsync(request, tutorialOriginal);
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
            // Quit can close the main window beneath the native picker.
            return null;
        }
        catch (RecordingCaptureTargetChangedException)
        {
            // A display profile change or a closed/replaced window landed
            // during the blocking handoff or countdown. Fail closed.
            return LicenseText("OnboardingIssue_invalidCaptureTarget");
        }
        catch (Exception exception)
        {
            // The setup dialog already closed: report the failure here
            // instead of silently dropping an ordinary App-handler error.
            return exception.Message;
        }
        finally
        {
            // Runs on every exit path, exceptions included; while a recording is live (CanStop)
            // the window stays minimized, and otherwise it is brought back.
            if (!_recordingState.CanStop) RestoreMainWindowAfterCapture();
        }
    }

    /// <summary>
    /// The in-memory region and display are always updated, but the preferences file is written
    /// only when the region differs from the saved one.
    /// </summary>
    private async Task RememberCaptureRegionAsync(
        LogicalRect region,
        RecordingDisplay display)
    {
        _lastCaptureRegion = region;
        _lastCaptureRegionDisplay = display;
        if (_preferences.Capture.Region == region) return;
        try
        {
            // The store returns the updated preferences, which replace the whole cached
            // _preferences object.
            _preferences = await _preferencesStore.SaveCaptureRegionAsync(
                region, _lifetimeCancellation.Token);
            // When the Settings view is open its region draft is left untouched; otherwise the
            // settings controls are refreshed to match the saved region.
            if (!_windowClosed && !SettingsViewIsOpen)
            {
                _settingsCaptureRegion = _preferences.Capture.Region;
                UpdateCaptureRegionSettings();
            }
        }
        catch (Exception exception) when (
            exception is IOException or UnauthorizedAccessException
                or InvalidDataException or JsonException)
        {
            // Only these four I/O and parse failures become a status message; any other exception
            // escapes through the returned Task.
            if (!_windowClosed)
                StatusText.Text = LicenseText(
                    "SettingsSaveFailed", exception.Message);
        }
    }

    /// <summary>
    /// Starts from the recorder defaults and overlays the capture preferences, with the speech
    /// language derived from the localized CaptureStepLanguage template.
    /// </summary>
    private RecordingCaptureOptions DefaultRecordingOptions(
        CapturePreferences preferences)
    {
        return RecordingCaptureOptions.Default with {
        HighlightsActions = preferences.HighlightsActions,
        MergesTyping = preferences.MergesTyping,
        FramesByDefault = _preferences.FramesByDefault,
        FramingTightness = _preferences.FramingTightness,
        SpeechLanguage = RecordingSpeechLanguages.ForInterfaceLanguage(
            ReadLocalizedTemplate("CaptureStepLanguage")) };
    }

    /// <summary>
    /// The prior state is recorded only when this call actually minimizes, so a hidden or already
    /// minimized window leaves _windowStateBeforeCapture null and the restore step does nothing to
    /// the presenter.
    /// </summary>
    private void MinimizeMainWindowForCapture()
    {
        if (!AppWindow.IsVisible) return;
        if (AppWindow.Presenter is OverlappedPresenter presenter
            && presenter.State != OverlappedPresenterState.Minimized)
        {
            _windowStateBeforeCapture = presenter.State;
            presenter.Minimize(false);
        }
    }

    /// <summary>
    /// The capture exclusion is cleared only when no recording is running (CanStart). The window is
    /// returned to Maximized or to normal according to the saved state, and only while it is still
    /// minimized, so a window the user already restored is left alone.
    /// </summary>
    private void RestoreMainWindowAfterCapture()
    {
        if (_recordingState.CanStart) ClearRecordingCaptureExclusion();
        if (_windowStateBeforeCapture is not { } state) return;
        try
        {
            if (!_windowClosed
                && AppWindow.Presenter is OverlappedPresenter presenter
                && presenter.State == OverlappedPresenterState.Minimized)
            {
                if (state == OverlappedPresenterState.Maximized)
                    presenter.Maximize();
                else
                    presenter.Restore();
                Activate();
            }
        }
        finally
        {
            // Clearing the saved state in finally ensures a failed restore cannot leave a stale
            // state for the next capture; any pending editor placement is applied afterwards.
            _windowStateBeforeCapture = null;
            ApplyPendingEditorWindowPlacement();
        }
    }

    /// <summary>
    /// The exclusion flag is cleared only when TryAllowCapture succeeds, so a failed attempt keeps
    /// it set for a later call, while the screenshot preview's exclusion is cleared
    /// unconditionally.
    /// </summary>
    private void ClearRecordingCaptureExclusion()
    {
        if (!_windowClosed && _mainWindowExcludedFromCapture
            && WindowCaptureProtection.TryAllowCapture(_windowHandle))
            _mainWindowExcludedFromCapture = false;
        _screenshotPreview?.SetRecordingCaptureExclusion(false);
    }

    /// <summary>
    /// The camera is checked first and a camera issue returns at once without checking the
    /// microphone; both paths return a text key or null when nothing is wrong.
    /// </summary>
    private async Task<string?> VerifySelectedMediaAsync(RecordingCaptureOptions options)
    {
        var cancellation = _lifetimeCancellation.Token;
        if (options.RecordsCamera)
        {
            var issue = CaptureCameraAccess.IssueKey(await CaptureCameraAccess.VerifySelectionAsync(
                options.CameraDeviceID, cancellation));
            if (issue is not null) return issue;
        }
        return options.RecordsMicrophone
            ? await CaptureMicrophoneAccess.VerifyAsync(
                options.MicrophoneDeviceID, cancellation)
            : null;
    }

    /// <summary>
    /// Builds one window row with the app name above the title in the stretching column and the
    /// visible size in the auto column. When an app name is present the title is drawn smaller and
    /// dimmed. Tag carries the window info for the selection code, and the accessible name reads as
    /// "App · Title".
    /// </summary>
    private ListViewItem CreateCaptureWindowItem(
        RecordableWindowInfo window, string? appName)
    {
        var presentation = new Grid { ColumnSpacing = 8 };
        presentation.ColumnDefinitions.Add(
            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        presentation.ColumnDefinitions.Add(
            new ColumnDefinition { Width = GridLength.Auto });

        var textPanel = new StackPanel { Spacing = 2 };
        if (!string.IsNullOrWhiteSpace(appName))
        {
            textPanel.Children.Add(new TextBlock
            {
                Text = appName,
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis,
            });
        }
        textPanel.Children.Add(new TextBlock
        {
            Text = window.Title,
            FontSize = appName == null ? 12 : 11,
            Opacity = appName == null ? 1 : .74,
            TextTrimming = TextTrimming.CharacterEllipsis,
        });
        presentation.Children.Add(textPanel);

        if (window.VisibleBounds is { } bounds)
        {
            var dimensions = new TextBlock
            {
                Text = LicenseText("CaptureWindowPreviewDimensions", bounds.Width, bounds.Height),
                FontSize = 11,
                Opacity = .74,
                VerticalAlignment = VerticalAlignment.Center,
            };
            presentation.Children.Add(dimensions);
            Grid.SetColumn(dimensions, 1);
        }

        var item = new ListViewItem { Content = presentation, Tag = window };
        item.HorizontalContentAlignment = HorizontalAlignment.Stretch;
        AutomationProperties.SetName(item, appName is null
            ? window.Title : appName + " · " + window.Title);
        // The automation id is formatted invariantly, so the handle text does not depend on the
        // current culture.
        AutomationProperties.SetAutomationId(item, FormattableString.Invariant(
            $"CaptureWindow{window.Handle}"));
        return item;
    }

    /// <summary>
    /// Returns the executable's file description when it can be read, falls back to the process
    /// name, and returns null when the process cannot be found. An id above int.MaxValue makes the
    /// checked cast throw OverflowException, which also yields null.
    /// </summary>
    private static string? CaptureWindowApplicationName(uint processID)
    {
        try
        {
            using var process = Process.GetProcessById(checked((int)processID));
            var processName = process.ProcessName;
            try
            {
                // When module details cannot be read, the inner catch still returns the process
                // name.
                var description = process.MainModule?.FileVersionInfo.FileDescription;
                return string.IsNullOrEmpty(description) ? processName : description;
            }
            catch (Win32Exception)
            {
                return processName;
            }
        }
        catch (Exception exception) when (
            exception is ArgumentException or InvalidOperationException
                or Win32Exception or OverflowException)
        {
            return null;
        }
    }

    /// <summary>
    /// Keeps a region only when IsRegionAvailable accepts it for expectedDisplay; a null input or a
    /// region that is no longer available gives null.
    /// </summary>
    private static LogicalRect? AvailableRegion(
        LogicalRect? region, RecordingDisplay? expectedDisplay = null) =>
        region is { } value
            && WindowsVideoRecorder.IsRegionAvailable(value, expectedDisplay)
            ? value
            : null;

    private async Task<LogicalRect?> ChooseCaptureRegionAsync(
        LogicalRect? initialRegion)
    {
        // The main window is hidden for the whole pick and shown again in finally unless it closed
        // meanwhile.
        AppWindow.Hide();
        try
        {
            // Yielding returns control to the dispatcher before the synchronous picker call, and
            // the closed check afterwards catches a window that closed in that gap.
            await Task.Yield();
            if (_windowClosed) return null;
            // An initial region that is no longer available is dropped, so the picker starts
            // without a preset.
            var region = RegionPicker.RegionPicker.SelectDisplayRegion(
                0,
                AvailableRegion(initialRegion),
                LicenseText("CaptureRegionPickerHint"));
            if (region is not { } value) return null;
            // The picked value goes through RecordingRequest.ForRegion and its Region is returned,
            // rather than the raw picker value.
            return RecordingRequest.ForRegion(value).Region;
        }
        finally
        {
            if (!_windowClosed)
            {
                AppWindow.Show();
                Activate();
            }
        }
    }

    /// <summary>
    /// Lays out the label and optional hint on the left and the control in an auto-width right
    /// column; the label also becomes the control's accessible name.
    /// </summary>
    private Grid CreateCaptureOptionRow(
        string labelKey, string? hintKey, Control control)
    {
        var label = LicenseText(labelKey);
        var text = new StackPanel { Spacing = 2 };
        text.Children.Add(new TextBlock { Text = label, TextWrapping = TextWrapping.Wrap });
        if (hintKey != null)
            text.Children.Add(new TextBlock
            {
                Text = LicenseText(hintKey),
                FontSize = 11,
                Opacity = .74,
                TextWrapping = TextWrapping.Wrap,
            });
        var row = new Grid { ColumnSpacing = 12 };
        row.ColumnDefinitions.Add(
            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(
            new ColumnDefinition { Width = GridLength.Auto });
        row.Children.Add(text);
        row.Children.Add(control);
        Grid.SetColumn(control, 1);
        control.VerticalAlignment = VerticalAlignment.Center;
        AutomationProperties.SetName(control, label);
        return row;
    }

    /// <summary>
    /// Each issue code maps to a key with the OnboardingIssue_ prefix, and the texts are joined
    /// with spaces; an empty list gives an empty string.
    /// </summary>
    private string LocalizeRecordingIssues(
        IReadOnlyList<RecordingEnvironmentIssue> issues) =>
        string.Join(" ", issues.Select(issue => LicenseText(
            "OnboardingIssue_" + issue.Code)));

    private bool CloudCredentialRecoveryRequired => _settingsCommitCoordinator.CloudCredentialRecoveryRequired;

    /// <summary>
    /// Reads the provider choice from the draft toggle, not from the saved preferences.
    /// </summary>
    private bool CloudPlanningEnabled => RemoteCloudProviderButton.IsChecked == true;

    /// <summary>
    /// Sets the localized texts and subscribes every handler; each call subscribes again, so
    /// calling it twice would fire each handler twice. It ends by selecting the local provider,
    /// which also marks the settings draft as edited.
    /// </summary>
    private void InitializeCloudSettingsPresentation()
    {
        CloudPlanningHeading.Text = LicenseText("CloudSettingsPlanning");
        LocalCloudProviderButton.Content = LicenseText("CloudSettingsLocal");
        RemoteCloudProviderButton.Content = LicenseText("CloudSettingsRemote");
        CloudEndpointEditor.Header = LicenseText("CloudSettingsEndpoint");
        CloudModelEditor.Header = LicenseText("CloudSettingsModel");
        CloudApiKeyEditor.Header = LicenseText("CloudSettingsKey");
        CloudCredentialHint.Text = LicenseText("CloudSettingsCredentialHint");
        DeleteApiKeyButton.Content = LicenseText("CloudSettingsRemoveKey");
        OutputLanguagePicker.Header = LicenseText("DocumentAIOptionsLanguage");
        CloudLanguageSourceItem.Content = LicenseText("DocumentAILanguageSource");
        CloudLanguageZhHansItem.Content = LicenseText("DocumentAILanguageZhHans");
        CloudLanguageEnItem.Content = LicenseText("DocumentAILanguageEn");
        CloudLanguageJaItem.Content = LicenseText("DocumentAILanguageJa");
        CloudTimeoutEditor.Header = LicenseText("CloudSettingsTimeout");
        CloudVisualConsentToggle.Header = LicenseText("CloudVisualConsent");
        CloudVisualConsentDetail.Text = LicenseText("CloudVisualConsentDetail");
        CloudVisualConsentToggle.Toggled += (_, _) => RefreshCloudPrivacyDisclosure();
        CloudUsageHeading.Text = LicenseText("CloudUsage");
        CloudUsageHint.Text = LicenseText("CloudUsageHint");
        ResetCloudUsageButton.Content = LicenseText("CloudUsageReset");
        CloudLogHeading.Text = LicenseText("CloudLog");
        CloudLogHint.Text = LicenseText("CloudLogHint");
        ClearCloudLogButton.Content = LicenseText("CloudLogClear");
        LocalCloudProviderButton.Click += (_, _) => SetCloudProvider(false);
        RemoteCloudProviderButton.Click += (_, _) =>
        {
            // The credential store is queried the first time the remote provider is clicked, and
            // not again until LoadCloudCredentialStatus resets the loaded flag.
            if (!_cloudCredentialStatusLoaded)
                ProbeCloudCredentialStatus();
            SetCloudProvider(true);
        };
        CloudEndpointEditor.TextChanged += (_, _) => CloudConnectionDraftChanged();
        CloudModelEditor.TextChanged += (_, _) => CloudConnectionDraftChanged();
        CloudApiKeyEditor.PasswordChanged += (_, _) =>
        {
            // Typing a non-blank key cancels a pending key removal.
            if (!string.IsNullOrWhiteSpace(CloudApiKeyEditor.Password))
                _deleteApiKeyRequested = false;
            RefreshCloudCredentialStatus();
            CloudConnectionDraftChanged();
        };
        // Removal only clears the editor and marks deletion as pending in the draft; the stored
        // key is not touched here.
        DeleteApiKeyButton.Click += (_, _) =>
        {
            CloudApiKeyEditor.Password = string.Empty;
            _deleteApiKeyRequested = true;
            RefreshCloudCredentialStatus();
            CloudConnectionDraftChanged();
            SettingsDraftEdited();
        };
        TestCloudConnectionButton.Click += TestCloudConnectionButton_Click;
        ResetCloudUsageButton.Click += (_, _) => _cloudDiagnostics.ResetUsage();
        ClearCloudLogButton.Click += (_, _) => _cloudDiagnostics.ClearLog();
        _cloudDiagnostics.Changed += CloudDiagnostics_Changed;
        SetCloudProvider(false);
    }

    /// <summary>
    /// Keeps the two provider buttons mutually exclusive and refreshes the config panel,
    /// description, privacy note and draft state from the new choice.
    /// </summary>
    private void SetCloudProvider(bool cloud)
    {
        LocalCloudProviderButton.IsChecked = !cloud;
        RemoteCloudProviderButton.IsChecked = cloud;
        CloudConfigurationPanel.Visibility = cloud ? Visibility.Visible : Visibility.Collapsed;
        CloudPlanningDescription.Text = cloud
            ? LicenseText("CloudSettingsRemoteDetail")
            : LicenseText("CloudSettingsLocalDetail");
        CloudConnectionDraftChanged();
        RefreshCloudPrivacyDisclosure();
        SettingsDraftEdited();
    }

    /// <summary>
    /// Compares the saved mode, taken from _preferences, with the draft mode, taken from the
    /// controls. For example, saved remote with visual consent gives "Visual", and a draft set to
    /// local gives "Local"; the modes differ, so the pending note is shown. The note also shows
    /// while changes are being applied, or when credential recovery is needed and the saved mode is
    /// not Local.
    /// </summary>
    private void RefreshCloudPrivacyDisclosure()
    {
        var savedMode = !_preferences.CloudPlanningEnabled
            ? "Local"
            : _preferences.AllowsCloudVisualAnalysis ? "Visual" : "Text";
        CloudPrivacyTitle.Text = LicenseText("CloudPrivacy" + savedMode);
        CloudPrivacyDetail.Text = LicenseText("CloudPrivacy" + savedMode + "Detail");
        var draftMode = !CloudPlanningEnabled
            ? "Local"
            : CloudVisualConsentToggle.IsOn ? "Visual" : "Text";
        var recovery = CloudCredentialRecoveryRequired;
        CloudPrivacyDraftNote.Text = LicenseText(
            _changingCloudPreferences
                ? "CloudPrivacyApplying"
                : recovery ? "CloudPrivacyCredentialRecovery" : "CloudPrivacyPending");
        CloudPrivacyDraftNote.Visibility = _changingCloudPreferences
            || (recovery && savedMode != "Local") || savedMode != draftMode
                ? Visibility.Visible
                : Visibility.Collapsed;
    }

    /// <summary>
    /// Resets the key draft and all credential flags; the store is probed now only if the remote
    /// provider is already selected, otherwise it waits for the remote button.
    /// </summary>
    private void LoadCloudCredentialStatus()
    {
        CloudApiKeyEditor.Password = string.Empty;
        _deleteApiKeyRequested = false;
        _cloudCredentialUnavailable = false;
        _cloudCredentialStatusLoaded = false;
        _hasStoredApiKey = false;
        if (CloudPlanningEnabled) ProbeCloudCredentialStatus();
        RefreshCloudCredentialStatus();
        CloudConnectionDraftChanged();
    }

    // This is an OS credential-store query, not a network request. Defer it
    // until the user chooses the remote provider so ordinary Settings navigation
    // has no credential-store coupling.
    private void ProbeCloudCredentialStatus()
    {
        // The loaded flag is set first, so a probe that was skipped for recovery or failed is not
        // repeated by the remote button.
        _cloudCredentialStatusLoaded = true;
        // While credential recovery is required the store is not queried and no stored key is
        // reported.
        if (CloudCredentialRecoveryRequired)
        {
            _hasStoredApiKey = false;
            RefreshCloudCredentialStatus();
            return;
        }
        try
        {
            // A Win32Exception from the store marks the credential as unavailable instead of
            // failing the Settings view.
            _hasStoredApiKey = _secretStore.Exists();
        }
        catch (Win32Exception)
        {
            _hasStoredApiKey = false;
            _cloudCredentialUnavailable = true;
        }
        RefreshCloudCredentialStatus();
    }

    /// <summary>
    /// Status precedence is pending removal, pending save, recovery, store unavailable, saved, then
    /// empty. Delete stays enabled for a stored key or during recovery, unless a removal is already
    /// pending.
    /// </summary>
    private void RefreshCloudCredentialStatus()
    {
        var recovery = CloudCredentialRecoveryRequired;
        DeleteApiKeyButton.IsEnabled = (_hasStoredApiKey || recovery) && !_deleteApiKeyRequested;
        CredentialStatusText.Text = LicenseText(_deleteApiKeyRequested
            ? "CloudSettingsKeyRemovalPending"
            : !string.IsNullOrWhiteSpace(CloudApiKeyEditor.Password)
            ? "CloudSettingsKeySavePending"
            : recovery
            ? "CloudPrivacyCredentialRecovery"
            : _cloudCredentialUnavailable
            ? "CloudSettingsKeyUnavailable"
            : _hasStoredApiKey ? "CloudSettingsKeySaved" : "CloudSettingsKeyEmpty");
    }
}
