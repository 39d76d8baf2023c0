/*
 * Drives navigation for the window's browser tabs, each backed by a WebView2 control.
 * NavigateAsync stamps a request number on the tab and resets its transient state. It then awaits
 * the tab's shared initialization task and issues either a demo string load or a URL navigation
 * with a queued capture record; a newer request or a closed tab makes a stale call return without
 * effect. InitializeTabAsync creates the core, injects the origin and bridge scripts, and wires
 * event handlers that keep the tab's address, security, title and loading state in step. Toolbar
 * and keyboard commands go through RunBrowserCommand, and RefreshActiveTab copies the active tab's
 * state onto the toolbar, address box and start page.
 */
using System.Runtime.InteropServices;
using ValteVik.Windows.Project;
using System.Text.Json;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System.Collections.Concurrent;
using Windows.Graphics;
using Windows.System;

namespace ValteVik.Windows;

public sealed partial class BrowserCaptureWindow
{
    /// <summary>
    /// Lazy, so the embedded resource is read once, on first use at tab initialization. A missing
    /// resource throws InvalidOperationException; with Lazy's default thread-safety mode that
    /// exception is cached and rethrown on every later read of Value.
    /// </summary>
    private static readonly Lazy<string> PageBridgeScript = new(() =>
    {
        using var stream = typeof(BrowserCaptureWindow).Assembly.GetManifestResourceStream("ValteVik.WindowsBrowserCaptureBridge.js")
            ?? throw new InvalidOperationException("The browser recording script is unavailable.");
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    });

    private void BrowserRoot_SizeChanged(object sender, SizeChangedEventArgs args)
    {
        // The sidebar column is resized on every size change of the root, with the width computed
        // by BrowserWindowLayout.SidebarWidth from the new total width.
        BrowserRoot.ColumnDefinitions[0].Width = new GridLength(BrowserWindowLayout.SidebarWidth(args.NewSize.Width));
    }

    /// <summary>
    /// A non-null demo string takes priority over target. With both null, the address is cleared
    /// and the tab is still initialized, but nothing is navigated. navigationRevision is only
    /// passed into the queued capture record.
    /// </summary>
    private async Task NavigateAsync(BrowserTab tab, Uri? target, string? demo = null, int? navigationRevision = null)
    {
        // The request number is taken before any await so a later call supersedes this one. For
        // example, two quick calls hold 1 and 2; when the first resumes after initialization,
        // tab.Request is 2 and it returns without navigating.
        var request = ++tab.Request;
        tab.QueuedNavigation = null;
        tab.NavigationImage = null;
        // Loading is raised here only for a tab with no page yet or one recovering from a failure;
        // a tab already showing a page keeps its current Loading value.
        if (!tab.HasPage || tab.ReloadAfterFailure)
        {
            tab.Loading = true;
        }
        tab.Status = null;
        tab.EditedAddress = false;
        tab.Address = target?.AbsoluteUri ?? string.Empty;
        tab.RequestedPage = demo is null
            ? BrowserTabPage.FromSource(target?.AbsoluteUri)
            : BrowserTabPage.Demo;
        tab.PendingDemoLoad = false;
        try
        {
            // An exited view is replaced before the toolbar refresh and before the initialization
            // await below, so both act on the replacement view.
            if (tab.RecreateView)
            {
                ReplaceExitedBrowserView(tab);
            }
            RefreshActiveTab();
            // The ??= shares a single initialization task among all calls for this tab. A faulted
            // task is cleared in the catch below so the next navigation retries initialization.
            var core = await (tab.Initialization ??= InitializeTabAsync(tab));
            if (tab.Closed || _closed || request != tab.Request)
            {
                return;
            }
            if (demo is not null)
            {
                // Set before NavigateToString so the NavigationCompleted handler, which clears it,
                // finds it raised.
                tab.PendingDemoLoad = true;
                core.NavigateToString(demo);
            }
            else if (target is not null)
            {
                // The capture record carries the step key, host, revision and NewDocument kind. It
                // is stored before Navigate so it is in place when this load's navigation events
                // arrive.
                tab.QueuedNavigation = new NavigationCapture(
                    "BrowserStepVisit",
                    target.Host,
                    navigationRevision,
                    Microsoft.Web.WebView2.Core.CoreWebView2NavigationKind.NewDocument,
                    target.AbsoluteUri);
                core.Navigate(target.AbsoluteUri);
            }
            // Focus moves to the page only if the tab is still active and the user has not started
            // typing in the address box during the await.
            if (ActiveTab == tab && !tab.EditedAddress)
            {
                tab.View.Focus(FocusState.Programmatic);
            }
        }
        catch (Exception ex)
             when (ex is COMException or InvalidOperationException or IOException or UnauthorizedAccessException or ArgumentException)
        {
            // A failure from a superseded request or a closed tab is dropped so it cannot
            // overwrite newer state. ObjectDisposedException from InitializeTabAsync derives from
            // InvalidOperationException and lands here too, and a closed tab returns at this
            // check.
            if (tab.Closed || _closed || request != tab.Request)
            {
                return;
            }
            tab.PendingDemoLoad = false;
            tab.QueuedNavigation = null;
            tab.NavigationImage = null;
            // A faulted initialization task means the runtime itself failed rather than the page
            // load, which selects the status text below.
            var runtimeUnavailable = tab.Initialization?.IsFaulted == true;
            if (runtimeUnavailable)
            {
                tab.Initialization = null;
            }
            // A faulted shared environment is cleared as well, so the next initialization builds a
            // new one.
            if (_environment?.IsFaulted == true)
            {
                _environment = null;
            }
            tab.Loading = false;
            tab.Status = runtimeUnavailable ? "BrowserRuntimeUnavailable" : "BrowserLoadFailed";
            RefreshActiveTab();
        }
    }

