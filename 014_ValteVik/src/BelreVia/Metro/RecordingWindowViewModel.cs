/*
 * A view model for the recording window that drives a screenshot recorder and collects what it
 * captures for the current article. Recorder events can arrive off the UI thread, so each handler
 * passes its work through Dispatcher. Before each capture the window hides itself and saves the
 * text typed for the previous shot. After the capture each image is saved as a JPEG into the
 * article's media path, and its action text is filled in. Initialize must run before OnLoaded,
 * which starts recording and hides the owning article window. Closing stops the recorder, sends
 * every collected screenshot as one batch message on the owner's dispatcher, and shows the owner
 * again.
 */
using ImagingHelper = SOLVARIO.Outputs.Local.ImagingHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using SOLVARIO.Capturing;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Capturing.Dom;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Localization;
using SOLVARIO.Core.Messaging;
using SOLVARIO.Core.Services;
using SOLVARIO.Core.UI;
using SOLVARIO.UI;
using SOLVARIO.UI.Data;
using Se7enRedLines.UI.MVVM;
using BelreVia.Metro.Services;
using Application = System.Windows.Forms.Application;
using IMessenger = GalaSoft.MvvmLight.Messaging.IMessenger;

namespace BelreVia.Metro
{
    public class RecordingWindowViewModel : WindowViewModel
    {
        /// <summary>
        /// These are the keys used with SetValue and AddCommand for the values and commands the
        /// view binds to.
        /// </summary>
        public const string ValueRecordingStatus = "recording.status";
        public const string ValuePauseButtonText = "pausebutton.text";

        public const string CommandStop = "recording.stop";
        public const string CommandPause = "recording.pause";

        #region Backed fields
        private CaptureType _recordingType;
        private string _pauseButtonText;
        private HotkeyParametersViewModel _hotkeys;
        private bool _smartCapturing;

        private string _lastScreenshotFileName;
        private int _numberOfScreenshotsTaken;
        private string _lastSscreenshotTitle;
        private string _lastSscreenshotDescription;
        #endregion

        #region service
        private IMessenger _messenger;
        private IScreenshotRecorder _recorder;
        private ArticleViewModel _article;
        private ISoundManager _soundManager;
        private RecordingConfig _config;
        private Screenshot _lastScreenshot;
        private LocalizationService _localizationService;
        #endregion

        /// <summary>
        /// Screenshots in the order they were captured; they are published only once, in OnClosing.
        /// </summary>
        protected List<Screenshot> _screenshots = new List<Screenshot>();
        /// <summary>
        /// Set in OnClosing, so that DoStop, reached for example from OnStateChanged after the
        /// recorder stops, does not call Close a second time.
        /// </summary>
        protected bool _closing;

        /// <summary>
        /// The error flag makes any compiled call to this constructor a build error.
        /// </summary>
        [Obsolete("You don't look like a serializer", true)]
        public RecordingWindowViewModel() { }

        public RecordingWindowViewModel(CaptureType captureType)
        {
            _recordingType = captureType;
        }

        #region Properties
        public CaptureType RecordingType
        {
            get { return _recordingType; }
            set
            {
                // Set returns true only when the value really changes; recording is then restarted
                // with the new type, except in the designer.
                if (Set(() => RecordingType, ref _recordingType, value) && !IsInDesignMode)
                    ResetRecording();
            }
        }

        public string PauseButtonText
        {
            get { return _pauseButtonText; }

            set
            {
                // Changing the pause button text also restarts recording through ResetRecording.
                if (Set(() => PauseButtonText, ref _pauseButtonText, value) && !IsInDesignMode)
                    ResetRecording();
            }
        }

        public HotkeyParametersViewModel Hotkeys
        {
            get { return _hotkeys; }
            set { Set(() => Hotkeys, ref _hotkeys, value); }
        }

        public bool SmartCapturing
        {
            get { return _smartCapturing; }

            set
            {
                // The option is written back on every assignment, even when Set reports no change.
                Set(() => SmartCapturing, ref _smartCapturing, value);
                OnOptionChanged();
            }
        }

        public string LastScreenshotFileName
        {
            get { return _lastScreenshotFileName; }
            set { Set(() => LastScreenshotFileName, ref _lastScreenshotFileName, value); }
        }

