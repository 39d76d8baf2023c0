/*
 * Builds and runs a WinUI dialog that publishes either a screenshot reply project or a tutorial
 * export to a Notion page, depending on which public constructor is used. The constructor builds
 * the controls, wires the events, reads any stored reply link and the saved connection, and then
 * calls Present. Present recomputes visibility, enabled state and button text from the shared
 * flags whenever state changes. Connecting, searching and opening a page each run through RunAsync
 * with a cancellation token, and Present treats a non-null _operation as busy. Closing while busy
 * cancels that work instead of closing the dialog.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace ValteVik.Windows;

internal sealed partial class NotionPublishDialog
{
    private readonly ContentDialog _dialog;
    private readonly NotionConnectionClient _client;
    /// <summary>
    /// Set only in screenshot mode, from the delivery's project; IsScreenshotReply is derived from
    /// it being non-null.
    /// </summary>
    private readonly OpenedProject? _reply;
    private readonly ScreenshotReplyDelivery? _delivery;
    /// <summary>
    /// Null in tutorial mode, which makes HasAccess always true there.
    /// </summary>
    private readonly Func<ExportEntitlement>? _screenshotEntitlement;
    private readonly ExportProject? _tutorial;
    private readonly Func<string, object[], string> _text;
    private readonly CancellationToken _lifetime;
    private readonly TextBlock _workspace = new() { TextWrapping = TextWrapping.Wrap };
    private readonly StackPanel _connectionPrompt = new() { Spacing = 8 };
    private readonly StackPanel _pagePicker = new() { Spacing = 8 };
    private readonly TextBox _query = new();
    private readonly ComboBox _pages = new() { HorizontalAlignment = HorizontalAlignment.Stretch };
    private readonly Button _connect = new();
    private readonly Button _search = new();
    private readonly Button _more = new();
    private readonly ProgressRing _progress = new() { Width = 20, Height = 20, HorizontalAlignment = HorizontalAlignment.Left };
    private readonly DispatcherTimer _accessTimer = new() { Interval = TimeSpan.FromSeconds(1) };
    private readonly TextBlock _licenseNotice = new() { TextWrapping = TextWrapping.Wrap };
    private readonly TextBlock _notice = new() { TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true };
    /// <summary>
    /// Ids already in the page list, so a later batch of search results never adds the same page
    /// twice.
    /// </summary>
    private readonly HashSet<Guid> _pageIds = [];
    /// <summary>
    /// The query text whose results are currently listed; typing anything else drops those results.
    /// </summary>
    private string _loadedQuery = "";
    private CancellationTokenSource? _operation;
    /// <summary>
    /// Cursor for the next batch of search results; null means there is no further batch, which
    /// hides the More button.
    /// </summary>
    private NotionPageCursor? _next;
    /// <summary>
    /// Stored link between the reply project and a Notion page, read by ReloadLink.
    /// </summary>
    private NotionScreenshotReplyLink? _link;
    private NotionTutorialArtifact? _tutorialArtifact;
    private NotionConnectionClient.TutorialPublishJob? _tutorialJob;
    /// <summary>
    /// _blocked stops publishing and searching for good; _closing makes Present and PresentAccess
    /// do nothing once the dialog is going away.
    /// </summary>
    private bool _connected, _started, _succeeded, _blocked, _closing;

    /// <summary>
    /// Screenshot reply mode: the delivery supplies the project, and the entitlement is checked on
    /// every access refresh.
    /// </summary>
    internal NotionPublishDialog(
        XamlRoot root,
        NotionConnectionClient client,
        ScreenshotReplyDelivery delivery,
        Func<ExportEntitlement> entitlement,
        Func<string, object[], string> text,
        CancellationToken lifetime)
        : this(root, client, delivery, entitlement, null, text, lifetime)
    {
    }

    /// <summary>
    /// Tutorial mode: there is no entitlement check and no stored link.
    /// </summary>
    internal NotionPublishDialog(
        XamlRoot root,
        NotionConnectionClient client,
        ExportProject tutorial,
        Func<string, object[], string> text,
        CancellationToken lifetime)
        : this(root, client, null, null, tutorial, text, lifetime)
    {
    }

    private NotionPublishDialog(
        XamlRoot root,
        NotionConnectionClient client,
        ScreenshotReplyDelivery? delivery,
        Func<ExportEntitlement>? entitlement,
        ExportProject? tutorial,
        Func<string, object[], string> text,
        CancellationToken lifetime)
    {
        _client = client;
        _delivery = delivery;
        _reply = delivery?.Project;
        _screenshotEntitlement = entitlement;
        _tutorial = tutorial;
        _text = text;
        _lifetime = lifetime;
        _dialog = new()
        {
            XamlRoot = root,
            Title = Text(IsScreenshotReply ? "NotionReplyTitle" : "NotionTutorialTitle"),
            DefaultButton = ContentDialogButton.Close
        };
        AutomationProperties.SetAutomationId(_dialog, "NotionPublishDialog");
        var panel = new StackPanel { Spacing = 12, MaxWidth = 540 };
        panel.Children.Add(new TextBlock
        {
            Text = Text(IsScreenshotReply ? "NotionReplyDetail" : "NotionTutorialDetail"),
            TextWrapping = TextWrapping.Wrap
        });
        _workspace.FontWeight = FontWeights.SemiBold;
        panel.Children.Add(_workspace);
        _connectionPrompt.Children.Add(new TextBlock
        {
            Text = Text(IsScreenshotReply ? "NotionReplyConnectHint" : "NotionTutorialConnectHint"),
            TextWrapping = TextWrapping.Wrap
        });
        _connect.Content = Text("NotionConnect");
        _connect.Click += async (_, _) => await ConnectAsync();
        _connectionPrompt.Children.Add(_connect);
        panel.Children.Add(_connectionPrompt);
        Grid query = new() { ColumnSpacing = 8 };
        query.ColumnDefinitions.Add(new());
        query.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        _query.PlaceholderText = Text("NotionPagesSearch");
        AutomationProperties.SetName(_query, _query.PlaceholderText);
        _query.TextChanged += (_, _) =>
        {
            // Clears the old results as soon as the text differs from the query they came from, so
            // no page from an older search stays selectable.
            if (_query.Text != _loadedQuery) ClearDestinations();
            Present();
        };
        _query.KeyDown += async (_, args) =>
        {
            // Enter searches only when the Search button is enabled, which Present allows only
            // while nothing is running.
            if (args.Key != global::Windows.System.VirtualKey.Enter
                || !_search.IsEnabled)
                return;
            args.Handled = true;
            await LoadPagesAsync(false);
        };
        _search.Content = Text("NotionPagesSearch");
        _search.Click += async (_, _) => await LoadPagesAsync(false);
        Grid.SetColumn(_search, 1);
        query.Children.Add(_query);
        query.Children.Add(_search);
        _pagePicker.Children.Add(query);
        _pages.Header = Text("NotionPagesParent");
        _pages.PlaceholderText = Text("NotionPagesChoose");
        _pages.SelectionChanged += (_, _) => Present();
        _pagePicker.Children.Add(_pages);
        _more.Content = Text("NotionPagesMore");
        _more.Click += async (_, _) => await LoadPagesAsync(true);
        _pagePicker.Children.Add(_more);
        _pagePicker.Children.Add(new TextBlock
        {
            Text = Text("NotionPagesHint"),
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12
        });
        panel.Children.Add(_pagePicker);
        panel.Children.Add(_progress);
        _licenseNotice.Text = Text("ExportAfterDowngrade");
        AutomationProperties.SetLiveSetting(_licenseNotice, AutomationLiveSetting.Polite);
        AutomationProperties.SetAutomationId(_licenseNotice, "NotionPublishAccessNotice");
        panel.Children.Add(_licenseNotice);
        AutomationProperties.SetLiveSetting(_notice, AutomationLiveSetting.Polite);
        panel.Children.Add(_notice);
        _dialog.Content = new ScrollViewer
        {
            Content = panel,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            MaxHeight = 480
        };
        _dialog.Opened += async (_, _) =>
        {
            // The timer calls PresentAccess every second, so the entitlement function is re-read
            // while the dialog is open. A change in license then shows up without any other event.
            if (IsScreenshotReply) _accessTimer.Start();
            if (CanSearch) await LoadPagesAsync(false);
        };
        _accessTimer.Tick += (_, _) => PresentAccess();
        _dialog.PrimaryButtonClick += async (_, args) =>
        {
            // Cancelling keeps the dialog open so the result or error of the publish can be shown
            // in it.
            args.Cancel = true;
            await PublishAsync();
        };
        _dialog.SecondaryButtonClick += async (_, args) =>
        {
            args.Cancel = true;
            // With a linked reply page, the URL is resolved through the client. Otherwise the page
            // the tutorial job created is used. With neither, the button does nothing.
            if (_link?.PageId is { } id && _reply is { } reply)
                await RunAsync(async token =>
                {
                    NotionPage page = await _client.ResolvePublishedScreenshotReplyAsync(reply, id, token);
                    token.ThrowIfCancellationRequested();
                    // A false return from the launcher means the URL could not be opened, which is
                    // reported in the notice.
                    if (!await global::Windows.System.Launcher.LaunchUriAsync(page.Url).AsTask(token))
                        _notice.Text = Text("NotionErrorUnavailable");
                });
            else if (_tutorialJob is { CreatedPage: not null } job)
                await RunAsync(async token =>
                {
                    NotionPage page = await job.ResolveCreatedPageAsync(token);
                    token.ThrowIfCancellationRequested();
                    if (!await global::Windows.System.Launcher.LaunchUriAsync(page.Url).AsTask(token))
                        _notice.Text = Text("NotionErrorUnavailable");
                });
        };
        _dialog.Closing += (_, args) =>
        {
            if (_closing) return;
            // While an operation runs, the first close request is turned into a cancel of that
            // operation and the dialog stays open. _closing skips this when the close comes from
            // ShowAsync.
            if (_operation is { } cancellation)
            {
                args.Cancel = true;
                cancellation.Cancel();
            }
        };
        // The link is read before ReloadConnection and Present, because CanSearch and the button
        // texts depend on it.
        if (_reply is not null) ReloadLink(_reply);
        ReloadConnection();
        Present();
    }

    internal async Task ShowAsync()
    {
        // Throws at once if the lifetime is already cancelled. Otherwise a later cancellation is
        // moved onto the dialog's dispatcher queue, where the dialog is hidden and any running
        // operation is cancelled.
        _lifetime.ThrowIfCancellationRequested();
        using CancellationTokenRegistration registration = _lifetime.Register(() =>
            _dialog.DispatcherQueue.TryEnqueue(() =>
            {
                if (_closing) return;
                _closing = true;
                _operation?.Cancel();
                _dialog.Hide();
            }));
        try
        {
            await _dialog.ShowAsync();
        }
        finally
        {
            // From here on Present and PresentAccess do nothing and the Closing handler no longer
            // blocks.
            _closing = true;
            _accessTimer.Stop();
            // The tutorial artifact is disposed here only when no operation is still running.
            if (_operation is { } cancellation) cancellation.Cancel();
            else _tutorialArtifact?.Dispose();
        }
    }

    /// <summary>
    /// The page picker is offered only before a publish has started, when connected and not
    /// blocked, and when the reply has no stored link to reuse.
    /// </summary>
    private bool CanSearch => !_started && !_blocked && _connected && _link is null;
    private bool IsScreenshotReply => _reply is not null;
    private NotionPage? SelectedPage => (_pages.SelectedItem as ComboBoxItem)?.Tag as NotionPage;
    /// <summary>
    /// True when there is no entitlement function, as in tutorial mode.
    /// </summary>
    private bool HasAccess => _screenshotEntitlement is null
                              || ExportEntitlementPolicy.AllowsScreenshotProFeatures(_screenshotEntitlement());
    /// <summary>
    /// The link has a page but no image block, so the earlier publish did not finish. This case may
    /// be retried even without access.
    /// </summary>
    private bool NeedsReceipt => _link is { PageId: not null, ImageBlockId: null };
    /// <summary>
    /// Also needs a target: the linked page, or a page chosen in the list.
    /// </summary>
    private bool CanPublish => !_blocked && !_succeeded && _connected && (HasAccess || NeedsReceipt)
                               && (_link?.PageId is not null || SelectedPage is not null);
    /// <summary>
    /// For a linked reply page, a connection is required to resolve the URL. Otherwise only a page
    /// already created by the tutorial job counts.
    /// </summary>
    private bool CanOpenPage => _link?.PageId is { } ? _connected
                                : _tutorialJob?.CreatedPage is not null;

    private Task ConnectAsync()
    {
        // Without access, connecting does nothing; the Connect button is disabled in that case as
        // well.
        if (!HasAccess) return Task.CompletedTask;
        return RunAsync(async token =>
        {
            // The client receives a callback that opens the sign-in URI in the system browser
            // under the same token.
            await _client.ConnectAsync((uri, cancellation) =>
                global::Windows.System.Launcher.LaunchUriAsync(uri).AsTask(cancellation), token);
            ReloadConnection();
            // After connecting, the connection state is re-read, and the first batch of pages is
            // loaded at once if searching is allowed.
            if (CanSearch) await SearchAsync(false, token);
        });
    }

    private Task LoadPagesAsync(bool more)
    {
        // Returns a completed task when searching is not allowed, so callers can await it either
        // way.
        if (!CanSearch) return Task.CompletedTask;
        return RunAsync(token => SearchAsync(more, token));
    }

    private async Task SearchAsync(bool more, CancellationToken token)
    {
        string query = _query.Text;
        // A new search, or More after the text changed, clears the list and the cursor, so the
        // request starts from the first batch. Only More with an unchanged query continues from
        // _next.
        if (!more || query != _loadedQuery) ClearDestinations();
        NotionPageList result = await _client.SearchPagesAsync(query, _next, token);
        // The results are discarded if the dialog is closing or the user typed something else
        // during the request.
        if (_closing || _query.Text != query) return;
        // Add returns false for an id already listed, which filters duplicates. For example, if
        // the first batch held A and B and the next holds B and C, only C is added.
        foreach (NotionPage page in result.Pages.Where(page => _pageIds.Add(page.Id)))
        {
            string title = string.IsNullOrWhiteSpace(page.Title)
                ? Text("NotionUntitledPage") : page.Title;
            _pages.Items.Add(new ComboBoxItem { Content = title, Tag = page });
        }
        _loadedQuery = query;
        _next = result.Next;
        // The empty notice appears only when the whole list is empty, not when a later batch adds
        // nothing.
        if (_pages.Items.Count == 0) _notice.Text = Text("NotionPagesEmpty");
    }

    private void ReloadLink(OpenedProject reply)
    {
        try
        {
            _link = NotionScreenshotReplyLink.Read(reply);
            // A link without a page id blocks publishing, so the dialog does not create a second
            // page.
            if (_link is { PageId: null })
            {
                _blocked = true;
                _notice.Text = Text("NotionReplyUncertain");
            }
        }
        catch (Exception e) when (e is IOException or InvalidDataException or UnauthorizedAccessException)
        {
            // A link that cannot be read also blocks publishing. If Read returns null, nothing is
            // blocked and the picker stays available.
            _blocked = true;
            _notice.Text = Text("NotionErrorResponse");
        }
    }

    private void ReloadConnection()
    {
        try
        {
            // Any of the listed failures is treated as not connected, with an error notice,
            // instead of letting the dialog fail.
            NotionConnectionState state = _client.GetConnection();
            _connected = state.Connected;
            _workspace.Text = state.WorkspaceName ?? string.Empty;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException
            or InvalidDataException or CryptographicException or JsonException or NotionConnectionException)
        {
            _connected = false;
            _workspace.Text = string.Empty;
            _notice.Text = Text("NotionErrorResponse");
        }
    }

    private void ClearDestinations()
    {
        // Resetting _next as well hides More until a new search returns a cursor.
        _pageIds.Clear();
        _pages.Items.Clear();
        _next = null;
    }

    private void ShowPaidNotice()
    {
        // The feature named in the message depends on whether the reply already has a page to
        // update.
        _notice.Text = Text("ScreenshotProFeature", Text(
            _link?.PageId is null ? "NotionReplyMenu" : "NotionReplyUpdate"));
    }

    private void Present()
    {
        if (_closing) return;
        bool busy = _operation is not null;
        // The workspace name is shown only when connected, before publishing starts, and when the
        // name is not empty.
        _workspace.Visibility = !_started && _connected && _workspace.Text.Length > 0
            ? Visibility.Visible : Visibility.Collapsed;
        _connectionPrompt.Visibility = !_started && !_connected && !_blocked
            ? Visibility.Visible : Visibility.Collapsed;
        _pagePicker.Visibility = CanSearch ? Visibility.Visible : Visibility.Collapsed;
        _more.Visibility = _next is null ? Visibility.Collapsed : Visibility.Visible;
        // All picker controls are disabled together while an operation runs.
        _query.IsEnabled = _search.IsEnabled = _pages.IsEnabled = _more.IsEnabled = !busy;
        _progress.IsActive = busy;
        _progress.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
        // While busy, the close button reads as cancel, which matches the Closing handler
        // cancelling the work.
        _dialog.CloseButtonText = Text(busy ? "LibraryCancel" : "ScreenshotPreviewClose");
        // An empty text hides the primary button. Otherwise it reads Retry after a start or for a
        // missing receipt, Publish for a new page, and Update for a linked one.
        _dialog.PrimaryButtonText = !_connected || _blocked || _succeeded ? string.Empty
            : Text(_started || NeedsReceipt ? "NotionRetry"
                : _link?.PageId is null ? "NotionPublish" : "NotionReplyUpdate");
        // An empty text hides the secondary button as well.
        _dialog.SecondaryButtonText = CanOpenPage ? Text("NotionOpenPage") : string.Empty;
        _dialog.IsSecondaryButtonEnabled = !busy;
        PresentAccess();
    }

    private void PresentAccess()
    {
        if (_closing) return;
        bool idle = _operation is null;
        // Connect is enabled only when idle and allowed by the current entitlement.
        _connect.IsEnabled = idle && HasAccess;
        _dialog.IsPrimaryButtonEnabled = idle && CanPublish;
        // The license notice is hidden in the missing-receipt case, because that retry is allowed
        // without access.
        _licenseNotice.Visibility = idle && !_succeeded && !_blocked && !HasAccess && !NeedsReceipt
            ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Passes the resource key and format arguments to the localisation function given to the
    /// constructor.
    /// </summary>
    private string Text(string key, params object[] args) => _text(key, args);
}
