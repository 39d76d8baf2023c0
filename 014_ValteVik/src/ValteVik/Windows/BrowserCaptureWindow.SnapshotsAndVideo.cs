/*
 * Manages two jobs for the browser capture window: page snapshots tied to recorded steps, and an
 * optional video recording of the right pane. For snapshots, CaptureStepSnapshot either attaches
 * the cached snapshot to a step or schedules a new one. RefreshPageSnapshot then numbers the
 * request, cancels the previous capture and starts CapturePageSnapshotAsync. For video,
 * BeginBrowserVideoAsync locks window resizing, reads the pane's crop geometry and starts the
 * recorder, pointer monitor and steps. A geometry change, a failed pause or the recorder ending on
 * its own leads to FinishInterruptedBrowserVideoAsync. _browserBusy keeps a start and a finish
 * from overlapping, and ReleaseBrowserVideo resets every piece of video state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Windowing;
using Microsoft.Web.WebView2.Core;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using ValteVik.Windows.Services;
using WinRT.Interop;
using Windows.Foundation;
using Windows.Graphics.Capture;
using Windows.Storage;
using Windows.Storage.Pickers;
using Drawing = System.Drawing;

namespace ValteVik.Windows;

public sealed partial class BrowserCaptureWindow
{
    void CancelPageSnapshot()
    {
        // Clears the field before cancelling, so the field never holds a source that has already
        // been cancelled and a second call cancels nothing.
        var previous = _snapshotCancellation;
        _snapshotCancellation = null;
        previous?.Cancel();
    }

    void CaptureStepSnapshot(BrowserTab tab, BrowserPageAction action, CaptureStep step, BrowserViewport viewport)
    {
        // A cached snapshot is reused only for clicks, and only if it came from the same tab
        // object, viewport, rasterization scale and snapshot key. AttachScreenshot is the last
        // operand, so it runs only after every match succeeds, and if it returns false the
        // snapshot counts as not attached.
        var attached = action.Kind == BrowserPageActionKind.Click
            && _pageSnapshot is { } existing
            && ReferenceEquals(existing.Tab, tab)
            && existing.Viewport == viewport
            && existing.RasterizationScale == BrowserRasterizationScale
            && existing.Key == action.SnapshotKey
            && _draft.AttachScreenshot(step.Id, viewport, existing.Png, existing.ToolbarPixels);
        // Clicks that could not reuse the cache, and all commits, bind the next snapshot to this
        // step. Other action kinds schedule a snapshot with no step.
        var requiresFresh = !attached && action.Kind is BrowserPageActionKind.Click or BrowserPageActionKind.Commit;
        SchedulePageSnapshot(tab, requiresFresh ? step : null, action.DocumentId);
    }

    void SchedulePageSnapshot(BrowserTab tab, CaptureStep? step = null, string? documentId = null)
    {
        // With no recording revision the target is cleared, and RefreshPageSnapshot then returns
        // early at its own revision check.
        _snapshotTarget = _draft.RecordingRevision is { } revision
            ? new(tab, revision, tab.Navigation, step, documentId) : null;
        RefreshPageSnapshot(tab);
    }

    void RefreshPageSnapshot(BrowserTab tab)
    {
        // Every call takes a new version and drops the current snapshot before any early return.
        // Even a refused refresh therefore leaves nothing stale for CaptureStepSnapshot to reuse.
        var version = ++_snapshotRequest;
        CancelPageSnapshot();
        _pageSnapshot = null;
        // Gives up when the window is closed, nothing is recording, the tab is not active, the
        // page is not ready or still loading, or stored screenshots have reached 96,000,000 bytes.
        if (_closed || _draft.RecordingRevision is not { } revision || !ReferenceEquals(ActiveTab, tab)
            || !tab.PageDocumentReady || tab.Loading || _draft.ScreenshotBytes >= 96_000_000) return;
        // A stored target is kept only for the same tab, revision and navigation. Otherwise a
        // step-less target replaces it; for example, a step target from before a navigation is
        // dropped.
        var target = _snapshotTarget is { } existing && ReferenceEquals(existing.Tab, tab)
            && existing.Revision == revision && existing.Navigation == tab.Navigation
            ? existing : _snapshotTarget = new(tab, revision, tab.Navigation, null, null);
        var stateToken = tab.PageToken;
        if (stateToken is null || tab.PageContext is not { } context
            || CurrentLayout()?.CssSize is not { } viewport || tab.View.CoreWebView2 is not { } core) return;
        // The source is stored so that the next CancelPageSnapshot can stop this capture.
        var cancellation = new CancellationTokenSource();
        _snapshotCancellation = cancellation;
        // The previous work task is handed to the new capture, and the field then holds the new
        // task.
        _snapshotWork = CapturePageSnapshotAsync(
            _snapshotWork, target, core, viewport, BrowserRasterizationScale, context,
            stateToken, version, cancellation);
    }

    BrowserScreenshotChrome CaptureScreenshotChrome(BrowserTab active, CoreWebView2 core)
    {
        // The items are copied into an array so that Array.IndexOf below gives the active tab's
        // position in header order, or -1 if the tab is not among them.
        TabViewItem[] items = [.. BrowserTabs.TabItems.OfType<TabViewItem>()];
        var tabs = items
            .Select(item =>
            {
                // A header that is not a string falls back to the localized new-tab label. The
                // screenshot origin replaces the header text wherever one can be derived.
                var header = item.Header as string ?? Text("BrowserNewTab");
                return BrowserCaptureDraft.NormalizeLabel(BrowserAddress.ScreenshotOrigin(header) ?? header);
            })
            .ToArray();
        var origin = BrowserAddress.ScreenshotOrigin(core.Source);
        // Demo tabs show a fixed demo address. Other tabs show the origin of the current source,
        // or a generic label when there is none.
        var address = active.IsDemo
            ? Text("BrowserDemoAddress")
            : origin ?? Text("BrowserAddress");
        return new(
            tabs, Array.IndexOf(items, active.Item), address,
            origin?.StartsWith("https://", StringComparison.Ordinal) ?? false, core.CanGoBack, core.CanGoForward,
            _language);
    }

    static async Task<BrowserPageSnapshotStamp?> ReadPageSnapshotStateAsync(
        CoreWebView2 core, int context, string token, CancellationToken cancellation)
    {
        // Serializing the token as JSON turns it into a quoted, escaped script string inside the
        // expression.
        var expression = "globalThis.valteVikCaptureSnapshotState("
            + JsonSerializer.Serialize(token) + ")";
        // Runs the expression in the given execution context through the DevTools Runtime.evaluate
        // method. returnByValue makes the result come back as JSON instead of a remote object
        // reference.
        return BrowserPageSnapshotStamp.ReadEvaluation(await CallPageProtocolAsync(
            core, "Runtime.evaluate",
            new { expression, contextId = context, returnByValue = true }, cancellation));
    }
    bool HasBrowserVideo => _browserRecorder is not null;
    bool HasBrowserContent => _draft.Count > 0 || HasBrowserVideo;
    /// <summary>
    /// The viewport stays locked while a start or finish is in progress and for as long as a
    /// recorder exists.
    /// </summary>
    bool BrowserViewportLocked => _browserBusy || HasBrowserVideo;

    void InitializeBrowserVideoControls()
    {
        BrowserKeepVideoToggle.Content = new TextBlock
        {
            Text = Text("BrowserKeepVideo"),
            TextWrapping = TextWrapping.Wrap,
        };
        ToolTipService.SetToolTip(BrowserKeepVideoToggle, Text("BrowserKeepVideoHelp"));
        BrowserSaveOriginalItem.Text = Text("BrowserSaveOriginal");
        // Resizing the pane, or moving, resizing, re-presenting or hiding the window, runs the
        // bounds check, which can end the recording.
        BrowserRightPane.SizeChanged += (_, _) => CheckBrowserVideoBounds();
        AppWindow.Changed += (_, args) =>
        {
            if (args.DidPositionChange || args.DidSizeChange || args.DidPresenterChange || args.DidVisibilityChange)
                CheckBrowserVideoBounds();
        };
    }

    BrowserRecordingGeometry? ReadBrowserVideoGeometry()
    {
        // Returns null when the window is closed, the pane is not hosted and visible, the pane has
        // zero width or height, or there is no layout.
        if (_closed || BrowserRightPane.XamlRoot is not { } root || !root.IsHostVisible
            || BrowserRightPane.ActualWidth <= 0 || BrowserRightPane.ActualHeight <= 0
            || CurrentLayout() is not { } layout) return null;
        // Gets the pane's bounds in BrowserRoot coordinates, in logical units.
        var rect = BrowserRightPane.TransformToVisual(BrowserRoot).TransformBounds(new Rect(
            0, 0, BrowserRightPane.ActualWidth, BrowserRightPane.ActualHeight));
        // The crop is resolved against the window handle at the root's scale. The geometry bundles
        // crop, layout and scale, so an equality test catches a change in any of them.
        return BrowserWindowRecorder.ReadCrop(
            WindowNative.GetWindowHandle(this),
            new LogicalRect(rect.X, rect.Y, rect.Width, rect.Height), root.RasterizationScale)
            is { } crop ? new(crop, layout, root.RasterizationScale) : null;
    }

    void LockBrowserVideoBounds()
    {
        if (AppWindow.Presenter is OverlappedPresenter presenter)
        {
            // Saves the presenter with its previous flags so that unlocking restores exactly those
            // values.
            _previousVideoPresenter = (presenter, presenter.IsResizable, presenter.IsMaximizable);
            presenter.IsResizable = false;
            presenter.IsMaximizable = false;
        }
        _browserVideoRoot = BrowserRoot.XamlRoot;
        // Changes to the root, such as a new rasterization scale, also run the bounds check.
        if (_browserVideoRoot is not null) _browserVideoRoot.Changed += BrowserVideoRoot_Changed;
    }

    void UnlockBrowserVideoBounds()
    {
        // Unsubscribes from the same root that was stored at lock time, and clearing it makes a
        // repeated unlock do nothing.
        if (_browserVideoRoot is not null) _browserVideoRoot.Changed -= BrowserVideoRoot_Changed;
        _browserVideoRoot = null;
        if (_previousVideoPresenter is { } previous)
        {
            _previousVideoPresenter = null;
            // The presenter flags are restored only while the window is still open.
            if (!_closed)
            {
                previous.Item1.IsResizable = previous.Item2;
                previous.Item1.IsMaximizable = previous.Item3;
            }
        }
    }

    void BrowserVideoRoot_Changed(XamlRoot sender, XamlRootChangedEventArgs args) => CheckBrowserVideoBounds();

    void CheckBrowserVideoBounds()
    {
        // Skipped while a start or finish is running, when there is no recorder, when finishing
        // was requested, or after the video was finalized.
        if (_closed || _browserBusy || _browserRecorder is null || _browserRecorder.FinishRequested
            || _finalBrowserVideo is not null) return;
        // Any difference from the geometry captured at start ends the recording; the finish is
        // started without waiting for it.
        if (!HasCurrentBrowserVideoGeometry()) FinishInterruptedBrowserVideoAsync("BrowserVideoGeometryChanged");
    }

    bool HasCurrentBrowserVideoGeometry()
    {
        try
        {
            // Returns false when there is no expected geometry, the current one cannot be read, or
            // the two differ.
            return _browserVideoGeometry is { } expected && ReadBrowserVideoGeometry() is { } current
                && current == expected;
        }
        catch (Exception error) when (IsBrowserVideoError(error))
        {
            // A failure to read the bounds counts as changed geometry.
            Trace.TraceWarning("Browser capture bounds became unavailable: {0}", error.Message);
            return false;
        }
    }

    /// <summary>
    /// The result says whether the action may be recorded, and time holds a video time only when it
    /// applies. With no recorder the result is true and time is null. The result is false while
    /// busy or without a sampled time. A geometry change stops the video and refuses the action.
    /// Time is set only when the viewport matches the recorded page.
    /// </summary>
    bool TryReadBrowserVideoTime(BrowserViewport viewport, out double? time)
    {
        time = null;
        if (_browserRecorder is not { } recorder) return true;
        if (recorder.CurrentActionTime is not { } sampled || _browserBusy) return false;
        if (!HasCurrentBrowserVideoGeometry())
        {
            FinishInterruptedBrowserVideoAsync("BrowserVideoGeometryChanged");
            return false;
        }
        if (_browserVideoGeometry is { } geometry && geometry.MatchesPage(viewport)) time = sampled;
        return true;
    }

    async Task BeginBrowserVideoAsync(BrowserTab initialTab)
    {
        // The busy flag blocks bounds checks and interrupted finishing while the start is in
        // progress.
        _browserBusy = true;
        RefreshBrowserRecordingControls();
        RecordingStatus("BrowserVideoStarting");
        // Keeps the navigation so that a page change during the awaits can be detected.
        var navigation = initialTab.Navigation;
        var token = _browserLifetime.Token;
        BrowserWindowRecorder? startedRecorder = null;
        var started = false;
        try
        {
            if (!GraphicsCaptureSession.IsSupported())
            {
                RecordingStatus("BrowserVideoUnavailable");
                return;
            }
            LockBrowserVideoBounds();
            // Waits 170 ms after locking before reading the geometry. Cancelling the browser
            // lifetime aborts the start, and the error filter turns that into a start-failed
            // status.
            await Task.Delay(170, token);
            if (_closed) return;
            if (!BrowserVideoPageStillCurrent(initialTab, navigation)
                || ReadBrowserVideoGeometry() is not { } geometry)
            {
                RecordingStatus("BrowserVideoPaneUnavailable");
                return;
            }
            startedRecorder = await BrowserWindowRecorder.StartAsync(WindowNative.GetWindowHandle(this),
                geometry.Crop, token);
            // Checks again after the asynchronous start. A closed window, a changed page or a
            // different geometry makes it return, and the finally block discards the recorder.
            if (_closed || !BrowserVideoPageStillCurrent(initialTab, navigation)
                || ReadBrowserVideoGeometry() != geometry)
            {
                if (!_closed) RecordingStatus("BrowserVideoPaneUnavailable");
                return;
            }
            // Only at this point does the recorder become current, so the observers and callbacks
            // start to see it.
            _browserRecorder = startedRecorder;
            _browserVideoGeometry = geometry;
            StartBrowserPointerMonitor(startedRecorder);
            StartBrowserSteps(initialTab);
            if (startedRecorder.ReducedSize is { } reduced)
                RecordingStatus("CaptureReducedVideoSize", reduced.Width, reduced.Height);
            started = true;
        }
        catch (UnauthorizedAccessException)
        {
            if (!_closed) RecordingStatus("BrowserVideoPermission");
        }
        catch (Exception error) when (IsBrowserVideoError(error))
        {
            if (!_closed) RecordingStatus("BrowserVideoStartFailed", error.Message);
        }
        finally
        {
            // If the recorder started but setup did not finish, the finally block pauses the
            // steps, discards the recorder and clears all video state.
            if (!started && startedRecorder is not null)
            {
                if (!_closed) PauseBrowserSteps();
                try { await startedRecorder.DiscardAsync(); }
                catch (Exception cleanup) when (IsBrowserVideoError(cleanup))
                { Trace.TraceWarning("Could not clean up the initial browser capture: {0}", cleanup.Message); }
                StopBrowserPointerMonitor();
                _browserRecorder = null;
                _browserVideoGeometry = null;
            }
            _browserBusy = false;
            // Unlocks the bounds only when no recorder became current, including when the start
            // was refused early.
            if (_browserRecorder is null) UnlockBrowserVideoBounds();
            if (!_closed) RefreshBrowserRecordingControls();
        }

        // Observation starts after the finally block and is not awaited.
        if (_browserRecorder is not null) ObserveBrowserVideoAsync(_browserRecorder);
    }

    /// <summary>
    /// The tab must still be active, open, loaded, ready and on the same navigation as when the
    /// start began.
    /// </summary>
    bool BrowserVideoPageStillCurrent(BrowserTab tab, ulong? navigation) =>
        ReferenceEquals(ActiveTab, tab) && tab is not null && !tab.Closed && !tab.Loading
        && tab.PageDocumentReady && tab.Navigation == navigation;

    async Task ObserveBrowserVideoAsync(BrowserWindowRecorder recorder)
    {
        // Waits for the recorder to end. Cancelling the lifetime exits quietly, while other
        // capture errors are logged and treated as a stop.
        try { await recorder.Completion.WaitAsync(_browserLifetime.Token); }
        catch (OperationCanceledException) when (_browserLifetime.IsCancellationRequested) { return; }
        catch (Exception error) when (IsBrowserVideoError(error)) { Debug.WriteLine(error); }
        // Only an unexpected end of the current recorder leads to finalizing: not busy, no finish
        // requested, not finalized yet, and the same recorder instance.
        if (!_closed && !_browserBusy && !recorder.FinishRequested && _finalBrowserVideo is null
            && ReferenceEquals(recorder, _browserRecorder))
            await FinishInterruptedBrowserVideoAsync("BrowserVideoStopped");
    }

    void PauseBrowserSteps()
    {
        _browserPointerMonitor?.Pause();
        _draft.Pause();
        SyncPageBridge(ActiveTab);
    }

    bool PauseBrowserRecording()
    {
        PauseBrowserSteps();
        // A Pause result of true, or null when there is no recorder, counts as success. A false
        // result or a caught error finalizes the video and returns false.
        try { if (_browserRecorder?.Pause() is not false) return true; }
        catch (Exception error) when (IsBrowserVideoError(error))
        { Trace.TraceWarning("Browser capture could not pause: {0}", error.Message); }
        FinishInterruptedBrowserVideoAsync("BrowserVideoStopped");
        return false;
    }

    async Task FinishInterruptedBrowserVideoAsync(string status)
    {
        // Ignored while busy, without a recorder, or once finalized, so repeated triggers finalize
        // only once.
        if (_browserBusy || _browserRecorder is null || _finalBrowserVideo is not null) return;
        _browserBusy = true;
        PauseBrowserSteps();
        RefreshBrowserRecordingControls();
        RecordingStatus("BrowserVideoSaving");
        try
        {
            await FinalizeBrowserVideoAsync();
            // Reports recovery when the recorder recovered after a stop error; otherwise it shows
            // the status given by the caller.
            if (!_closed) RecordingStatus(_browserRecorder?.RecoveredAfterStopError == true
                ? "BrowserVideoRecovered" : status);
        }
        catch (Exception error) when (IsBrowserVideoError(error))
        {
            ReportBrowserVideoFinalizeFailure(error);
        }
        finally
        {
            _browserBusy = false;
            if (!_closed) RefreshBrowserRecordingControls();
        }
    }

    void ReportBrowserVideoFinalizeFailure(Exception error)
    {
        // A guide without the recording is allowed only when the workspace was preserved and at
        // least one step exists.
        var workspace = _browserRecorder?.PreserveWorkspace();
        _canSaveGuideWithoutRecording = workspace is not null && _draft.Count > 0;
        if (_closed) return;
        var detail = error is BrowserRecordingSourceChangedException
            ? Text("BrowserVideoSourceChanged") : error.Message;
        if (_canSaveGuideWithoutRecording)
            RecordingStatus("BrowserVideoSaveFailedStepsRetained", detail, Text("BrowserGuideWithoutRecording"));
        else
            RecordingStatus("BrowserVideoSaveFailed", detail);
        // The retry hint, naming the preserved workspace, is appended to whichever failure status
        // was set.
        if (workspace is not null)
            BrowserRecordingStatus.Text += " " + Text("BrowserVideoRetryVerification", workspace);
    }

    async Task FinalizeBrowserVideoAsync()
    {
        StopBrowserPointerMonitor();
        try
        {
            // FinishAsync runs at most once. Its result in _finalBrowserVideo is the marker that
            // the other checks use to tell that the video is finished.
            if (_browserRecorder is { } recorder && _finalBrowserVideo is null)
                _finalBrowserVideo = await recorder.FinishAsync();
        }
        finally { UnlockBrowserVideoBounds(); }
    }

    void ReleaseBrowserVideo()
    {
        ReleasePreparedTutorial();
        StopBrowserPointerMonitor();
        // The recorder is detached before disposal, so pointer callbacks and observers comparing
        // against the field ignore it.
        var browserVideo = _browserRecorder;
        _browserRecorder = null;
        _finalBrowserVideo = null;
        _tutorialHasNoTimedSteps = false;
        _canSaveGuideWithoutRecording = false;
        _browserRecordingNeedsReconfirmation = false;
        _requestedBrowserOutput = null;
        _browserVideoGeometry = null;
        UnlockBrowserVideoBounds();
        // Disposal errors are only logged, so the release still completes.
        try { browserVideo?.Dispose(); }
        catch (Exception error) when (IsBrowserVideoError(error))
        { Trace.TraceWarning("Could not release the browser recorder: {0}", error.Message); }
    }

    void StartBrowserPointerMonitor(BrowserWindowRecorder recorder)
    {
        var monitor = new MouseInteractionMonitor();
        try
        {
            monitor.StartWindowPointer(WindowNative.GetWindowHandle(this), (point, down) =>
            {
                // Pointer events are forwarded only while the draft is recording and this recorder
                // is still current. Mapping errors are logged and the event is dropped.
                if (!_closed && _draft.IsRecording && ReferenceEquals(_browserRecorder, recorder))
                {
                    try { recorder.RecordPointer(point, down); }
                    catch (Exception error) when (IsBrowserVideoError(error))
                    { Trace.TraceWarning("Could not map an optional browser pointer event: {0}", error.Message); }
                }
            });
            _browserPointerMonitor = monitor;
        }
        catch (InvalidOperationException error)
        {
            // If the monitor cannot start, it is disposed and recording continues without pointer
            // data.
            monitor.DisposeAsync();
            Trace.TraceWarning("Could not start optional browser pointer capture: {0}", error.Message);
        }
    }

    void StopBrowserPointerMonitor()
    {
        // Clearing the field first keeps a second call from disposing the same monitor again.
        var monitor = _browserPointerMonitor;
        _browserPointerMonitor = null;
        monitor?.DisposeAsync();
    }

    /// <summary>
    /// Defines which exceptions count as expected capture failures. Every catch filter in this
    /// class uses it, so any other exception type propagates.
    /// </summary>
    static bool IsBrowserVideoError(Exception error) =>
        error is COMException or IOException or InvalidOperationException
            or UnauthorizedAccessException or InvalidDataException or ArgumentException
            or TimeoutException or OperationCanceledException or OverflowException;
}