    /// <summary>
    /// The local function is called once and its task is returned, so callers can store and share
    /// it. The tab.Closed checks after each await stop initialization of a tab closed meanwhile.
    /// </summary>
    private Task<Microsoft.Web.WebView2.Core.CoreWebView2> InitializeTabAsync(BrowserTab tab)
    {
        async Task<Microsoft.Web.WebView2.Core.CoreWebView2> InitializeAsync()
        {
            if (tab.Closed)
            {
                throw new ObjectDisposedException(nameof(BrowserTab));
            }
            var environment = await EnsureEnvironmentAsync();
            if (tab.Closed)
            {
                throw new ObjectDisposedException(nameof(BrowserTab));
            }
            // Whether this tab gets a throwaway profile is decided by BrowserTabIdentityPolicy
            // from the tab's navigation history, its current profile and its opener identity.
            var isolatedIdentity = BrowserTabIdentityPolicy.ShouldUseIsolatedIdentity(
                tab.HasActiveNavigations,
                tab.View.CoreWebView2?.Profile != null,
                tab.View.CoreWebView2?.Profile?.ProfileName,
                DefaultProfileName,
                tab.OpenerIdentity);
            Microsoft.Web.WebView2.Core.CoreWebView2ControllerOptions? options = null;
            if (isolatedIdentity)
            {
                try
                {
                    // Each isolated profile is named by a fresh GUID in hyphenated "D" format, so
                    // no two tabs share one.
                    options = CreateIsolatedControllerOptions(environment, Guid.NewGuid().ToString("D"));
                }
                catch (Exception ex) when (ex is COMException or ArgumentException or InvalidOperationException)
                {
                    // Without disposable strictly-in-private browsing support,
                    // creating a profile here would leak a durable browsing
                    // identity which cannot be cleaned up.
                    // WebView2 first performs any requested in-place rebind and
                    // completes navigation on this tab. A pass as the new document
                    // commits is exact; one already racing teardown is intentionally
                    // conservative until a durable cleanup identity can be proven.
                    tab.CleanupAfterCurrentProfilePass =
                        ex.HResult == unchecked((int)0x80004004);
                    // After recording the fallback with the HRESULT as eight hex digits, options
                    // stays null and the view is created with default options below.
                    ValteVikTelemetry.RecordCompatibilityFallback(
                        "browser-tab-profile",
                        ex,
                        ("host.hresult", $"0x{Marshal.GetHRForException(ex):X8}"));
                }
            }
            // A core is only created when the view has none; an existing core is reused, and any
            // options built above are then not applied.
            if (tab.View.CoreWebView2 == null)
            {
                if (options == null)
                {
                    await tab.View.EnsureCoreWebView2Async(environment);
                }
                else
                {
                    await tab.View.EnsureCoreWebView2Async(environment, options);
                }
            }
            if (tab.Closed)
            {
                throw new ObjectDisposedException(nameof(BrowserTab));
            }
            // RecreateView is cleared only once the core exists and the tab is still open, so
            // RefreshActiveTab and UpdateTabTitle start using this core.
            tab.RecreateView = false;
            var core = tab.View.CoreWebView2;
            // The opener origin is read once here; the NavigationCompleted handler uses whether it
            // is non-null to decide if a demo source may commit.
            var origin = tab.OpenerOrigin;
            // WebView2's host-object boundary is origin-scoped.  Bind it before
            // the controller can report completion so every generated page,
            // including nested inspection targets, exports through the same
            // admitted policy.
            var exportOrigins = tab.SourceUri?.Scheme == Uri.UriSchemeHttp ||
                    tab.SourceUri?.Scheme == Uri.UriSchemeHttps ||
                    tab.IsDemo
                ? BrowserCaptureOriginWildcardPolicy.NarrowedExportOrigins(
                    origin,
                    recursive: true)
                : BrowserCaptureOriginWildcardPolicy.NarrowedExportOrigins(
                    null,
                    recursive: false);
            // The WinRT projection has no host objects; the admitted origins are handed to the page instead.
            await core.AddScriptToExecuteOnDocumentCreatedAsync(
                "window.valteVikBrowserCaptureExportOrigins = " + JsonSerializer.Serialize(exportOrigins) + ";");
            if (tab.Closed)
            {
                throw new ObjectDisposedException(nameof(BrowserTab));
            }
            // The user agent is replaced only when it is empty or still contains the engine's own
            // version string. A user agent that is already customized and lacks that version
            // string is left unchanged.
            if (string.IsNullOrWhiteSpace(core.Settings.UserAgent) ||
                core.Settings.UserAgent.Contains(
                    core.Environment.BrowserVersionString,
                    StringComparison.OrdinalIgnoreCase))
            {
                core.Settings.UserAgent = BrowserProductIdentity.VisibleUserAgent(
                    core.Settings.UserAgent);
            }
            // Turns off WebView2's built-in browser shortcuts, zoom control and status bar for
            // this tab.
            core.Settings.AreBrowserAcceleratorKeysEnabled = false;
            core.Settings.IsZoomControlEnabled = false;
            core.Settings.IsStatusBarEnabled = false;
            UpdateTabTitle(tab);
            // These two registrations are not awaited, unlike the origin scripts below; only
            // fetching the tutorial script is awaited.
            _ = core.AddScriptToExecuteOnDocumentCreatedAsync(await VideoTutorialRenderer.PageScriptAsync());
            _ = core.AddScriptToExecuteOnDocumentCreatedAsync(PageBridgeScript.Value);
            // The native context menu is suppressed. Any current load is stopped and the viewer
            // opens instead.
            core.ContextMenuRequested += (sender, menu) =>
            {
                menu.Handled = true;
                core.Stop();
                _ = OpenViewerAsync();
            };
            core.DocumentTitleChanged += (_, _) =>
            {
                // A DOM-ready callback can run after a browser-wide cancellation
                // has already removed this completed CoreWebView2. Teardown owns
                // terminal Failed/stopped UI once that cancellation has won; an
                // old callback must not then recreate Ready and Loading.
                if (_closed)
                {
                    return;
                }
                UpdateTabTitle(tab);
                RefreshActiveTab();
                if (ActiveTab == tab)
                {
                    RefreshActivePage();
                }
            };
            core.NavigationStarting += (sender, args) =>
            {
                // The handler checks the navigation, records a queued capture and tracks its id.
                Native_NavigationStarting(sender, args);
                // An accepted absolute URI also updates the security state and, unless the user is
                // editing, the address.
                if (args.Cancel || !Uri.TryCreate(args.Uri, UriKind.Absolute, out var address))
                {
                    return;
                }
                // HasActiveNavigations is an input to the isolated-identity decision in a later
                // initialization of this tab.
                tab.HasActiveNavigations = true;
                tab.Secure = address.Scheme == Uri.UriSchemeHttps;
                if (!tab.EditedAddress)
                {
                    tab.Address = address.AbsoluteUri;
                }
                RefreshActiveTab();
            };
            core.NavigationCompleted += (_, args) =>
            {
                // A navigation counts as successful only if CommitSource accepts the new source
                // and WebView2 reports success. The UI work is then posted to the dispatcher.
                var committed = CommitSource(tab, core.Source, origin != null);
                UpdateTabTitle(tab);
                var success = committed && args.IsSuccess;
                DispatcherQueue.TryEnqueue(async () =>
                {
                    // The captured core is compared so a late completion from a replaced core
                    // cannot change the new view's state.
                    if (_closed || tab.Closed || tab.View.CoreWebView2 != core)
                    {
                        return;
                    }
                    tab.Loading = false;
                    tab.PendingDemoLoad = false;
                    if (!success)
                    {
                        // WebView2 reports committed HTTP errors as a failed
                        // navigation too.  A browser page that cannot become a
                        // document is the same recovery case, and must not also
                        // strand its tab in an uncommitted Loading composition.
                        tab.Secure = false;
                        tab.Status = "BrowserLoadFailed";
                        // Retransmitting the previous POST body could repeat a
                        // submitted payment or comment.
                        var repost = core.Source == "about:blank" &&
                                     args.WebErrorStatus ==
                                         Microsoft.Web.WebView2.Core.CoreWebView2WebErrorStatus.ConnectionAborted;
                        if (repost)
                        {
                            // ReloadAfterFailure disables back and forward in TravelHistory and
                            // RefreshActiveTab, and routes the next reload to
                            // ReloadInterruptedBrowserTabAsync.
                            tab.ReloadAfterFailure = true;
                        }
                        else if (!tab.ReloadAfterFailure && tab.View.CanGoBack)
                        {
                            // A failed browser-driven reload must not restore the
                            // page it intended to replace. Direct navigations keep
                            // Chrome's recoverable error document in the tab.
                            tab.View.GoBack();
                        }
                        else
                        {
                            // A failed manual reload remains replay-safe. Its
                            // retained address restarts browser-laid-out loading
                            // rather than POST-retransmitting or keeping stale
                            // viewport dimensions for the original address.
                            core.NavigateToString("about:blank");
                        }
                    }
                    // Back and forward state is refreshed after any GoBack or blank load above,
                    // then the toolbar is redrawn.
                    await UpdateNavigationControlsAsync(tab);
                    RefreshActiveTab();
                });
            };
            core.HistoryChanged += (_, _) =>
            {
                if (_closed)
                {
                    return;
                }
                RefreshActiveTab();
                // A history move onto the demo page is recognized by its document title, and only
                // if a demo was ever committed in this tab. When the page type no longer matches
                // the tab's demo flag, the tab is recreated with the matching flag.
                var restoredDemo = tab.HasDemoInHistory &&
                                   tab.View.CoreWebView2.DocumentTitle.Contains(
                                       "ValteVik demo tutorial app",
                                       StringComparison.OrdinalIgnoreCase);
                if (tab.HasPage && tab.IsDemo != restoredDemo)
                {
                    RecreateBrowserTab(tab, openerIdentity: null, restoredDemo);
                }
            };
            // These registrations are awaited. On failure the tab is recreated and the exception
            // rethrown, faulting the initialization task, so NavigateAsync shows
            // BrowserRuntimeUnavailable and clears that task.
            try
            {
                await core.AddScriptToExecuteOnDocumentCreatedAsync(BrowserIntegrationScripts.OpaqueOriginScript);
                await core.AddScriptToExecuteOnDocumentCreatedAsync(
                    "window.valteVikBrowserCaptureOrigin = " + JsonSerializer.Serialize(origin) + ";");
            }
            catch (Exception ex) when (ex is COMException or InvalidOperationException)
            {
                // A browser surface that cannot establish its recording boundary has no verified
                // page state to attribute; do not retain it as a reusable tab.
                ValteVikTelemetry.RecordRecovered("browser-recording-boundary", ex);
                RecreateBrowserTab(tab);
                throw;
            }
            return core;
        }
        return InitializeAsync();
    }

