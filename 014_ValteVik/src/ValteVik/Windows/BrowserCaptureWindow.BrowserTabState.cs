/*
 * Holds the per-tab browser state and the handler that vets each navigation as it starts. Small
 * private records carry snapshot targets, captured pages, queued navigation captures and the
 * capture step tied to a navigation id. Native_NavigationStarting cancels stale or contentless
 * navigations, decides whether the page loads as demo content, turns a matching queued capture
 * into a recorded step, then resets the tab's page bridge and marks it loading before refreshing
 * the active tab.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using Windows.Data.Json;
using Windows.Foundation;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

public sealed partial class BrowserCaptureWindow : Window
{
    private sealed record PageSnapshotTarget(BrowserTab Tab, int Revision,
        ulong? Navigation, Contracts.CaptureStep? Step, string DocumentId);
    private sealed record PageSnapshot(BrowserTab Tab, BrowserViewport Viewport,
        double RasterizationScale, string Key, ReadOnlyMemory<byte> Png, int ToolbarPixels);
    private sealed record NavigationCapture(string Key, string Label, int? Revision,
        CoreWebView2NavigationKind Kind, string? ExpectedAddress = null);
    private sealed record NavigationImage(ulong NavigationId, Contracts.CaptureStep Step, int? Revision);

    private sealed partial class BrowserTab
    {
        /// <summary>
        /// A new tab has an empty address, suppresses its next selection step, and starts PageWork
        /// as an already completed task so the property is never null.
        /// </summary>
        public BrowserTab(TabViewItem item, WebView2 view)
        {
            Item = item;
            View = view;
            Address = string.Empty;
            SuppressNextSelectionStep = true;
            PageWork = Task.CompletedTask;
        }

        public BrowserLinkTabOpening LinkTabOpening { get; } = new();

        public int PageSequence { get; set; }

        internal TabViewItem Item { get; }
        internal WebView2 View { get; set; }
        internal bool RecreateView { get; set; }
        internal bool ReloadAfterFailure { get; set; }
        internal BrowserTabPage CommittedPage { get; set; }
        internal BrowserTabPage RequestedPage { get; set; }
        internal BrowserTabPage LoadingPage { get; set; }
        internal bool PendingDemoLoad { get; set; }
        internal string Address { get; set; }
        internal string? Status { get; set; }
        internal Task<CoreWebView2>? Initialization { get; set; }
        internal BrowserViewportLayout? AppliedViewport { get; set; }
        internal int Request { get; set; }
        internal ulong? Navigation { get; set; }
        internal NavigationCapture? QueuedNavigation { get; set; }
        internal NavigationImage? NavigationImage { get; set; }
        internal bool EditedAddress { get; set; }
        internal bool Loading { get; set; }
        internal bool Secure { get; set; }
        /// <summary>
        /// Both values read CommittedPage rather than LoadingPage, so while a load runs they still
        /// describe the last committed page.
        /// </summary>
        internal bool HasPage => CommittedPage.HasContent;
        internal bool IsDemo => CommittedPage.IsDemo;
        internal bool HasDemoInHistory { get; set; }
        internal bool Closed { get; set; }
        internal bool SuppressNextSelectionStep { get; set; }
        internal bool PageDocumentReady { get; set; }
        internal bool PageBindingInstalled { get; set; }
        internal int? PageContext { get; set; }
        internal int? PageRecordingRevision { get; set; }
        internal bool PageCaptureReady { get; set; }
        internal string? PageToken { get; set; }
        internal int PageOperation { get; set; }
        internal Task PageWork { get; set; }
        internal CoreWebView2DevToolsProtocolEventReceiver? PageReceiver { get; set; }
    }

    private void Native_NavigationStarting(
        CoreWebView2 sender, CoreWebView2NavigationStartingEventArgs e)
    {
        var tab = TabFor(sender);
        // Cancels navigations for a closed window or tab, a view awaiting recreation, a core that
        // is no longer the tab's current one, or a redirect whose id differs from the tracked
        // navigation.
        if (_closed || tab.Closed || tab.RecreateView || tab.View.CoreWebView2 != sender
            || e.IsRedirected && tab.Navigation != e.NavigationId)
        {
            e.Cancel = true;
            return;
        }

        // Because && binds tighter than ||, this is true for back/forward while a demo page is in
        // history, or for a reload of a demo page.
        var demoReload = e.NavigationKind == CoreWebView2NavigationKind.BackOrForward
                         && tab.HasDemoInHistory
                         || e.NavigationKind == CoreWebView2NavigationKind.Reload
                         && tab.IsDemo;
        // Redirects never load as demo; for example, a non-redirected reload of a demo tab is
        // treated as demo.
        var page = BrowserTabPage.FromSource(
            e.Uri, !e.IsRedirected && (tab.PendingDemoLoad || demoReload));
        if (!page.HasContent)
        {
            e.Cancel = true;
            return;
        }

        tab.PendingDemoLoad = false;
        tab.LoadingPage = page;

        if (!e.IsRedirected)
        {
            // The queued capture and the navigation image are cleared on every fresh navigation,
            // so a capture that does not match is dropped instead of carried to a later one.
            var capture = tab.QueuedNavigation;
            tab.QueuedNavigation = null;
            tab.NavigationImage = null;
            // A step is attached only when the capture matches the navigation kind and address,
            // the tab is active, and RecordNavigation returns a step.
            if (capture is not null
                && MatchesNavigation(capture, e.NavigationKind, e.Uri)
                && ActiveTab == tab
                && RecordNavigation(capture.Key, capture.Label, capture.Revision) is { } step)
            {
                tab.NavigationImage = new NavigationImage(
                    e.NavigationId, step, capture.Revision);
            }
        }
        ResetPageBridgeDocument(tab);
        tab.Loading = true;
        tab.Status = null;
        // Storing this id lets later redirects of the same navigation pass the check above.
        tab.Navigation = e.NavigationId;
        tab.Secure = false;
        RefreshActiveTab();
    }
}
