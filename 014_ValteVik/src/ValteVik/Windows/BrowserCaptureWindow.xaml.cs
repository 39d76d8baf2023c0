/*
 * Sizes and places the browser capture window from a saved preference and the owner's display,
 * keeps its minimum size matched to the current display, and remembers its restored geometry so it
 * can be saved on close. It also runs a page bridge for each tab. Only the active tab, once loaded
 * and document-ready, gets the draft's recording revision, and each change bumps an operation
 * counter so stale async setup can be spotted. Page notifications must match the tab's context,
 * token and revision before they become recorded steps. The recording menu labels are localized
 * here.
 */
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.AnimatedVisuals;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Web.WebView2.Core;
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Services;
using System.Drawing;
using System.Text.Json;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics;
using Windows.System;
using Windows.UI;

namespace ValteVik.Windows;

public sealed partial class BrowserCaptureWindow : Window
{
    /// <summary>
    /// Last restored geometry seen by the Changed handler; it stays null until one is remembered,
    /// and SaveBrowserWindow then writes nothing.
    /// </summary>
    private BrowserWindowPreference _lastBrowserWindow;
    private const string PageBridgeWorld = "ValteVikBrowserCapture";
    private readonly Func<BrowserCapturePublication, Task<string>> _saveProject;
    private readonly Func<SavedCaptureProject, BrowserCaptureOutput,
        bool, string, Task<bool>> _openSavedProject;
    private bool _reviewingRepairs;
    private bool _browserBusy;
    private bool _confirmingDiscard;
    private SavedBrowserCapture _savedCapture;
    private BrowserTutorialAssets _preparedTutorial;
    private bool _tutorialHasNoTimedSteps;
    private bool _canSaveGuideWithoutRecording;
    private bool _browserRecordingNeedsReconfirmation;
    private BrowserCaptureOutput? _requestedBrowserOutput;
    private int _snapshotRequest;
    private CancellationTokenSource _snapshotCancellation;
    private PageSnapshot _pageSnapshot;
    private PageSnapshotTarget? _snapshotTarget;
    private BrowserWindowRecorder _browserRecorder;
    private MouseInteractionMonitor _browserPointerMonitor;
    private BrowserRecordingFile _finalBrowserVideo;
    private BrowserRecordingGeometry? _browserVideoGeometry;
    private XamlRoot _browserVideoRoot;
    private (OverlappedPresenter Presenter, bool Resizable,
             bool Maximizable)? _previousVideoPresenter;
    private BrowserViewport? _viewport;
    private bool _editingViewport;
    private XamlRoot _viewportRoot;
    private double _viewportRasterizationScale;
    private readonly Func<string, object[], string> _text;
    private readonly string _language;
    private Task<CoreWebView2Environment> _environment;
    private bool _updatingAddress;
    private BrowserTab _previousActiveTab;
    private int _nextTabId;
    private bool _closed;

