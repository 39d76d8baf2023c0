/*
 * Sets up and tears down a per-tab bridge between the capture window and a script running in an
 * isolated world of the page, using WebView2's DevTools protocol, and offers a dialog for entering
 * a custom viewport size. Each bridge sync first waits for the tab's previous sync, then installs
 * a runtime binding once, creates the isolated world and injects the script, and enables the
 * script with a fresh token. After each await it stops if IsCurrentPageBridge says the operation
 * is no longer current. A failed enable clears the tab's context and token, then on the UI thread
 * either marks capture unavailable or reloads the page.
 */
using System.Runtime.InteropServices;
using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

public sealed partial class BrowserCaptureWindow
{
    /// <summary>
    /// A null revision disables the bridge, and any other value enables it. The tab's
    /// PageBindingInstalled, PageReceiver, PageContext and PageToken persist between calls, so
    /// later enables skip the setup that already succeeded.
    /// </summary>
    async Task SyncPageBridgeCoreAsync(BrowserTab tab, int operation, int? revision, Task previous)
    {
        // Awaiting the previous task runs syncs for a tab one after another, so their protocol
        // calls never interleave.
        await previous;
        if (!IsCurrentPageBridge(tab, operation))
            return;
        CoreWebView2? core = tab.View.CoreWebView2;
        if (core is null) return;
        try
        {
            // Disabling only calls enable(null) in the existing world and keeps the context, so a
            // later enable reuses it.
            if (revision is null && tab.PageContext is int old)
                await EvaluatePageBridgeAsync(core, old, "globalThis.valteVikCaptureEnable(null)");
            if (revision is not null)
            {
                if (!tab.PageBindingInstalled)
                {
                    if (tab.PageReceiver is null)
                    {
                        // The receiver is created and subscribed only while PageReceiver is null,
                        // so the handler is not attached twice.
                        CoreWebView2DevToolsProtocolEventReceiver receiver = core.GetDevToolsProtocolEventReceiver("Runtime.bindingCalled");
                        receiver.DevToolsProtocolEventReceived += PageBridgeMessage;
                        tab.PageReceiver = receiver;
                    }
                    await core.CallDevToolsProtocolMethodAsync("Runtime.enable", "{}");
                    if (!IsCurrentPageBridge(tab, operation)) return;
                    // The binding is exposed only to execution contexts named PageBridgeWorld,
                    // which is the world created below.
                    await CallPageProtocolAsync(core, "Runtime.addBinding", new
                    {
                        name = "valteVikCaptureEvent",
                        executionContextName = PageBridgeWorld
                    });
                    tab.PageBindingInstalled = true;
                }
                if (!IsCurrentPageBridge(tab, operation)) return;
                if (tab.PageContext is null)
                {
                    // Only the root frame of the frame tree gets the isolated world; child frames
                    // are not bridged.
                    string frameTree = await core.CallDevToolsProtocolMethodAsync("Page.getFrameTree", "{}");
                    using JsonDocument tree = JsonDocument.Parse(frameTree);
                    string frame = tree.RootElement.GetProperty("frameTree").GetProperty("frame").GetProperty("id").GetString()!;
                    if (!IsCurrentPageBridge(tab, operation)) return;
                    string isolated = await CallPageProtocolAsync(core, "Page.createIsolatedWorld", new
                    {
                        frameId = frame,
                        worldName = PageBridgeWorld
                    });
                    using JsonDocument json = JsonDocument.Parse(isolated);
                    int context = json.RootElement.GetProperty("executionContextId").GetInt32();
                    if (!IsCurrentPageBridge(tab, operation)) return;
                    // PageContext is stored only after the script has been evaluated, so a failure
                    // or a superseded operation leaves it null and the next enable builds the
                    // world again.
                    await EvaluatePageBridgeAsync(core, context, PageBridgeScript.Value);
                    if (!IsCurrentPageBridge(tab, operation)) return;
                    tab.PageContext = context;
                }
                // Each enable gets a new token, 32 hex digits in the "N" format.
                // MatchesPageMessage is checked against the current token and context, so messages
                // tied to an earlier enable are ignored.
                var token = Guid.NewGuid().ToString("N");
                tab.PageToken = token;
                await EvaluatePageBridgeAsync(core, tab.PageContext.Value,
                    $"globalThis.valteVikCaptureEnable({JsonSerializer.Serialize(token)})");
                // Capture is marked ready only if this operation is still current and the tab is
                // still the active one.
                if (IsCurrentPageBridge(tab, operation) && ReferenceEquals(ActiveTab, tab))
                {
                    tab.PageCaptureReady = true;
                    RefreshBrowserRecordingControls();
                    RefreshPageSnapshot(tab);
                }
            }
        }
        catch (Exception exception) when (exception is COMException or InvalidOperationException or
                                         JsonException or KeyNotFoundException or ArgumentException
                                         or FormatException or OperationCanceledException)
        {
            // Only a failed enable on the current active tab is handled; clearing the context and
            // token makes the next sync start from a new world.
            if (revision is not null && IsCurrentPageBridge(tab, operation) && ReferenceEquals(ActiveTab, tab))
            {
                tab.PageContext = null;
                tab.PageToken = null;
                DispatcherQueue.TryEnqueue(() => {
                    // The state is checked again because it may change before the queued work
                    // runs; if capture became ready in the meantime, nothing is done.
                    if (_closed || tab.Closed || !ReferenceEquals(ActiveTab, tab) || tab.PageCaptureReady)
                        return;
                    // If the document had loaded, only capture is reported unavailable; otherwise
                    // the load is treated as failed and the address is navigated again with the
                    // readiness flags reset.
                    if (tab.PageDocumentReady) tab.Status = "BrowserCaptureUnavailable";
                    else
                    {
                        tab.Status = "BrowserLoadFailed";
                        if (tab.Navigation is not null && tab.View?.CoreWebView2 is { } view)
                        {
                            tab.Loading = true;
                            tab.PageReady = false;
                            tab.PageCaptureReady = false;
                            tab.QueuedNavigation = null;
                            view.Navigate(tab.Address);
                        }
                    }
                    UpdateBrowserLoadingUi(tab);
                    RefreshPageSnapshot(tab);
                });
            }
        }
        // The handler runs on the dispatcher. On the first matching message it unsubscribes itself
        // and clears PageReceiver, so the next SyncPageBridge subscribes afresh.
        void PageBridgeMessage(CoreWebView2 _, CoreWebView2DevToolsProtocolEventReceivedEventArgs args) =>
                    DispatcherQueue.TryEnqueue(() =>
                    {
                        if (!IsCurrentPageBridge(tab, operation)) return;
                        if (!MatchesPageMessage(args.ParameterObjectAsJson, tab.PageToken, tab.PageContext))
                            return;
                        if (tab.PageReceiver is not null)
                            tab.PageReceiver.DevToolsProtocolEventReceived -= PageBridgeMessage;
                        tab.PageReceiver = null;
                        SyncPageBridge(tab);
                    });
    }