    private void Back_Click(object sender, RoutedEventArgs args) => TravelHistory(back: true);
    private void Forward_Click(object sender, RoutedEventArgs args) => TravelHistory(back: false);
    private void Reload_Click(object sender, RoutedEventArgs args) => ReloadOrStop();
    /// <summary>
    /// Does nothing when there is no active tab, after a failure or before a core exists. Each
    /// direction also checks that the core can move that way, so an unavailable direction is a
    /// no-op.
    /// </summary>
    private void TravelHistory(bool back)
    {
        var tab = ActiveTab;
        if (tab is null || tab.ReloadAfterFailure || tab.View.CoreWebView2 is not { } core)
        {
            return;
        }
        if (back && core.CanGoBack)
        {
            tab.EditedAddress = false;
            RunBrowserCommand(tab, core.GoBack, "BrowserStepBack",
                Microsoft.Web.WebView2.Core.CoreWebView2NavigationKind.BackOrForward);
        }
        else if (!back && core.CanGoForward)
        {
            tab.EditedAddress = false;
            RunBrowserCommand(tab, core.GoForward, "BrowserStepForward",
                Microsoft.Web.WebView2.Core.CoreWebView2NavigationKind.BackOrForward);
        }
    }

    /// <summary>
    /// The kinds must match first. A null expected address then matches any source; otherwise the
    /// source is normalized by BrowserAddress.HttpUri, and a source it rejects yields null, which
    /// never equals a non-null expected address.
    /// </summary>
    private static bool MatchesNavigation(
        NavigationCapture pending,
        Microsoft.Web.WebView2.Core.CoreWebView2NavigationKind kind,
        string source)
    {
        if (pending.Kind != kind)
        {
            return false;
        }
        return pending.ExpectedAddress is null ||
               BrowserAddress.HttpUri(source)?.AbsoluteUri == pending.ExpectedAddress;
    }

