/*
 * Connects the main window's keyboard shortcuts and named layout elements to their event handlers,
 * all of which sit on this partial class. The fields hold the named elements, from the onboarding
 * and settings panels to the document and video editors and the library. ConnectLayoutEvents reads
 * many of these fields directly, so they must already refer to live elements when it runs; the
 * first null one throws NullReferenceException, leaving the earlier subscriptions in place.
 * ConnectShortcutEvents takes the fourteen accelerators as arguments. Small Connect helpers give
 * matching elements, and rows, cards and group headers built later from templates, the same
 * handler sets. Apart from the one-shot group header Loaded handler, subscriptions are only added,
 * so a second call to either method doubles them.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Root grid of the window; ConnectListRows looks up ProjectStepGroupHeaderTemplate in its
    /// Resources and casts it to DataTemplate. Anything stored under that key that is not a
    /// DataTemplate makes the cast throw InvalidCastException.
    /// </summary>
    private Grid RootLayout;
    private TitleBar ValteVikTitleBar;
    private Grid MainSidebar;
    private Grid MainContent;
    private Grid SettingsPanel;
    private Grid OnboardingPanel;
    private ScrollViewer OnboardingScroll;
    /// <summary>
    /// The onboarding back and next buttons each get their own Click handler, and the onboarding
    /// content grid gets a SizeChanged handler, all in ConnectLayoutEvents.
    /// </summary>
    private Button OnboardingBackButton;
    private StackPanel OnboardingProgress;
    private Button OnboardingNextButton;
    private Grid OnboardingContent;
    private StackPanel OnboardingDetails;
    private Border OnboardingChapterBadge;
    private TextBlock OnboardingPageTitle;
    private TextBlock OnboardingPageDetail;
    private StackPanel OnboardingFeatures;
    private FontIcon OnboardingPageIcon;
    private TextBlock OnboardingChapter;
    private Image OnboardingBrandMark;
    private TextBlock OnboardingBrandName;
    private TextBlock OnboardingQuickStart;
    private ColumnDefinition SettingsSidebarColumn;
    private ScrollViewer SettingsDetailScroll;
    private Border SettingsActionBar;
    private TextBlock SettingsSaveFeedback;
    private StackPanel SettingsFooterButtons;
    private Button SettingsResetButton;
    /// <summary>
    /// Its Click goes to SaveSettingsButton_Click. The reset button and the text block beside it
    /// get no subscription in this file.
    /// </summary>
    private Button SaveSettingsButton;
    private TextBlock SaveSettingsButtonText;
    private Grid SettingsPaneContent;
    private StackPanel SettingsCapturePane;
    private StackPanel SettingsIntelligencePane;
    private StackPanel SettingsPrivacyPane;
    private StackPanel SettingsStoragePane;
    private StackPanel SettingsLicensePane;
    private StackPanel SettingsBrandingPane;
    private StackPanel SettingsIntegrationPane;
    private StackPanel SettingsGeneralPane;
    private TextBlock SettingsUpdatesHeading;
    private TextBlock SettingsUpdaterHint;
    /// <summary>
    /// CheckUpdatesButton and InstallUpdateButton are wired to separate handlers,
    /// CheckUpdatesButton_Click and InstallUpdateButton_Click.
    /// </summary>
    private Button CheckUpdatesButton;
    private Button InstallUpdateButton;
    private TextBlock InstallUpdateLabel;
    private TextBlock CheckUpdatesLabel;
    private TextBlock CurrentVersionText;
    private TextBlock UpdateStatusText;
    private TextBlock SettingsLanguageHeading;
    private ComboBox SettingsLanguagePicker;
    private TextBlock SettingsLanguageHint;
    private Button SettingsRestartForLanguageButton;
    private TextBlock SettingsLanguageFeedback;
    private TextBlock SettingsAfterCaptureHeading;
    private ToggleSwitch SettingsOpenEditorAfterCapture;
    private TextBlock SettingsOpenEditorAfterCaptureHint;
    private StackPanel ScreenshotPreviewSettings;
    private StackPanel CaptureHotkeySettings;
    private TextBlock SettingsNotificationHeading;
    private ToggleSwitch SettingsNotificationIconToggle;
    private TextBlock SettingsNotificationHint;
    private TextBlock SettingsNotificationFeedback;
    private StackPanel NotionIntegrationSettings;
    private StackPanel GoogleDriveIntegrationSettings;
    private TextBlock BrandPresetTitle;
    private TextBlock BrandPresetSharedLabel;
    private TextBlock BrandPresetHint;
    private StackPanel BrandPresetActions;
    /// <summary>
    /// The preset upgrade link has its own handler, BrandPresetUpgrade_Click. BrandUpgradeButton
    /// below shares LicenseCenter_Click with LicenseVersionButton in the main global actions.
    /// </summary>
    private HyperlinkButton BrandPresetUpgradeButton;
    private TextBlock BrandPresetStatusText;
    private Button ImportBrandPresetButton;
    private Button ExportBrandPresetButton;
    private TextBlock SettingsBrandHeading;
    /// <summary>
    /// Shares LicenseCenter_Click with LicenseVersionButton, so that handler runs for clicks from
    /// either place.
    /// </summary>
    private HyperlinkButton BrandUpgradeButton;
    private TextBox BrandNameEditor;
    private TextBlock SettingsBrandNameHint;
    private TextBlock BrandLogoTitle;
    private TextBlock BrandLogoHint;
    private TextBlock BrandLogoMessageText;
    private TextBox FooterNoteEditor;
    private TextBlock SettingsBrandFooterHint;
    private TextBox WatermarkTextEditor;
    private TextBlock SettingsBrandWatermarkTextHint;
    private ToggleSwitch IncludesWatermarkToggle;
    private TextBlock SettingsBrandWatermarkHint;
    private TextBlock SettingsBrandAccentLabel;
    private ColorPicker AccentColorPicker;
    private TextBlock SettingsBrandAccentHint;
    private TextBlock SettingsBrandAccentValue;
    /// <summary>
    /// Wired to SettingsBrandAccentDefault_Click. The AccentColorPicker above gets no subscription
    /// in this file.
    /// </summary>
    private HyperlinkButton SettingsBrandAccentDefaultButton;
    private Button ChooseBrandLogoButton;
    private Button RemoveBrandLogoButton;
    private TextBlock BrandLogoStatusText;
    private Image BrandLogoPreview;
    private TextBlock PdfLayoutHeading;
    private HyperlinkButton PdfLayoutUpgradeButton;
    private ComboBox PdfLayoutPresetPicker;
    private TextBlock PdfLayoutPresetHint;
    private ComboBox PdfLayoutPaperPicker;
    private TextBlock PdfLayoutPaperHint;
    private ComboBox PdfLayoutDensityPicker;
    private TextBlock PdfLayoutDensityHint;
    private ToggleSwitch PdfLayoutCoverToggle;
    private TextBlock PdfLayoutCoverHint;
    private ComboBox DefaultExportFormatPicker;
    private ComboBoxItem DefaultPdfFormatItem;
    private TextBlock SettingsLicenseBenefitsTitle;
    private Border SettingsLicenseBenefits;
    private TextBlock SettingsLicenseTitle;
    private TextBlock SettingsLicenseActivationTitle;
    private TextBlock SettingsLicenseActivationDetail;
    private TextBlock SettingsLicenseManageTitle;
    private TextBlock SettingsLicenseManageDetail;
    private Button SettingsLicenseManageButton;
    private TextBlock SettingsLicenseLinkError;
    private Button SettingsLicensePurchaseButton;
    private Button SettingsLicenseActivateButton;
    private TextBlock SettingsLicensePlanName;
    private TextBlock SettingsLicensePlanTitle;
    private TextBlock SettingsLicensePlanDetail;
    private TextBlock SettingsRetentionHeading;
    private ComboBox SettingsRetentionModePicker;
    private NumberBox SettingsRetentionDays;
    private NumberBox SettingsRetentionCount;
    private TextBlock SettingsRetentionSummary;
    private StackPanel SettingsRetentionActions;
    private ListView SettingsRetentionCandidates;
    private TextBlock SettingsRetentionFeedback;
    private TextBlock SettingsRetentionManualOnly;
    private Button FindSettingsRetentionButton;
    private Button ApplySettingsRetentionButton;
    private TextBlock SettingsStorageDiskHeading;
    private TextBlock SettingsStorageSize;
    private TextBlock SettingsStorageReclaimable;
    private TextBlock SettingsStorageCleanupSkipped;
    private StackPanel SettingsStorageMeasurementActions;
    private TextBlock SettingsStorageCleanupFeedback;
    private TextBlock SettingsStorageCleanupHint;
    private Button MeasureSettingsStorageButton;
    private Button CleanSettingsStorageButton;
    private ComboBox ImageQualityPicker;
    private ComboBoxItem StandardImageQualityItem;
    private ComboBoxItem HighImageQualityItem;
    private TextBlock SettingsStorageLocationHeading;
    private TextBlock SettingsStorageLocation;
    private StackPanel SettingsStorageLocationActions;
    private TextBlock SettingsStorageLocationHint;
    private TextBlock SettingsStorageFeedback;
    private Button ChooseSettingsStorageButton;
    private Button OpenSettingsStorageButton;
    private Button ResetSettingsStorageLocationButton;
    private TextBlock PrivacySystemHeading;
    private TextBlock PrivacySystemDetail;
    private StackPanel SettingsPrivacyActions;
    private TextBlock PrivacySettingsError;
    /// <summary>
    /// Wired to CheckPermissionsButton_Click in ConnectLayoutEvents.
    /// </summary>
    private Button CheckPermissionsButton;
    private Button OpenPrivacySettingsButton;
    private TextBlock PrivacyLocalHeading;
    private TextBlock PrivacyExportRedactionTitle;
    private TextBlock PrivacyExportRedactionDetail;
    private TextBlock CloudPrivacyTitle;
    private TextBlock CloudPrivacyDetail;
    private TextBlock CloudPrivacyDraftNote;
    private TextBlock PrivacyPasswordTitle;
    private TextBlock PrivacyPasswordDetail;
    private ToggleSwitch AutomaticRedactionToggle;
    private TextBlock AutomaticRedactionDescription;
    private TextBlock CloudLogHeading;
    private TextBlock CloudLogHint;
    private Button ClearCloudLogButton;
    private StackPanel CloudLogRows;
    private TextBlock CloudUsageHeading;
    private TextBlock CloudUsageHint;
    private StackPanel CloudUsageRows;
    private Button ResetCloudUsageButton;
    private TextBlock CloudPlanningHeading;
    private TextBlock CloudPlanningDescription;
    private StackPanel CloudConfigurationPanel;
    private TextBox CloudEndpointEditor;
    private TextBox CloudModelEditor;
    private PasswordBox CloudApiKeyEditor;
    private TextBlock CloudCredentialHint;
    private TextBlock CredentialStatusText;
    private TextBlock CloudConnectionStatus;
    private ToggleSwitch CloudVisualConsentToggle;
    private TextBlock CloudVisualConsentDetail;
    private ComboBox OutputLanguagePicker;
    private NumberBox CloudTimeoutEditor;
    private ComboBoxItem CloudLanguageSourceItem;
    private ComboBoxItem CloudLanguageZhHansItem;
    private ComboBoxItem CloudLanguageEnItem;
    private ComboBoxItem CloudLanguageJaItem;
    private Button DeleteApiKeyButton;
    private Button TestCloudConnectionButton;
    private ProgressRing CloudConnectionProgress;
    private ToggleButton LocalCloudProviderButton;
    private ToggleButton RemoteCloudProviderButton;
    private TextBlock FramingSettingsHeading;
    private ToggleSwitch AutoFramingToggle;
    private TextBlock AutoFramingHint;
    private TextBlock FramingTightnessHint;
    private Slider FramingTightnessSlider;
    private TextBlock FramingTightnessValue;
    private TextBlock CaptureDefaultsHeading;
    private ComboBox CaptureDefaultModePicker;
    /// <summary>
    /// Its SelectionChanged goes to CaptureDefaultTarget_SelectionChanged. The mode picker above
    /// gets no subscription here.
    /// </summary>
    private ComboBox CaptureDefaultTargetPicker;
    private StackPanel CaptureDefaultRegionPanel;
    private TextBlock CaptureDefaultsHint;
    private TextBlock CaptureStepSettingsHeading;
    private ToggleSwitch CaptureDefaultMergeToggle;
    private TextBlock CaptureDefaultMergeHint;
    private ToggleSwitch CaptureDefaultHighlightToggle;
    private TextBlock CaptureDefaultHighlightHint;
    private TextBlock CaptureDefaultRegionHeading;
    private TextBlock CaptureDefaultRegionSummary;
    private Button ChooseDefaultRegionButton;
    /// <summary>
    /// Wired to CloseSettingsButton_Click. The handler name puts Close first, unlike the field
    /// name, so searches for the handler need that order.
    /// </summary>
    private Button SettingsCloseButton;
    private TextBlock SettingsTitleText;
    private TextBlock SettingsSummaryText;
    private TextBlock SettingsSidebarTitle;
    private ListView SettingsNavigationList;
    private TextBlock SettingsSearchEmpty;
    private TextBox SettingsSearchBox;
    private Grid MainToolbar;
    private Rectangle MainToolbarDivider;
    private Grid MainWorkspaceArea;
    private Border CapturePanel;
    private Grid LibraryPanel;
    private Grid ProjectPanel;
    private Grid ProjectEditorHeader;
    /// <summary>
    /// Connected through ConnectBackToLibraryButton, not inline, so its Click handler is
    /// BackToLibraryButton_Click.
    /// </summary>
    private Button BackToLibraryButton;
    /// <summary>
    /// ProjectDocumentWorkspace gets a SizeChanged handler, and ProjectVideoWorkspace below gets a
    /// KeyDown handler, so key presses that bubble up to the video workspace reach
    /// VideoWorkspace_KeyDown.
    /// </summary>
    private Grid ProjectDocumentWorkspace;
    private Grid ProjectVideoWorkspace;
    private Grid EditorFeedbackHost;
    private Grid VideoWorkspacePanels;
    private Border VideoTimelinePanel;
    private RowDefinition VideoTimelineTrackRow;
    private Grid VideoTimelineToolbar;
    private Border VideoTimelineTrackRail;
    /// <summary>
    /// The timeline scroller reports both SizeChanged and ViewChanged, so its handlers run on
    /// resizes and on scroll or zoom changes of the view.
    /// </summary>
    private ScrollViewer VideoTimelineScroll;
    /// <summary>
    /// Takes the timeline's pointer press, move, release, cancel and right tap. PointerCaptureLost
    /// is routed to the same handler as PointerCanceled.
    /// </summary>
    private Grid VideoTimelineContent;
    private Canvas VideoTimelineCanvas;
    private Canvas VideoTimelineTracks;
    private Canvas VideoTimelineFilmstrip;
    private Canvas VideoTimelineClipMarkers;
    private Canvas VideoTimelineCameraFilmstrip;
    private Canvas VideoTimelineCameraScenes;
    private Canvas VideoTimelineCaptionClips;
    private Canvas VideoTimelineFocusClips;
    private Canvas VideoTimelineMusicClips;
    private Canvas VideoFocusResizeOverlay;
    private Canvas VideoTimelineTrimOverlay;
    private Canvas VideoClipResizeOverlay;
    private Border VideoTimelinePlayhead;
    private Canvas VideoTimelineStepMarkers;
    private TranslateTransform VideoTimelinePlayheadOffset;
    /// <summary>
    /// Clip leading and trailing handles get the same four VideoClipHandle handlers through
    /// ConnectDragHandle, so those handlers can tell the two handles apart only by their sender
    /// argument.
    /// </summary>
    private Border VideoClipLeadingHandle;
    private Border VideoClipTrailingHandle;
    private Border VideoClipTrailingThumb;
    private Border VideoClipLeadingThumb;
    private Rectangle VideoTrimBeforeShade;
    private Rectangle VideoTrimAfterShade;
    private Rectangle VideoTrimSecondBeforeShade;
    private Rectangle VideoTrimSecondAfterShade;
    /// <summary>
    /// Trim start and end handles share the VideoTrimHandle handler set, again told apart only by
    /// sender.
    /// </summary>
    private Border VideoTrimStartHandle;
    private Border VideoTrimEndHandle;
    private Canvas VideoFocusResizePreview;
    /// <summary>
    /// Focus leading and trailing handles share the VideoFocusHandle handler set through
    /// ConnectDragHandle.
    /// </summary>
    private Border VideoFocusLeadingHandle;
    private Border VideoFocusTrailingHandle;
    private Canvas VideoTimelineTrackLabels;
    private Button VideoTimelinePlayButton;
    private ScrollViewer VideoTimelineActionsScroll;
    private Button VideoTimelineZoomOut;
    /// <summary>
    /// The zoom slider's ValueChanged goes to VideoTimelineZoom_ValueChanged, while the zoom out,
    /// zoom in and fit buttons around it have their own Click handlers.
    /// </summary>
    private Slider VideoTimelineZoom;
    private Button VideoTimelineZoomIn;
    private Button VideoTimelineZoomFit;
    private TextBlock VideoTimelineClock;
    private Button VideoTimelineUndoButton;
    private Button VideoTimelineRedoButton;
    private Button VideoTimelineSplitButton;
    private Button VideoTimelineDeleteButton;
    private Button VideoTimelineFocusAdd;
    private Button VideoTimelineFocusAuto;
    private DropDownButton VideoTrimMenu;
    private TextBlock VideoTrimRangeText;
    /// <summary>
    /// The four trim menu items each get their own Click handler: set start, set end, preview and
    /// clear.
    /// </summary>
    private MenuFlyoutItem SetVideoTrimStartItem;
    private MenuFlyoutItem SetVideoTrimEndItem;
    private MenuFlyoutItem PreviewVideoTrimItem;
    private MenuFlyoutItem ClearVideoTrimItem;
    private FontIcon VideoTimelinePlayGlyph;
    private ColumnDefinition VideoToolsColumn;
    private Grid VideoToolsPanel;
    private Border VideoPlacementInspector;
    private TextBlock VideoPlacementsTitle;
    private StackPanel VideoPlacementRows;
    private TextBlock VideoPlacementHint;
    private StackPanel VideoPlacementFields;
    private Button VideoPlacementRemove;
    private NumberBox VideoPlacementStart;
    private NumberBox VideoPlacementLength;
    private NumberBox VideoPlacementWidth;
    private NumberBox VideoPlacementHeight;
    private NumberBox VideoPlacementX;
    private NumberBox VideoPlacementY;
    private RowDefinition VideoCaptionStatusRow;
    private Border ProjectRecordingPanel;
    private Grid VideoPreviewControls;
    private ScrollViewer VideoPlaybackActions;
    private TextBlock ProjectCaptionStatus;
    private StackPanel ProjectRecordingActions;
    private Grid ProjectToolbarExportHost;
    private ToggleSwitch PlaybackCameraToggle;
    private ToggleSwitch PlaybackCursorToggle;
    private ToggleSwitch PlaybackKeysToggle;
    private DropDownButton PlaybackCaptionMenu;
    private Button BrowserTutorialPreviewButton;
    private ToggleMenuFlyoutItem PlaybackCaptionToggle;
    /// <summary>
    /// The submenu itself gets no handler here. Its three language items below all share
    /// GenerateCaptions_Click.
    /// </summary>
    private MenuFlyoutSubItem GenerateCaptionsMenu;
    private MenuFlyoutItem CancelCaptionGenerationItem;
    /// <summary>
    /// These two caption export items in the player menu share their handlers with
    /// ExportEditedCaptionsItem and ExportOriginalCaptionsItem in the export menu.
    /// </summary>
    private MenuFlyoutItem ExportEditedPlayerCaptionsItem;
    private MenuFlyoutItem ExportOriginalCaptionsPlayerItem;
    /// <summary>
    /// GenerateChineseCaptionsItem, GenerateEnglishCaptionsItem and GenerateJapaneseCaptionsItem
    /// are attached to one delegate, so only the sender argument tells the handler which item was
    /// clicked.
    /// </summary>
    private MenuFlyoutItem GenerateChineseCaptionsItem;
    private MenuFlyoutItem GenerateEnglishCaptionsItem;
    private MenuFlyoutItem GenerateJapaneseCaptionsItem;
    private TextBlock VideoPreviewClock;
    private StackPanel VideoPreviewZoomControls;
    private Button VideoPreviewZoomOut;
    private Slider VideoPreviewZoom;
    private Button VideoPreviewZoomIn;
    private Button VideoPreviewFit;
    private Button VideoPreviewStart;
    private Button VideoPreviewPlay;
    private Button VideoPreviewEnd;
    private FontIcon VideoPreviewPlayIcon;
    private Border VideoCanvasQuickBar;
    private ScrollViewer VideoPreviewScroll;
    /// <summary>
    /// Its Click goes to VideoFullScreenButton_Click. The videoFullScreen shortcut uses the
    /// separate VideoFullScreenAccelerator_Invoked, because accelerator Invoked and button Click
    /// have different delegate signatures.
    /// </summary>
    private Button VideoFullScreenButton;
    private TextBlock VideoFullScreenFeedback;
    private FontIcon VideoFullScreenIcon;
    private Grid VideoPreviewSurface;
    private Grid ProjectVideoCanvas;
    private TextBlock NoRecordingText;
    private Grid PlaybackScreenScene;
    private Canvas PlaybackCameraOverlay;
    private Canvas PlaybackMediaOverlay;
    private Border PlaybackCaptionBadge;
    private Border PlaybackKeyBadge;
    private Canvas VideoReelGuideOverlay;
    private Rectangle VideoReelGuideTop;
    private Rectangle VideoReelGuideBottom;
    private Rectangle VideoReelGuideRight;
    private Rectangle VideoReelGuideSafeArea;
    private TranslateTransform PlaybackKeyOffset;
    private TextBlock PlaybackKeyText;
    private TranslateTransform PlaybackCaptionOffset;
    private TextBlock PlaybackCaptionText;
    private Border PlaybackCameraFrame;
    private MediaPlayerElement PlaybackCameraPlayer;
    private Image PlaybackCameraCutoutImage;
    private CompositeTransform PlaybackScreenTransform;
    private Image ProjectVideoStyledBackdrop;
    private Grid ProjectVideoCard;
    private Canvas PlaybackCursorOverlay;
    /// <summary>
    /// Only PointerPressed is subscribed on the focus pick layer, routed to
    /// VideoFocusLayer_PointerPressed.
    /// </summary>
    private Border VideoFocusPickLayer;
    private Canvas PlaybackCursorVideoBounds;
    private RectangleGeometry PlaybackCursorClip;
    private Grid PlaybackClickRing;
    private Viewbox PlaybackCursorPointer;
    private TranslateTransform PlaybackCursorOffset;
    private Ellipse PlaybackClickOutline;
    private Ellipse PlaybackClickAccent;
    private MediaPlayerElement ProjectPlayer;
    private StackPanel VideoQuickAspectButtons;
    private DropDownButton VideoQuickAspectMenu;
    private DropDownButton VideoQuickFramingMenu;
    private Button VideoQuickScaleButton;
    private Grid ProjectVideoStepsHost;
    private ScrollViewer VideoMediaInspector;
    private ScrollViewer VideoMusicInspector;
    private ScrollViewer VideoFocusInspector;
    private ScrollViewer VideoStyleInspector;
    private Grid VideoCaptionsInspector;
    private ScrollViewer VideoCameraInspector;
    private Border VideoCameraUpgradeNotice;
    private Grid VideoCameraLayoutCards;
    private TextBlock VideoCameraInspectorHint;
    private TextBlock VideoCameraInspectorTitle;
    private Button VideoCameraExamplesButton;
    private TextBlock VideoCameraUpgradeDetail;
    private Button VideoCameraUnlockButton;
    private TextBlock VideoCameraUpgradeTitle;
    private TextBlock VideoCaptionsInspectorTitle;
    /// <summary>
    /// SelectionChanged on the manual caption list and TextChanged on the caption text box below
    /// have separate handlers. The save, unlock, add and paste buttons each have their own handler.
    /// </summary>
    private ListView VideoManualCaptionList;
    private StackPanel VideoManualCaptionEditor;
    private TextBlock VideoManualCaptionRange;
    private TextBox VideoManualCaptionText;
    private Button VideoSaveManualCaptionButton;
    private Button VideoUnlockManualCaptionButton;
    private Button VideoAddCaptionButton;
    private Button VideoPasteCaptionScriptButton;
    private Border VideoStyleUpgradeNotice;
    private TextBlock VideoStyleCanvasHeading;
    private DropDownButton VideoCanvasMenu;
    private DropDownButton VideoFramingMenu;
    private Button VideoCanvasScaleButton;
    private TextBlock VideoStyleBackgroundHeading;
    private DropDownButton VideoBackgroundMenu;
    private StackPanel VideoStyleSliders;
    private StackPanel VideoReelGuideControls;
    private TextBlock VideoStylePresetsHeading;
    private Button VideoStyleSavePresetButton;
    private Button VideoStyleResetButton;
    private DropDownButton VideoStylePresetsButton;
    private TextBlock VideoStyleFeedback;
    private ComboBox VideoReelGuidePicker;
    private TextBlock VideoReelGuideHint;
    private TextBlock VideoStyleUpgradeDetail;
    private Button VideoStyleUnlockButton;
    private TextBlock VideoStyleUpgradeTitle;
    private TextBlock VideoFocusHeading;
    private TextBlock VideoFocusAccessNotice;
    private Button VideoFocusUnlockButton;
    private Button VideoFocusPickButton;
    private Button VideoFocusAutoButton;
    private StackPanel VideoFocusProperties;
    private TextBlock VideoFocusFeedback;
    private Button VideoFocusChangeButton;
    private NumberBox VideoFocusAmount;
    private NumberBox VideoFocusLength;
    private NumberBox VideoFocusTransition;
    private ToggleSwitch VideoFocusFollowsCursor;
    private Button VideoFocusApplyButton;
    private Button VideoFocusApplyAllButton;
    private Button VideoFocusDeleteButton;
    private TextBlock VideoMusicHeading;
    private TextBlock VideoMusicAccess;
    private Button VideoMusicUnlock;
    private Button VideoMusicImport;
    private TextBlock VideoMusicTitle;
    private StackPanel VideoMusicControls;
    private Button VideoMusicRetryPreview;
    private TextBlock VideoMusicFeedback;
    private StackPanel VideoMusicCatalogRows;
    private TextBlock VideoMusicOnlineHeading;
    private ProgressRing VideoMusicDownloadProgress;
    private Button VideoMusicCancelImport;
    private NumberBox VideoMusicVolume;
    private Button VideoMusicSetVolume;
    private StackPanel VideoMusicClipFields;
    private Button VideoMusicRemoveTrack;
    private Button VideoMusicCopyCredit;
    private NumberBox VideoMusicStart;
    private NumberBox VideoMusicEnd;
    private ComboBox VideoMusicFade;
    private Button VideoMusicApplyClip;
    private Button VideoMusicSplit;
    private Button VideoMusicRemoveClip;
    private TextBlock VideoMediaHeading;
    private TextBlock VideoMediaAccess;
    private Button VideoMediaUnlock;
    private Button VideoMediaImport;
    private ProgressRing VideoMediaImportProgress;
    private Button VideoMediaCancelImport;
    private Button VideoMediaRetryPreview;
    private TextBlock VideoMediaFeedback;
    private Grid VideoMediaCards;
    /// <summary>
    /// Seven inspector toggle buttons, each wired through Click to its own handler, one per
    /// inspector. Click runs on user clicks, not on code that sets IsChecked, so switching
    /// inspectors from code does not reach these handlers.
    /// </summary>
    private ToggleButton VideoInspectorStyleButton;
    private ToggleButton VideoInspectorFocusButton;
    private ToggleButton VideoInspectorCameraButton;
    private ToggleButton VideoInspectorCaptionsButton;
    private ToggleButton VideoInspectorStepsButton;
    private ToggleButton VideoInspectorMusicButton;
    private ToggleButton VideoInspectorMediaButton;
    private ColumnDefinition ProjectDocumentStepsColumn;
    private ColumnDefinition ProjectDocumentInspectorColumn;
    private Grid ProjectDocumentStepsHost;
    /// <summary>
    /// Both document dividers are Thumbs connected through ConnectDocumentDivider, so they share
    /// the drag start, delta, completion and KeyDown handlers and are told apart by sender.
    /// </summary>
    private Thumb ProjectDocumentStepsDivider;
    private Border ProjectDocumentCanvasCard;
    private Thumb ProjectDocumentInspectorDivider;
    private Border ProjectDocumentInspectorCard;
    private ScrollViewer ProjectDocumentInspectorScroll;
    private Grid ProjectInspectorExportHost;
    private Button ExportProjectButton;
    /// <summary>
    /// Connected through ConnectExportProjectMenuItem to ExportProjectMenuItem_Click.
    /// ExportProjectPackageItem below has its own handler, ExportProjectPackageMenuItem_Click.
    /// </summary>
    private MenuFlyoutItem ExportProjectGuideItem;
    private MenuFlyoutItem ExportEditedVideoItem;
    private MenuFlyoutItem ExportOriginalVideoItem;
    private MenuFlyoutItem ExportEditedCaptionsItem;
    private MenuFlyoutItem ExportOriginalCaptionsItem;
    private MenuFlyoutItem ExportProjectPackageItem;
    private TextBlock ProjectExportLabel;
    private StackPanel ProjectDocumentPageInspector;
    private StackPanel ProjectDocumentObjectInspector;
    private StackPanel ProjectScreenshotBackgroundPanel;
    private StackPanel ProjectObjectInspectorEmpty;
    private Border StepClickHighlightPanel;
    private Border StepAnnotationPanel;
    /// <summary>
    /// SelectionChanged on the annotation list goes to AnnotationList_SelectionChanged. The add,
    /// update, delete and four ordering buttons each have their own Click handler.
    /// </summary>
    private ListView AnnotationList;
    private Border AnnotationPrivacyReviewCard;
    private Button AddAnnotationButton;
    private Button UpdateAnnotationButton;
    private Button DeleteAnnotationButton;
    private NumberBox AnnotationStartXEditor;
    private NumberBox AnnotationStartYEditor;
    private NumberBox AnnotationEndXEditor;
    private NumberBox AnnotationEndYEditor;
    private ColorPicker AnnotationColorPicker;
    private NumberBox AnnotationLineWidthEditor;
    private NumberBox AnnotationFontSizeEditor;
    private NumberBox AnnotationOpacityEditor;
    private CheckBox AnnotationFilledCheckBox;
    private ComboBox AnnotationKindPicker;
    private TextBox AnnotationTextEditor;
    private Button MoveAnnotationToBackButton;
    private Button MoveAnnotationBackwardButton;
    private Button MoveAnnotationForwardButton;
    private Button MoveAnnotationToFrontButton;
    private TextBlock AnnotationPrivacyReviewDetail;
    private Button ConfirmAnnotationPrivacyReviewButton;
    private TextBlock AnnotationPrivacyReviewTitle;
    private TextBlock AnnotationSummaryText;
    private Button ResetClickHighlightPositionButton;
    private Button ApplyClickHighlightButton;
    private ColorPicker ClickHighlightColorPicker;
    private NumberBox ClickHighlightXEditor;
    private NumberBox ClickHighlightYEditor;
    private NumberBox ClickHighlightRadiusEditor;
    private NumberBox ClickHighlightLineWidthEditor;
    private Button ProjectRemoveClickHighlightButton;
    private TextBlock ProjectClickHighlightHeading;
    private TextBlock ClickHighlightSummaryText;
    private TextBlock ProjectObjectInspectorEmptyTitle;
    private TextBlock ProjectObjectInspectorEmptyDetail;
    private TextBlock ProjectMetadataText;
    private StackPanel ProjectStepSelectionInspector;
    private Grid ProjectStepInspectorHeader;
    private TextBox SelectedStepTitleEditor;
    private TextBox SelectedStepCaptionEditor;
    private TextBlock SelectedStepTextBlockHint;
    private StackPanel ProjectStepDecision;
    private StackPanel StepFramingPanel;
    /// <summary>
    /// This CheckBox is wired through Click, not Checked and Unchecked, so setting IsChecked from
    /// code does not run ClickHighlightVisibilityToggle_Click.
    /// </summary>
    private CheckBox ClickHighlightVisibilityToggle;
    private StackPanel ProjectStepCaptureDetails;
    private TextBlock ProjectStepCaptureDetailsHeading;
    private StackPanel ProjectStepCaptureRows;
    private ToggleSwitch StepFramingToggle;
    private TextBlock StepFramingHint;
    private NumberBox StepFramingTightness;
    private StackPanel StepFramingManualPanel;
    private Button ResetStepFramingButton;
    private TextBlock StepFramingManualTitle;
    private TextBlock StepFramingManualSize;
    private TextBlock ProjectStepDecisionHeading;
    private Border ProjectStepDecisionDetails;
    private StackPanel ProjectStepDecisionRows;
    private Grid ProjectStepDecisionIcon;
    private TextBlock ProjectStepDecisionReason;
    private TextBlock ProjectStepDecisionConfidence;
    private FontIcon ProjectStepDecisionAuthorIcon;
    private PathIcon ProjectStepDecisionSparkles;
    private Button SaveStepButton;
    private TextBlock SaveProjectStepLabel;
    private TextBlock ProjectStepInspectorHeading;
    private Border ProjectStepSkippedChip;
    private TextBlock ProjectStepInspectorSkipped;
    private TextBlock ProjectStepSelectionHeading;
    private TextBlock ProjectStepSelectionHint;
    private Button ProjectStepSelectionVisibilityButton;
    private Button ProjectStepSelectionMergeButton;
    /// <summary>
    /// Shares ProjectStepsDeleteSelectedButton_Click with ProjectStepsDeleteSelectedButton, so
    /// deleting from the step inspector and from the steps selection bar runs the same handler.
    /// </summary>
    private Button ProjectStepSelectionDeleteButton;
    private TextBlock ProjectStepSelectionMergeHint;
    private TextBox ProjectTagsEditor;
    private Button SaveProjectTagsButton;
    private ToggleButton ProjectPageInspectorButton;
    private ToggleButton ProjectObjectInspectorButton;
    private ToggleButton ProjectScreenshotBackgroundButton;
    private Border ProjectDocumentRecordingTimeline;
    private Grid ProjectDocumentTimelineTrack;
    private TextBlock ProjectDocumentTimelineStart;
    private TextBlock ProjectDocumentTimelineMiddle;
    private TextBlock ProjectDocumentTimelineEnd;
    /// <summary>
    /// The scrub surface subscribes PointerPressed, PointerReleased and PointerCanceled. Losing
    /// pointer capture is routed to the canceled handler.
    /// </summary>
    private Border ProjectDocumentTimelineScrubSurface;
    private Canvas ProjectDocumentTimelineMarkers;
    private Button OpenVideoFromDocumentButton;
    private TextBlock ProjectDocumentTimelineTitle;
    private TextBlock CropStepHint;
    private ScrollViewer ProjectCanvasScroll;
    private Border ProjectCanvasStyleBar;
    private StackPanel ProjectCanvasPlaceholder;
    private FontIcon ProjectCanvasPlaceholderIcon;
    private ProgressRing ProjectCanvasPlaceholderProgress;
    private TextBlock ProjectCanvasPlaceholderTitle;
    private TextBlock ProjectCanvasPlaceholderDetail;
    private StackPanel ProjectCanvasStyleControls;
    private TextBlock ProjectCanvasStyleSizeLabel;
    private Slider ProjectCanvasStyleSize;
    private TextBlock ProjectCanvasStyleSizeValue;
    private StackPanel ProjectCanvasStyleColors;
    private TextBlock ProjectCanvasStyleColorLabel;
    private ContentControl ProjectCanvasStyleSwatches;
    private Button ProjectCanvasCustomColor;
    private Border ProjectCanvasCustomColorSample;
    private Flyout ProjectCanvasColorFlyout;
    private ColorPicker ProjectCanvasColorPicker;
    private Canvas ProjectCanvasSurface;
    private Grid SelectedStepCanvasContainer;
    /// <summary>
    /// ImageOpened and ImageFailed both have handlers, so the code hears about both loading
    /// outcomes of the selected step's image.
    /// </summary>
    private Image SelectedStepImage;
    /// <summary>
    /// The annotation canvas gets press, move, release and cancel handlers. PointerCaptureLost goes
    /// to AnnotationCanvas_PointerCanceled.
    /// </summary>
    private Canvas AnnotationCanvas;
    private Rectangle StepCropPreview;
    private Line ProjectAnnotationDraftLine;
    private Ellipse ProjectAnnotationDraftEllipse;
    private Rectangle AnnotationSelectionBorder;
    private Ellipse AnnotationStartHandle;
    private Ellipse AnnotationEndHandle;
    private Ellipse ClickHighlightSelectionBorder;
    private Ellipse ClickHighlightTopHandle;
    private Ellipse ClickHighlightRightHandle;
    private Ellipse ClickHighlightBottomHandle;
    private Ellipse ClickHighlightLeftHandle;
    private Border ProjectCanvasInlineText;
    /// <summary>
    /// Besides its KeyDown handler, this editor's first keyboard accelerator is connected to
    /// ProjectCanvasTextDone_Invoked, so the editor must declare at least one accelerator or
    /// indexing it throws.
    /// </summary>
    private TextBox ProjectCanvasTextEditor;
    private Button ProjectCanvasTextDone;
    private Button ProjectCanvasZoomOut;
    private Button ProjectCanvasZoomFit;
    private Button ProjectCanvasZoomIn;
    private Button RemoveProjectCanvasObjectButton;
    private Button UndoProjectEditButton;
    private Button RedoProjectEditButton;
    private StackPanel ProjectAnnotationTools;
    /// <summary>
    /// Checked and Unchecked both go to CropStepButton_CheckChanged, so that one handler runs on
    /// every state change, whether it comes from a click or from code.
    /// </summary>
    private ToggleButton CropStepButton;
    private Border ProjectStepPane;
    private StackPanel ProjectStepsSelectionBar;
    private StackPanel VideoFrameStepTools;
    /// <summary>
    /// Gets SelectionChanged, DragItemsStarting, DragItemsCompleted and ContextRequested here. Its
    /// per-row drag targets and group headers are connected in ConnectListRows.
    /// </summary>
    private ListView ProjectStepList;
    private TextBlock VideoFrameStepEmptyText;
    private Button AddVideoFrameStepButton;
    private Button ReplaceVideoFrameStepButton;
    private Button SplitVideoFrameStepButton;
    private Button MergeVideoStepWithNextButton;
    private TextBlock ProjectStepsSelectedCount;
    private Button ProjectStepsSelectAllButton;
    private Button ProjectStepsDeleteSelectedButton;
    private TextBlock ProjectStepsDeleteSelectedLabel;
    private Button AddProjectScreenshotButton;
    private Button InsertProjectTextBlockButton;
    private Button ProjectStepsEditButton;
    private MenuFlyoutItem InsertNoteMenuItem;
    private MenuFlyoutItem InsertSectionMenuItem;
    private TextBlock ProjectStepsHeading;
    private TextBlock ProjectStepsCount;
    private TextBlock ProjectNameText;
    private StackPanel ProjectWorkspaceSwitcher;
    private Button TutorialUpdateButton;
    private Button OptimizeProjectButton;
    private StackPanel ProjectDocumentHeaderActions;
    private StackPanel VideoExportActions;
    private Grid VideoToolbarGlobalActions;
    private TextBlock VideoExportResultStatus;
    private Button ShareExportedVideoButton;
    private Button CopyExportedVideoButton;
    /// <summary>
    /// Shares ExportEditedVideo_Click with ExportEditedVideoItem, so the toolbar button and the
    /// menu item run the same export handler.
    /// </summary>
    private Button ExportVideoButton;
    private TextBlock VideoExportButtonLabel;
    private TextBlock ProjectDocumentTextStatus;
    private Button TutorialPreviewButton;
    /// <summary>
    /// Uses SettingsButton_Click, the same handler name the main settings button would use, so
    /// opening settings from the editor runs the same handler.
    /// </summary>
    private Button ProjectEditorSettingsButton;
    private TextBlock TutorialPreviewButtonLabel;
    private TextBlock DocumentOptimizationLabel;
    private TextBlock TutorialUpdateButtonLabel;
    private ToggleButton ProjectDocumentWorkspaceButton;
    private ToggleButton ProjectVideoWorkspaceButton;
    private TextBlock VideoWorkspaceLabel;
    private TextBlock DocumentWorkspaceLabel;
    private Grid LibrarySelectionBar;
    private Border InterruptedDraftNotice;
    /// <summary>
    /// The list and card views of projects are connected together in ConnectListRows.
    /// ProjectLibraryCards and ScreenshotCards share the Loaded and SizeChanged handlers.
    /// </summary>
    private ListView ProjectLibraryList;
    private GridView ProjectLibraryCards;
    private GridView ScreenshotCards;
    private StackPanel EmptyLibraryView;
    private FontIcon EmptyLibraryGlyph;
    private TextBlock EmptyLibraryTitle;
    private TextBlock EmptyLibraryDetail;
    /// <summary>
    /// EmptyNewCaptureButton, ScreenshotCaptureButton and StartButton all share NewCapture_Click.
    /// The newCapture shortcut uses NewCapture_Invoked instead.
    /// </summary>
    private Button EmptyNewCaptureButton;
    private Button OpenExampleProjectButton;
    private Button OpenInterruptedDraftButton;
    private Button DismissInterruptedDraftButton;
    private TextBlock InterruptedDraftTitle;
    private TextBlock InterruptedDraftMessage;
    private TextBlock LibrarySelectionCount;
    private Button LibrarySelectAllButton;
    private Button LibraryDeleteButton;
    private TextBlock LibraryDeleteButtonText;
    private Button ScreenshotCaptureButton;
    private Button LibraryEditButton;
    /// <summary>
    /// The grid and list toggles share LibraryViewMode_Click, which receives the clicked toggle as
    /// sender.
    /// </summary>
    private ToggleButton LibraryGridButton;
    private ToggleButton LibraryListButton;
    private Button RefreshLibraryButton;
    private TextBlock LibraryTitleText;
    private TextBlock LibrarySummaryText;
    private Grid LibraryFeedbackHost;
    private Grid WorkspaceFeedback;
    private TextBlock StatusText;
    private Button ResumeProjectOpenButton;
    private Button ClearProjectOpenButton;
    private Button OpenSavedCaptureButton;
    private Button OpenRecordingButton;
    private Button PauseButton;
    private Button StopButton;
    /// <summary>
    /// TextChanged on the search box goes to ProjectSearchBox_TextChanged. The focusLibrarySearch
    /// shortcut has its own FocusLibrarySearch_Invoked.
    /// </summary>
    private TextBox ProjectSearchBox;
    private Button OpenProjectButton;
    private Button StartButton;
    private TextBlock NewCaptureButtonText;
    private TextBlock OpenProjectCaption;
    private ListView LibraryScopeList;
    private Grid LibraryGlobalActions;
    private StackPanel MainGlobalActions;
    private Button SettingsButton;
    /// <summary>
    /// Wired to LicenseCenter_Click, like BrandUpgradeButton in the branding settings.
    /// </summary>
    private Button LicenseVersionButton;
    private TextBlock LicenseVersionLabel;
    private FontIcon LicenseVersionCheck;
    private TextBlock OpenSettingsLabel;
    private Image LibraryBrandMark;
    private TextBlock MainBrandName;
    /// <summary>
    /// Wired to BetaFeedback_Click at the end of ConnectLayoutEvents.
    /// </summary>
    private Button BetaFeedbackButton;

    /// <summary>
    /// Subscribes the Invoked event of each of the fourteen accelerators passed in to one handler.
    /// The caller decides which accelerator object fills which parameter, so a swapped argument
    /// silently connects a shortcut to the wrong action.
    /// </summary>
    private void ConnectShortcutEvents(
        KeyboardAccelerator stepCrop,
        KeyboardAccelerator cancelStepCrop,
        KeyboardAccelerator videoFullScreen,
        KeyboardAccelerator newCapture,
        KeyboardAccelerator focusLibrarySearch,
        KeyboardAccelerator importProject,
        KeyboardAccelerator saveProject,
        KeyboardAccelerator duplicateProjectStep,
        KeyboardAccelerator mergeProjectSteps,
        KeyboardAccelerator undoProject,
        KeyboardAccelerator redoProject,
        KeyboardAccelerator redoProjectAlternate,
        KeyboardAccelerator deleteAnnotation,
        KeyboardAccelerator exportProject)
    {
        // No argument is checked. A null accelerator throws NullReferenceException at its own
        // line, after the earlier shortcuts are already subscribed, and the later ones are never
        // subscribed.
        stepCrop.Invoked += StepCropAccelerator_Invoked;
        cancelStepCrop.Invoked += CancelStepCropAccelerator_Invoked;
        videoFullScreen.Invoked += VideoFullScreenAccelerator_Invoked;
        // Accelerators need a TypedEventHandler taking KeyboardAcceleratorInvokedEventArgs, which
        // RoutedEventHandler Click methods cannot satisfy. So new capture has NewCapture_Invoked,
        // separate from NewCapture_Click used by the buttons.
        newCapture.Invoked += NewCapture_Invoked;
        focusLibrarySearch.Invoked += FocusLibrarySearch_Invoked;
        importProject.Invoked += ImportProjectAccelerator_Invoked;
        saveProject.Invoked += SaveProjectAccelerator_Invoked;
        duplicateProjectStep.Invoked += DuplicateProjectStepAccelerator_Invoked;
        mergeProjectSteps.Invoked += MergeProjectStepsAccelerator_Invoked;
        undoProject.Invoked += UndoProjectAccelerator_Invoked;
        redoProject.Invoked += RedoProjectAccelerator_Invoked;
        // Both redo accelerators call RedoProjectAccelerator_Invoked. Whichever one fires, the
        // same redo path runs, and only the sender tells them apart.
        redoProjectAlternate.Invoked += RedoProjectAccelerator_Invoked;
        deleteAnnotation.Invoked += DeleteAnnotationAccelerator_Invoked;
        exportProject.Invoked += ExportProjectAccelerator_Invoked;
    }

    /// <summary>
    /// Subscribes handlers on the named elements, on the drag handles and dividers through the
    /// helpers, and on templated rows through ConnectListRows. Every element it touches is a field
    /// read without a null check, so each must be set before this runs.
    /// </summary>
    private void ConnectLayoutEvents()
    {
        OnboardingBackButton.Click += OnboardingBackButton_Click;
        OnboardingNextButton.Click += OnboardingNextButton_Click;
        OnboardingContent.SizeChanged += OnboardingContent_SizeChanged;
        SaveSettingsButton.Click += SaveSettingsButton_Click;
        CheckUpdatesButton.Click += CheckUpdatesButton_Click;
        InstallUpdateButton.Click += InstallUpdateButton_Click;
        BrandPresetUpgradeButton.Click += BrandPresetUpgrade_Click;
        ImportBrandPresetButton.Click += ImportBrandPreset_Click;
        ExportBrandPresetButton.Click += ExportBrandPreset_Click;
        BrandUpgradeButton.Click += LicenseCenter_Click;
        SettingsBrandAccentDefaultButton.Click += SettingsBrandAccentDefault_Click;
        ChooseBrandLogoButton.Click += ChooseBrandLogo_Click;
        RemoveBrandLogoButton.Click += RemoveBrandLogo_Click;
        PdfLayoutUpgradeButton.Click += PdfLayoutUpgrade_Click;
        CheckPermissionsButton.Click += CheckPermissionsButton_Click;
        CaptureDefaultTargetPicker.SelectionChanged += CaptureDefaultTarget_SelectionChanged;
        ChooseDefaultRegionButton.Click += ChooseDefaultRegionButton_Click;
        SettingsCloseButton.Click += CloseSettingsButton_Click;
        // Size changes of the document workspace reach ProjectDocumentWorkspace_SizeChanged. Key
        // presses bubbling to the video workspace reach VideoWorkspace_KeyDown.
        ProjectDocumentWorkspace.SizeChanged += ProjectDocumentWorkspace_SizeChanged;
        ProjectVideoWorkspace.KeyDown += VideoWorkspace_KeyDown;
        VideoTimelineScroll.SizeChanged += VideoTimelineScroll_SizeChanged;
        VideoTimelineScroll.ViewChanged += VideoTimelineScroll_ViewChanged;
        // The timeline takes a full pointer sequence, press, move, release and cancel, plus a
        // right tap. A handler left unsubscribed would leave that part of the gesture unhandled.
        VideoTimelineContent.PointerPressed += VideoTimelineContent_PointerPressed;
        VideoTimelineContent.PointerMoved += VideoTimelineContent_PointerMoved;
        VideoTimelineContent.PointerReleased += VideoTimelineContent_PointerReleased;
        VideoTimelineContent.PointerCanceled += VideoTimelineContent_PointerCanceled;
        // PointerCaptureLost shares the canceled handler, so losing capture ends the timeline
        // gesture by the same path as a cancel.
        VideoTimelineContent.PointerCaptureLost += VideoTimelineContent_PointerCanceled;
        VideoTimelineContent.RightTapped += VideoTimelineContent_RightTapped;
        // Each of the six handles gets its five pointer subscriptions through one helper call
        // instead of five lines. The two handles of a pair get the same delegates.
        ConnectDragHandle(
            VideoClipLeadingHandle,
            VideoClipHandle_PointerPressed,
            VideoClipHandle_PointerMoved,
            VideoClipHandle_PointerReleased,
            VideoClipHandle_PointerCanceled);
        ConnectDragHandle(
            VideoClipTrailingHandle,
            VideoClipHandle_PointerPressed,
            VideoClipHandle_PointerMoved,
            VideoClipHandle_PointerReleased,
            VideoClipHandle_PointerCanceled);
        ConnectDragHandle(
            VideoTrimStartHandle,
            VideoTrimHandle_PointerPressed,
            VideoTrimHandle_PointerMoved,
            VideoTrimHandle_PointerReleased,
            VideoTrimHandle_PointerCanceled);
        ConnectDragHandle(
            VideoTrimEndHandle,
            VideoTrimHandle_PointerPressed,
            VideoTrimHandle_PointerMoved,
            VideoTrimHandle_PointerReleased,
            VideoTrimHandle_PointerCanceled);
        ConnectDragHandle(
            VideoFocusLeadingHandle,
            VideoFocusHandle_PointerPressed,
            VideoFocusHandle_PointerMoved,
            VideoFocusHandle_PointerReleased,
            VideoFocusHandle_PointerCanceled);
        ConnectDragHandle(
            VideoFocusTrailingHandle,
            VideoFocusHandle_PointerPressed,
            VideoFocusHandle_PointerMoved,
            VideoFocusHandle_PointerReleased,
            VideoFocusHandle_PointerCanceled);
        // The play button has its own handler; the playback keyboard path goes through
        // VideoWorkspace_KeyDown above.
        VideoTimelinePlayButton.Click += VideoTimelinePlayButton_Click;
        VideoTimelineZoomOut.Click += VideoTimelineZoomOut_Click;
        VideoTimelineZoom.ValueChanged += VideoTimelineZoom_ValueChanged;
        VideoTimelineZoomIn.Click += VideoTimelineZoomIn_Click;
        VideoTimelineZoomFit.Click += VideoTimelineZoomFit_Click;
        VideoTimelineUndoButton.Click += VideoTimelineUndoButton_Click;
        VideoTimelineRedoButton.Click += VideoTimelineRedoButton_Click;
        VideoTimelineSplitButton.Click += VideoTimelineSplitButton_Click;
        VideoTimelineDeleteButton.Click += VideoTimelineDeleteButton_Click;
        SetVideoTrimStartItem.Click += SetVideoTrimStart_Click;
        SetVideoTrimEndItem.Click += SetVideoTrimEnd_Click;
        PreviewVideoTrimItem.Click += PreviewVideoTrim_Click;
        ClearVideoTrimItem.Click += ClearVideoTrim_Click;
        BrowserTutorialPreviewButton.Click += BrowserTutorialPreviewButton_Click;
        CancelCaptionGenerationItem.Click += CancelCaptionGeneration_Click;
        // These two player caption export items reuse ExportEditedCaptions_Click and
        // ExportOriginalCaptions_Click, the same handlers the export menu's caption items get
        // further down.
        ExportEditedPlayerCaptionsItem.Click += ExportEditedCaptions_Click;
        ExportOriginalCaptionsPlayerItem.Click += ExportOriginalCaptions_Click;
        // Three items share GenerateCaptions_Click; the language must come from the sender the
        // handler receives.
        GenerateChineseCaptionsItem.Click += GenerateCaptions_Click;
        GenerateEnglishCaptionsItem.Click += GenerateCaptions_Click;
        GenerateJapaneseCaptionsItem.Click += GenerateCaptions_Click;
        VideoFullScreenButton.Click += VideoFullScreenButton_Click;
        VideoFocusPickLayer.PointerPressed += VideoFocusLayer_PointerPressed;
        VideoCameraExamplesButton.Click += VideoCameraExamples_Click;
        VideoCameraUnlockButton.Click += VideoCameraUnlock_Click;
        VideoManualCaptionList.SelectionChanged += VideoManualCaptionList_SelectionChanged;
        VideoManualCaptionText.TextChanged += VideoManualCaptionText_Changed;
        VideoSaveManualCaptionButton.Click += SaveVideoManualCaption_Click;
        VideoUnlockManualCaptionButton.Click += UnlockVideoManualCaption_Click;
        VideoAddCaptionButton.Click += AddVideoCaption_Click;
        VideoPasteCaptionScriptButton.Click += PasteVideoCaptionScript_Click;
        VideoInspectorStyleButton.Click += VideoInspectorStyle_Click;
        VideoInspectorFocusButton.Click += VideoInspectorFocus_Click;
        VideoInspectorCameraButton.Click += VideoInspectorCamera_Click;
        VideoInspectorCaptionsButton.Click += VideoInspectorCaptions_Click;
        VideoInspectorStepsButton.Click += VideoInspectorSteps_Click;
        VideoInspectorMusicButton.Click += VideoInspectorMusic_Click;
        VideoInspectorMediaButton.Click += VideoInspectorMedia_Click;
        // Both Thumbs get identical handler sets, so one set of divider handlers serves the steps
        // and inspector splits.
        ConnectDocumentDivider(ProjectDocumentStepsDivider);
        ConnectDocumentDivider(ProjectDocumentInspectorDivider);
        ExportEditedVideoItem.Click += ExportEditedVideo_Click;
        ExportOriginalVideoItem.Click += ExportOriginalVideo_Click;
        ExportEditedCaptionsItem.Click += ExportEditedCaptions_Click;
        ExportOriginalCaptionsItem.Click += ExportOriginalCaptions_Click;
        ExportProjectPackageItem.Click += ExportProjectPackageMenuItem_Click;
        AnnotationList.SelectionChanged += AnnotationList_SelectionChanged;
        AddAnnotationButton.Click += AddAnnotationButton_Click;
        UpdateAnnotationButton.Click += UpdateAnnotationButton_Click;
        DeleteAnnotationButton.Click += DeleteAnnotationButton_Click;
        MoveAnnotationToBackButton.Click += MoveAnnotationToBackButton_Click;
        MoveAnnotationBackwardButton.Click += MoveAnnotationBackwardButton_Click;
        MoveAnnotationForwardButton.Click += MoveAnnotationForwardButton_Click;
        MoveAnnotationToFrontButton.Click += MoveAnnotationToFrontButton_Click;
        ConfirmAnnotationPrivacyReviewButton.Click += ConfirmAnnotationPrivacyReviewButton_Click;
        ResetClickHighlightPositionButton.Click += ResetClickHighlightPositionButton_Click;
        ApplyClickHighlightButton.Click += ApplyClickHighlightButton_Click;
        ProjectRemoveClickHighlightButton.Click += ProjectRemoveClickHighlightButton_Click;
        // The visibility CheckBox uses Click rather than Checked or Unchecked, so only user clicks
        // reach its handler.
        ClickHighlightVisibilityToggle.Click += ClickHighlightVisibilityToggle_Click;
        ResetStepFramingButton.Click += ResetStepFramingButton_Click;
        SaveStepButton.Click += SaveStepButton_Click;
        ProjectStepSelectionVisibilityButton.Click += ProjectStepSelectionVisibilityButton_Click;
        ProjectStepSelectionMergeButton.Click += ProjectStepSelectionMergeButton_Click;
        // The inspector's delete-selection button reuses the steps bar's delete handler.
        ProjectStepSelectionDeleteButton.Click += ProjectStepsDeleteSelectedButton_Click;
        SaveProjectTagsButton.Click += SaveProjectTagsButton_Click;
        ProjectPageInspectorButton.Click += ProjectPageInspectorButton_Click;
        ProjectObjectInspectorButton.Click += ProjectObjectInspectorButton_Click;
        ProjectScreenshotBackgroundButton.Click += ProjectScreenshotBackgroundButton_Click;
        ProjectDocumentTimelineTrack.SizeChanged += ProjectDocumentTimelineTrack_SizeChanged;
        // The scrub surface has no PointerMoved subscription in this method. Press, release,
        // cancel and capture loss are wired here, with capture loss sharing the cancel handler.
        ProjectDocumentTimelineScrubSurface.PointerPressed += ProjectDocumentTimelineScrub_PointerPressed;
        ProjectDocumentTimelineScrubSurface.PointerReleased += ProjectDocumentTimelineScrub_PointerReleased;
        ProjectDocumentTimelineScrubSurface.PointerCanceled += ProjectDocumentTimelineScrub_PointerCanceled;
        ProjectDocumentTimelineScrubSurface.PointerCaptureLost += ProjectDocumentTimelineScrub_PointerCanceled;
        OpenVideoFromDocumentButton.Click += OpenVideoFromDocumentButton_Click;
        // Resizes of the canvas container and the open or failed state of the selected step's
        // image each reach their own handler.
        SelectedStepCanvasContainer.SizeChanged += SelectedStepCanvasContainer_SizeChanged;
        SelectedStepImage.ImageOpened += SelectedStepImage_ImageOpened;
        SelectedStepImage.ImageFailed += SelectedStepImage_ImageFailed;
        // Cancel and capture loss on the annotation canvas both go to
        // AnnotationCanvas_PointerCanceled, before move, press and release are subscribed.
        AnnotationCanvas.PointerCanceled += AnnotationCanvas_PointerCanceled;
        AnnotationCanvas.PointerCaptureLost += AnnotationCanvas_PointerCanceled;
        AnnotationCanvas.PointerMoved += AnnotationCanvas_PointerMoved;
        AnnotationCanvas.PointerPressed += AnnotationCanvas_PointerPressed;
        AnnotationCanvas.PointerReleased += AnnotationCanvas_PointerReleased;
        ProjectCanvasTextEditor.KeyDown += ProjectCanvasTextEditor_KeyDown;
        ProjectCanvasTextDone.Click += ProjectCanvasTextDone_Click;
        ProjectCanvasZoomOut.Click += ProjectCanvasZoomOut_Click;
        ProjectCanvasZoomFit.Click += ProjectCanvasZoomFit_Click;
        ProjectCanvasZoomIn.Click += ProjectCanvasZoomIn_Click;
        RemoveProjectCanvasObjectButton.Click += RemoveProjectCanvasObjectButton_Click;
        UndoProjectEditButton.Click += UndoProjectEditButton_Click;
        RedoProjectEditButton.Click += RedoProjectEditButton_Click;
        // Checked and Unchecked both call CropStepButton_CheckChanged, so it runs for either new
        // state and must read IsChecked itself to learn which.
        CropStepButton.Checked += CropStepButton_CheckChanged;
        CropStepButton.Unchecked += CropStepButton_CheckChanged;
        ProjectStepList.SelectionChanged += ProjectStepList_SelectionChanged;
        ProjectStepList.DragItemsStarting += ProjectStepList_DragItemsStarting;
        ProjectStepList.DragItemsCompleted += ProjectStepList_DragItemsCompleted;
        ProjectStepList.ContextRequested += ProjectStepRow_ContextRequested;
        // Adds the row hooks and a GroupStyle to ProjectStepList. GroupStyle.Add appends, so
        // calling ConnectLayoutEvents twice would leave the step list with two group styles.
        ConnectListRows();
        // The back button and the guide export item go through their one-line helpers and get the
        // same handlers that any other element passed to those helpers gets.
        ConnectBackToLibraryButton(BackToLibraryButton);
        ConnectExportProjectMenuItem(ExportProjectGuideItem);
        // Takes the editor's first keyboard accelerator by index. If the editor declares none, the
        // index is out of range and this call throws, and none of the later subscriptions in this
        // method are made.
        ConnectCanvasTextDoneAccelerator(ProjectCanvasTextEditor.KeyboardAccelerators[0]);
        AddVideoFrameStepButton.Click += AddVideoFrameStepButton_Click;
        ReplaceVideoFrameStepButton.Click += ReplaceVideoFrameStepButton_Click;
        SplitVideoFrameStepButton.Click += SplitVideoFrameStepButton_Click;
        MergeVideoStepWithNextButton.Click += MergeVideoStepWithNextButton_Click;
        ProjectStepsSelectAllButton.Click += ProjectStepsSelectAllButton_Click;
        ProjectStepsDeleteSelectedButton.Click += ProjectStepsDeleteSelectedButton_Click;
        AddProjectScreenshotButton.Click += AddProjectScreenshotButton_Click;
        ProjectStepsEditButton.Click += ProjectStepsEditButton_Click;
        InsertNoteMenuItem.Click += InsertNoteMenuItem_Click;
        InsertSectionMenuItem.Click += InsertSectionMenuItem_Click;
        TutorialUpdateButton.Click += TutorialUpdateButton_Click;
        OptimizeProjectButton.Click += OptimizeProjectButton_Click;
        ShareExportedVideoButton.Click += ShareExportedVideo_Click;
        CopyExportedVideoButton.Click += CopyExportedVideo_Click;
        // ExportVideoButton shares ExportEditedVideo_Click with ExportEditedVideoItem.
        ExportVideoButton.Click += ExportEditedVideo_Click;
        TutorialPreviewButton.Click += TutorialPreviewButton_Click;
        ProjectEditorSettingsButton.Click += SettingsButton_Click;
        ProjectDocumentWorkspaceButton.Click += ProjectDocumentWorkspaceButton_Click;
        ProjectVideoWorkspaceButton.Click += ProjectVideoWorkspaceButton_Click;
        // ProjectLibraryCards and ScreenshotCards share LibraryCards_Loaded and
        // LibraryCards_SizeChanged, so those handlers work on whichever GridView is the sender.
        ProjectLibraryCards.Loaded += LibraryCards_Loaded;
        ProjectLibraryCards.SizeChanged += LibraryCards_SizeChanged;
        ScreenshotCards.ItemClick += ScreenshotCard_ItemClick;
        ScreenshotCards.Loaded += LibraryCards_Loaded;
        ScreenshotCards.SizeChanged += LibraryCards_SizeChanged;
        // The empty-library button, the screenshot capture button and StartButton below all run
        // NewCapture_Click.
        EmptyNewCaptureButton.Click += NewCapture_Click;
        OpenExampleProjectButton.Click += OpenExampleProjectButton_Click;
        OpenInterruptedDraftButton.Click += OpenInterruptedDraft_Click;
        DismissInterruptedDraftButton.Click += DismissInterruptedDraft_Click;
        LibrarySelectAllButton.Click += LibrarySelectAllButton_Click;
        LibraryDeleteButton.Click += LibraryDeleteButton_Click;
        ScreenshotCaptureButton.Click += NewCapture_Click;
        LibraryEditButton.Click += LibraryEditButton_Click;
        // Both view-mode toggles share one handler; the toggle that was clicked arrives as sender.
        LibraryGridButton.Click += LibraryViewMode_Click;
        LibraryListButton.Click += LibraryViewMode_Click;
        RefreshLibraryButton.Click += RefreshLibraryButton_Click;
        ResumeProjectOpenButton.Click += ResumeProjectOpenButton_Click;
        ClearProjectOpenButton.Click += ClearProjectOpenButton_Click;
        OpenSavedCaptureButton.Click += OpenSavedCaptureButton_Click;
        OpenRecordingButton.Click += OpenRecordingButton_Click;
        PauseButton.Click += PauseButton_Click;
        StopButton.Click += StopButton_Click;
        ProjectSearchBox.TextChanged += ProjectSearchBox_TextChanged;
        OpenProjectButton.Click += OpenProjectButton_Click;
        StartButton.Click += NewCapture_Click;
        LicenseVersionButton.Click += LicenseCenter_Click;
        BetaFeedbackButton.Click += BetaFeedback_Click;
    }

    /// <summary>
    /// Gives one handle a full drag lifecycle: press, move, release, cancel and capture loss.
    /// Static, because it touches only its arguments.
    /// </summary>
    private static void ConnectDragHandle(
        UIElement handle,
        PointerEventHandler pressed,
        PointerEventHandler moved,
        PointerEventHandler released,
        PointerEventHandler canceled)
    {
        // Each call adds five subscriptions and never removes any, so calling it twice for the
        // same handle doubles every handler.
        handle.PointerPressed += pressed;
        handle.PointerMoved += moved;
        handle.PointerReleased += released;
        handle.PointerCanceled += canceled;
        // Capture loss uses the canceled delegate, so a handle losing capture runs the same code
        // as a canceled pointer.
        handle.PointerCaptureLost += canceled;
    }

    /// <summary>
    /// Subscribes the four Thumb events for one divider. The same instance handlers serve every
    /// divider passed in, so they must use sender to find which divider moved.
    /// </summary>
    private void ConnectDocumentDivider(Thumb divider)
    {
        // DragStarted, DragDelta and DragCompleted cover mouse and touch dragging. KeyDown lets a
        // focused divider also react to keys.
        divider.DragStarted += ProjectDocumentDivider_DragStarted;
        divider.DragDelta += ProjectDocumentDivider_DragDelta;
        divider.DragCompleted += ProjectDocumentDivider_DragCompleted;
        divider.KeyDown += ProjectDocumentDivider_KeyDown;
    }

    /// <summary>
    /// Gives a menu item ExportProjectMenuItem_Click; ConnectLayoutEvents passes it
    /// ExportProjectGuideItem.
    /// </summary>
    private void ConnectExportProjectMenuItem(MenuFlyoutItem item)
    {
        item.Click += ExportProjectMenuItem_Click;
    }

    /// <summary>
    /// Attaches ProjectCanvasTextDone_Invoked to the given accelerator. ConnectLayoutEvents passes
    /// the first accelerator of ProjectCanvasTextEditor, whose Done button has
    /// ProjectCanvasTextDone_Click.
    /// </summary>
    private void ConnectCanvasTextDoneAccelerator(KeyboardAccelerator accelerator)
    {
        accelerator.Invoked += ProjectCanvasTextDone_Invoked;
    }

    /// <summary>
    /// Called for the Button at the root of a step group header once that header's template is
    /// applied; the group header Loaded callback in ConnectListRows is what calls it.
    /// </summary>
    private void ConnectSkippedStepsGroupButton(Button button)
    {
        button.Click += ProjectSkippedStepsGroup_Click;
    }

    /// <summary>
    /// Makes one step row a drop target: drag over, drag leave and drop. ConnectListRows casts the
    /// row to Grid before this call, so a row root of another type throws InvalidCastException
    /// there.
    /// </summary>
    private void ConnectProjectStepRow(Grid row)
    {
        row.DragOver += ProjectStepRow_DragOver;
        row.DragLeave += ProjectStepRow_DragLeave;
        row.Drop += ProjectStepRow_Drop;
    }

    /// <summary>
    /// One-line helper giving a button BackToLibraryButton_Click; ConnectLayoutEvents passes
    /// BackToLibraryButton.
    /// </summary>
    private void ConnectBackToLibraryButton(Button button)
    {
        button.Click += BackToLibraryButton_Click;
    }

    /// <summary>
    /// Hooks a screenshot card's thumbnail so ScreenshotThumbnail_Loaded runs when it enters the
    /// tree and ScreenshotThumbnail_ContextChanged runs when its DataContext changes.
    /// </summary>
    private void ConnectScreenshotThumbnail(Image thumbnail)
    {
        // Loaded and DataContextChanged are FrameworkElement events, and Image converts to
        // FrameworkElement implicitly, so subscribing through element is the same as through the
        // Image. A null thumbnail throws NullReferenceException on the next line.
        FrameworkElement element = thumbnail;
        element.Loaded += ScreenshotThumbnail_Loaded;
        element.DataContextChanged += ScreenshotThumbnail_ContextChanged;
    }

    /// <summary>
    /// Only DoubleTapped is subscribed, so a library row's own handler reacts to double taps alone.
    /// ConnectListRows calls this for rows of both the list and the card view.
    /// </summary>
    private void ConnectProjectLibraryRow(UIElement row)
    {
        row.DoubleTapped += ProjectLibraryRow_DoubleTapped;
    }

    /// <summary>
    /// Attaches ProjectPinButton_Click to a row's pin button. ConnectListRows picks the button as
    /// the one Button among the row panel's children.
    /// </summary>
    private void ConnectProjectPinButton(Button button)
    {
        button.Click += ProjectPinButton_Click;
    }

    /// <summary>
    /// The library, screenshot and step rows come from the lists' item templates, so each row's
    /// elements are connected once, when the list builds the row. The step list's groups take
    /// their header from ProjectStepGroupHeaderTemplate; each header container is made here, and
    /// its button, the skipped-steps toggle, is connected once its template is applied.
    /// </summary>
    private void ConnectListRows()
    {
        // Both project views, the list and the cards, get identical row hooks.
        foreach (var library in new ListViewBase[] { ProjectLibraryList, ProjectLibraryCards })
        {
            // A library row's one button, on its root panel, is the row's pin.
            XamlMarkup.ForEachNewRow(library, row =>
            {
                // The row handed in is used both as a UIElement for the double-tap hook and, on
                // the next line, as a Panel for the pin search.
                ConnectProjectLibraryRow(row);
                // The cast throws InvalidCastException if the row root is not a Panel. Single
                // throws InvalidOperationException if that panel has no Button child or more than
                // one; a Button nested deeper is not seen, since only direct Children are
                // searched.
                ConnectProjectPinButton(((Panel)row).Children.OfType<Button>().Single());
            });
        }
        // FindName returns null when the card has no element named ScreenshotThumbnail, and
        // casting null to Image still gives null. ConnectScreenshotThumbnail then throws
        // NullReferenceException, so each card must contain that named Image.
        XamlMarkup.ForEachNewRow(ScreenshotCards, card => ConnectScreenshotThumbnail((Image)card.FindName("ScreenshotThumbnail")));
        // Each step row's root must be a Grid, or the cast throws InvalidCastException before any
        // drag handlers are added.
        XamlMarkup.ForEachNewRow(ProjectStepList, row => ConnectProjectStepRow((Grid)row));
        // Adds a group style whose header uses the template from RootLayout's resources. Without a
        // GroupStyle the step list has no group header template for this code to connect.
        ProjectStepList.GroupStyle.Add(new GroupStyle
        {
            HeaderTemplate = (DataTemplate)RootLayout.Resources["ProjectStepGroupHeaderTemplate"]
        });
        // Runs when the list needs a header container for a group.
        ProjectStepList.ChoosingGroupHeaderContainer += (_, args) =>
        {
            // A container already supplied is left untouched. A new one is made only when none is
            // given, so each header created here gets exactly one Loaded subscription.
            if (args.GroupHeaderContainer is not null) return;
            var header = new ListViewHeaderItem();
            // Declared and set to null first so the lambda can refer to its own delegate and
            // unsubscribe itself.
            RoutedEventHandler? loaded = null;
            loaded = (_, _) =>
            {
                // Before the template is applied, ContentTemplateRoot is not a Button, so the
                // callback returns and stays subscribed. A later Loaded can then connect the
                // toggle.
                if (header.ContentTemplateRoot is not Button toggle) return;
                // Unsubscribes before connecting, so if the header loads again its toggle does not
                // get a second Click handler and one click does not run
                // ProjectSkippedStepsGroup_Click twice.
                header.Loaded -= loaded;
                ConnectSkippedStepsGroupButton(toggle);
            };
            // Subscribed before the header is handed to the list, so the first Loaded event of the
            // new header is not missed.
            header.Loaded += loaded;
            // Setting the container here makes the list use the header built above, with the
            // one-shot Loaded hook, instead of creating its own.
            args.GroupHeaderContainer = header;
        };
    }
}