    /// <summary>
    /// Order matters here: move to the owner's display first, so the DPI scale and frame size read
    /// by MeasureBrowserWindow belong to that display. Then size the client area, and position the
    /// window only after that, using its resulting outer size.
    /// </summary>
    private void InitializeBrowserWindowLayout(Window owner)
    {
        var area = DisplayArea.GetFromWindowId(owner.AppWindow.Id,
            DisplayAreaFallback.Primary);
        var placement = WindowPlacement.ScreenWorkArea(area);
        WindowPlacement.MoveToDisplay(AppWindow, area, placement);
        var saved = _browserWindowPreferences.Load();
        var initial = MeasureBrowserWindow(placement, saved);
        AppWindow.ResizeClient(new SizeInt32(initial.ClientWidth,
            initial.ClientHeight));
        var size = AppWindow.Size;
        // Saved fractions place the window inside the work area; without a preference both are
        // 0.5, which centres it.
        var position = DesktopWindowLayout.Position(placement,
            new Size(size.Width, size.Height), saved?.HorizontalPosition ?? 0.5,
            saved?.VerticalPosition ?? 0.5);
        AppWindow.Move(new PointInt32(position.X, position.Y));
        ApplyBrowserWindowMinimum(initial);
        AppWindow.Changed += (_, args) =>
        {
            // Skips events after close and events that changed none of position, size or
            // presenter.
            if (_closed || (!args.DidPositionChange && !args.DidSizeChange &&
                !args.DidPresenterChange))
                return;
            var measured = WindowPlacement.ScreenWorkArea(
                DisplayArea.GetFromWindowId(AppWindow.Id,
                DisplayAreaFallback.Primary));
            // The window may now sit on another display, so the minimum is recomputed from that
            // display's work area and scale.
            ApplyBrowserWindowMinimum(MeasureBrowserWindow(measured));
            if (!AppWindow.IsVisible) return;
            // Geometry is remembered only while restored, resizable and not busy, so maximized,
            // minimized or locked states are never stored as the preference.
            if (AppWindow.Presenter is OverlappedPresenter presenter &&
                presenter.State == OverlappedPresenterState.Restored &&
                presenter.IsResizable && !_browserBusy)
                RememberBrowserWindow(measured);
        };
        Closed += (_, _) => SaveBrowserWindow();
        BrowserRoot.SizeChanged += async (_, _) =>
        {
            // Yields so the refit runs after the current SizeChanged callback returns rather than
            // inside it.
            await Task.Yield();
            if (_browserVideoRoot is not null) FitBrowserVideoPanel();
            AdjustViewportPadding(true);
            // Cached video geometry is dropped once the live layout no longer equals the one it
            // was built for.
            if (_browserVideoGeometry is { } geometry &&
                !LayoutEquals(RefreshLayout(), geometry.Layout))
                _browserVideoGeometry = null;
        };
    }

    private double BrowserWindowScale =>
        WindowCaptureProtection.GetWindowDpiScale(
            WinRT.Interop.WindowNative.GetWindowHandle(this));

    /// <summary>
    /// The frame thickness is outer size minus client size, passed in so Fit can work in client
    /// terms. With no preference it asks for a 1280 by 800 client area.
    /// </summary>
    private BrowserWindowLayout MeasureBrowserWindow(Rectangle workArea,
        BrowserWindowPreference saved = null)
    {
        var scale = BrowserWindowScale;
        var outer = AppWindow.Size;
        var client = AppWindow.ClientSize;
        return saved is null
            ? BrowserWindowLayout.Fit(workArea.Width, workArea.Height, scale,
                outer.Width - client.Width, outer.Height - client.Height,
                1280, 800)
            : BrowserWindowLayout.Fit(workArea.Width, workArea.Height, scale,
                outer.Width - client.Width, outer.Height - client.Height,
                saved.Width, saved.Height);
    }

    private void RememberBrowserWindow(Rectangle area)
    {
        // Maps an offset to a 0 to 1 share of the free space; for example offset 200 in 800 spare
        // pixels gives 0.25. If the window fills the area (space 0 or less), it returns 0.5.
        double Fraction(int offset, int space) => space > 0
            ? Math.Clamp(offset / (double)space, 0, 1) : 0.5;
        var scale = BrowserWindowScale;
        var outer = AppWindow.Size;
        var client = AppWindow.ClientSize;
        var position = AppWindow.Position;
        // Width and height are stored divided by the DPI scale; for example a 1920 pixel client at
        // scale 1.5 is stored as 1280.
        _lastBrowserWindow = new BrowserWindowPreference(
            client.Width / scale, client.Height / scale,
            Fraction(position.X - area.X, area.Width - outer.Width),
            Fraction(position.Y - area.Y, area.Height - outer.Height));
    }

    private void SaveBrowserWindow()
    {
        var preference = _lastBrowserWindow;
        if (preference is null) return;
        // Only IO and access errors are swallowed, so a failed save never blocks closing; other
        // exceptions still propagate.
        try { _browserWindowPreferences.Save(preference); }
        catch (Exception exception) when (exception is IOException or
                                          UnauthorizedAccessException) { }
    }

    private void ApplyBrowserWindowMinimum(BrowserWindowLayout layout)
    {
        if (AppWindow.Presenter is not OverlappedPresenter presenter)
            return;
        // Each minimum is written only when it differs from the current value.
        if (presenter.PreferredMinimumWidth != layout.MinimumOuterWidth)
            presenter.PreferredMinimumWidth = layout.MinimumOuterWidth;
        if (presenter.PreferredMinimumHeight != layout.MinimumOuterHeight)
            presenter.PreferredMinimumHeight = layout.MinimumOuterHeight;
    }