    /// <summary>
    /// Without a step key, as for Stop, the queued capture is cleared so the resulting navigation
    /// records no step. With a key, the revision comes from the draft at the moment the command
    /// runs.
    /// </summary>
    private void RunBrowserCommand(
        BrowserTab tab,
        Action action,
        string? stepKey = null,
        Microsoft.Web.WebView2.Core.CoreWebView2NavigationKind kind =
            Microsoft.Web.WebView2.Core.CoreWebView2NavigationKind.Reload)
    {
        tab.QueuedNavigation = stepKey == null ? null : new NavigationCapture(
            stepKey,
            null,
            _draft.RecordingRevision,
            kind,
            null);
        tab.NavigationImage = null;
        try
        {
            action();
        }
        catch (Exception ex) when (ex is COMException or InvalidOperationException)
        {
            // If the WebView action throws, the queued capture is discarded and the load-failure
            // status is shown.
            tab.QueuedNavigation = null;
            tab.Status = "BrowserLoadFailed";
            RefreshActiveTab();
        }
    }

    private void ReloadOrStop()
    {
        var tab = ActiveTab;
        if (tab is null)
        {
            return;
        }
        if (tab.Loading)
        {
            // Bumping the request number makes any in-flight NavigateAsync for this tab return
            // after its await instead of navigating.
            ++tab.Request;
            tab.PendingDemoLoad = false;
            tab.Loading = false;
            if (tab.View.CoreWebView2 is { } loading)
            {
                RunBrowserCommand(tab, loading.Stop);
            }
            RefreshActiveTab();
        }
        else if (tab.ReloadAfterFailure)
        {
            tab.EditedAddress = false;
            // Recovery after a failure bypasses the core's Reload; the returned task is not
            // awaited.
            _ = ReloadInterruptedBrowserTabAsync(tab);
        }
        else if (tab.HasPage && tab.View.CoreWebView2 is { } core)
        {
            tab.EditedAddress = false;
            RunBrowserCommand(tab, core.Reload, "BrowserStepReload");
        }
    }