        public int NumberOfScreenshotsTaken
        {
            get { return _numberOfScreenshotsTaken; }
            set { Set(() => NumberOfScreenshotsTaken, ref _numberOfScreenshotsTaken, value); }
        }

        public string LastScreenshotTitle
        {
            get { return _lastSscreenshotTitle; }
            set { Set(() => LastScreenshotTitle, ref _lastSscreenshotTitle, value); }
        }

        public string LastScreenshotDescription
        {
            get { return _lastSscreenshotDescription; }
            set { Set(() => LastScreenshotDescription, ref _lastSscreenshotDescription, value); }
        }
        #endregion

        /// <summary>
        /// Resolves the services from the current runtime context and hooks up the four recorder
        /// events that Cleanup later unhooks.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // The cast assumes the current context's window is an ArticleWindow; any other window
            // type throws here.
            _article = GetArticleFromCurrentContext();

            var ioc = PDRuntimeContext.Current.IoC;
            _messenger = ioc.Resolve<IMessenger>();
            _recorder = ioc.Resolve<IScreenshotRecorder>();
            _recorder.StateChanged += OnStateChanged;
            _recorder.PreCapture += OnPreCapture;
            _recorder.Captured += OnCaptured;
            _recorder.PostCapture += OnPostCapture;
            _soundManager = ioc.Resolve<ISoundManager>();
            _localizationService = ioc.Resolve<LocalizationService>();

            AddCommand(CommandStop, DoStop);
            AddCommand(CommandPause, DoPause);

            SetValue(ValueRecordingStatus, "N/A");

            var captureOptions = CoreGlobal.AppData.Options.Capturing;
            // Assigning through the property rather than the field also writes the value back
            // through OnOptionChanged.
            SmartCapturing = captureOptions.SmartCapturing;
        }

        #region Handlers
        /// <summary>
        /// Starts recording with the current settings and hides the owning article window for the
        /// whole session.
        /// </summary>
        internal void OnLoaded()
        {
            ResetRecording();
            HideParent();
        }

