/*
 * Builds the main window: the fields hold state that the window's other partial files share, and
 * the constructor wires controls, recorder events and window lifecycle handlers. Construction runs
 * in two stages. The constructor works synchronously and leaves capture entry and the Settings
 * button disabled. InitializeAsync then runs once, after the root layout loads: it reads
 * preferences, loads the project library, and only then turns those entry points on. Close
 * requests are turned into a move to the notification area, and the Closed handler tears down
 * timers, playback, background jobs and the recorder.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Graphics.Canvas;
using Microsoft.Windows.Storage.Pickers;
using Microsoft.Windows.ApplicationModel.Resources;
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
using SkiaSharp;
using Windows.Graphics;
using Windows.ApplicationModel.DataTransfer;
using Windows.Media;
using Windows.Media.Core;
using Windows.Media.MediaProperties;
using Windows.Media.Playback;
using Windows.Media.Transcoding;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Streams;
using Windows.System;
using Windows.ApplicationModel.Activation;
using Windows.UI;
using Windows.UI.Core;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private readonly UpdateFeedClient _updateFeedClient = new();
    private readonly UpdateCheckStateStore _updateCheckStateStore = new();
    /// <summary>
    /// Keyed by Guid, so there is at most one pending scan task per id at any time.
    /// </summary>
    private readonly Dictionary<Guid, Task<SessionManifest>> _pendingRedactionScans = [];
    private IReadOnlyList<CameraLayoutCard> _cameraInspectorCards = [];
    /// <summary>
    /// The alpha bytes make these brushes translucent. For example, 0x40 is 64 of 255, or about 25%
    /// opacity, while the badge's 0xB8 is about 72%.
    /// </summary>
    private readonly SolidColorBrush _cameraSceneFill = new(global::Windows.UI.Color.FromArgb(0x40, 0x80, 0x41, 0xAB));
    private readonly SolidColorBrush _cameraSceneSelection = new(global::Windows.UI.Color.FromArgb(0x70, 0x91, 0x57, 0xBE));
    private readonly SolidColorBrush _cameraSceneBadge = new(global::Windows.UI.Color.FromArgb(0xB8, 0x00, 0x00, 0x00));
    /// <summary>
    /// Both caption maps compare keys without regard to case, so "ABC" and "abc" refer to the same
    /// job and the same status entry.
    /// </summary>
    private readonly Dictionary<string, CancellationTokenSource> _captionJobs = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, string> _captionStatuses = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<DesktopCaptureHandoff> _deferredDesktopCaptures = [];
    private readonly ToggleSwitch _enableCaptureHotkeys = new();
    private readonly TextBlock _captureHotkeyFeedback = new() { TextWrapping = TextWrapping.Wrap };
    /// <summary>
    /// Holds one row per hotkey action: its capture button, its reset button and its error text.
    /// </summary>
    private readonly Dictionary<CaptureHotkeyAction, (Button Capture, Button Reset, TextBlock Error)> _captureHotkeyRows = [];
    /// <summary>
    /// An editable draft of the hotkey assignments, kept apart from the set of keys currently
    /// active.
    /// </summary>
    private Dictionary<CaptureHotkeyAction, ScreenshotShortcut> _captureHotkeyDraft = [];
    private IReadOnlySet<ScreenshotShortcut> _activeCaptureHotkeyKeys = new HashSet<ScreenshotShortcut>();
    private CaptureProjectLocation _captureLocationDraft = new();
    /// <summary>
    /// The log path is built with Path.Combine as
    /// LocalApplicationData\ValteVik\Diagnostics\intelligence-log.json, so it is specific to each
    /// user.
    /// </summary>
    private readonly CloudDiagnostics _cloudDiagnostics = new(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ValteVik", "Diagnostics", "intelligence-log.json"));
    /// <summary>
    /// The kind is nullable, which lets a button in this list carry no annotation kind.
    /// </summary>
    private readonly List<(AnnotationKind? Kind, ToggleButton Button)> _projectAnnotationToolButtons = [];
    private readonly SpotlightGesturePreview _projectSpotlightPreview = new();
    /// <summary>
    /// Holds the same RGB bytes (EC, 30, 13) as the annotation and click-highlight picker defaults
    /// set in the constructor, packed without an alpha byte.
    /// </summary>
    private uint _newCanvasTextColor = 0xEC3013u;
    private int _projectCanvasZoom = 3;
    private readonly SolidColorBrush _documentTimelineInactive = new(Color.FromArgb(0xFF, 0xB3, 0xB3, 0xB3));
    private readonly List<(DocumentRecordingMarker Marker, Rectangle Tick)> _documentTimelineTicks = [];
    private readonly Dictionary<Guid, ProjectStepTextDraft> _documentTextDrafts = [];
    private double _desiredDocumentSteps = 208;
    private double _desiredDocumentInspector = 272;
    private readonly GoogleDriveConnectionClient _googleDrive = new();
    private readonly TextBlock _driveState = new() { TextWrapping = TextWrapping.Wrap };
    private readonly TextBlock _driveAccount = new() { TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true };
    private readonly TextBlock _driveUnavailable = new() { TextWrapping = TextWrapping.Wrap, FontSize = 11 };
    private readonly TextBlock _driveNotice = new() { TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true };
    private readonly Button _driveAction = new();
    private readonly ProgressRing _driveProgress = new() { Width = 20, Height = 20 };
    private GoogleDriveConnectionState _driveConnection = new(false, null);
    private readonly InterruptedDraftNotices _interruptedDraftNotices = new();
    private ProjectLibraryItem?[] _shownInterruptedDrafts = [];
    private readonly Dictionary<CaptureMode, TextBlock> _captureScopeCounts = [];
    private readonly List<ListViewItem> _libraryTagScopeItems = [];
    private IReadOnlyList<ProjectLibraryTag> _libraryTags = [];
    private readonly LibraryViewPreference _libraryViewPreference = new();
    private readonly LicenseManager _licenseManager = new();
    private readonly NotionConnectionClient _notion = new();
    private readonly TextBlock _notionState = new();
    private readonly TextBlock _notionWorkspace = new() { TextWrapping = TextWrapping.Wrap };
    private readonly TextBlock _notionNotice = new() { TextWrapping = TextWrapping.Wrap };
    private readonly Button _notionAction = new();
    private readonly ProgressRing _notionProgress = new() { Width = 20, Height = 20 };
    private readonly FirstRunStateStore _firstRunStateStore = new();
    /// <summary>
    /// Caches one bitmap per pair of language and integer type.
    /// </summary>
    private readonly Dictionary<(string Language, int Type), BitmapImage> _onboardingArtwork = [];
    private readonly ProjectFileOpenQueue _activatedProjectFiles = new();
    /// <summary>
    /// The ItemsPath is built from nameof(ProjectStepGroup.Items), so renaming that property also
    /// updates the binding path.
    /// </summary>
    private readonly CollectionViewSource _projectStepGroups = new() { IsSourceGrouped = true, ItemsPath = new PropertyPath(nameof(ProjectStepGroup.Items)) };
    private ProjectStepItem[] _visibleProjectStepItems = [];
    private readonly RectangleGeometry _playbackSceneClip = new();
    private bool _cameraNeedsCue = true;
    private IReadOnlyList<RecordingPointerPress> _playbackClickPresses = [];
    /// <summary>
    /// Created from its own factory and kept apart from _projectLibrary. The constructor attaches a
    /// recycle-bin delegate to it.
    /// </summary>
    private readonly ProjectLibrary _screenshotLibrary = ProjectLibrary.CreateScreenshotReplyLibrary();
    private readonly ScreenshotReplyFileTransfer _screenshotFileTransfer = new();
    /// <summary>
    /// Starts as an empty snapshot with a count of 0 until the first refresh replaces it.
    /// </summary>
    private ProjectLibrarySnapshot _screenshotSnapshot = new(Array.Empty<ProjectLibraryItem>(), 0);
    private readonly Dictionary<Guid, ScreenshotReplyWindow> _screenshotReplies = [];
    private readonly ScreenshotPreviewPreferenceStore _screenshotPreviewStore = new();
    private readonly ToggleSwitch _pinScreenshotPreview = new();
    private readonly ComboBox _screenshotPreviewSide = new() { Width = 180 };
    private readonly TextBlock _screenshotPreviewSettingsFeedback = new() { TextWrapping = TextWrapping.Wrap };
    private ScreenshotPreviewPreference _screenshotPreviewPreferences = new(true, false);
    private SettingsSection _settingsSection = SettingsSection.About;
    private IReadOnlyList<SettingsSectionEntry> _settingsSections = [];
    private IReadOnlyDictionary<SettingsSection, StackPanel> _settingsPanes = new Dictionary<SettingsSection, StackPanel>();
    /// <summary>
    /// Captures CurrentUICulture when the field is initialized.
    /// </summary>
    private CultureInfo _settingsSearchCulture = CultureInfo.CurrentUICulture;
    private readonly HashSet<Guid> _postCaptureMediaWork = [];
    /// <summary>
    /// The key combines the project id, its update time and a SHA-256 of its HTML, so any changed
    /// revision gets its own entry.
    /// </summary>
    private readonly Dictionary<(Guid ProjectId, DateTimeOffset UpdatedAtUtc, string HtmlSha256), PendingTutorialRevision> _pendingTutorialRevisions = [];
    private readonly List<TutorialWebShareAttachment> _sharedTutorialPages = [];
    private readonly SolidColorBrush _clipCut = new(Color.FromArgb(0xFF, 0x11, 0x11, 0x11));
    private Microsoft.UI.Xaml.Input.KeyboardAccelerator[] _windowedVideoAccelerators = [];
    private RecordingVideoEditHistory _videoEditHistory = new();
    /// <summary>
    /// Lets at most 4 thumbnail operations hold the semaphore at once.
    /// </summary>
    private readonly SemaphoreSlim _videoMediaThumbnails = new(4);
    private readonly SolidColorBrush _musicClipFill = new(Color.FromArgb(0xFF, 0x23, 0x65, 0x53));
    private readonly List<(RecordingMusicCatalogTrack track, Button add, FontIcon icon, HyperlinkButton credit)> _videoMusicCatalogRows = [];
    private readonly Dictionary<Guid, PlacementPreview> _videoPlacementPreviews = [];
    private double _videoPreviewScale = 1;
    private readonly RecordingStylePresetStore _videoStylePresetStore = new();
    private string _videoPresetNameDraft = string.Empty;
    /// <summary>
    /// Pairs each slider with a function that reads its value from a RecordingCanvas.
    /// </summary>
    private readonly List<(Slider Slider, Func<RecordingCanvas, double> Value)> _canvasStyleSliders = [];
    /// <summary>
    /// These semaphores each have a count of 1, so decoding is serialized. Because the camera strip
    /// has its own semaphore, it does not wait on the main filmstrip.
    /// </summary>
    private readonly SemaphoreSlim _filmstripDecoder = new(1);
    private readonly SemaphoreSlim _cameraFilmstripDecoder = new(1);
    private readonly ProjectWorkspacePreference _projectWorkspacePreference = new();
    private int _videoTimelineZoomIndex = 3;
    private readonly SolidColorBrush _timelineLaneFill = new(Color.FromArgb(0xFF, 0x34, 0x34, 0x34));
    private readonly SolidColorBrush _timelineVideoFill = new(Color.FromArgb(0xFF, 0x48, 0x54, 0x66));
    private readonly SolidColorBrush _timelineTick = new(Color.FromArgb(0xFF, 0x69, 0x69, 0x69));
    private readonly SolidColorBrush _timelineLabel = new(Color.FromArgb(0xFF, 0xD2, 0xD2, 0xD2));
    private readonly WindowsVideoRecorder _recorder = new();
    private readonly RecordingSessionState _recordingState = new();
    private readonly ProjectImporter _projectImporter = new();
    private ProjectLibrary _projectLibrary = new();
    private readonly AppPreferencesStore _preferencesStore = new();
    private readonly ISecretValueStore _secretStore = new WindowsCredentialValueStore();
    /// <summary>
    /// The preferences load in InitializeAsync uses this token, and the Closed handler cancels it.
    /// </summary>
    private readonly CancellationTokenSource _lifetimeCancellation = new();
    private ProjectLibrarySnapshot _librarySnapshot = new(Array.Empty<ProjectLibraryItem>(), 0);
    private AppPreferences _preferences = new();
    private RecordingTimeline _recordingTimeline = RecordingTimeline.Empty;
    private readonly List<ProjectHistoryEntry> _projectUndoHistory = [];
    private readonly List<ProjectHistoryEntry> _projectRedoHistory = [];

    /// <summary>
    /// Only stores the incident arguments here. InitializeAsync reports the previous incident once
    /// the library has loaded.
    /// </summary>
    public MainWindow(LaunchIncidentTracker incidentTracker, UnexpectedTerminationReport? previousIncident)
    {
        _incidentTracker = incidentTracker;
        _previousIncident = previousIncident;
        LaunchDiagnostics.Mark("Load MainWindow.xaml");
        // Must run before any named XAML control, such as MainBrandName, is used below.
        InitializeComponent();
        LaunchDiagnostics.Mark("Configure main window controls");
        // Gives the commit coordinator the same preferences store and secret store as this window.
        _settingsCommitCoordinator = new SettingsCommitCoordinator(_preferencesStore, _secretStore);
        MainBrandName.Text = InstalledAppBuild.Current.Name;
        SetMainWindowTitle(MainBrandName.Text);
        // The native handle is read here because the resize call two lines below needs it.
        _windowHandle = WinRT.Interop.WindowNative.GetWindowHandle(this);
        _screenshotLibrary.RecycleBin = MoveScreenshotToRecycleBinAsync;
        InitializeMainWindowTitleBar();
        // If the window's own display cannot be resolved, the primary display is used.
        var displayArea = DisplayArea.GetFromWindowId(AppWindow.Id, DisplayAreaFallback.Primary);
        // Sizes the client area to 1280 by 800 and centers it within that display's work area.
        WindowPlacement.ResizeClientAndCenter(AppWindow, _windowHandle, WindowPlacement.ScreenWorkArea(displayArea), 1280, 800);
        InitializeLibraryPresentation();
        InitializeInterruptedDraftNotice();
        InitializeTutorialUpdatePresentation();
        _cloudPlanner = new CloudDocumentPlanner(null, null, _cloudDiagnostics);
        InitializeCloudPlanningPresentation();
        InitializeCloudSettingsPresentation();
        RefreshDocumentOptimizationButton();
        InitializeAutomaticRedactionSettings();
        InitializePrivacyReviewPresentation();
        InitializeLibraryView();
        UpdateLibrarySelectionBar();
        // Connects all three library views through the same helper, so they share the same input
        // handling.
        LibraryScopeList.SelectionChanged += LibraryScopeList_SelectionChanged;
        ConnectLibraryProjectInput(ProjectLibraryList);
        ConnectLibraryProjectInput(ProjectLibraryCards);
        ConnectLibraryProjectInput(ScreenshotCards);
        // These recorder subscriptions are never removed. The Closed handler disposes the recorder
        // instead.
        _recorder.StepsChanged += HandleRecordingStepsChanged;
        _recorder.KeyHintCaptured += HandleRecordingKeyHint;
        // Both pickers start with the same red as _newCanvasTextColor, at full alpha.
        AnnotationColorPicker.Color = Color.FromArgb(0xFF, 0xEC, 0x30, 0x13);
        ClickHighlightColorPicker.Color = Color.FromArgb(0xFF, 0xEC, 0x30, 0x13);
        InitializePdfLayoutSettings();
        InitializeCaptureSettings();
        InitializeCaptureHotkeySettings();
        InitializeScreenshotPreviewSettings();
        InitializeGoogleDriveSettings();
        InitializeNotionSettings();
        InitializeFramingSettings();
        InitializeSettingsShell();
        InitializeApplicationMenu();
        InitializeStepFraming();
        InitializePlaybackOverlays();
        InitializeProjectWorkspace();
        InitializeDocumentTextAutosave();
        InitializePlaybackCamera();
        InitializeOriginalVideoExport();
        // Capture entry and Settings stay disabled until InitializeAsync finishes loading
        // preferences and the library.
        SetCaptureEntryEnabled(false);
        SettingsButton.IsEnabled = false;
        ExportProjectPackageItem.Text = LicenseText("LibraryExportPackage");
        ExportProjectGuideItem.Text = LicenseText("ExportTutorialTitle");
        SetAccessibleLabel(BackToLibraryButton, "LibraryAllProjects");
        ApplyLicensePresentation();
        CheckPermissionsButton.Content = LicenseText("OnboardingCheckPermissions");
        ResumeProjectOpenButton.Content = LicenseText("ProjectPackageOpenResume");
        ClearProjectOpenButton.Content = LicenseText("ProjectPackageOpenClear");
        // Loaded can fire more than once, and the _initialized guard in InitializeAsync makes
        // repeat calls return at once.
        RootLayout.Loaded += (_, _) => InitializeAsync();
        Activated += (_, args) =>
        {
            // Counts as active for any state other than Deactivated, meaning either code or
            // pointer activation.
            _videoWindowActive = args.WindowActivationState != WindowActivationState.Deactivated;
            RefreshFullScreenDisplayRequest();
            if (args.WindowActivationState != WindowActivationState.Deactivated)
            {
                // Clears the capture exclusion only when a recording could start and capture setup
                // is not open.
                if (_recordingState.CanStart && !_captureSetupOpen)
                {
                    ClearRecordingCaptureExclusion();
                }
                ApplyPendingEditorWindowPlacement();
                RefreshLicensePresentationIfChanged();
                // Not awaited, so activation does not wait for the readiness check.
                _ = RefreshRecordingReadinessAsync();
                // The screenshot library is refreshed only when it is visible and no picker,
                // capture setup or reply trash operation is running, and only while the window is
                // not closed.
                if (!_windowClosed && !_captureSetupOpen && !_screenshotPickerOpen && !_trashingScreenshotReplies && ScreenshotLibraryIsVisible)
                {
                    _ = RefreshScreenshotLibraryAsync(true);
                }
            }
        };
        AppWindow.Closing += (_, args) =>
        {
            // Once exit has been allowed, returning without cancelling lets the close go through.
            if (_allowApplicationExit)
            {
                return;
            }
            // Every close request is cancelled unless _allowApplicationExit is already set. The
            // close goes through CloseToNotificationAreaAsync, which hides the window in the
            // notification area or else requests the application exit (FinishApplicationExitAsync
            // sets that flag and closes again).
            args.Cancel = true;
            // An exit or a language restart is already in progress, so this request is dropped and
            // stays cancelled.
            if (_applicationExitInProgress || _restartingForLanguage)
            {
                return;
            }
            // While onboarding is shown, a close request finishes onboarding instead. It is
            // ignored if the mode is being saved or the camera is being checked.
            if (OnboardingPanel.Visibility == Visibility.Visible)
            {
                if (!_savingOnboardingMode && !_checkingOnboardingCamera)
                {
                    FinishOnboarding();
                }
                return;
            }
            // Queued on the dispatcher so that the async close work starts after this Closing
            // handler has returned.
            DispatcherQueue.TryEnqueue(() => CloseToNotificationAreaAsync());
        };
        Closed += (_, _) =>
        {
            // Set first, so that async continuations checking _windowClosed stop before touching
            // the controls being torn down.
            _windowClosed = true;
            // Removes the handler that InitializeAsync added.
            _licenseManager.StatusChanged -= LicenseStatusChanged;
            _trialPresentationTimer?.Stop();
            RefreshFullScreenDisplayRequest();
            CancelCloudConnectionTest();
            _cloudDiagnostics.Changed -= CloudDiagnostics_Changed;
            _documentTextTimer.Stop();
            _captureNativeHotkeys?.Dispose();
            _notificationIcon?.Dispose();
            CloseScreenshotReplies();
            _browserCaptureWindow?.Close();
            // If onboarding was still showing, it is recorded as seen so it is not shown again.
            if (_showingFirstRun)
            {
                MarkOnboardingSeen();
            }
            CancelDocumentOptimization();
            _recordingHud?.CloseAfterRecording();
            CloseLiveDocument();
            _videoInspectorTimer.Stop();
            DetachPlaybackSession();
            ObserveDocumentTimelineDuration(null);
            StopVideoFilmstrip();
            CancelVideoClipResize();
            CancelVideoTrackMove();
            CancelVideoCaptionDrag();
            // Replaces the edit history with a new, empty one.
            _videoEditHistory = new RecordingVideoEditHistory();
            ResetRecordingPreview();
            ClearEditorRecording();
            SetPlaybackOverlaySource(null);
            SetPlaybackCameraSource(null);
            ProjectPlayer.MediaPlayer?.Dispose();
            // Cancelling this makes a preferences load still in progress throw
            // OperationCanceledException, which InitializeAsync catches because _windowClosed is
            // already true.
            _lifetimeCancellation.Cancel();
            DisposeSharedTutorialPages();
            CancelFinalCloudPlanning();
            CancelCloudPreferenceLifetime();
            CancelAutomaticRedaction();
            // The recorder is disposed last, after playback, preview and background jobs have been
            // stopped.
            _recorder.Dispose();
        };
    }

    private async Task InitializeAsync()
    {
        // Guards against repeated Loaded events, so this whole sequence runs only once per window.
        if (_initialized)
        {
            return;
        }
        _initialized = true;
        // Read once, before any await, so the later decision to show onboarding uses the same
        // value.
        var introduce = !_firstRunStateStore.HasSeenIntroduction;
        if (introduce)
        {
            // Hides the main interface so that only onboarding is visible for a first-time user.
            MainSidebar.Visibility = MainContent.Visibility = Visibility.Collapsed;
        }
        _licenseManager.StatusChanged += LicenseStatusChanged;
        // Not awaited. The license refresh runs alongside the preferences load.
        RefreshLicenseAtLaunchAsync();
        try
        {
            // The window may close during this await, which is why it is checked again right
            // after.
            _preferences = await _preferencesStore.LoadAsync(_lifetimeCancellation.Token);
            if (_windowClosed)
            {
                return;
            }
            ApplyCaptureLibraryLocation();
            ApplyPreferencesToSettings();
        }
        catch (OperationCanceledException) when (_windowClosed)
        {
            return;
        }
        catch (Exception exception)
        {
            if (_windowClosed)
            {
                return;
            }
            // The message is shown and settings are applied from _preferences, which is still the
            // default new AppPreferences() because the load did not assign it.
            StatusText.Text = LicenseText("SettingsReadFailed", exception.Message);
            ApplyPreferencesToSettings();
        }
        if (introduce)
        {
            // Shown after the preferences have been applied, so onboarding starts from the loaded
            // settings.
            ShowOnboarding(true);
        }
        // The library load is awaited, and closing is checked again afterwards because the window
        // may have closed during it.
        await RefreshProjectLibraryAsync();
        if (_windowClosed)
        {
            return;
        }
        // Marks the launch as idle only after preferences and the library have loaded.
        _incidentTracker.Update(LaunchPhase.Idle, null);
        var previousIncident = _previousIncident;
        if (previousIncident is not null)
        {
            // Reports the phase that the previous launch was in when it ended unexpectedly.
            StatusText.Text = LicenseText("LaunchUnexpectedTermination", IncidentPhaseName(previousIncident.PreviousLaunch.Phase));
        }
        // Set before the saved hotkeys are registered on the next line.
        _capturePreferencesReady = true;
        InitializeSavedCaptureHotkeys();
        RefreshNotificationIcon();
        // Capture entry is enabled only if the recording state allows a start, while Settings is
        // enabled in every case.
        SetCaptureEntryEnabled(_recordingState.CanStart);
        SettingsButton.IsEnabled = true;
        // The update check and the draining of queued activated project files are started without
        // being awaited.
        CheckForUpdatesIfDueAsync();
        DrainActivatedProjectFilesAsync();
    }
}