    async Task EditViewport()
    {
        // Returns at once while an edit or repair review is open, when the window is closed, when
        // a capture has been saved or when the viewport is locked.
        if (_editingViewport || _reviewingRepairs || _closed || _savedCapture is not null ||
            BrowserViewportLocked) return;
        _editingViewport = true;
        try
        {
            // The fields start from the current layout's CSS size, then the stored viewport, then
            // the Laptop preset.
            BrowserViewport current = CurrentLayout()?.CssSize ?? _viewport ?? BrowserViewport.Laptop;
            var width = new TextBox { Header = Text("BrowserViewportWidth"), Text = Number(current.Width) };
            var height = new TextBox { Header = Text("BrowserViewportHeight"), Text = Number(current.Height) };
            Grid fields = new() { ColumnSpacing = 12 };
            fields.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            fields.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            fields.Children.Add(width);
            Grid.SetColumn(height, 1);
            fields.Children.Add(height);
            var dialog = new ContentDialog
            {
                XamlRoot = BrowserRoot.XamlRoot,
                Title = Text("BrowserViewportCustom"),
                PrimaryButtonText = Text("BrowserApplyViewport"),
                CloseButtonText = Text("LibraryCancel"),
                DefaultButton = ContentDialogButton.Primary,
                Content = new StackPanel
                {
                    Spacing = 12,
                    Children =
                    {
                        fields,
                        new TextBlock { Text = Text("BrowserViewportRange"), TextWrapping = TextWrapping.Wrap }
                    }
                }
            };
            // Apply stays enabled only while BrowserViewport.Custom accepts both texts.
            void refresh() =>
                dialog.IsPrimaryButtonEnabled = BrowserViewport.Custom(width.Text, height.Text).HasValue;
            width.TextChanged += (_, _) => refresh();
            height.TextChanged += (_, _) => refresh();
            refresh();
            try
            {
                // The values are parsed again after the dialog closes, and the viewport is not
                // applied if the window closed while the dialog was open.
                if (await dialog.ShowAsync() == ContentDialogResult.Primary && !_closed &&
                    BrowserViewport.Custom(width.Text, height.Text) is { } viewport)
                    SetViewport(viewport);
            }
            catch (InvalidOperationException) when (_closed)
            {
            }
        }
        finally
        {
            // The reset sits in finally so a failing dialog never leaves editing blocked.
            _editingViewport = false;
        }
    }
}