    private void RefreshActiveTab()
    {
        if (_closed || ActiveTab is not {} tab)
        {
            return;
        }
        // The core is treated as absent while the view awaits recreation or after a failure, which
        // keeps back and forward disabled in those states.
        var core = tab.RecreateView || tab.ReloadAfterFailure
            ? null
            : tab.View.CoreWebView2;
        BrowserBack.IsEnabled = core?.CanGoBack == true;
        BrowserForward.IsEnabled = core?.CanGoForward == true;
        // Reload stays enabled while loading because the same button then stops the load, as the
        // label switch below shows.
        BrowserReload.IsEnabled = tab.HasPage || tab.Loading || tab.ReloadAfterFailure;
        ReloadIcon.Glyph = tab.Loading ? "\uE711" : "\uE72C";
        Label(BrowserReload, Text(tab.Loading ? "BrowserStopLoading" : "BrowserReload"));
        BrowserSecurityIcon.Glyph = tab.Secure ? "\uE72E" : "\uE774";
        // A view awaiting recreation always shows the start page, even if the tab has a page or is
        // loading.
        var showingPage = !tab.RecreateView && (tab.HasPage || tab.Loading);
        BrowserStartPage.Visibility = showingPage ? Visibility.Collapsed : Visibility.Visible;
        tab.View.Visibility = showingPage ? Visibility.Visible : Visibility.Collapsed;
        ApplyViewportLayout(tab);
        BrowserStatus.Text = tab.Status is null ? "" : Text(tab.Status);
        BrowserStatus.Visibility = tab.Status is null ? Visibility.Collapsed : Visibility.Visible;
        RefreshBrowserRecordingControls();
        if (BrowserAddressBox.Text != tab.Address)
        {
            // The flag is raised only around this assignment, so code reading it can tell this
            // programmatic update from user typing. The text is assigned only when it differs.
            _updatingAddress = true;
            BrowserAddressBox.Text = tab.Address;
            _updatingAddress = false;
        }
    }

