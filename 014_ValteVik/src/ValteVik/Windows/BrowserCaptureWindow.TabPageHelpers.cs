using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.Web.WebView2.Core;
using ValteVik.Windows.Project;
using Windows.Storage.Streams;

namespace ValteVik.Windows;

public sealed partial class BrowserCaptureWindow
{
    private sealed partial class BrowserTab
    {
        internal bool HasActiveNavigations { get; set; }
        internal string? OpenerIdentity { get; set; }
        internal string? OpenerOrigin { get; set; }
        internal bool PageReady { get; set; }
        internal bool CleanupAfterCurrentProfilePass { get; set; }
        internal CoreWebView2? PageActionCore { get; set; }
        /// <summary>
        /// The committed address takes precedence; the requested one is used while nothing is
        /// committed.
        /// </summary>
        internal Uri? SourceUri => CommittedPage.Address ?? RequestedPage.Address;
    }

    private const string DefaultProfileName = "Default";

    private static CoreWebView2ControllerOptions CreateIsolatedControllerOptions(CoreWebView2Environment environment, string name)
    {
        var options = environment.CreateCoreWebView2ControllerOptions();
        options.ProfileName = name;
        // InPrivate mode keeps browsing data only for the life of the profile, so an isolated tab
        // shares nothing with other tabs.
        options.IsInPrivateModeEnabled = true;
        return options;
    }

    /// <summary>
    /// Falls back to gray when the key is missing or is not a brush.
    /// </summary>
    private static Brush CaptureControlColor(string key) =>
        Application.Current.Resources.TryGetValue(key, out var value) && value is Brush brush
            ? brush : new SolidColorBrush(Microsoft.UI.Colors.Gray);

    /// <summary>
    /// The creation task is cached, so every tab uses one environment and one user data folder.
    /// </summary>
    private Task<CoreWebView2Environment> EnsureEnvironmentAsync() =>
        _environment ??= CoreWebView2Environment.CreateWithOptionsAsync(null,
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ValteVik", "Browser"),
            new CoreWebView2EnvironmentOptions()).AsTask();

    /// <summary>Configures the bridge in order after the tab's earlier work, then routes the page's actions once per core.</summary>
    private async Task ConfigurePageBridgeAsync(BrowserTab tab, Task previous, int? revision, int operation)
    {
        // Sync runs after the tab's previous work, so the checks below see the settled state.
        await SyncPageBridgeCoreAsync(tab, operation, revision, previous);
        // Stops when there is no revision, the operation has been superseded, there is no core, or
        // this core is already routed, so a core never gets a second subscription.
        if (revision is null || !IsCurrentPageBridge(tab, operation) ||
            tab.View.CoreWebView2 is not { } core || ReferenceEquals(tab.PageActionCore, core)) return;
        tab.PageActionCore = core;
        core.GetDevToolsProtocolEventReceiver("Runtime.bindingCalled").DevToolsProtocolEventReceived += (_, args) =>
        {
            var notification = args.ParameterObjectAsJson;
            // The JSON text is captured now and handled later on the window's dispatcher queue.
            DispatcherQueue.TryEnqueue(() => ReceivePageAction(tab, notification));
        };
    }

    /// <summary>A bridge reconnect message for this tab's current context and token.</summary>
    private static bool MatchesPageMessage(string json, string? token, int? context)
    {
        // Without a token or a context, no message can match.
        if (token is null || context is null) return false;
        try
        {
            using var message = JsonDocument.Parse(json);
            var root = message.RootElement;
            if (root.GetProperty("name").GetString() != BrowserPageAction.BindingName ||
                root.GetProperty("executionContextId").GetInt32() != context) return false;
            // The payload is a JSON string nested inside the message; a null payload parses as ""
            // and fails as not a match.
            using var payload = JsonDocument.Parse(root.GetProperty("payload").GetString() ?? "");
            var body = payload.RootElement;
            return body.TryGetProperty("token", out var sent) && sent.GetString() == token &&
                   body.TryGetProperty("kind", out var kind) && kind.GetString() == "reconnect";
        }
        catch (Exception error) when (error is JsonException or KeyNotFoundException or InvalidOperationException or FormatException)
        {
            // A missing property, a wrong value kind or malformed JSON all mean the message does
            // not match.
            return false;
        }
    }