        /// <summary>
        /// The recorder raises this off the UI thread, so the status update is run synchronously on
        /// the dispatcher.
        /// </summary>
        private void OnStateChanged(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (_recorder.Recording)
                {
                    if (_recorder.IsPausedManually)
                    {
                        // The frame region is saved on a manual pause and on stop, so a region
                        // changed during recording is kept in the options.
                        SaveRecordingFrameConfig();
                        SetValue(ValueRecordingStatus, "Paused");
                    }
                    else
                    {
                        SetValue(ValueRecordingStatus, "Capturing...");
                    }
                }
                else
                {
                    SaveRecordingFrameConfig();
                    SetValue(ValueRecordingStatus, "Capturing stopped");
                    
                    // When the recorder stops by itself, the window is closed as well; DoStop does
                    // nothing once closing has begun.
                    DoStop();
                }
            }));
        }

        /// <summary>
        /// Copies the follow/fixed mode and the region bounds from the active recording config back
        /// into the capturing options. Before ResetRecording has run, _config is null and nothing
        /// is saved. Errors are logged as warnings.
        /// </summary>
        private void SaveRecordingFrameConfig()
        {
            try
            {
                if (_config != null)
                {
                    var capturingOptions = CoreGlobal.AppData.Options.Capturing;

                    capturingOptions.RegionFollow = _config.PositionType == SurfacePositionType.Follow;
                    capturingOptions.RegionBounds = UIMediaTransformer.ToMedia(_config.RegionBounds);
                }
            }
            catch (Exception e)
            {
                PDLog.Warn(e);
            }
        }

        /// <summary>
        /// If hiding together with DoEvents throws, the hide is tried once more without DoEvents
        /// before the error is logged.
        /// </summary>
        private void HideParent()
        {
            try
            {
                Window.Owner.Visibility = Visibility.Collapsed;
                // Processes pending Windows messages so the owner is actually hidden before the
                // method returns.
                Application.DoEvents();
            }
            catch (Exception e1)
            {
                try
                {
                    Window.Owner.Visibility = Visibility.Collapsed;
                }
                catch (Exception e)
                {
                    PDLog.Error(e);
                }
            }
        }

        private void ShowParent()
        {
            try
            {
                Window.Owner.Visibility = Visibility.Visible;
                // Activation is sent through the owner's own dispatcher.
                Window.Owner.Dispatcher.Invoke(new Action(() => Window.Owner.Activate()));

                try
                {
                    Application.DoEvents();
                }
                catch (Exception) { }
            }
            catch (Exception)
            {
                try
                {
                    Window.Owner.Visibility = Visibility.Visible;
                    Window.Owner.Dispatcher.Invoke(new Action(() => Window.Owner.Activate()));
                }
                catch (Exception e)
                {
                    PDLog.Error(e);
                }
            }
        }
        
        /// <summary>
        /// Makes the recording window visible again after a capture; OnPreCapture hid it.
        /// </summary>
        private void OnPostCapture(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    Window.Visibility = Visibility.Visible;
                    Application.DoEvents();
                }
                catch (Exception e1)
                {
                    try
                    {
                        Window.Visibility = Visibility.Visible;
                    }
                    catch (Exception ex)
                    {
                        PDLog.Error(ex);
                    }
                }
            }));
        }

        /// <summary>
        /// BeginInvoke queues the work without waiting, so the recorder is not held up by the sound
        /// or by saving the file.
        /// </summary>
        private void OnCaptured(object sender, ScreenshotEventArgs e)
        {
            var screenshot = e.Screeshot;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    _soundManager.Play();
                    ProcessScreenshot(screenshot);
                }
                catch (Exception ex)
                {
                    PDLog.Error(ex);
                }
            }));
        }

        /// <summary>
        /// Saves a captured image as a JPEG under a path that the article supplies and adds it to
        /// the batch. A screenshot that fails to save is replaced by a placeholder image.
        /// </summary>
        private void ProcessScreenshot(SOLVARIO.Capturing.Screenshot screenshot)
        {
            PDLog.Debug("RecordingWindow::ProcessScreenshot");
            System.Drawing.Imaging.ImageFormat imageFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
           
            string fileName = _article.GetValidMediaImagePath(imageFormat);
            if(screenshot == null) return;
            try
            {
                ImagingHelper.Save(fileName, screenshot.ImageSource, imageFormat);
                _lastScreenshot = new Screenshot(screenshot.Rect, fileName, imageFormat, screenshot.Actions)
                {
                    PartOfSmartCapturing = false
                };

                // Must follow the assignment above, because it fills the title and description of
                // _lastScreenshot.
                SetMetadataToLastScreenshot();
                
                _screenshots.Add(_lastScreenshot);
                NumberOfScreenshotsTaken++;
                LastScreenshotFileName = fileName;

                PDLog.Debug("RecordingWindow::ProcessScreenshot:: Added screenshot to the list.");
            }
            catch (Exception e1)
            {
                PDLog.Error(e1, "RecordingWindow:: failed to save screenshot. adding an empty one.");
                // The placeholder goes into the same path and the counter still goes up, so the
                // count and the file name shown match the list.
                AddEmptyScreenshot(fileName, imageFormat);
                NumberOfScreenshotsTaken++;
                LastScreenshotFileName = fileName;
            }
        }

        /// <summary>
        /// Copies the no.image.png asset from the startup folder to the target path and records the
        /// entry with an empty rectangle.
        /// </summary>
        protected void AddEmptyScreenshot(string fileName, System.Drawing.Imaging.ImageFormat imageFormat)
        {
            ImagingHelper.Copy(Path.Combine(PDEnvironment.StartupPath, "Assets", "no.image.png"), fileName, imageFormat);
            _lastScreenshot = new Screenshot(Rect.Empty, fileName, imageFormat);

            _screenshots.Add(_lastScreenshot);
        }

        /// <summary>
        /// Runs synchronously before each capture, so the window is hidden before the screen is
        /// grabbed.
        /// </summary>
        private void OnPreCapture(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    // Save last user's data
                    SaveTitleDescriptionToLastScrenshot();

                    Window.Visibility = Visibility.Hidden;
                    var recordingWindow = (RecordingWindow)Window;
                    
                    // The options panel is collapsed at the first capture; later captures find it
                    // already collapsed and skip this block.
                    if (recordingWindow.options.Visibility != Visibility.Collapsed)
                    {
                        recordingWindow.CanBeoptionsGridCollapsed = true;
                        recordingWindow.options.Visibility = Visibility.Collapsed;
                        FocusManager.SetFocusedElement(FocusManager.GetFocusScope(Window), null); // Reset focus, so we don't draw floating toolip
                        Window.UpdateLayout(); // Show capturing reset effect instantly
                    }
                    Application.DoEvents();
                }
                catch (Exception e1)
                {
                    try
                    {
                        // Fallback when the main attempt throws: collapse the window instead of
                        // hiding it.
                        Window.Visibility = Visibility.Collapsed;
                    }
                    catch (Exception ex)
                    {
                        PDLog.Error(ex);
                    }
                }
            }));
        }
        #endregion

        #region Commands
        /// <summary>
        /// Builds a new recording config from the current capturing options and restarts the
        /// recorder with it. Unchecked options turn into neutral values: EdgeOffset 0, no mouse
        /// capture key, and a zero mouse-up timeout. For example, a checked edge offset of 5 gives
        /// EdgeOffset 5. Errors are only logged.
        /// </summary>
        private void ResetRecording()
        {
            try
            {
                var capturingOptions = CoreGlobal.AppData.Options.Capturing;
                var config = new ScreenshotConfig
                {
                    EdgeOffset = capturingOptions.EdgeOffset.IsChecked ? capturingOptions.EdgeOffset.Value : 0,
                    BlurEdge = capturingOptions.BlurEdge,
                    AutoHideTaskbar = false,
                    CaptureCursor = true,
                    RemoveOutsideScreenArea = false
                };

                _config = new RecordingConfig(config)
                {
                    BindRegionToForegroundWindow = capturingOptions.BindRegionToForegroundWindow,
                    CaptureMouseWithKey = capturingOptions.CaptureMouseWithKey.IsChecked
                        ? Tuple.Create(capturingOptions.CaptureMouseWithKey.Value1, capturingOptions.CaptureMouseWithKey.Value2)
                        : default(Tuple<CaptureMouseModifierType, Key>),

                    CaptureOnMouseUpAfterTimeout = capturingOptions.CaptureOnMouseUpAfterTimeout.IsChecked
                        ? capturingOptions.CaptureOnMouseUpAfterTimeout.Value
                        : TimeSpan.Zero,

                    LeftClickCaptureDelay = capturingOptions.LeftClickCaptureDelay,
                    RightClickCaptureDelay = capturingOptions.RightClickCaptureDelay,
                    RegionBounds = UIMediaTransformer.ToUIMedia(capturingOptions.RegionBounds),
                    PositionType = capturingOptions.RegionFollow ? SurfacePositionType.Follow : SurfacePositionType.Fixed
                };

                // Stores the chosen capture type in the options before recording starts.
                capturingOptions.RecordingCaptureType = _recordingType;
                _recorder.StartRecording(_recordingType, _config);
            }
            catch (Exception e)
            {
                PDLog.Error(e);
            }
        }

        private void OnOptionChanged()
        {
            var capturingOptions = CoreGlobal.AppData.Options.Capturing;
            capturingOptions.SmartCapturing = SmartCapturing;
        }

        private void DoStop()
        {
            if (_closing) return;
            PDLog.Debug("RecordingWindow::DoStop");
            Window.Close();
        }

        /// <summary>
        /// Switches between a manual pause and resuming, based on the recorder's current state.
        /// </summary>
        private void DoPause()
        {
            if (_recorder.IsPausedManually)
            {
                _recorder.ResumeManually();
            }
            else
            {
                _recorder.PauseManually();
            }
        }

        /// <summary>
        /// Detaches the four recorder handlers added in Initialize; failures are logged, not
        /// thrown.
        /// </summary>
        public override void Cleanup()
        {
            try
            {
                base.Cleanup();

                _recorder.StateChanged -= OnStateChanged;
                _recorder.PreCapture -= OnPreCapture;
                _recorder.Captured -= OnCaptured;
                _recorder.PostCapture -= OnPostCapture;
            }
            catch (Exception e)
            {
                PDLog.Error(e);
            }
        }
        #endregion

        /// <summary>
        /// The order matters. The flag is set first, so stop-triggered events do not close the
        /// window again. The recorder is stopped next, then the pending text is saved, and only
        /// then is the batch sent.
        /// </summary>
        protected override bool OnClosing()
        {
            _closing = true;
            _recorder.StopRecording();

            SaveTitleDescriptionToLastScrenshot();

            if (_screenshots.Count > 0)
            {
                PDLog.Debug("RecordingWindow::OnClosed sending batch...");
                // The batch is copied with ToArray and published later on the owner's dispatcher,
                // so it is sent in the article's context rather than from the closing recording
                // window.
                Window.Owner.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        _messenger.PublishInContext(new CapturingMsg.ScreenshotCapturedBatchMessage(_screenshots.ToArray()));
                        PDLog.Debug("RecordingWindow::OnClosed batch sended.");
                    }
                    catch (Exception e)
                    {
                        PDLog.Error(e);
                    }
                }));
            }

            return true;
        }

        protected override void OnClosed()
        {
            base.OnClosed();
            // Brings back the owner that OnLoaded hid.
            ShowParent();
        }

        private static ArticleViewModel GetArticleFromCurrentContext()
        {
            // Assumes the current context window is an ArticleWindow, as Initialize does.
            return ((ArticleWindow)PDRuntimeContext.Current.Window).Model.Document;
        }

        /// <summary>
        /// Moves the typed title and description onto the last screenshot, then clears both fields
        /// so the next shot starts blank.
        /// </summary>
        private void SaveTitleDescriptionToLastScrenshot()
        {
            if (_lastScreenshot != null)
            {
                _lastScreenshot.Title = LastScreenshotTitle;
                _lastScreenshot.Description = LastScreenshotDescription;
                LastScreenshotTitle = string.Empty;
                LastScreenshotDescription = string.Empty;
            }
        }

        /// <summary>
        /// Set localized text of the captured actions to the last screenshot.
        /// A single action goes to the title, several actions go to the description,
        /// or everything goes to the description when metadata is description-only.
        /// </summary>
        private void SetMetadataToLastScreenshot()
        {
            if (_lastScreenshot != null)
            {
                // The recording locale is chosen by the configured capture-metadata value.
                RecordingResource locale = _localizationService.GetRecording(CoreGlobal.AppData.Options.Capturing.CaptureMetadata.Value);
                if (CoreGlobal.AppData.Options.Capturing.MetadataOnlyInDescription)
                {
                    LastScreenshotDescription = WinDomHumanizer.LocalizeScreenshotActions(_lastScreenshot.Actions,
                            CoreGlobal.AppData.Options, locale) ?? string.Empty;
                }
                else
                {
                    // For example, two actions produce description text and one action produces
                    // title text. With zero actions, neither field changes.
                    if (_lastScreenshot.Actions.Count > 1)
                    {
                        LastScreenshotDescription = WinDomHumanizer.LocalizeScreenshotActions(_lastScreenshot.Actions,
                            CoreGlobal.AppData.Options, locale) ?? string.Empty;
                    }
                    else
                    {
                        if (_lastScreenshot.Actions.Count == 1)
                        {
                            LastScreenshotTitle = WinDomHumanizer.LocalizeScreenshotActions(_lastScreenshot.Actions,
                                CoreGlobal.AppData.Options, locale) ?? string.Empty;
                        }
                    }
                }
                // Both fields are copied onto the screenshot in every branch, so edits made before
                // the next capture are saved again in OnPreCapture.
                _lastScreenshot.Title = LastScreenshotTitle;
                _lastScreenshot.Description = LastScreenshotDescription;
            }
        }

        /// <summary>
        /// Sample values for the designer; setting RecordingType here does not restart recording,
        /// because IsInDesignMode is true.
        /// </summary>
        protected override void InitializeDesignTime()
        {
            LastScreenshotFileName = @"C:\screenshot1.jpg";
            NumberOfScreenshotsTaken = 9876;
            RecordingType = CaptureType.ClickCapturing;
            SetValue(ValueRecordingStatus, "Capturing...");
            Hotkeys = UIOptionsMapper.ToViewModel(DocumentAppDataOptions.Default.Hotkeys);
        }
    }
}