    /// <summary>
    /// Returns false and leaves the tab untouched when the source has no content. Otherwise it
    /// records the page, keeps HasDemoInHistory set once any demo commits, and derives Secure from
    /// an https scheme. The address is updated unless the user is editing it.
    /// </summary>
    private static bool CommitSource(BrowserTab tab, string current, bool allowsDemo)
    {
        var committed = BrowserTabPage.FromSource(current, allowsDemo);
        if (!committed.HasContent)
        {
            return false;
        }
        tab.CommittedPage = committed;
        tab.HasDemoInHistory |= committed.IsDemo;
        tab.Secure = committed.Address?.Scheme == Uri.UriSchemeHttps;
        if (!tab.EditedAddress)
        {
            tab.Address = committed.Address?.AbsoluteUri ?? string.Empty;
        }
        return true;
    }

    /// <summary>
    /// The name falls back in order: a fixed name for demo tabs, then the trimmed document title,
    /// then the host of a source BrowserAddress.HttpUri accepts, then the localized new-tab text.
    /// </summary>
    private void UpdateTabTitle(BrowserTab tab)
    {
        if (tab.Closed)
        {
            return;
        }
        var core = tab.RecreateView ? null : tab.View.CoreWebView2;
        var title = core?.DocumentTitle?.Trim();
        var name = tab.IsDemo
            ? "Harbor Desk"
            : string.IsNullOrEmpty(title)
                ? core?.Source is string committedSource &&
                    BrowserAddress.HttpUri(committedSource) is { } committed
                    ? committed.Host
                    : Text("BrowserNewTab")
                : title;
        // The same name is used for the header, the automation name and the tooltip, so screen
        // readers and hover text match the visible title.
        tab.Item.Header = name;
        AutomationProperties.SetName(tab.Item, name);
        ToolTipService.SetToolTip(tab.Item, name);
    }

    private static void Label(Button button, string label)
    {
        AutomationProperties.SetName(button, label);
        ToolTipService.SetToolTip(button, label);
    }

    /// <summary>
    /// Modifiers default to Control. The accelerator is attached to BrowserRoot and marks the key
    /// as handled after running the action.
    /// </summary>
    private void Keyboard(VirtualKey key, Action action, VirtualKeyModifiers modifiers = VirtualKeyModifiers.Control)
    {
        var accelerator = new KeyboardAccelerator { Key = key, Modifiers = modifiers };
        accelerator.Invoked += (_, args) => { action(); args.Handled = true; };
        BrowserRoot.KeyboardAccelerators.Add(accelerator);
    }

    private sealed record SavedBrowserCapture(
        SavedCaptureProject Project,
        BrowserCaptureOutput Output,
        int StepCount,
        string RecoveryFolder);
}
