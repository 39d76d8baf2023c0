/*
 * Takes screenshots in response to global mouse clicks while recording is on. Start, stop, pause
 * and resume all run under a shared lock through Do. Setup and teardown go through SetupRecording
 * and Cleanup: these subscribe and unsubscribe the MouseHook handlers and, for region capture,
 * show or close a tracking window. A mouse-down that passes the debounce and modifier-key filters
 * goes to InvokeScreenshot, which optionally records the cursor and the element under it, waits
 * any delay and calls TakeScreenshot. TakeScreenshot raises PreCapture, captures through
 * IScreenshotProvider by capture type, raises PostCapture, then raises Captured with the
 * screenshot or null. Two independent pause flags, automatic and manual, must both be clear before
 * hooks are set up again.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using SOLVARIO.Common;
using Se7enRedLines.UI;
using Se7enRedLines.UI.Native;

namespace SOLVARIO.Capturing
{
    public class ScreenshotRecorder : IScreenshotRecorder
    {
        private readonly IScreenshotProvider _screenshotProvider;
        private static volatile Mutex _mutexInstance;
        private CaptureType _captureType;
        private RecordingConfig _config;
        private SurfaceTrackingWindow _recordingWindow;
        /// <summary>
        /// Time of the last mouse-down that led to a capture; stays DateTime.MinValue until the
        /// first one, so the first click is never filtered as a double click.
        /// </summary>
        private DateTime _lastMouseDownCaptured;

        /// <summary>
        /// Set just before each TakeScreenshot call; OnMouseDown ignores clicks closer to it than
        /// _dblScreenshotTime (280 ms).
        /// </summary>
        private DateTime _lastScreenshotTakenAt;
        private SyncSTAInvoke _staInvoke;
        private TimeSpan _dblScreenshotTime = TimeSpan.FromMilliseconds(280);
        /// <summary>
        /// System double-click interval; OnMouseDown ignores a mouse-down that comes within it of
        /// the last captured one, so the second click of a double click does not produce a second
        /// screenshot.
        /// </summary>
        private TimeSpan _dblClickTime;

        public ScreenshotRecorder(IScreenshotProvider screenshotProvider)
        {
            _screenshotProvider = screenshotProvider;
            _staInvoke = new SyncSTAInvoke();
            try
            {
                // If the native call throws, 200 ms is used instead.
                _dblClickTime = NativeMethods.GetDoubleClickTime();
            }
            catch (Exception)
            {
                _dblClickTime = TimeSpan.FromMilliseconds(200);
            }
        }

        #region Events
        public event EventHandler StateChanged;
        public event EventHandler PreCapture;
        public event EventHandler<ScreenshotEventArgs> Captured;
        public event EventHandler PostCapture;
        #endregion

        #region Properties
        public bool Recording { get; protected set; }
        public bool IsPaused { get; protected set; }
        public PDRuntimeContext RecordingRuntime { get; protected set; }
        #endregion

        /// <summary>
        /// Returns false only when Do could not take the shared lock within 2 seconds or the body
        /// threw. Calling it again while already recording in the same runtime context only swaps
        /// type and config; no StateChanged is raised in that case.
        /// </summary>
        public bool StartRecording(CaptureType captureType, RecordingConfig config)
        {
            PDLog.Debug("ScreenshotRecorder::StartRecording");
            return Do(() =>
            {
                // Re-entry path: hooks and any region window are torn down first, then rebuilt
                // with the new settings unless either pause flag holds them off until resume.
                if (Recording && RecordingRuntime == PDRuntimeContext.Current)
                {
                    Cleanup();
                    _captureType = captureType;
                    _config = config;
                    if (!IsPaused && !IsPausedManually)
                        SetupRecording();
                    return;
                }

                _captureType = captureType;
                _config = config;

                SetupRecording();

                // The runtime context is stored so a later StartRecording from a different context
                // takes the full setup path rather than the re-entry path.
                RecordingRuntime = PDRuntimeContext.Current;
                Recording = true;
                RaiseStateChanged(); 
                PDLog.Debug("ScreenshotRecorder::StartRecording done");
            });
        }

        public void StopRecording()
        {
            PDLog.Debug("ScreenshotRecorder::StopRecording");
            Do(() =>
            {
                if (Recording)
                {
                    Cleanup();
                    // Both pause flags are reset so the next StartRecording is not held paused.
                    Recording = IsPaused = IsPausedManually = false;
                    RaiseStateChanged();
                    RecordingRuntime = null;
                    PDLog.Debug("ScreenshotRecorder::StopRecording done");
                }
            });
        }

        public bool IsPausedManually { get; protected set; }

        /// <summary>
        /// Automatic pause: tears down hooks but leaves IsPausedManually alone, so a manual pause
        /// survives a later Resume.
        /// </summary>
        public void Pause()
        {
            if (Recording)
            {
                IsPaused = true;
                InternalPause();
            }
        }

        public void Resume()
        {
            // Resume acts only after a Pause; InternalResume still stays paused if
            // IsPausedManually is set.
            if (Recording && IsPaused)
            {
                IsPaused = false;
                InternalResume();
            }
        }

        private void InternalPause()
        {
            PDLog.Debug("ScreenshotRecorder::Pause");
            Do(() =>
            {
                Cleanup();
                RaiseStateChanged();
                PDLog.Debug("ScreenshotRecorder::Pause done");
            });
        }

        private void InternalResume()
        {
            // StateChanged is raised even when the method returns early because the other pause
            // flag is still set.
            Do(RaiseStateChanged);

            if (IsPaused || IsPausedManually)
                return;

            PDLog.Debug("ScreenshotRecorder::Resume");
            Do(() =>
            {
                SetupRecording();
                RaiseStateChanged();
                PDLog.Debug("ScreenshotRecorder::Resume done");
            });
        }

        /// <summary>
        /// Unlike Resume, this does not check Recording; hooks are set up whenever neither pause
        /// flag remains set.
        /// </summary>
        public void ResumeManually()
        {
            IsPausedManually = false;
            InternalResume();
        }

        public void PauseManually()
        {
            IsPausedManually = true;
            InternalPause();
        }

        /// <summary>
        /// Region capture needs the on-screen tracking window, whose SelectedRegion is later
        /// captured; every other capture type only needs the mouse hooks.
        /// </summary>
        protected void SetupRecording()
        {
            PDLog.Debug("ScreenshotRecorder::SetupRecording: captureType={0}", _captureType);

            if (_captureType == CaptureType.Region)
            {
                var config = new SurfaceConfig
                {
                    BindRegionToWindow = _config.BindRegionToForegroundWindow,
                    IncludeControls = false,
                    PositionType = _config.PositionType,
                    RegionBounds = _config.RegionBounds
                };
                _recordingWindow = new SurfaceTrackingWindow(config);
                _recordingWindow.Show();
            }

            SubscribeToEvents();
        }


        private void SubscribeToEvents()
        {
            try
            {
                MouseHook.MouseDown += OnMouseDown;
                MouseHook.MouseUp += OnMouseUp;
            }
            catch (Exception e)
            {
                PDLog.Error(e);
            }
            PDLog.Debug("ScreenshotRecorder::SubscribeToEvents done.");
        }

        /// <summary>
        /// Safe to call repeatedly: the window is closed only once, because the field is nulled
        /// right away. The close is queued on the window's own dispatcher with the window passed as
        /// an argument, so the lambda does not read the already-nulled field.
        /// </summary>
        protected void Cleanup()
        {
            PDLog.Debug("ScreenshotRecorder::Cleanup");
            if (_recordingWindow != null)
            {
                _recordingWindow.BeginInvoke((Action<SurfaceTrackingWindow>)
                    (w =>
                    {
                        w.Close();
                        if (_config != null && w.Config != null)
                        {
                            // Copying the user's final region and position back into the shared
                            // config lets the next SetupRecording reopen the window where it was
                            // left.
                            _config.RegionBounds = w.Config.RegionBounds;
                            _config.PositionType = w.Config.PositionType;
                        }
                    }), _recordingWindow);
                _recordingWindow = null;
            }
            UnsubscribeFromEvents();
        }

        private void UnsubscribeFromEvents()
        {
            try
            {
                MouseHook.MouseDown -= OnMouseDown;
                MouseHook.MouseUp -= OnMouseUp;
            }
            catch (Exception e)
            {
                PDLog.Error(e);
            }
            PDLog.Debug("ScreenshotRecorder::UnsubscribeFromEvents done.");
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                PDLog.Debug("ScreenshotRecorder::OnMouseDown");

                // Performance
                var dclickTimeSpan = _dblClickTime;
                var dblsTime = _dblScreenshotTime;

                var now = DateTime.Now;
                // Example: with a 500 ms double-click time, a click 300 ms after the last captured
                // mouse-down is dropped, as is any click within 280 ms of the last screenshot,
                // even when the modifier-key rule would allow it.
                if ((now - _lastMouseDownCaptured < dclickTimeSpan) ||
                    (now - _lastScreenshotTakenAt < dblsTime) ||
                    !CheckCanBeCaptured()) return;

                // Buttons other than left and right capture with no delay.
                var captureDelay = TimeSpan.Zero;
                switch (e.ChangedButton)
                {
                    case MouseButton.Left:
                        captureDelay = _config.LeftClickCaptureDelay;
                        break;
                    case MouseButton.Right:
                        captureDelay = _config.RightClickCaptureDelay;
                        break;
                }

                InvokeScreenshot(e, captureDelay, _config.ScreenshotConfig);
                // For a zero delay the capture runs synchronously inside InvokeScreenshot, so this
                // timestamp is taken after the screenshot; for a delayed one it is taken before.
                _lastMouseDownCaptured = DateTime.Now;
            }
            catch (Exception ex)
            {
                PDLog.Error(ex);
            }
        }

        /// <summary>
        /// CaptureMouseWithKey pairs a mode with a key: CaptureWhenKeyPressed needs the key held,
        /// NotCaptureWhenKeyPressed needs it released. A null pair allows every click.
        /// </summary>
        private bool CheckCanBeCaptured()
        {
            if (_config.CaptureMouseWithKey != null)
            {
                if (_config.CaptureMouseWithKey.Item1 == CaptureMouseModifierType.CaptureWhenKeyPressed &&
                    !Keyboard.IsKeyDown(_config.CaptureMouseWithKey.Item2))
                    return false;
                if (_config.CaptureMouseWithKey.Item1 == CaptureMouseModifierType.NotCaptureWhenKeyPressed &&
                    Keyboard.IsKeyDown(_config.CaptureMouseWithKey.Item2))
                    return false;
            }
            return true;
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                PDLog.Debug("ScreenshotRecorder::OnMouseUp");
                if (!CheckCanBeCaptured())
                    return;

                // Mouse-up captures only when the timeout is non-zero and the release comes later
                // than that after the last captured mouse-down. Example: timeout 1 s, press
                // captured at t=0, release at t=1.5 s gives a second screenshot with no delay. The
                // 280 ms screenshot gap is not checked here.
                if (_config.CaptureOnMouseUpAfterTimeout != TimeSpan.Zero &&
                    DateTime.Now - _lastMouseDownCaptured > _config.CaptureOnMouseUpAfterTimeout)
                {
                    InvokeScreenshot(e, TimeSpan.Zero, _config.ScreenshotConfig);
                }
            }
            catch (Exception ex)
            {
                PDLog.Error(ex);
            }
        }

        private void InvokeScreenshot(MouseButtonEventArgs e, TimeSpan timeout, ScreenshotConfig config)
        {
            PDLog.Debug("ScreenshotRecorder::InvokeScreenshot");

            //временное решение для исключения скриншотов за пределами захватываемой области
            if (_recordingWindow != null)
            {
                // Clicks while the window is being resized, outside its selected region or on its
                // resize border are ignored.
                if (_recordingWindow.ResizeMode || !_recordingWindow.SelectedRegion.Contains(System.Windows.Forms.Cursor.Position.ToWpf()) || _recordingWindow.IsInResizeArea(System.Windows.Forms.Cursor.Position.ToWpf()))
                    return;
            }

            ScreenshotAction clickAction = null;
            // Cursor position and the element under it are read now, at click time, not after the
            // delay.
            if (config.CaptureCursor)
            {
                var cursorInfo = CursorInfo.GetCursorInfo(Rect.Empty);
                clickAction = new ScreenshotAction(cursorInfo, GetElementUnderPoint(cursorInfo.Position));
            }

            // With no configured delay, a click on a checkbox element is still captured 250 ms
            // later.
            if (timeout == TimeSpan.Zero && clickAction != null && clickAction.Target is Dom.WinDomCheckbox)
                timeout = TimeSpan.FromMilliseconds(250);

            if (timeout != TimeSpan.Zero)
            {
                // The delay is spent sleeping on a background task. The continuation then queues
                // the capture on the dispatcher of whichever thread runs it.
                TaskEx.Run(() =>
                {
                    Thread.Sleep(timeout);
                }, () =>
                {
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                    {
                        _lastScreenshotTakenAt = DateTime.Now;
                        try
                        {
                            TakeScreenshot(e, config, clickAction);
                        }
                        catch (Exception ex)
                        {
                            PDLog.Error(ex);
                        }
                    }));
                }, true);
            }
            else
            {
                // Without a delay the capture runs synchronously through the current thread's
                // dispatcher, so OnMouseDown/OnMouseUp block until it finishes.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke((Action)(() =>
                {
                    _lastScreenshotTakenAt = DateTime.Now;
                    try
                    {
                        TakeScreenshot(e, config, clickAction);
                    }
                    catch (Exception ex)
                    {
                        PDLog.Error(ex);
                    }
                }));
            }
        }

        private void TakeScreenshot(MouseButtonEventArgs e, ScreenshotConfig config, ScreenshotAction clickAction)
        {
            // Read once so PreCapture, the capture and the Captured event all use the same type
            // even if StartRecording changes it meanwhile.
            var localCaptureType = _captureType;

            PDLog.Debug("ScreenshotRecorder::TakeScreenshot captureType={0}", localCaptureType);

            RaisePreCapture();

            var captureCursor = config.CaptureCursor;
            // The provider is called with cursor capture off while the cursor data travels
            // separately in clickAction. The flag is restored afterwards because the same
            // ScreenshotConfig object is reused for later clicks.
            config.CaptureCursor = false;
            Screenshot screenshot = null;
            try
            {
                screenshot = CaptureScreen(config, localCaptureType, clickAction);
            }
            catch (Exception ex)
            {
                PDLog.Error(ex);
            }

            config.CaptureCursor = captureCursor;

            // PostCapture is raised whether or not the capture succeeded, so handlers of
            // PreCapture can always undo their changes.
            RaisePostCapture();

            if (screenshot == null)
            {
                PDLog.Debug("ScreenshotRecorder:: Capture Failed");
                // Subscribers get Captured with a null screenshot on failure, not no event at all.
                RaiseCaptured(localCaptureType, null);
            }
            else
            {
                PDLog.Debug("ScreenshotRecorder:: Capture task Succeeded");

                try
                {
                    // Добавить этот скриншот в список совершённых действий пользователя
                    if (clickAction != null)
                    {
                        if (clickAction.CursorInfo != null)
                        {
                            // The cursor position becomes relative to the captured rectangle, so
                            // it can be placed on the image.
                            clickAction.CursorInfo.SetPositionRelativeTo(screenshot.Rect);
                            clickAction.CursorInfo.ChangedButton = e.ChangedButton;
                        }

                        var scAction = new ScreenshotAction(clickAction.CursorInfo, clickAction.Target);

                        // A new Screenshot is built because the action list is passed only through
                        // the constructor; rect, image and format are carried over.
                        screenshot = new Screenshot(screenshot.Rect, screenshot.ImageSource, screenshot.ImageFormat,
                                                new[] { scAction });
                    }
                    screenshot.PartOfSmartCapturing = CoreGlobal.AppData.Options.Capturing.SmartCapturing;
                }
                catch (Exception ex)
                {
                    PDLog.Error(ex);
                }

                // Captured is raised even if attaching the action or the smart-capturing flag
                // threw; the screenshot is then sent as it stood.
                RaiseCaptured(localCaptureType, screenshot);
                PDLog.Debug("ScreenshotRecorder:: Capture finish");
            }
        }

        /// <summary>
        /// Returns null for any capture type not handled below, when there is no region window, or
        /// when active-window capture throws.
        /// </summary>
        private Screenshot CaptureScreen(ScreenshotConfig config, CaptureType captureType, ScreenshotAction clickAction)
        {
            Screenshot capturedShot = null;
            switch (captureType)
            {
                case CaptureType.Fullscreen:
                    capturedShot = _screenshotProvider.CaptureFullscreen(config);
                    break;
                case CaptureType.ActiveMonitor:
                    capturedShot = _screenshotProvider.CaptureActiveMonitor(config);
                    break;
                case CaptureType.ActiveWindow:
                    try
                    {
                        // When the clicked element has a root, that root's bounding rectangle is
                        // captured as a region; if it is empty or no element is known, the
                        // provider's active-window capture is used.
                        if (clickAction != null 
                            && clickAction.Target != null
                            && clickAction.Target.Root != null)
                        {
                            Rect rootElementBounds = clickAction.Target.GetRootBoundingRect();
                            if (!rootElementBounds.IsEmpty)
                            {
                                capturedShot = _screenshotProvider.CaptureRegion(rootElementBounds, config);
                            }
                            else
                            {
                                capturedShot = _screenshotProvider.CaptureActiveWindow(config);
                            }
                        }
                        else
                        {
                            capturedShot = _screenshotProvider.CaptureActiveWindow(config);
                        }
                    }
                    catch (Exception ex)
                    {
                        PDLog.Error(ex);
                    }
                    break;
                case CaptureType.Region:
                    if (_recordingWindow != null)
                    {
                        // The tracking window is hidden and pending Windows messages are processed
                        // before capturing, so its frame is gone from the screen; it is shown
                        // again afterwards.
                        _recordingWindow.Hide();
                        System.Windows.Forms.Application.DoEvents();
                        capturedShot = _screenshotProvider.CaptureRegion(_recordingWindow.SelectedRegion, config);
                        _recordingWindow.Show();
                    }
                    break;
            }

            return capturedShot;
        }

        /// <summary>
        /// FromPoint runs synchronously on the STA helper thread. Any error inside it is swallowed
        /// and yields null, as does an error from the helper, which is logged.
        /// </summary>
        protected Dom.WinDomElement GetElementUnderPoint(Point point)
        {
            Dom.WinDomElement result = null;
            try
            {
                _staInvoke.RunSync(() =>
                {
                    try
                    {
                        result = Dom.WinDomHelper.FromPoint(point);
                    }
                    catch (Exception)
                    {
                    }
                });
            }
            catch (Exception ex)
            {
                PDLog.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// Every state change runs under PdRecordingConstants.SyncObj with a 2-second wait. Returns
        /// false if the lock was not obtained or the action threw; the exception is logged, not
        /// rethrown.
        /// </summary>
        protected bool Do(Action action)
        {
            if (System.Threading.Monitor.TryEnter(PdRecordingConstants.SyncObj, new TimeSpan(0, 0, 2)))
            {
                try
                {
                    action();
                    return true;
                }
                catch (Exception e)
                {
                    PDLog.Error(e);
                }
                finally
                {
                    System.Threading.Monitor.Exit(PdRecordingConstants.SyncObj);
                }
            }
            return false;
        }

        protected void RaisePreCapture()
        {
            if (PreCapture != null)
                PreCapture(this, EventArgs.Empty);
        }

        protected void RaiseCaptured(CaptureType captureType, Screenshot screenshot)
        {
            if (Captured != null)
                Captured(this, new ScreenshotEventArgs(captureType, screenshot));
        }

        protected void RaisePostCapture()
        {
            if (PostCapture != null)
                PostCapture(this, EventArgs.Empty);
        }

        protected void RaiseStateChanged()
        {
            if (StateChanged != null)
                StateChanged(this, EventArgs.Empty);
        }
    }
}