    private void SyncPageBridge(BrowserTab tab,
        CaptureStep snapshotStep = null)
    {
        if (tab is null) return;
        // The revision is null, which detaches the bridge, unless this is the active tab with a
        // ready, loaded, open page and the window is still open.
        SetPageBridge(tab,
            ActiveTab != tab || tab is null || !tab.HasPage || tab.Loading ||
                tab.Closed || !tab.PageDocumentReady || _closed
                    ? null : _draft.RecordingRevision,
            snapshotStep);
    }

    private void SetPageBridge(BrowserTab tab, int? revision,
        CaptureStep snapshotStep = null)
    {
        // Same revision means no reconfiguration; a requested snapshot is still scheduled if the
        // bridge is attached.
        if (tab.PageRecordingRevision == revision)
        {
            if (revision is not null && snapshotStep is not null)
                SchedulePageSnapshot(tab, snapshotStep);
            return;
        }
        if (ActiveTab == tab) ClearPageSnapshots();
        tab.PageRecordingRevision = revision;
        tab.PageCaptureReady = false;
        tab.PageToken = null;
        // Bumping the operation makes any in-flight configuration for the old revision fail
        // IsCurrentPageBridge.
        var operation = ++tab.PageOperation;
        if (revision is not null && ActiveTab == tab)
            SchedulePageSnapshot(tab, snapshotStep);
        // The new configuration is chained after the tab's previous PageWork, so configurations
        // for one tab run in order.
        tab.PageWork = ConfigurePageBridgeAsync(tab, tab.PageWork,
            revision, operation);
    }

    private void ResetPageBridgeDocument(BrowserTab tab)
    {
        // Bumps the document sequence and detaches the bridge before clearing the context, so
        // nothing keeps using the old document's context.
        ++tab.PageSequence;
        if (ActiveTab == tab) ClearPageSnapshots();
        tab.PageDocumentReady = false;
        SetPageBridge(tab, null);
        tab.PageContext = null;
    }

    private bool IsCurrentPageBridge(BrowserTab tab, int operation) =>
        !_closed && !tab.Closed && !tab.RecreateView &&
        operation == tab.PageOperation;

    /// <summary>
    /// The token cancels both the DevTools call and the wait on it.
    /// </summary>
    private static async Task<string> CallPageProtocolAsync(CoreWebView2 core,
        string method, object parameters,
        CancellationToken token = default) =>
        await core.CallDevToolsProtocolMethodAsync(method,
            JsonSerializer.Serialize(parameters)).AsTask(token).WaitAsync(token);

    private static async Task EvaluatePageBridgeAsync(CoreWebView2 core,
        int context, string expression)
    {
        using var response = JsonDocument.Parse(await CallPageProtocolAsync(
            core, "Runtime.evaluate", new
            {
                expression,
                contextId = context,
                awaitPromise = true
            }));
        var root = response.RootElement;
        // Succeeds only when there is no exceptionDetails and result.value is JSON true; any other
        // value throws. A missing result or value property makes GetProperty throw instead.
        if (!root.TryGetProperty("exceptionDetails", out _) &&
            root.GetProperty("result").GetProperty("value").ValueKind ==
                JsonValueKind.True) return;
        throw new InvalidOperationException(
            "The browser recording script could not be configured.");
    }

