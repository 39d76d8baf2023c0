/*
 * Drives a Google Drive export through a ContentDialog using a Phase state machine, for either a
 * project or a document. The constructor builds the progress layout and wires the dialog events.
 * Opening the dialog either starts watching for document access or starts the export. The primary
 * button connects an account or reruns the export. _operation is non-null while work runs, and
 * _closing stops all UI updates once the dialog is going away. Upload progress can arrive on any
 * thread into LatestProgress; each timer tick folds it into _transfer, and Present then redraws
 * every text, visibility and button label from the fields.
 */
using System.Globalization;
using Windows.System;
using Windows.Foundation;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Text;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;

namespace ValteVik.Windows;

// Project and document exports share the same state flow, while each artifact supplies its own
// preparation and upload steps.
internal sealed partial class GoogleDriveExportDialog
{
    private readonly ContentDialog _dialog;
    private readonly GoogleDriveConnectionClient _client;
    private readonly Func<CancellationToken, Action, Task<DriveExportArtifact>> _makeArtifact;
    /// <summary>
    /// Turns a finished artifact and account into the upload delegate, paired with a predicate
    /// named CanConfirm.
    /// </summary>
    private readonly Func<DriveExportArtifact, GoogleDriveConnectionClient.DriveAccount, (Upload Upload, Func<bool> CanConfirm)> _makeUpload;
    private readonly Func<bool> _canCreateDocument;
    private readonly GoogleDriveCallbackText? _documentCallbackText;
    private readonly Func<string, object[], string> _text;
    private readonly Func<GoogleDriveConnectionException, string> _describeDriveError;
    private readonly CancellationToken _lifetime;
    /// <summary>
    /// One timer serves two jobs: polling upload progress while an operation runs, and redrawing
    /// the authorization state while idle. Only MonitorDocumentAccess sets its interval.
    /// </summary>
    private readonly DispatcherTimer _timer = new();
    private readonly TextBlock _title = new() { FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
    private readonly ProgressRing _ring = new() { Width = 18, Height = 18 };
    private readonly TextBlock _percent = new() { FontSize = 20, FontWeight = FontWeights.SemiBold };
    private readonly TextBlock _bytes = new() { TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Right };
    private readonly ProgressBar _bar = new() { Maximum = 100 };
    private readonly TextBlock _speed = new() { FontSize = 11, TextWrapping = TextWrapping.Wrap };
    private readonly TextBlock _stall = new() { FontSize = 11, TextWrapping = TextWrapping.Wrap };
    private readonly TextBlock _authorizationNotice = new() { TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true };
    private readonly TextBlock _detail = new() { TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true };
    private GoogleDriveConnectionClient.DriveAccount? _account;
    private (Upload Upload, Func<bool> CanConfirm)? _upload;
    private DriveExportArtifact? _artifact;
    private GoogleDriveFile? _file;
    private GoogleDriveTransferMetrics? _transfer;
    private LatestProgress? _progress;
    /// <summary>
    /// Acts as the busy flag for the dialog: the Closing handler, ConnectAsync, FinishOperation and
    /// Present all treat a non-null value as work in progress.
    /// </summary>
    private CancellationTokenSource? _operation;
    /// <summary>
    /// The Opened handler runs the export unless the phase is AuthorizationRequired at the moment
    /// the dialog opens.
    /// </summary>
    private Phase _phase = Phase.Rendering;
    private string _failure = string.Empty;
    /// <summary>
    /// When false, Present hides the primary button and ShouldConnect stays false, so ConnectAsync
    /// returns early.
    /// </summary>
    private bool _canRetry = true;
    /// <summary>
    /// Once set, it stays set. Present stops touching the UI, and FinishOperation disposes the
    /// artifact instead of redrawing.
    /// </summary>
    private bool _closing;
    private CancellationTokenSource? _openingFile;
    /// <summary>
    /// The first argument is the availability flag, matching the fallback in
    /// ReadDocumentConnection; this initial value is replaced whenever ReadDocumentConnection runs.
    /// </summary>
    private GoogleDriveConnectionState _connection = new(false, null);

    private GoogleDriveExportDialog(
        XamlRoot root,
        GoogleDriveConnectionClient client,
        Func<CancellationToken, Action, Task<DriveExportArtifact>> makeArtifact,
        Func<DriveExportArtifact, GoogleDriveConnectionClient.DriveAccount, (Upload Upload, Func<bool> CanConfirm)> makeUpload,
        GoogleDriveCallbackText? documentCallbackText,
        Func<string, object[], string> text,
        Func<GoogleDriveConnectionException, string> describeDriveError,
        CancellationToken lifetime)
    {
        _client = client;
        _makeArtifact = makeArtifact;
        _makeUpload = makeUpload;
        _documentCallbackText = documentCallbackText;
        _text = text;
        _describeDriveError = describeDriveError;
        _lifetime = lifetime;
        // IsDocument reads _documentCallbackText, so that field must be assigned before this title
        // is chosen.
        _dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = IsDocument
                ? Text("DriveDocumentTitle")
                : "Google Drive",
            DefaultButton = ContentDialogButton.Close
        };
        AutomationProperties.SetAutomationId(_dialog, "GoogleDriveExportDialog");
        var panel = new StackPanel { Spacing = 12, MaxWidth = 440 };
        var heading = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        heading.Children.Add(_ring);
        heading.Children.Add(_title);
        panel.Children.Add(heading);
        var metrics = new Grid { ColumnSpacing = 12 };
        metrics.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        metrics.ColumnDefinitions.Add(new ColumnDefinition());
        metrics.Children.Add(_percent);
        Grid.SetColumn(_bytes, 1);
        metrics.Children.Add(_bytes);
        panel.Children.Add(metrics);
        AutomationProperties.SetName(_bar, Text("DriveExportProgress"));
        panel.Children.Add(_bar);
        panel.Children.Add(_speed);
        _stall.Text = Text("DriveExportStalled");
        panel.Children.Add(_stall);
        AutomationProperties.SetLiveSetting(_authorizationNotice, AutomationLiveSetting.Polite);
        AutomationProperties.SetAutomationId(_authorizationNotice, "DriveExportAuthorizationNotice");
        panel.Children.Add(_authorizationNotice);
        AutomationProperties.SetLiveSetting(_detail, AutomationLiveSetting.Polite);
        AutomationProperties.SetAutomationId(_detail, "DriveExportDetail");
        panel.Children.Add(_detail);
        _dialog.Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, MaxHeight = 380 };
        _timer.Tick += (_, _) =>
        {
            // While authorization is required and nothing runs, each tick only redraws, so the
            // texts that depend on _canCreateDocument and the connection are refreshed about once
            // a second.
            if (_operation is null && _phase == Phase.AuthorizationRequired)
                Present();
            // Skipped during Cancelling because ReadTransfer overwrites _phase and would otherwise
            // switch the title back to Uploading or Confirming.
            if (_operation is not null && _phase != Phase.Cancelling)
            {
                ReadTransfer();
                Present();
            }
        };
        _dialog.Opened += async (_, _) =>
        {
            if (_phase == Phase.AuthorizationRequired)
                MonitorDocumentAccess();
            else
                await RunAsync();
        };
        _dialog.PrimaryButtonClick += async (_, args) =>
        {
            // Cancelling the click keeps the dialog open; without it, ContentDialog closes after
            // any button press.
            args.Cancel = true;
            if (ShouldConnect)
                await ConnectAsync();
            else
                await RunAsync();
        };
        _dialog.SecondaryButtonClick += async (_, args) =>
        {
            args.Cancel = true;
            await OpenFileAsync();
        };
        // Turns a close request during a running operation into a cancellation. The dialog stays
        // open until the operation ends, while closes triggered after _closing is set pass
        // through.
        _dialog.Closing += (_, args) =>
        {
            if (_closing)
                return;
            var operation = _operation;
            if (operation is null)
                return;
            args.Cancel = true;
            // A repeated close while cancellation is already pending is simply swallowed.
            if (operation.IsCancellationRequested)
                return;
            _phase = Phase.Cancelling;
            Present();
            operation.Cancel();
        };
        Present();
    }

    private bool IsDocument => _documentCallbackText is not null;
    /// <summary>
    /// The is-pattern covers both AuthorizationRequired and Failed. Connecting is offered only for
    /// documents with no account, when the service is available but not yet connected.
    /// </summary>
    private bool ShouldConnect => IsDocument && _account is null && _canRetry && _connection.Available && !_connection.Connected
                                  && _phase is Phase.AuthorizationRequired or Phase.Failed;
    internal async Task ShowAsync()
    {
        // Fails immediately if the lifetime ended before the dialog was shown.
        _lifetime.ThrowIfCancellationRequested();
        var dispatcher = _dialog.DispatcherQueue;
        // The cancellation callback can run on any thread, so it queues the shutdown onto the
        // dialog's dispatcher. Disposing the registration when ShowAsync returns stops it from
        // firing later.
        using var registration = _lifetime.Register(() => _ = dispatcher.TryEnqueue(() =>
        {
            if (_closing)
                return;
            _closing = true;
            _operation?.Cancel();
            _openingFile?.Cancel();
            _dialog.Hide();
        }));
        try
        {
            await _dialog.ShowAsync();
        }
        finally
        {
            // If nothing is running, the artifact is disposed here. Otherwise it is cancelled, and
            // FinishOperation sees _closing and disposes the artifact when the operation unwinds.
            _closing = true;
            _timer.Stop();
            _openingFile?.Cancel();
            if (_operation is null)
                _artifact?.Dispose();
            else
                _operation.Cancel();
        }
    }
    private async Task ConnectAsync()
    {
        // Re-checks every precondition, because the button text may be stale by the time the click
        // handler runs.
        if (_closing || _operation is not null || _documentCallbackText is not { } callback || !ShouldConnect)
            return;
        // When document creation is refused, it only redraws, which shows the ExportAfterDowngrade
        // notice and hides the primary button.
        if (_canCreateDocument?.Invoke() == false)
        {
            Present();
            return;
        }
        // Linked to the dialog lifetime, so ending the lifetime also aborts a pending browser
        // sign-in.
        var operation = CancellationTokenSource.CreateLinkedTokenSource(_lifetime);
        try
        {
            _operation = operation;
            _phase = Phase.Authorizing;
            _timer.Stop();
            _failure = string.Empty;
            Present();
            try
            {
                // The client receives a launcher that opens the authorization URI in the default
                // browser, and it is cancelled by the same token.
                await _client.ConnectAsync((uri, token) => Launcher.LaunchUriAsync(uri).AsTask(token), callback, operation.Token);
                // Re-reads the stored connection, so Present can show the signed-in account and
                // the create button.
                ReadDocumentConnection();
            }
            catch (OperationCanceledException) when (operation.IsCancellationRequested) { }
            catch (GoogleDriveConnectionException error)
            {
                // Connection errors get a specific message, while the listed system errors
                // collapse into one generic authorization message.
                _failure = _describeDriveError(error);
            }
            catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException
                                       or System.Security.Cryptography.CryptographicException
                                       or System.Text.Json.JsonException or InvalidOperationException
                                       or System.Runtime.InteropServices.COMException)
            {
                _failure = Text("DriveErrorAuthorization");
            }
            finally
            {
                // The phase returns to AuthorizationRequired whether connecting succeeded, failed
                // or was cancelled; any failure text appears in _authorizationNotice.
                _phase = Phase.AuthorizationRequired;
                FinishOperation();
            }
        }
        finally
        {
            // Disposed only after FinishOperation has cleared _operation, so no handler can still
            // reach this source.
            operation.Dispose();
        }
    }
    /// <summary>
    /// Clears the busy state after any operation. Dropping _progress means a late report from the
    /// finished upload is never read.
    /// </summary>
    private void FinishOperation()
    {
        _timer.Stop();
        _operation = null;
        _progress = null;
        if (_closing)
        {
            _artifact?.Dispose();
            return;
        }
        // Restarts the one-second refresh that ConnectAsync stopped.
        if (_phase is Phase.AuthorizationRequired)
            MonitorDocumentAccess();
        Present();
    }
    private void MonitorDocumentAccess()
    {
        _timer.Interval = TimeSpan.FromSeconds(1);
        _timer.Start();
    }
    private void ReadDocumentConnection()
    {
        // GetConnection may replace _account through the out argument.
        try { _connection = _client.GetConnection(out _account); }
        catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException
                                   or System.Security.Cryptography.CryptographicException
                                   or System.Text.Json.JsonException or GoogleDriveConnectionException)
        {
            // On a storage or parse error, the dialog falls back to a disconnected state but keeps
            // the client's availability.
            _account = null;
            _connection = new(_client.IsAvailable, null);
            _failure = Text("DriveErrorCredentialStorage");
        }
    }
    /// <summary>
    /// Reads the last progress before setting Failed, because ReadTransfer overwrites _phase; the
    /// byte counts then show how far the upload got.
    /// </summary>
    private void Fail(string message)
    {
        ReadTransfer();
        _failure = message;
        _phase = Phase.Failed;
    }
    private void ReadTransfer()
    {
        // Take empties the slot, so null means no new report since the last tick.
        var latest = _progress?.Take();
        // Reports in the Preparing stage create no metrics, so the percentage stays "—" until
        // bytes start moving.
        if (latest is null || latest.Phase == GoogleDriveUploadPhase.Preparing)
            return;
        var now = DateTimeOffset.UtcNow;
        if (_transfer is null)
            _transfer = new(latest, now);
        else
            _transfer.Update(latest, now);
        // Only a fraction of exactly 1 moves the phase to Confirming, meaning every byte is sent
        // and the server's answer is pending.
        _phase = _transfer.Fraction == 1 ? Phase.Confirming : Phase.Uploading;
    }
    /// <summary>
    /// Rebuilds the whole view from the fields and holds no state of its own, so calling it extra
    /// times is harmless.
    /// </summary>
    private void Present()
    {
        if (_closing)
            return;
        var connecting = _operation is not null;
        var succeeded = _phase == Phase.Succeeded;
        var canReconnect = _phase == Phase.AuthorizationRequired && _canCreateDocument?.Invoke() == false;
        var now = DateTimeOffset.UtcNow;
        var fraction = succeeded ? 1 : _transfer?.Fraction ?? 0;
        _ring.IsActive = connecting;
        _ring.Visibility = connecting ? Visibility.Visible : Visibility.Collapsed;
        _bar.Value = fraction * 100;
        // Flooring keeps 100% for real completion. For example, 0.996 becomes Floor(99.6)/100 =
        // 0.99, and P0 shows 99%.
        _percent.Text = _transfer is not null || succeeded
            ? (Math.Floor(fraction * 100) / 100).ToString("P0", CultureInfo.CurrentCulture)
            : "—";
        _bytes.Text = _transfer is null
            ? Text(succeeded ? "DriveExportSavedConfirmed" : "DriveExportProgressPreparing")
            : Text("DriveExportBytes", Bytes(_transfer.Current.BytesSent), Bytes(_transfer.Current.TotalBytes));
        _speed.Text = succeeded ? Text("DriveExportSavedConfirmed")
            : connecting && _transfer is not null
                ? Text("DriveExportSpeed", Bytes(_transfer.AverageBytesPerSecond(now)))
                : connecting ? Text("DriveExportProgressPending") : Text("DriveExportTransferStopped");
        // The stall warning appears only during uploading, after at least 20 seconds without
        // progress.
        _stall.Visibility = connecting && _phase == Phase.Uploading
            && _transfer?.IdleTime(now) is { } idle && idle >= TimeSpan.FromSeconds(20)
            ? Visibility.Visible : Visibility.Collapsed;
        _authorizationNotice.Text = _phase == Phase.AuthorizationRequired
            ? canReconnect ? Text("ExportAfterDowngrade") : _failure
            : string.Empty;
        _authorizationNotice.Visibility = _authorizationNotice.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        _title.Text = _phase switch
        {
            Phase.AuthorizationRequired when _connection.Connected => Text("DriveDocumentCreate"),
            Phase.Authorizing or Phase.AuthorizationRequired => Text("DriveDocumentConnect"),
            Phase.Rendering => Text(IsDocument ? "DriveDocumentRendering" : "DriveExportRendering"),
            Phase.Preparing => Text("DriveExportPreparing"),
            Phase.Connecting => Text("DriveExportConnecting"),
            Phase.Uploading => Text("DriveExportUploading"),
            Phase.Confirming => Text("DriveExportConfirming"),
            Phase.Cancelling => Text("DriveExportCancelling"),
            Phase.Succeeded => Text(IsDocument ? "DriveDocumentSuccess" : "DriveExportSuccess"),
            _ => Text("DriveExportFailed")
        };
        _detail.Text = _phase switch
        {
            Phase.AuthorizationRequired when _connection.Connected => Text("DriveDocumentConnected", _connection.AccountEmail!),
            Phase.Authorizing => Text("DriveDocumentConnectHint"),
            Phase.AuthorizationRequired when _connection.Available => Text("DriveDocumentConnectHint"),
            Phase.AuthorizationRequired => Text("DriveSettingsUnavailable"),
            Phase.Rendering => Text("DriveExportRenderingHint"),
            Phase.Preparing => Text("DriveExportPreparingHint"),
            Phase.Connecting => Text("DriveExportConnectingHint"),
            Phase.Uploading => Text("DriveExportUploadingHint"),
            Phase.Confirming => Text("DriveExportConfirmingHint"),
            Phase.Cancelling => Text("DriveExportCancellingHint"),
            Phase.Succeeded => Text("DriveExportSuccessHint", _file!.Name),
            _ => _failure
        };
        // During Cancelling the close button is hidden, since the Closing handler would swallow
        // the press anyway.
        _dialog.CloseButtonText = _phase == Phase.Cancelling ? string.Empty
            : Text(connecting ? "LibraryCancel" : "ScreenshotPreviewClose");
        // The button is empty while busy, after retry is disabled, or when reconnecting is
        // refused. Otherwise the phase picks create, connect or retry.
        _dialog.PrimaryButtonText = connecting || !_canRetry || canReconnect ? string.Empty : _phase switch
        {
            Phase.AuthorizationRequired when _connection.Connected => Text("DriveDocumentCreate"),
            Phase.AuthorizationRequired or Phase.Failed when ShouldConnect => Text("DriveSettingsConnect"),
            Phase.Failed => Text("DriveExportRetry"),
            _ => string.Empty
        };
        // An open button appears only after success with nothing running; its click goes to
        // OpenFileAsync.
        _dialog.SecondaryButtonText = !connecting && succeeded
            ? Text(IsDocument ? "DriveDocumentOpen" : "DriveExportOpen")
            : string.Empty;
    }
    private string Text(string key, params object[] args) => _text(key, args);
    private static readonly string[] ByteUnits = ["B", "KB", "MB", "GB", "TB", "PB", "EB"];

    /// <summary>
    /// Divides by 1000 per step, stopping at EB. For example, 1,536,000 becomes 1536 and then 1.536
    /// with unit MB, shown as "1.5 MB"; values under 1000 stay whole bytes.
    /// </summary>
    private static string Bytes(long bytes)
    {
        // Decimal rather than binary.
        double value = bytes;
        var unit = 0;
        for (; value >= 1000 && unit < ByteUnits.Length - 1; value /= 1000, unit++) { }
        return value.ToString(unit == 0 ? "0" : "0.#", CultureInfo.CurrentCulture) + " " + ByteUnits[unit];
    }

    // One progress value is read on each UI tick. A later value replaces an older one.
    private sealed class LatestProgress : IProgress<GoogleDriveUploadProgress>
    {
        private GoogleDriveUploadProgress? _latest;
        /// <summary>
        /// Report may be called from the upload's thread. The atomic swap keeps only the newest
        /// value, so reports in between are dropped by design.
        /// </summary>
        public void Report(GoogleDriveUploadProgress value) => Interlocked.Exchange(ref _latest, value);
        public GoogleDriveUploadProgress? Take() => Interlocked.Exchange(ref _latest, null);
    }

    /// <summary>
    /// Declared order does not matter: every comparison uses names, and there are no numeric
    /// ranges.
    /// </summary>
    private enum Phase
    {
        AuthorizationRequired,
        Authorizing,
        Rendering, Preparing, Connecting, Uploading, Confirming, Cancelling, Failed, Succeeded
    }

    /// <summary>
    /// The upload receives the progress sink and a cancellation token, and returns the created
    /// Drive file that Present later names on success.
    /// </summary>
    private delegate Task<GoogleDriveFile> Upload(IProgress<GoogleDriveUploadProgress> progress, CancellationToken token);
}