    private async Task CapturePageSnapshotAsync(Task previous, PageSnapshotTarget target, CoreWebView2 core,
        BrowserViewport viewport, double scale, int context, string token, int version, CancellationTokenSource cancellation)
    {
        // A video error from the previous snapshot is ignored so this one still runs; other errors
        // propagate.
        try { await previous; } catch (Exception error) when (IsBrowserVideoError(error)) { }
        try
        {
            var stamp = await ReadPageSnapshotStateAsync(core, context, token, cancellation.Token);
            // Nothing is captured if the page's viewport differs or a newer request has been made.
            if (stamp is not { } state || state.Viewport != viewport || version != _snapshotRequest) return;
            using var stream = new InMemoryRandomAccessStream();
            await core.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, stream).AsTask(cancellation.Token);
            var png = new byte[stream.Size];
            using (var reader = new DataReader(stream.GetInputStreamAt(0)))
            {
                await reader.LoadAsync((uint)stream.Size).AsTask(cancellation.Token);
                reader.ReadBytes(png);
            }
            // A newer request, a closed window or another active tab makes the image stale.
            if (_closed || version != _snapshotRequest || !ReferenceEquals(ActiveTab, target.Tab) ||
                _draft.RecordingRevision != target.Revision) return;
            _pageSnapshot = new PageSnapshot(target.Tab, viewport, scale, state.Key, png, 0);
            // On success the step is cleared from the target, so later captures do not attach to
            // it again.
            if (target.Step is { } step && _draft.AttachScreenshot(step.Id, viewport, png))
                _snapshotTarget = target with { Step = null };
        }
        catch (Exception error) when (IsBrowserVideoError(error) || error is JsonException or KeyNotFoundException)
        {
            System.Diagnostics.Trace.TraceWarning("Browser page snapshot failed: {0}", error.Message);
        }
        finally
        {
            // The field is cleared only if it still holds this source, since a newer request may
            // have replaced it.
            if (ReferenceEquals(_snapshotCancellation, cancellation)) _snapshotCancellation = null;
            cancellation.Dispose();
        }
    }

    /// <summary>Opens the active page in the system browser (the page's own menu stays off while capturing).</summary>
    private async Task OpenViewerAsync()
    {
        // Demo tabs and pages without an http(s) address are not opened.
        if (ActiveTab is { IsDemo: false } tab && BrowserAddress.HttpUri(tab.View.CoreWebView2?.Source) is { } page)
            await global::Windows.System.Launcher.LaunchUriAsync(page);
    }

    /// <summary>Marks the tab's view for replacement; with a page mode, reloads it in that mode.</summary>
    private void RecreateBrowserTab(BrowserTab tab, string? openerIdentity = null, bool? demo = null)
    {
        if (tab.Closed || _closed) return;
        tab.RecreateView = true;
        tab.Initialization = null;
        tab.OpenerIdentity = openerIdentity;
        tab.HasActiveNavigations = false;
        ResetPageBridgeDocument(tab);
        // With no mode, the view is only marked; true reloads the demo and false navigates to the
        // tab's address, after the current handler returns.
        if (demo is not { } reloadDemo) return;
        DispatcherQueue.TryEnqueue(() =>
        {
            if (reloadDemo) _ = OpenBrowserDemoAsync(tab);
            else _ = NavigateAsync(tab, BrowserAddress.HttpUri(tab.Address), null, _draft.RecordingRevision);
        });
    }

    private void RefreshActivePage()
    {
        // Nothing happens while loading or without a page.
        if (ActiveTab is not { } tab || tab.Loading || !tab.HasPage) return;
        MarkPageReady(tab);
    }

    private void MarkPageReady(BrowserTab tab)
    {
        tab.PageReady = true;
        // The bridge is synced only on the first ready transition of a document.
        if (!tab.PageDocumentReady)
        {
            tab.PageDocumentReady = true;
            SyncPageBridge(tab);
        }
        RefreshBrowserRecordingControls();
    }

    private async Task ReloadInterruptedBrowserTabAsync(BrowserTab tab)
    {
        tab.ReloadAfterFailure = false;
        // This reads as IsDemo || (HasDemoInHistory && no address), because && binds tighter than
        // ||.
        if (tab.IsDemo || tab.HasDemoInHistory && string.IsNullOrEmpty(tab.Address)) await OpenBrowserDemoAsync(tab);
        else await NavigateAsync(tab, BrowserAddress.HttpUri(tab.Address), null, _draft.RecordingRevision);
    }

    /// <summary>
    /// Null when no open tab hosts the core.
    /// </summary>
    private BrowserTab? TabFor(CoreWebView2 core) => BrowserTabs.TabItems.OfType<TabViewItem>()
        .Select(item => item.Tag).OfType<BrowserTab>().FirstOrDefault(tab => tab.View.CoreWebView2 == core);

    private void UpdateBrowserLoadingUi(BrowserTab tab)
    {
        if (ActiveTab == tab) RefreshActiveTab();
    }

    private Task UpdateNavigationControlsAsync(BrowserTab tab)
    {
        // A settled page with content is ready for the page bridge.
        if (!tab.Loading && tab.HasPage && tab.Status is null && ActiveTab == tab) MarkPageReady(tab);
        return Task.CompletedTask;
    }

    private async Task<ContentDialogResult> ShowDialogAsync()
    {
        // A WinUI 3 ContentDialog needs a XamlRoot before ShowAsync.
        Dialog.XamlRoot = BrowserRoot.XamlRoot;
        // The content is cleared even when showing throws, so the next use starts empty.
        try { return await Dialog.ShowAsync(); }
        finally { (Dialog.Content as Panel)?.Children.Clear(); }
    }

    private void FitBrowserVideoPanel() => CheckBrowserVideoBounds();

    private void AdjustViewportPadding(bool refresh)
    {
        if (refresh) RefreshViewport();
    }

    private BrowserViewportLayout? RefreshLayout() => CurrentLayout();

    private static bool LayoutEquals(BrowserViewportLayout? current, BrowserViewportLayout? expected) => current == expected;
}
