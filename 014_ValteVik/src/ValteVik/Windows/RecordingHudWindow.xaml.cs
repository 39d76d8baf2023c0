/*
 * A compact always-on-top window shows the state of a running recording: its status text, step
 * count, microphone and camera indicators, cloud planning state and short-lived key hints. It
 * turns button and menu clicks into events for pause/resume, stop, undo and opening the live
 * document. The owner drives it through UpdateStepCount, SetPaused, SetPauseTransition,
 * SetStopping and SetStateFailure, and finally calls CloseAfterRecording. Until then, any attempt
 * to close the window becomes a stop request. Undo, pause and stop availability all depend on
 * whether StopRecordingButton is still enabled, so SetStopping disabling that button shuts the
 * other actions as well.
 */
using Microsoft.UI.Dispatching; using Microsoft.UI.Windowing; using Microsoft.UI.Xaml; using Microsoft.UI.Xaml.Controls; using Microsoft.UI.Xaml.Controls.Primitives; using Microsoft.UI.Xaml.Media; using ValteVik.Windows.Services; using System; using System.Linq; using WinRT.Interop;
namespace ValteVik.Windows {
/// <summary>Shows an always-on-top recording notice.</summary>
public sealed partial class RecordingHudWindow : Window {
/// <summary>
/// _text resolves a text key plus format arguments into display text; every label in the window
/// goes through Text.
/// </summary>
private readonly Func<string, object[], string> _text; private readonly nint _windowHandle; private readonly string _warning; private readonly DispatcherQueueTimer _keyHintTimer;
private readonly bool _showsKeyHints; private readonly bool _recordsMicrophone; private readonly bool _recordsCamera; private readonly Brush _activeDot; private readonly SolidColorBrush _inactiveDot = new(global::Windows.UI.Color.FromArgb(255,122,122,122)); private readonly double _statusWidth; private readonly SolidColorBrush _planningMuted = new(global::Windows.UI.Color.FromArgb(170,255,255,255)); private readonly SolidColorBrush _planningActive = new(global::Windows.UI.Color.FromArgb(255,236,48,19)); private readonly SolidColorBrush _planningCompleted = new(global::Windows.UI.Color.FromArgb(255,52,199,89)); private readonly SolidColorBrush _planningFallback = new(global::Windows.UI.Color.FromArgb(255,255,204,0));
/// <summary>
/// _allowClose is set only by CloseAfterRecording. It lets the Closing handler pass and blocks any
/// new key hints.
/// </summary>
private RecordingKeyHint? _visibleKeyHint; private double _dpiScale; private bool _allowClose,_hasRecordedSteps,_undoBusy;
public event Action? PauseResumeRequested; public event Action? StopRequested; public event Action? UndoRequested; public event Action? LiveDocumentRequested;
public RecordingHudWindow(Func<string,object[],string> text, string warning, RecordingRequest request) { InitializeComponent(); _text=text; _windowHandle=WindowNative.GetWindowHandle(this);
// Key hints are enabled only when the user asked for keystrokes and the window was excluded from
// capture. When exclusion fails, a warning is queued for the state detail.
Title="ValteVik"; bool excludedFromCapture=WindowCaptureProtection.TryExcludeFromCapture(_windowHandle); var options=request.Options; _showsKeyHints=options.ShowsKeystrokes && excludedFromCapture; _recordsMicrophone=options.RecordsMicrophone; _recordsCamera=options.RecordsCamera; CameraIndicator.Visibility=_recordsCamera?Visibility.Visible:Visibility.Collapsed; string camera=Text("CaptureCamera"); ToolTipService.SetToolTip(CameraIndicator,camera); Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(CameraIndicator,camera); MicrophoneIndicator.Visibility=_recordsMicrophone?Visibility.Visible:Visibility.Collapsed; string microphone=Text("CaptureMicrophone"); ToolTipService.SetToolTip(MicrophoneIndicator,microphone); Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(MicrophoneIndicator,microphone); KeyHintSlot.Visibility=_showsKeyHints?Visibility.Visible:Visibility.Collapsed; SetCloudPlanningState(Intelligence.LiveCloudPlanningState.Unavailable); string exclusionWarning=excludedFromCapture?string.Empty:Text("CaptureHudExclusionWarning");
// Empty parts are dropped before joining, so a warning "" and an exclusion text "X" give just "X".
// Any non-empty warning turns the live dot amber instead of its XAML fill. MeasureStatusWidth
// overwrites StateText, which SetPaused resets below.
_warning=string.Join(" ",new[]{warning,exclusionWarning}.Where(value=>value.Length>0)); _activeDot=_warning.Length==0?LiveDot.Fill:new SolidColorBrush(global::Windows.UI.Color.FromArgb(255,255,202,95)); _statusWidth=MeasureStatusWidth(); _keyHintTimer=DispatcherQueue.CreateTimer(); _keyHintTimer.IsRepeating=false; _keyHintTimer.Tick+=(_,_)=>ExpireKeyHint();
if(AppWindow.Presenter is OverlappedPresenter presenter){presenter.IsAlwaysOnTop=true;presenter.IsMaximizable=false;presenter.IsMinimizable=false;presenter.IsResizable=false;}
// _dpiScale is still zero until ResizeForCurrentDpi runs, so it must come before the margin: 20
// logical pixels at scale 1.5 gives 30.
var display=CaptureCountdownWindow.GetDisplayArea(request); var workArea=WindowPlacement.ScreenWorkArea(display); WindowPlacement.MoveToDisplay(AppWindow,display,workArea); ResizeForCurrentDpi(); int margin=(int)Math.Round(20*_dpiScale);
// The window goes to the top-right of the work area, clamped so it never starts left of the work
// area. A close attempt is cancelled and treated as a stop request until CloseAfterRecording
// allows it.
AppWindow.Move(new global::Windows.Graphics.PointInt32(Math.Max(workArea.X,workArea.Right-AppWindow.Size.Width-margin),workArea.Y+margin)); AppWindow.Changed+=OnWindowChanged; AppWindow.Closing+=(_,args)=>{if(_allowClose)return;args.Cancel=true;RequestStop();};
ApplyActionLabel(StopRecordingButton,Text("CaptureFinishAction")); ApplyActionLabel(MoreButton,Text("CaptureMoreActions")); StopRecordingItem.Text=Text("CaptureFinishAction"); OpenLiveDocumentItem.Text=Text("LiveDocumentOpen"); UndoLastStepItem.Text=Text("CaptureUndoAction"); UpdateStepCount(0,false); SetPaused(false);
var mouseActivation=new CaptureWindowMouseActivation(_windowHandle); Closed+=(_,_)=>mouseActivation.Dispose();
}
public double DpiScale=>_dpiScale;
/// <summary>
/// Unavailable and Planning show the intelligence indicator, red while planning and muted
/// otherwise. Other states show the state icon instead: green for Completed, yellow for Fallback,
/// muted for the rest.
/// </summary>
internal void SetCloudPlanningState(Intelligence.LiveCloudPlanningState state){bool visible=state is Intelligence.LiveCloudPlanningState.Unavailable or Intelligence.LiveCloudPlanningState.Planning; IntelligenceIndicator.Visibility=visible?Visibility.Visible:Visibility.Collapsed; CloudPlanningStateIcon.Visibility=visible?Visibility.Collapsed:Visibility.Visible; IntelligenceIndicator.Foreground=state==Intelligence.LiveCloudPlanningState.Planning?_planningActive:_planningMuted; CloudPlanningStateIcon.Glyph=LiveCloudPlanningPresentation.StateGlyph(state); CloudPlanningStateIcon.Foreground=state switch{Intelligence.LiveCloudPlanningState.Completed=>_planningCompleted,Intelligence.LiveCloudPlanningState.Fallback=>_planningFallback,_=>_planningMuted}; string label=Text(LiveCloudPlanningPresentation.TextKey(state)); ToolTipService.SetToolTip(IntelligenceStateHost,label); Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(IntelligenceStateHost,label);}
/// <summary>Updates the recorded-step count and undo availability.</summary>
public void UpdateStepCount(int count,bool canUndo) {StepCountText.Text=$"#{count}"; Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(StepCountText,Text("CaptureStepCount",count)); _hasRecordedSteps=canUndo; UpdateUndoAvailability();}
public void SetUndoBusy(bool busy){_undoBusy=busy; UpdateUndoAvailability();}
/// <summary>
/// Undo needs recorded steps, no undo already running, and a recording that is not stopping.
/// </summary>
private void UpdateUndoAvailability()=>UndoLastStepItem.IsEnabled=_hasRecordedSteps&&!_undoBusy&&StopRecordingButton.IsEnabled;
/// <summary>
/// The hint is dropped if hints are off, the window is closing, or no time remains. Otherwise the
/// running timer is stopped, and ExpireKeyHint arms it for the new hint.
/// </summary>
internal void ShowKeyHint(RecordingKeyHint hint) {if(!_showsKeyHints||_allowClose||hint.Remaining<=TimeSpan.Zero)return;_keyHintTimer.Stop();_visibleKeyHint=hint;KeyHintText.Text=hint.Label;KeyHintBadge.Visibility=Visibility.Visible;ExpireKeyHint();}
/// <summary>
/// Every tick rereads Remaining: while it is still positive, the one-shot timer is re-armed for
/// that span; otherwise the badge is cleared.
/// </summary>
private void ExpireKeyHint() {if(_visibleKeyHint is RecordingKeyHint hint&&hint.Remaining.Ticks>0){_keyHintTimer.Interval=hint.Remaining;_keyHintTimer.Start();return;}ClearKeyHint();}
private void ClearKeyHint() {_keyHintTimer.Stop();_visibleKeyHint=null;KeyHintText.Text=string.Empty;KeyHintBadge.Visibility=Visibility.Collapsed;}
/// <summary>
/// An interrupted camera appends its notice to the warning, with Trim removing the leading space
/// when there is no warning, and hides the camera indicator. Indicators dim while paused, and the
/// pause button's glyph and label switch to the opposite action.
/// </summary>
public void SetPaused(bool paused, bool cameraInterrupted=false) {ClearKeyHint();StateText.Text=Text(paused?"CapturePausedState":"CaptureActiveState");string detail=cameraInterrupted?(_warning+" "+Text("CaptureCameraInterrupted")).Trim():_warning;SetStateDetail(detail);CameraIndicator.Visibility=_recordsCamera&&!cameraInterrupted?Visibility.Visible:Visibility.Collapsed;UpdateMediaIndicators(!paused);PauseResumeIcon.Glyph=paused?"\uE768":"\uE769";string pauseLabel=Text(paused?"CaptureResumeAction":"CapturePauseAction");ApplyActionLabel(PauseResumeButton,pauseLabel);PauseResumeItem.Text=pauseLabel;}
/// <summary>
/// Once the stop button is disabled, the pause controls stay disabled whatever pending is.
/// </summary>
public void SetPauseTransition(bool pending){var enabled=!pending&&StopRecordingButton.IsEnabled;PauseResumeButton.IsEnabled=enabled;PauseResumeItem.IsEnabled=enabled;}
/// <summary>Replaces recording status with the finalisation state.</summary>
public void SetStopping(bool interrupted) {ClearKeyHint();StateText.Text=Text(interrupted?"CaptureInterruptedHud":"CaptureFinishingState");SetStateDetail(interrupted?Text("CaptureInterruptedFinishing"):string.Empty);UpdateMediaIndicators(false);StopRecordingButton.IsEnabled=false;SetPauseTransition(false);MoreButton.IsEnabled=false;OpenLiveDocumentItem.IsEnabled=false;StopRecordingItem.IsEnabled=false;UpdateUndoAvailability();}
/// <summary>Shows the failure state with the given message as its detail.</summary>
public void SetStateFailure(string message) {ClearKeyHint();StateText.Text=Text("CaptureStateFailureLabel");SetStateDetail(message);}
/// <summary>
/// A second call does nothing. Unhooking Changed keeps position events from resizing the window
/// while it closes.
/// </summary>
public void CloseAfterRecording() {if(_allowClose)return;_allowClose=true;ClearKeyHint();AppWindow.Changed-=OnWindowChanged;Close();}
/// <summary>
/// Only moves are handled, since a move can bring the window onto a display with another DPI. The
/// resize returns early when the scale is unchanged.
/// </summary>
private void OnWindowChanged(AppWindow sender, AppWindowChangedEventArgs args){if(args.DidPositionChange)ResizeForCurrentDpi();}
private void UpdateMediaIndicators(bool active){LiveDot.Fill=active?_activeDot:_inactiveDot;CameraIndicator.Opacity=MicrophoneIndicator.Opacity=active?1:0.45;}
/// <summary>
/// Every state label is measured at unbounded width and height 40, so switching states never needs
/// a resize. For example, a widest label of 71.3 becomes 72 + 12 = 84, with a floor of 62.
/// </summary>
private double MeasureStatusWidth() {double maximumWidth=0;foreach(string textKey in new[]{"CaptureActiveState","CapturePausedState","CaptureFinishingState","CaptureInterruptedHud","CaptureStateFailureLabel"}){StateText.Text=Text(textKey);StateText.Measure(new global::Windows.Foundation.Size(double.PositiveInfinity,40));maximumWidth=Math.Max(maximumWidth,StateText.DesiredSize.Width);}return Math.Max(62,Math.Ceiling(maximumWidth)+12);}
private void ResizeForCurrentDpi() {
// The logical width is 168 plus the status width, plus 70 for key hints and 20 each for microphone
// and camera. For example, status 84 with the microphone only at scale 1.25 gives 272 logical, or
// 340 by 50 physical pixels.
var dpiScale=ValteVik.Windows.Services.WindowCaptureProtection.GetWindowDpiScale(_windowHandle); if(dpiScale==_dpiScale)return; _dpiScale=dpiScale; double logicalWidth=168+_statusWidth+(_showsKeyHints?70:0)+(_recordsMicrophone?20:0)+(_recordsCamera?20:0); AppWindow.ResizeClient(new global::Windows.Graphics.SizeInt32((int)Math.Ceiling(logicalWidth*dpiScale),(int)Math.Ceiling(40*dpiScale)));}
private string Text(string key,params object[] args)=>_text(key,args);
/// <summary>
/// An empty detail removes the tooltip, while the help text is set to the empty string.
/// </summary>
private void SetStateDetail(string detail){ToolTipService.SetToolTip(StateText,detail.Length==0?null:detail);
    Microsoft.UI.Xaml.Automation.AutomationProperties.SetHelpText(StateText,detail);}
private static void ApplyActionLabel(Button button,string label){Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(button,label);ToolTipService.SetToolTip(button,label);}
/// <summary>
/// Handlers check IsEnabled again, so a click that arrives after a state change raises nothing.
/// </summary>
private void PauseResumeButton_Click(object sender, RoutedEventArgs e){if(PauseResumeButton.IsEnabled)PauseResumeRequested?.Invoke();}
private void OpenLiveDocumentItem_Click(object sender, RoutedEventArgs e){if(OpenLiveDocumentItem.IsEnabled)LiveDocumentRequested?.Invoke();}
private void UndoLastStepItem_Click(object sender, RoutedEventArgs e){if(UndoLastStepItem.IsEnabled)UndoRequested?.Invoke();}
private void StopRecordingButton_Click(object sender, RoutedEventArgs e) => RequestStop();
/// <summary>
/// The stop button and the window's Closing handler both come here, so a close during finalisation
/// raises no second stop.
/// </summary>
private void RequestStop(){if(StopRecordingButton.IsEnabled)StopRequested?.Invoke();}
}}
