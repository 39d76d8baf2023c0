/*
 * Declares the state of the sealed, partial main Window: flags, counters, timers, cancellation
 * sources, cached tasks and snapshot tuples. They cover application exit and updates, capture and
 * hotkeys, the project library, the document editor and canvas, video editing and playback,
 * settings, licensing, and cloud and Notion connections. Every bool field lacks an initializer and
 * so starts false, and most other fields are nullable or uninitialized, so a new window begins
 * with nothing loaded or running. Five fields are readonly and can only be assigned in an
 * initializer or the constructor. Twelve members are compile-time constants, mostly track layout
 * sizes and identifier strings.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Windows.ApplicationModel.Resources;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.Services;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Update;
using ValteVik.Windows.VideoCompositing;
using Windows.Media;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage.Provider;
using Windows.Storage.Streams;
using MicrosoftUIXaml = Microsoft.UI.Xaml;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Windows.Input;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.Web.WebView2.Core;
using ValteVik.Windows.RegionPicker;
using Grid = Microsoft.UI.Xaml.Controls.Grid;
using Image = Microsoft.UI.Xaml.Controls.Image;
using MenuFlyoutItem = Microsoft.UI.Xaml.Controls.MenuFlyoutItem;
using Rectangle = Microsoft.UI.Xaml.Shapes.Rectangle;
using TextBox = Microsoft.UI.Xaml.Controls.TextBox;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    private bool _applicationExitInProgress;
    private bool _allowApplicationExit;
    private bool _closingMainWindow;
    private bool _applicationMenuDialogOpen;
    private bool _openingFeedback;
    /// <summary>
    /// Holding the Task rather than its result lets any number of callers await the same load. A
    /// finished task returns the same BitmapImage (or null) each time without starting a new load.
    /// </summary>
    private Task<BitmapImage?>? _applicationArtwork;
    /// <summary>
    /// A package family name joins a package name to its publisher id with an underscore. As a
    /// const, its value is fixed at compile time and copied into every place that reads it.
    /// </summary>
    private const string AppInstallerPackageFamily = "Microsoft.DesktopAppInstaller_8wekyb3d8bbwe";
    /// <summary>
    /// A DispatcherQueueTimer raises Tick on the thread of the queue that created it. If that is
    /// this window's queue, tick handlers can touch UI state without marshaling.
    /// </summary>
    private DispatcherQueueTimer? _updateCheckTimer;
    /// <summary>
    /// CancellationTokenSource is disposable. Assigning a new source to this field neither cancels
    /// nor disposes the one it replaces, so both steps must happen explicitly before overwriting.
    /// </summary>
    private CancellationTokenSource? _updateInstallCancellation;
    /// <summary>
    /// System.Version compares component by component as numbers, so an offered 1.10.0 ranks above
    /// 1.9.0 even though the text "1.10" sorts before "1.9". The manifest URI travels with the
    /// version, so the pair stays consistent.
    /// </summary>
    private (Version Version, Uri ManifestUri)? _offeredUpdate;
    private bool _checkingForUpdates;
    private CancellationTokenSource? _automaticRedactionPolicy;
    private string? _brandLogoPreviewValue;
    private BrowserCaptureWindow? _browserCaptureWindow;
    /// <summary>
    /// Snapshot of the project id, save time and directory, captured as one nullable tuple. Either
    /// all three are present or none is.
    /// </summary>
    private (Guid ProjectID, DateTimeOffset SavedAt, string Directory)? _browserCaptureOriginal;
    private DispatcherQueueTimer? _videoInspectorTimer;
    /// <summary>
    /// Nullable value tuples compare element by element with ==. A stored five-part snapshot can
    /// therefore be checked against a freshly built one in a single expression, and any changed
    /// part makes them unequal.
    /// </summary>
    private (RecordingCameraScene? Scene, bool HasLayout, bool NatureEnabled, bool ErasedBackground, bool GlassMask)? _cameraInspectorState;
    private VideoInspector? _videoInspector;
    private bool _cameraExamplesOpen;
    private Guid? _selectedCameraSceneId;
    private RecordingCameraScenes? _originalCameraScenes;
    private int _captionSourceRevision;
    private long _projectNavigationRevision;
    private long _captureStartNavigation;
    private CaptureNativeHotkeys? _captureNativeHotkeys;
    private CaptureHotkeyAction? _recordingCaptureHotkey;
    private bool _bindingCaptureHotkeys;
    private bool _editedCaptureHotkeys;
    private bool _choosingCaptureFolder;
    private bool _revealingCaptureFolder;
    private bool _capturePreferencesReady;
    private bool _captureDefaultsWereReset;
    private LogicalRect? _settingsCaptureRegion;
    private bool _captureSetupOpen;
    /// <summary>
    /// OverlappedPresenterState distinguishes maximized, minimized and restored windows. The
    /// nullable wrapper keeps "nothing recorded" distinct from any of those three states.
    /// </summary>
    private OverlappedPresenterState? _windowStateBeforeCapture;
    private RecordableWindowInfo? _lastCaptureWindow;
    private LogicalRect? _lastCaptureRegion;
    private RecordingDisplay? _lastCaptureRegionDisplay;
    private OpenedProject? _tutorialRerecordOriginal;
    /// <summary>
    /// The initializer runs when the window is constructed, before the base constructor. Because
    /// the field is readonly, the planner instance cannot be replaced afterwards, only mutated
    /// through its own members.
    /// </summary>
    private readonly CloudDocumentPlanner _cloudPlanner = new();
    private CancellationTokenSource? _cloudConnectionTest;
    private bool _cloudCredentialUnavailable;
    private bool _cloudCredentialStatusLoaded;
    private AnnotationKind? _projectAnnotationTool;
    private LogicalRect? _selectedStepSourceBounds;
    private ProjectFileFingerprint? _selectedStepFingerprint;
    private ProjectFileFingerprint? _selectedStepBackground;
    private ProjectAnnotationPlacement? _projectAnnotationGesture;
    private CanvasTextEdit? _projectAnnotationText;
    /// <summary>
    /// The pending size is kept together with the target it belongs to, so a size can never be
    /// applied to a different target than the one it was chosen for.
    /// </summary>
    private (CanvasStyleTarget Target, double PointSize)? _pendingCanvasSize;
    /// <summary>
    /// Null until a canvas target is picked.
    /// </summary>
    private CanvasStyleTarget? _canvasColorTarget;
    private double? _newCanvasTextSize;
    private uint? _shownCanvasTextColor;
    private bool _bindingCanvasTextStyle;
    private ScreenshotCanvasScrollLayout? _projectCanvasViewport;
    private LogicalRect? _projectCanvasRaster;
    private (Guid ProjectID, string RelativePath, Guid StepID, string ScreenshotPath)? _projectCanvasTarget;
    private CancellationTokenSource? _documentOptimization;
    private IntelligencePreferences? _documentGenerationPreferences;
    private string? _documentOptimizationStatusKey;
    private bool _documentReviewOpen;
    private RecordingTimeline? _drawnDocumentRecordingTimeline;
    /// <summary>
    /// Without an initializer this starts at its type's default value.
    /// </summary>
    private DocumentRecordingTimelineViewport _documentTimelineViewport;
    private MediaPlaybackSession? _documentTimelineMediaSession;
    /// <summary>
    /// WinUI pointer ids are uint values, and zero can be a real id. The nullable wrapper is what
    /// marks "no pointer captured", rather than any sentinel number.
    /// </summary>
    private uint? _documentTimelineScrubPointer;
    /// <summary>
    /// Starts as the shared empty read-only dictionary instead of null, so lookups and enumeration
    /// work before any draft text is stored.
    /// </summary>
    private IReadOnlyDictionary<Guid, ProjectStepTextDraft> _writingDocumentText =
        ReadOnlyDictionary<Guid, ProjectStepTextDraft>.Empty;
    private DispatcherQueueTimer? _documentTextTimer;
    private Guid? _displayedTextStep;
    private bool _bindingDocumentText;
    private Task<bool>? _documentTextWrite;
    private string? _documentTextSaveError;
    private bool _resolvingDocumentTextExit;
    private bool _showProjectObjectInspector;
    private bool _projectCanvasHadSelectedObject;
    private WindowPlacement.NativePlacement? _libraryWindowPlacement;
    private bool _pendingEditorMaximize;
    private bool _rememberLibraryPlacement;
    private (double Editor, double Inspector)? _documentDividerBeforeDrag;
    private bool _exportingEditedRecording;
    private bool _restartingForLanguage;
    /// <summary>
    /// Null until the Drive connection hands out its account.
    /// </summary>
    private GoogleDriveConnectionClient.DriveAccount? _driveUploadAccount;
    private CancellationTokenSource? _driveAuthorization;
    private bool _dismissingInterruptedDraftNotice;
    private bool _deletingLibraryProjects;
    private bool _editingLibrary;
    private bool _replacingLibraryRows;
    /// <summary>
    /// The unit is given by the name: 500_000 microseconds is half a second. The ulong type matches
    /// the microsecond timestamps carried by WinUI pointer points, so differences between them
    /// compare directly against this value.
    /// </summary>
    private const ulong ListHoldDurationMicroseconds = 500_000;
    private LibraryPress? _libraryPress;
    /// <summary>
    /// Shares its type with _libraryPress. One holds the press in progress and this one holds a
    /// press whose hold has been released; the two must not be confused when reassigning.
    /// </summary>
    private LibraryPress? _releasedLibraryHold;
    private MenuFlyout? _libraryMenu;
    private LibraryReturnPosition? _libraryReturnPosition;
    private SearchTextComposition? _librarySearchComposition;
    private ListViewItem? _allProjectsScope;
    private string? _libraryTagFilter;
    private bool _rebuildingLibraryTagScopes;
    private ResourceLoader? _licenseResources;
    private bool _licenseDialogOpen;
    private LicenseStatus? _presentedLicenseStatus;
    private DispatcherQueueTimer? _trialPresentationTimer;
    private Action<LicenseStatus>? _refreshLicenseDialog;
    private CancellationTokenSource? _finalCloudPlanning;
    private CancellationTokenSource? _cloudPreferencesLifetime;
    private bool _changingCloudPreferences;
    private LiveDocumentWindow? _liveDocument;
    private RecordingStepUpdate? _currentRecordingSteps;
    private string? _recordingProjectDirectory;
    private bool _captureStepEditBusy;
    private LocalExportProgressDialog? _localExportProgress;
    private long? _exitAfterLocalExportRequestRevision;
    private CaptureNotificationIcon? _notificationIcon;
    private bool _hiddenInNotificationArea;
    /// <summary>
    /// Readonly and nullable: it is set at most once, during construction, and may remain null.
    /// </summary>
    private readonly ValteVik.Windows.Settings.SettingsCommitCoordinator? _settingsCommitCoordinator;
    private readonly ValteVik.Windows.Storage.LaunchIncidentTracker? _incidentTracker;
    private readonly ValteVik.Windows.Storage.UnexpectedTerminationReport? _previousIncident;
    /// <summary>
    /// Readonly, so the handle is fixed once the constructor finishes. It cannot be reassigned if
    /// the native window changes.
    /// </summary>
    private readonly IntPtr _windowHandle;
    private CancellationTokenSource? _notionAuthorization;
    private bool _notionConnected;
    private bool _initialized;
    private bool _showingFirstRun;
    private OnboardingReadinessView? _onboardingReadiness;
    private bool _checkingOnboardingCamera;
    private bool _savingOnboardingMode;
    /// <summary>
    /// Starts at Welcome rather than the enum's default value, so onboarding begins on that page.
    /// </summary>
    private OnboardingPage _onboardingPage = OnboardingPage.Welcome;
    private bool _exportingOriginalCaptions;
    private bool _exportingOriginalVideo;
    private bool _applyingPdfLayout;
    private bool _confirmingPrivacyReview;
    private DispatcherQueueTimer? _projectActivationTimer;
    private bool _drainingProjectFiles;
    private bool _projectOpenQueuedNoticeShown;
    private bool _projectPackagePickerOpen;
    /// <summary>
    /// The project id, draft path, background id and reply style are stored together. Comparing a
    /// new tuple against this one shows whether any of the four differs from what is on screen.
    /// </summary>
    private (Guid ProjectId, string DraftPath, Guid BackgroundId, ScreenshotReplyStyle Style)? _shownProjectBackground;
    private bool _choosingProjectBackground;
    /// <summary>
    /// If this counter is incremented past int.MaxValue in the default unchecked context, it wraps
    /// to int.MinValue instead of throwing. Checks for a newer value should therefore test for
    /// inequality rather than ordering.
    /// </summary>
    private int _projectBackgroundRequestVersion;
    private ProjectBackgroundPreview? _projectBackgroundPreview;
    private ProjectBackgroundPreview? _queuedProjectBackgroundPreview;
    private bool _renderingProjectBackgroundPreview;
    private bool _sharingProjectScreenshot;
    private bool _showSkippedProjectSteps;
    private bool _savingDocumentStep;
    private bool _savingProjectStepText;
    /// <summary>
    /// Compile-time constant. Whatever writes this identifier and whatever reads it must use the
    /// same string, so changing it affects both sides at once.
    /// </summary>
    private const string ProjectStepDragFormat = "ValteVik.DocumentStep";
    private ProjectStepDrag? _projectStepDrag;
    private Rectangle? _projectStepDropLine;
    private long _lastProjectStepDragScroll;
    private bool _editingProjectSteps;
    private bool _updatingProjectStepSelection;
    private ProjectStepPress? _projectStepPress;
    private ProjectStepPress? _releasedProjectStepHold;
    private DispatcherQueueTimer? _playbackCameraTimer;
    private CancellationTokenSource? _playbackCameraLoad;
    private string? _playbackCameraPath;
    private RecordingCameraPreview? _playbackCameraInfo;
    private bool _playbackCameraUnavailable;
    private bool _playbackCutoutUnavailable;
    private CameraCutoutPreview? _playbackCutout;
    /// <summary>
    /// MediaPlayer, MediaPlaybackItem, the input stream and MediaSource form one playback chain.
    /// The player, stream and source are disposable, so releasing the chain means closing each of
    /// them, not just clearing the fields.
    /// </summary>
    private MediaPlayer? _playbackCamera;
    private MediaPlaybackItem? _playbackCameraItem;
    private IRandomAccessStream? _playbackCameraInput;
    private MediaSource? _playbackCameraSource;
    private (LogicalRect Bounds, double CornerRadius)? _playbackCameraBounds;
    private bool _playbackScreenTransformed;
    /// <summary>
    /// The requested position is paired with the moment it was requested, so a stale seek can be
    /// told apart from a recent one.
    /// </summary>
    private (TimeSpan Position, long RequestedAt)? _cameraSeek;
    private long _nextCameraFileCheck;
    private bool _cameraPlayRequested;
    private bool _cameraTrackSelected;
    private DispatcherQueueTimer? _playbackOverlayTimer;
    private CancellationTokenSource? _playbackOverlayLoad;
    private string? _playbackOverlayPath;
    private QuickTimeKeystrokes? _playbackKeys;
    private RecordingCursor? _playbackCursor;
    private RecordingPointerActivity? _playbackPointer;
    private RecordingCaptions? _playbackCaptions;
    private IReadOnlyList<RecordingCaption>? _ordinaryEditedPlaybackCaptions;
    private LogicalRect? _playbackCursorBounds;
    private RecordingCompositionPlayback? _activeRecordingPreview;
    private CutPreviewRevision? _clipPreviewRevision;
    private CancellationTokenSource? _recordingPreviewLoad;
    /// <summary>
    /// Inside namespace ValteVik.Windows, a bare "Windows" resolves to ValteVik.Windows. The
    /// global:: prefix forces the platform namespace for this handler type.
    /// </summary>
    private global::Windows.Foundation.TypedEventHandler<MediaPlayer, MediaPlayerFailedEventArgs>? _recordingPreviewFailed;
    /// <summary>
    /// MediaOpened passes a plain object as its args, matching this handler type. Keeping the
    /// delegate instance is what allows a later -= to remove this exact subscription, because a
    /// newly created lambda would not match it.
    /// </summary>
    private global::Windows.Foundation.TypedEventHandler<MediaPlayer, object>? _recordingPreviewOpened;
    private long _nextPlaybackMediaCheck;
    private bool _recordingPreviewSourceChanged;
    private bool _mainWindowExcludedFromCapture;
    /// <summary>
    /// Starts as string.Empty rather than null, so comparisons against a path need no null check.
    /// </summary>
    private string _lastVideoPath = string.Empty;
    private ProjectFileFingerprint? _lastVideoFingerprint;
    private RecordingHudWindow? _recordingHud;
    private OpenedProject? _openedProject;
    private CaptureMode? _libraryModeFilter;
    private bool _openingLibraryProject;
    private bool _openingProjectFromPicker;
    private bool _updatingLibraryProject;
    private int _libraryRefreshVersion;
    private bool _changingRecordingPause;
    private MediaPlaybackSession? _playbackSession;
    private bool _syncingStepFromPlayback;
    private bool _hasStoredApiKey;
    private bool _deleteApiKeyRequested;
    private Guid? _activeSessionID;
    private bool _refreshingAnnotationEditor;
    private bool _windowClosed;
    private LogicalRect? _selectedStepVisibleBounds;
    private LogicalRect? _selectedStepCompositionBounds;
    private int _stepPreviewVersion;
    private uint? _annotationPointerID;
    private AnnotationCanvasOperation _annotationCanvasOperation;
    private StepAnnotation? _annotationCanvasOriginal;
    private StepAnnotation? _annotationCanvasCurrent;
    private LogicalPoint _annotationCanvasOrigin;
    private LogicalPoint _annotationCanvasViewOrigin;
    private bool _annotationCanvasSaving;
    private bool _clickHighlightCanvasSelected;
    private bool _clickHighlightCanvasResizing;
    private LogicalPoint? _clickHighlightCanvasOriginalCenter;
    private LogicalPoint? _clickHighlightCanvasCurrentCenter;
    private double _clickHighlightCanvasOriginalRadius;
    private double _clickHighlightCanvasCurrentRadius;
    /// <summary>
    /// Holding the stop task lets several callers await the same stop operation instead of starting
    /// a second one. Its bool result is shared by all of them.
    /// </summary>
    private Task<bool>? _stopRecordingTask;
    private Guid? _stoppingRecordingID;
    private bool _savingProjectTags;
    private int _screenshotRefreshVersion;
    private bool _screenshotScopePresented;
    private bool _openingScreenshotReply;
    private bool _screenshotPickerOpen;
    private ScreenshotReplyWindow? _activeScreenshotReply;
    private FloatingScreenshotPreviewWindow? _screenshotPreview;
    private bool _trashingScreenshotReplies;
    private bool _presentingScreenshotPreviewSettings;
    private bool _bindingSettingsNavigation;
    private bool _loadingSettingsControls;
    private bool _savingSettings;
    private bool _resolvingSettingsExit;
    private bool _resettingSettingsPage;
    private Microsoft.UI.Xaml.Controls.Control? _settingsReturnFocus;
    private SearchTextComposition? _settingsSearchComposition;
    private bool _refreshingStepFraming;
    private bool _savingStepFraming;
    private LogicalPoint? _framingCropStart;
    private CancellationTokenSource? _settingsStorageMeasurement;
    private ProjectStorageReview? _storageMediaReview;
    private bool _cleaningUnreferencedMedia;
    private ProjectRetentionReview? _retentionReview;
    private CancellationTokenSource? _findingRetention;
    private bool _applyingRetention;
    private bool _bindingRetention;
    private CancellationTokenSource? _projectTextHighlightScan;
    private bool _tutorialExportInProgress;
    private bool _tutorialUpdateOpen;
    private RecordingCanvasLayout? _videoCanvasLayout;
    /// <summary>
    /// Not nullable as a whole: by default both rectangles are null and the corner radius is 0.0.
    /// Only the individual parts can be absent.
    /// </summary>
    private (LogicalRect? Card, LogicalRect? VisibleCard, double CornerRadius) _videoCanvasClip;
    private (RecordingCanvas Canvas, RecordingCanvasSize Size, RecordingCanvasLayout Layout)? _styledBackdrop;
    private CancellationTokenSource? _styledBackdropLoad;
    /// <summary>
    /// ARGB packs alpha into the top byte of a uint, followed by red, green and blue. For example,
    /// 0xFF000000 is opaque black and 0x00000000 is fully transparent.
    /// </summary>
    private (uint CanvasARGB, uint ColorARGB, double BackdropX, double BackdropY)? _videoBackdrop;
    private string? _videoBackgroundImageKey;
    private bool _editingVideoCanvas;
    private bool _manualCaptionDraftOpen;
    private Action? _refreshCaptionDraftAccess;
    /// <summary>
    /// Like the caption fields below it, this starts at an empty value rather than null, so it can
    /// be read and compared before any project is bound.
    /// </summary>
    private RecordingManualCaptions _shownManualCaptions = RecordingManualCaptions.Empty;
    private RecordingVideoClips _shownCaptionClips = RecordingVideoClips.Empty;
    private RecordingVideoTimeMap _shownCaptionMap;
    /// <summary>
    /// The collection expression gives an empty read-only list, so enumeration works before any
    /// speech is loaded.
    /// </summary>
    private IReadOnlyList<RecordingCaption> _shownOriginalSpeech = [];
    private RecordingCaptionCorrections _shownCaptionCorrections = RecordingCaptionCorrections.Empty;
    private bool _bindingManualCaptions;
    /// <summary>
    /// The caption constants leave a gap between rows: the pitch of 28 minus the height of 23 is 5.
    /// Changing one of these without the others alters that gap or makes rows overlap.
    /// </summary>
    private const double CaptionTrackTop = 49;
    private const double CaptionTrackHeight = 23;
    private const double CaptionTrackPitch = 28;
    private VideoCaptionDrag? _videoCaptionDrag;
    private Canvas? _captionDragOutline;
    private VideoClipResize? _videoClipResize;
    private Guid? _selectedVideoClipId;
    private VideoExportResult _videoExportResult;
    private CancellationTokenSource? _videoExportResultTransfer;
    private long? _exitAfterVideoHandoffRequestRevision;
    private Action? _refreshVideoExportAccess;
    /// <summary>
    /// Each focus row steps by 28 while its tile is 22 high, leaving a gap of 6 between rows.
    /// </summary>
    private const double VideoFocusTrackPitch = 28;
    private const double VideoFocusTileHeight = 22;
    private Guid? _selectedVideoFocusId;
    private RecordingFocusClip? _displayedFocusProperties;
    private VideoFocusPick _videoFocusPick;
    private bool _generatingVideoFocus;
    private LogicalRect? _focusedVideoPicture;
    private (MediaPlaybackSession Session, LogicalRect Source)? _videoPlaybackCrop;
    private VideoFocusResize? _videoFocusResize;
    private (Guid? StepID, CancellationTokenSource Save)? _recordingStepEdit;
    private AppWindowPresenter? _videoWindowedPresenter;
    private WindowPlacement.NativePlacement? _videoWindowedPlacement;
    private bool _changingVideoPresenter;
    private bool _videoWindowWasMaximized;
    private bool _videoWindowActive;
    private Control? _videoWindowedFocus;
    /// <summary>
    /// DisplayRequest.RequestActive calls must be balanced by RequestRelease on the same instance.
    /// Holding the instance here keeps the release pointed at the request that was activated.
    /// </summary>
    private global::Windows.System.Display.DisplayRequest? _fullScreenDisplayRequest;
    private CancellationTokenSource? _videoMediaImport;
    private bool _videoMediaPreviewOpen;
    private bool _videoPlacementPreviewNeedsRetry;
    private ContentDialog? _videoMediaPreview;
    private (OpenedProject Project, RecordingMediaLibrary Media)? _displayedVideoMedia;
    /// <summary>
    /// Music rows step by 32 and are 26 high, leaving the same 6-unit gap as the focus rows.
    /// </summary>
    private const double VideoMusicTrackPitch = 32;
    private const double VideoMusicTrackHeight = 26;
    private Guid? _selectedVideoMusicClip;
    /// <summary>
    /// Track, volume, clip and scroll offset are captured together, so one tuple comparison shows
    /// whether the displayed music state matches a freshly built one.
    /// </summary>
    private (Guid Track, double Volume, RecordingAudioClip? Clip, double Scroll)? _displayedVideoMusic;
    private (string Path, ProjectMediaVersion? Version, double Available)? _videoMusicAsset;
    private (string Path, ProjectMediaVersion? Version)? _videoMusicProbing;
    private CancellationTokenSource? _videoMusicImport;
    private bool _downloadingVideoMusic;
    private bool _videoMusicPreviewNeedsRetry;
    private PlacementGesture? _videoPlacementGesture;
    /// <summary>
    /// Compile-time constant shared by the writer and reader of this identifier, just like the step
    /// drag string above.
    /// </summary>
    private const string PlacementDragFormat = "ValteVik.RecordingAsset";
    private RecordingMediaAsset? _draggingRecordingAsset;
    private Guid? _selectedVideoPlacement;
    private RecordingMediaPlacements? _shownVideoPlacements;
    private RecordingMediaLibrary? _shownPlacementLibrary;
    private (RecordingMediaPlacement Placement, RecordingCanvasSize Canvas)? _shownPlacementFields;
    private bool _showingPlacementValues;
    private RecordingPreviewViewport? _videoPreviewViewport;
    private LogicalPoint? _pendingVideoPreviewAnchor;
    private LogicalPoint? _windowedVideoPreviewAnchor;
    private bool _videoPreviewFitActive;
    private bool _videoPreviewScrollQueued;
    private int _videoPreviewLayoutVersion;
    private ToggleButton? _videoQuickCustomAspect;
    private bool _videoQuickScaleOpen;
    private bool _bindingVideoQuickScale;
    private Slider? _videoQuickScaleSlider;
    private Button? _videoQuickScaleReset;
    /// <summary>
    /// Starts at Off rather than the enum's default value.
    /// </summary>
    private RecordingReelGuide _videoReelGuide = RecordingReelGuide.Off;
    private bool _videoPresetLibraryBusy;
    private bool _videoPresetDialogOpen;
    private bool _readVideoPresetLibrary;
    private bool _videoStyleWasPaid;
    private bool _bindingVideoStyleSliders;
    private VideoStyleSliderDraft? _videoStyleSliderDraft;
    /// <summary>
    /// Upper bound of 64 on filmstrip frames. A different count needs only this constant changed.
    /// </summary>
    private const int MaximumFilmstripFrames = 64;
    private FilmstripSession? _videoFilmstrip;
    private FilmstripSession? _cameraFilmstrip;
    /// <summary>
    /// Starts at Collapsed, so the timeline track rows begin collapsed.
    /// </summary>
    private VideoTrackRows _videoTrackRows = VideoTrackRows.Collapsed;
    /// <summary>
    /// A seven-part snapshot of what the labels were drawn from. Comparing it with the current
    /// inputs shows whether any of the seven changed.
    /// </summary>
    private (VideoTrackRows Rows, bool CaptionClips, int? Focus, bool Speech, bool Manual, bool Music, bool Camera)? _drawnTrackLabels;
    private VideoTrackMove? _videoTrackMove;
    private RecordingTrimState? _videoTrimState;
    private bool? _videoWorkspaceOpenedWithEditing;
    private EditorRecordingPlayback? _editorRecording;
    private Task<BrowserNarrationSource>? _editorBrowserNarration;
    private bool _savingVideoEdit;
    private VideoTrimDrag? _videoTrimDrag;
    private VideoTrimPlayback? _videoTrimPlayback;
    private DispatcherQueueTimer? _videoTrimTimer;
    /// <summary>
    /// Without an initializer this starts at its type's default value.
    /// </summary>
    private ProjectEditorWorkspace _projectWorkspace;
    private VideoTimelineViewport _videoTimelineViewport;
    private long _nextVideoTimelineFollow;
    /// <summary>
    /// Nullable, so "no programmatic offset pending" stays distinct from an offset of 0.0.
    /// </summary>
    private double? _videoTimelineProgrammaticOffset;
    private bool _videoTimelineUserScrolling;
    private VideoTimelineZoomRequest? _videoTimelineZoomRequest;
    private RecordingPlaybackSeek? _pendingVideoSeek;
    private VideoNativeSeek? _nativeVideoSeek;
    private DispatcherQueueTimer? _nativeVideoSeekTimer;
    private bool _videoSeekUnconfirmed;
    private double _lastVideoSourcePosition;
    /// <summary>
    /// Uses the same uint pointer id convention as the other scrub pointer fields, with null
    /// meaning no pointer is held.
    /// </summary>
    private uint? _videoScrubPointer;
    private long _lastVideoScrub;
}
