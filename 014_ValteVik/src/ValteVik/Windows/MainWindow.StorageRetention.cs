using System.Globalization;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Windows.AppLifecycle;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Storage;
using Windows.Devices.Enumeration;
using Windows.Media.Devices;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private LicenseStatus LicenseVisualState { get; set; } = new(null, null, null, 0, null, false);
    private readonly object _onboardingReadinessLock = new();
    /// <summary>
    /// Lets only one readiness check run at a time.
    /// </summary>
    private readonly SemaphoreSlim _readinessCheckLock = new(1, 1);
    private ContentDialog? _confirmationDialog;

    /// <summary>The shared dialog for exit confirmation; its XamlRoot is null while the window has no content.</summary>
    private ContentDialog ConfirmationDialog
    {
        get
        {
            // A single dialog is reused. Its XamlRoot is refreshed on every read because the
            // window's root can change or be absent.
            _confirmationDialog ??= new ContentDialog();
            _confirmationDialog.XamlRoot = RootLayout.XamlRoot;
            return _confirmationDialog;
        }
    }

    /// <summary>The onboarding mode choice, kept in the loaded preferences.</summary>
    private RecorderSettings _settings
    {
        // Each write replaces _preferences through WithRecorderSettings, so a changed value has to
        // be assigned back.
        get => _preferences.ToRecorderSettings();
        set => _preferences = _preferences.WithRecorderSettings(value);
    }

    private static bool SameSettingsValues(RecorderSettings previous, RecorderSettings settings) => previous == settings;

    private bool StorageSettingsAreActive => SettingsInputAvailable && _settingsSection == SettingsSection.Storage;

    /// <summary>
    /// Asks before restarting in the saved language; queued project files are handed to the new
    /// process. AppInstance.Restart returns only when the restart failed.
    /// </summary>
    private async Task OfferLanguageRestartAsync()
    {
        // _restartingForLanguage stops a second offer while one is in progress.
        if (_restartingForLanguage || !CanRestartForLanguage() || RootLayout.XamlRoot is not { } root) return;
        var dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = LicenseText("SettingsLanguageRestartTitle"),
            Content = LicenseText("SettingsLanguageRestartDetail"),
            PrimaryButtonText = LicenseText("SettingsLanguageRestart"),
            CloseButtonText = LicenseText("LicenseCancel"),
            DefaultButton = ContentDialogButton.Primary
        };
        // CanRestartForLanguage is checked again because the state can change while the dialog is
        // open.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary || !CanRestartForLanguage()) return;
        _restartingForLanguage = true;
        try
        {
            // With no queued files, the arguments are empty. A null result means the files could
            // not be handed over, so no restart is tried.
            var arguments = _activatedProjectFiles.Count == 0
                ? string.Empty
                : await _activatedProjectFiles.CaptureRestartArgumentsAsync();
            if (arguments is not null)
            {
                // The launch marker is removed so the restart is not reported as a crash.
                _incidentTracker?.PrepareForRestart();
                AppInstance.Restart(arguments);
            }
            // Reached after a failed restart, and also when the arguments could not be captured.
            ShowLanguageRestartFailure();
        }
        finally
        {
            // Runs on every path out, so incident tracking resumes whenever the process is still
            // alive here.
            _incidentTracker?.ResumeAfterFailedRestart();
            _restartingForLanguage = false;
        }
    }

    private void InitializeStorageRetention()
    {
        SettingsRetentionHeading.Text = LicenseText("SettingsRetentionHeading");
        SettingsRetentionModePicker.Header = LicenseText("SettingsRetentionMode");
        // Each item carries its mode in Tag. Reading and binding match items by Tag, not by text.
        foreach (var (mode, key) in new[] { (ProjectRetentionMode.KeepEverything, "SettingsRetentionKeepEverything"),
            (ProjectRetentionMode.ByAge, "SettingsRetentionByAge"), (ProjectRetentionMode.ByCount, "SettingsRetentionByCount") })
            SettingsRetentionModePicker.Items.Add(new ComboBoxItem { Tag = mode, Content = LicenseText(key) });
        SettingsRetentionDays.Header = LicenseText("SettingsRetentionDays");
        (SettingsRetentionDays.Minimum, SettingsRetentionDays.Maximum) = (ProjectRetentionPolicy.MinimumDays, ProjectRetentionPolicy.MaximumDays);
        SettingsRetentionCount.Header = LicenseText("SettingsRetentionCount");
        (SettingsRetentionCount.Minimum, SettingsRetentionCount.Maximum) = (ProjectRetentionPolicy.MinimumCount, ProjectRetentionPolicy.MaximumCount);
        SettingsRetentionManualOnly.Text = LicenseText("SettingsRetentionManualOnly");
        // No retention review service exists yet, so the find/apply actions stay hidden.
        SettingsRetentionActions.Visibility = Visibility.Collapsed;
        // Handlers are attached last, so filling the items and setting the bounds raises no draft
        // change.
        SettingsRetentionModePicker.SelectionChanged += (_, _) => RetentionDraftChanged();
        SettingsRetentionDays.ValueChanged += (_, _) => RetentionDraftChanged();
        SettingsRetentionCount.ValueChanged += (_, _) => RetentionDraftChanged();
    }

    private void RetentionDraftChanged()
    {
        // Both flags mark writes made by code, so filling the controls does not count as a user
        // edit.
        if (_bindingRetention || _loadingSettingsControls) return;
        ResetRetentionReview();
        ShowRetentionSummary(ReadRetentionSettingsDraft());
        UpdateSettingsActions();
    }

    private void ShowRetentionSummary(ProjectRetentionPolicy policy)
    {
        SettingsRetentionDays.IsEnabled = policy.Mode == ProjectRetentionMode.ByAge;
        SettingsRetentionCount.IsEnabled = policy.Mode == ProjectRetentionMode.ByCount;
        SettingsRetentionSummary.Text = policy.Mode switch
        {
            ProjectRetentionMode.ByAge => LicenseText("SettingsRetentionSummaryAge", policy.Days),
            ProjectRetentionMode.ByCount => LicenseText("SettingsRetentionSummaryCount", policy.Count),
            _ => LicenseText("SettingsRetentionSummaryKeep")
        };
    }

    /// <summary>An empty number box keeps the saved value, so an untouched page reads back unchanged.</summary>
    private ProjectRetentionPolicy ReadRetentionSettingsDraft()
    {
        var saved = _preferences.Retention;
        return new ProjectRetentionPolicy(
            SettingsRetentionModePicker.SelectedItem is ComboBoxItem { Tag: ProjectRetentionMode mode } ? mode : saved.Mode,
            double.IsNaN(SettingsRetentionDays.Value) ? saved.Days : (int)Math.Round(SettingsRetentionDays.Value),
            double.IsNaN(SettingsRetentionCount.Value) ? saved.Count : (int)Math.Round(SettingsRetentionCount.Value)).Normalize();
    }

    private void ApplyRetentionSettingsDraft(ProjectRetentionPolicy policy)
    {
        policy = policy.Normalize();
        // Suppresses RetentionDraftChanged for the three control writes. Review reset and summary
        // follow once afterwards.
        _bindingRetention = true;
        try
        {
            SettingsRetentionModePicker.SelectedItem = SettingsRetentionModePicker.Items.OfType<ComboBoxItem>()
                .FirstOrDefault(item => Equals(item.Tag, policy.Mode));
            SettingsRetentionDays.Value = policy.Days;
            SettingsRetentionCount.Value = policy.Count;
        }
        finally
        {
            _bindingRetention = false;
        }
        ResetRetentionReview();
        ShowRetentionSummary(policy);
    }

    private void ResetRetentionReview()
    {
        _findingRetention?.Cancel();
        _findingRetention = null;
        _retentionReview = null;
        SettingsRetentionCandidates.ItemsSource = null;
        SettingsRetentionFeedback.Visibility = Visibility.Collapsed;
    }

    private void InitializeStorageMaintenance()
    {
        SettingsStorageDiskHeading.Text = LicenseText("SettingsStorageDiskHeading");
        SettingsStorageCleanupHint.Text = LicenseText("SettingsStorageCleanupHint");
        MeasureSettingsStorageButton.Content = LicenseText("SettingsStorageMeasure");
        // Unreferenced-media cleanup needs a library review service that no part has yet.
        CleanSettingsStorageButton.Visibility = Visibility.Collapsed;
        MeasureSettingsStorageButton.Click += async (_, _) => await MeasureSettingsStorageAsync();
        ResetSettingsStorageMeasurement();
    }

    /// <summary>Adds up the bytes of every file under the project library folder.</summary>
    private async Task MeasureSettingsStorageAsync()
    {
        ResetSettingsStorageMeasurement();
        // Linked to the window lifetime, so closing the window also stops the file enumeration.
        using var measurement = CancellationTokenSource.CreateLinkedTokenSource(_lifetimeCancellation.Token);
        // The field marks the latest run. A newer run or a reset replaces it, and the older run
        // then writes no text and leaves the button alone.
        _settingsStorageMeasurement = measurement;
        MeasureSettingsStorageButton.IsEnabled = false;
        SettingsStorageSize.Text = LicenseText("SettingsStorageMeasuring");
        var root = _projectLibrary.Root;
        try
        {
            // A missing library folder counts as 0 bytes. Unreadable folders are skipped, and the
            // token is checked once per file.
            var bytes = await Task.Run(() => Directory.Exists(root)
                ? new DirectoryInfo(root).EnumerateFiles("*", new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true })
                    .Aggregate(0L, (total, file) => { measurement.Token.ThrowIfCancellationRequested(); return total + file.Length; })
                : 0L, measurement.Token);
            if (_settingsStorageMeasurement == measurement && !_windowClosed)
                SettingsStorageSize.Text = LicenseText("SettingsStorageSize", FormatSettingsStorageBytes(bytes));
        }
        catch (OperationCanceledException) { }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            if (_settingsStorageMeasurement == measurement && !_windowClosed)
                SettingsStorageSize.Text = LicenseText("SettingsStorageMeasureFailed", error.Message);
        }
        finally
        {
            if (_settingsStorageMeasurement == measurement)
            {
                _settingsStorageMeasurement = null;
                if (!_windowClosed) MeasureSettingsStorageButton.IsEnabled = true;
            }
        }
    }

    /// <summary>Cancels a running measurement and clears its figures; the cleanup note is kept when asked.</summary>
    private void ResetSettingsStorageMeasurement(bool keepCleanupFeedback = false)
    {
        // Dropping the reference as well as cancelling makes a running measurement see itself
        // replaced.
        _settingsStorageMeasurement?.Cancel();
        _settingsStorageMeasurement = null;
        _storageMediaReview = null;
        MeasureSettingsStorageButton.IsEnabled = true;
        SettingsStorageSize.Text = LicenseText("SettingsStorageNotMeasured");
        SettingsStorageReclaimable.Text = string.Empty;
        SettingsStorageCleanupSkipped.Visibility = Visibility.Collapsed;
        if (!keepCleanupFeedback) SettingsStorageCleanupFeedback.Visibility = Visibility.Collapsed;
    }

    /// <summary>A resource key: blocked by privacy settings, ready, or no microphone.</summary>
    private static string ReadOnboardingMicrophoneStatus()
    {
        // A privacy block is reported before any device count.
        if (CaptureMediaPrivacy.IsBlocked("microphone", DeviceClass.AudioCapture)) return "CaptureMicrophonePermission";
        // Blocks the calling thread until the device count completes.
        return PrelaunchReadinessChecker.CountAsync(MediaDevice.GetAudioCaptureSelector()).GetAwaiter().GetResult() > 0
            ? "OnboardingMicrophoneReady" : "CaptureMicrophoneUnavailable";
    }

    /// <summary>
    /// Checks once more, after the main window was asked to close, that nothing blocks the exit
    /// and that the capture browser may close, then marks the exit as started.
    /// </summary>
    private Task<(ApplicationExitDecision Decision, Task? Completed)> BeginApplicationExitAsync(
        long? requestedBeforeProjectOpen, Task<bool> completion)
    {
        // Busy is reported ahead of Unavailable, even for a closed window.
        if (ExitBlockedByOperation || _browserCaptureWindow?.CanCloseCaptureBrowser() == false)
            return Task.FromResult<(ApplicationExitDecision, Task?)>((ApplicationExitDecision.Busy, null));
        if (_windowClosed || ConfirmationDialog.XamlRoot is null)
            return Task.FromResult<(ApplicationExitDecision, Task?)>((ApplicationExitDecision.Unavailable, null));
        _applicationExitInProgress = true;
        // RunContinuationsAsynchronously keeps the code awaiting the exit off the thread that
        // completes it.
        _applicationExitCompletion = new(TaskCreationOptions.RunContinuationsAsynchronously);
        return Task.FromResult<(ApplicationExitDecision, Task?)>((ApplicationExitDecision.Proceed, completion));
    }

    private readonly ApplicationExitCoordinator _exitCoordinator = new();
    /// <summary>Completes when the started exit has finished; repeated exit requests wait on it.</summary>
    private TaskCompletionSource<bool>? _applicationExitCompletion;
    private bool _applicationExitCoordinationReleased;

    /// <summary>
    /// Lets the main window close for good, which runs its cleanup and ends the launch record, then
    /// ends the application so no hidden window keeps it running.
    /// </summary>
    private async Task FinishApplicationExitAsync()
    {
        try
        {
            // The flag is set before the yield and Close, so anything that runs in between already
            // sees it.
            _allowApplicationExit = true;
            await Task.Yield();
            if (!_windowClosed) Close();
            Application.Current.Exit();
        }
        finally
        {
            // Completed even when Close or Exit throws, so repeated exit requests never wait
            // forever.
            _applicationExitCompletion?.TrySetResult(true);
        }
    }

    private const double UnscaledLicenseDialogWidth = 460, UnscaledActivationDialogWidth = 548, UnscaledMaxLicenseWidth = 500;
    private const double UnscaledLicenseDialogHeight = 640, UnscaledLicenseWithOfferHeight = 820;
    private const double UnscaledWideLicenseDialogHeight = 760, UnscaledWideLicenseWithOfferHeight = 900;
    private const double LicenseScaleFactor = 1, LicenseRasterScaleFactor = 1;

    private bool _removalConfirmationPending;
    private bool _activationInFlight;
    private bool _windowRestoreLocked;
    private Action<double>? _refreshDialogSurface;

    private FlowDirection FlowDirection => RootLayout.FlowDirection;

    /// <summary>The space the window gives a dialog, in view pixels.</summary>
    private global::Windows.Foundation.Size _minimumImageSize => RootLayout.XamlRoot?.Size ?? default;

    /// <summary>
    /// 1 while the window has no content root.
    /// </summary>
    private double GetRenderedWindowScale() => RootLayout.XamlRoot?.RasterizationScale ?? 1;

    private Button MakeButton(string key) => SetLicenseActionText(new Button(), LicenseText(key));

    private HyperlinkButton ManageButton(string key) => SetLicenseActionText(new HyperlinkButton(), LicenseText(key));

    /// <summary>
    /// "D" is the long date pattern of the current culture.
    /// </summary>
    private static string RelativeDate(DateOnly date) => date.ToString("D", CultureInfo.CurrentCulture);

    private async Task OpenExternalUriAsync(Uri uri)
    {
        if (!await TryLaunchApplicationUriAsync(uri)) StatusText.Text = LicenseText("LicenseActivationLinkUnavailable");
    }

    /// <summary>
    /// Shows the dialog with its scroller capped to the window height less the dialog chrome; fit
    /// runs on opening and whenever the window or the dialog width changes.
    /// </summary>
    private async Task<ContentDialogResult> ShowScrollableDialogAsync(ContentDialog dialog, ScrollViewer scroll,
        double width, double chrome, Action<double>? fit = null)
    {
        // MinWidth never exceeds the window width. The scroller keeps at least 1 pixel: with a
        // 700-high window and 180 of chrome, MaxHeight is 520.
        void Fit(double dialogWidth)
        {
            dialog.MinWidth = Math.Min(dialogWidth, dialog.XamlRoot?.Size.Width ?? dialogWidth);
            if (dialog.XamlRoot?.Size.Height is > 0 and var height) scroll.MaxHeight = Math.Max(1, height - chrome);
            fit?.Invoke(dialogWidth);
        }
        void Changed(XamlRoot sender, XamlRootChangedEventArgs args) => Fit(width);
        dialog.Opened += (_, _) => Fit(width);
        // The root is captured so the same instance is unsubscribed even if the dialog's XamlRoot
        // changes.
        var root = dialog.XamlRoot;
        if (root is not null) root.Changed += Changed;
        // The new width is stored, so later window changes fit to it as well.
        _refreshDialogSurface = dialogWidth => Fit(width = dialogWidth);
        try
        {
            return await dialog.ShowAsync();
        }
        finally
        {
            // Unhooked and cleared on every exit, so a closed dialog is never refitted.
            if (root is not null) root.Changed -= Changed;
            _refreshDialogSurface = null;
        }
    }
}