    private void ReceivePageAction(BrowserTab tab, string notification)
    {
        // A notification is dropped unless the window and tab are live, the tab is active and
        // loaded, it has a context, token and revision equal to the draft's, and the binding
        // parses with a viewport.
        if (_closed || tab is null || tab.Closed || tab.Loading ||
            ActiveTab != tab || tab.PageContext is not { } context ||
            tab.PageToken is not { } token ||
            tab.PageRecordingRevision is not { } revision ||
            revision != _draft.RecordingRevision ||
            BrowserPageAction.ReadBinding(notification, context, token) is not
                { } action || action.Viewport is not { } viewport) return;
        // Topology changes record no step. They only request a new snapshot when the key differs
        // and the current CSS layout size equals the reported viewport.
        if (action.Kind == BrowserPageActionKind.TopologyChanged)
        {
            if (_pageSnapshot?.Key != action.SnapshotKey &&
                CurrentLayout() is { } topologyLayout &&
                topologyLayout.CssSize == viewport)
                SchedulePageSnapshot(tab, null, action.DocumentId);
            return;
        }
        // Actions with no readable video time are ignored, so every step has a recording offset.
        if (!TryReadBrowserVideoTime(viewport, out var recordingSeconds))
            return;
        // Demo tabs use a fixed label; other tabs use the host of an HTTP address, or null, which
        // later falls back to the LibraryBrowser text.
        var url = tab.IsDemo ? "Harbor Desk"
            : BrowserAddress.HttpUri(tab.View.CoreWebView2?.Source)?.Host;
        var label = action.Label;
        var page = Text("CaptureStepClick");
        // For example, a Submit with an empty label uses BrowserStepSubmit with the BrowserForm
        // text. A click labelled "Save" uses CaptureStepLabelled with the page word and "Save".
        var defaultTitle = action.Kind switch
        {
            BrowserPageActionKind.TextEdit => label.Length > 0
                ? Text("CaptureStepTypingLabelled", label)
                : Text("CaptureStepTyping"),
            BrowserPageActionKind.InvalidSubmit =>
                Text("BrowserStepInvalid",
                    label.Length > 0 ? label : Text("BrowserForm")),
            BrowserPageActionKind.Submit =>
                Text("BrowserStepSubmit", label.Length > 0 ?
                    label : Text("BrowserForm")),
            _ => label.Length > 0 ? Text("CaptureStepLabelled", page, label)
                : url is null ? Text("CaptureStepPage", page)
                    : Text("CaptureStepInApp", page, url)
        };
        var defaultCaption = action.Kind switch
        {
            BrowserPageActionKind.TextEdit => label.Length > 0
                ? Text("BrowserCaptionEditLabelled", label)
                : Text("BrowserCaptionEdit"),
            BrowserPageActionKind.InvalidSubmit =>
                Text("BrowserCaptionInvalid"),
            BrowserPageActionKind.Submit => Text("BrowserCaptionSubmit"),
            _ => ""
        };
        // The draft may return null, in which case no snapshot is taken and nothing is appended.
        var step = _draft.RecordWebAction(revision, action, defaultTitle,
            defaultCaption, viewport, url ?? Text("LibraryBrowser"),
            DateTimeOffset.UtcNow, recordingSeconds);
        if (step is not null)
        {
            CaptureStepSnapshot(tab, action, step, viewport);
            AppendBrowserStep(step);
        }
    }

    private BrowserCaptureSaveOptions BrowserSaveOptions =>
        new(HasBrowserVideo, _draft.Count > 0, _tutorialHasNoTimedSteps,
            _canSaveGuideWithoutRecording);

    private void InitializeBrowserRecordingControls()
    {
        BrowserRecordingHeading.Text = Text("BrowserRecordingHeading");
        BrowserStepsHint.Text = Text("BrowserRecordHint");
        BrowserGenerateVideoTutorialItem.Text =
            Text("BrowserTutorialGenerate");
        BrowserGenerateGuideItem.Text = Text("BrowserGenerateGuide");
        BrowserGuideWithoutRecordingItem.Text =
            Text("BrowserGuideWithoutRecording");
        BrowserTutorialMusicToggle.Content = new TextBlock
        {
            Text = Text("BrowserTutorialMusic"), TextWrapping = TextWrapping.Wrap
        };
        BrowserDiscardItem.Text = Text("BrowserDiscardCapture");
        BrowserRepairItem.Text = Text("BrowserRepair");
        BrowserUndoRepairItem.Text = Text("BrowserUndoRepair");
        AutomationProperties.SetName(BrowserGuideMenu, Text("BrowserMoreActions"));
        ToolTipService.SetToolTip(BrowserGuideMenu, Text("BrowserMoreActions"));
        // The labels are set first so that the refresh works on fully localized controls.
        RefreshBrowserRecordingControls();
    }
}
