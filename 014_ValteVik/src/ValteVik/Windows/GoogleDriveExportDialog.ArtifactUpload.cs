using System.Net.Http;
using Microsoft.UI.Xaml;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using Windows.System;

namespace ValteVik.Windows;

// The two artifact shapes (a screenshot reply as a Google document, a tutorial file) and the run
// and open steps the dialog's buttons start.
internal sealed partial class GoogleDriveExportDialog
{
    /// <summary>A screenshot reply as a Google document; it needs screenshot Pro access and a connected account.</summary>
    internal GoogleDriveExportDialog(XamlRoot root, GoogleDriveConnectionClient client, ScreenshotReplyDelivery reply,
        Func<ExportEntitlement> entitlement, string stepHeadingFormat, GoogleDriveCallbackText callbackText,
        Func<string, object[], string> text, Func<GoogleDriveConnectionException, string> describeDriveError,
        CancellationToken lifetime, bool confirmBeforeCreating)
        : this(root, client,
            (token, rendered) => ScreenshotReplyDocumentExporter.PrepareAsync(reply.Project, entitlement, stepHeadingFormat,
                lifetime, token, rendered, reply.RequireCurrentSources, reply.RequireConfirmedSources),
            (artifact, account) =>
            {
                // Each job is bound to the account and yields the upload call plus a check of
                // whether its receipt can still be confirmed.
                var job = client.CreateDocumentUploadJob(artifact, reply.Project.Manifest.Name, account);
                return (job.UploadAsync, () => job.CanConfirmReceipt);
            },
            callbackText, text, describeDriveError, lifetime)
    {
        _canCreateDocument = () => ExportEntitlementPolicy.AllowsScreenshotProFeatures(entitlement());
        ReadDocumentConnection();
        // The dialog starts at authorization when confirmation is requested, no account is
        // connected, or screenshot Pro access is missing.
        if (confirmBeforeCreating || _account is null || !_canCreateDocument())
            _phase = Phase.AuthorizationRequired;
        Present();
    }

    /// <summary>A tutorial file in its chosen format, uploaded to the account the export dialog confirmed.</summary>
    internal GoogleDriveExportDialog(XamlRoot root, GoogleDriveConnectionClient client, ExportProject tutorial,
        ProjectExportFormat format, GoogleDriveConnectionClient.DriveAccount account,
        Func<string, object[], string> text, Func<GoogleDriveConnectionException, string> describeDriveError,
        CancellationToken lifetime)
        : this(root, client,
            (token, rendered) => TutorialDriveExport.PrepareAsync(tutorial, format, lifetime, token, rendered),
            (artifact, driveAccount) =>
            {
                var job = client.CreateTutorialUploadJob(artifact, driveAccount);
                return (job.UploadAsync, () => job.CanConfirmReceipt);
            },
            null, text, describeDriveError, lifetime)
    {
        // The tutorial account is fixed by the caller. _canCreateDocument stays null, which the
        // document checks treat as allowed.
        _account = account;
    }

    /// <summary>Renders (once), then uploads; a retry reuses an upload that still awaits its receipt.</summary>
    private async Task RunAsync()
    {
        // Only one operation runs at a time. Nothing starts while closing or after a failure that
        // ended retries.
        if (_closing || _operation is not null || !_canRetry) return;
        if (IsDocument)
        {
            ReadDocumentConnection();
            if (_account is null || _canCreateDocument?.Invoke() == false)
            {
                _phase = Phase.AuthorizationRequired;
                MonitorDocumentAccess();
                Present();
                return;
            }
        }
        // The operation token is linked to the dialog lifetime, so closing the dialog cancels the
        // run.
        var operation = CancellationTokenSource.CreateLinkedTokenSource(_lifetime);
        var dispatcher = _dialog.DispatcherQueue;
        try
        {
            _operation = operation;
            _failure = string.Empty;
            _progress = new LatestProgress();
            // Progress is reset for each attempt, and the timer refreshes the display every 250
            // ms.
            _timer.Interval = TimeSpan.FromMilliseconds(250);
            _timer.Start();
            try
            {
                // The artifact is rendered once and kept, so a retry after an upload failure skips
                // rendering.
                if (_artifact is null)
                {
                    _phase = Phase.Rendering;
                    Present();
                    // The callback may run off the UI thread. It only moves Rendering to Preparing
                    // if no later phase has been set.
                    _artifact = await _makeArtifact(operation.Token,
                        () => dispatcher.TryEnqueue(() => { if (_phase == Phase.Rendering) { _phase = Phase.Preparing; Present(); } }));
                }
                // Access to the rendered file is checked again on every attempt.
                _artifact.RequireCurrentAccess();
                _phase = Phase.Connecting;
                Present();
                // An earlier upload is reused only if it can still confirm its receipt. Otherwise
                // a new job starts and the old transfer is dropped.
                if (_upload is not { } upload || !upload.CanConfirm())
                {
                    _transfer = null;
                    _upload = upload = _makeUpload(_artifact, _account!);
                }
                _file = await upload.Upload(_progress, operation.Token);
                _phase = Phase.Succeeded;
            }
            catch (OperationCanceledException) when (operation.IsCancellationRequested)
            {
                // Only cancellation of this operation is reported as cancelled.
                Fail(Text("DriveExportCancelled"));
            }
            catch (GoogleDriveConnectionException error)
            {
                Fail(_describeDriveError(error));
                // After an account change or disconnect, a document returns to authorization. A
                // tutorial cannot retry because its account was fixed at creation.
                if (error.Error is GoogleDriveConnectionError.AccountChanged or GoogleDriveConnectionError.NotConnected)
                {
                    _upload = null;
                    if (IsDocument) { _account = null; _phase = Phase.AuthorizationRequired; }
                    else _canRetry = false;
                }
                else if (error.Error is GoogleDriveConnectionError.Duplicate or GoogleDriveConnectionError.DocumentUnconfirmed)
                    _canRetry = false;
            }
            catch (ExportEntitlementChangedException)
            {
                // A lost entitlement sends a document back to authorization and ends retries for a
                // tutorial.
                Fail(Text("ExportAfterDowngrade"));
                if (IsDocument) _phase = Phase.AuthorizationRequired;
                else _canRetry = false;
            }
            catch (Exception error) when (error is IOException or InvalidDataException or UnauthorizedAccessException
                                          or HttpRequestException or InvalidOperationException)
            {
                Fail(Text(IsDocument ? "DriveDocumentUnavailable" : "DriveTutorialUnavailable"));
            }
            finally
            {
                // Runs after every outcome, including cancellation and unexpected exceptions.
                FinishOperation();
            }
        }
        finally
        {
            operation.Dispose();
        }
    }

    /// <summary>Opens the uploaded file once Drive confirms it is still the file this export created.</summary>
    private async Task OpenFileAsync()
    {
        // Opening happens only after a successful upload with a known account, and never during
        // another operation or another open.
        if (_closing || _operation is not null || _file is not { } file || _account is not { } account || _openingFile is not null)
            return;
        using var opening = CancellationTokenSource.CreateLinkedTokenSource(_lifetime);
        _openingFile = opening;
        try
        {
            // Drive is asked for the file's current state so that only the file this export
            // created is opened.
            var current = IsDocument
                ? await _client.ResolveConvertedDocumentAsync(file, account, opening.Token)
                : await _client.ResolveUploadedTutorialAsync(file, account, opening.Token);
            // Cancellation during resolution is checked again before the browser is launched.
            opening.Token.ThrowIfCancellationRequested();
            if (!await Launcher.LaunchUriAsync(current.Url).AsTask(opening.Token) && !_closing)
                _detail.Text = Text(IsDocument ? "DriveDocumentUnavailable" : "DriveTutorialUnavailable");
        }
        catch (OperationCanceledException) when (opening.IsCancellationRequested)
        {
        }
        catch (GoogleDriveConnectionException error)
        {
            // Messages are written only while the dialog is not closing.
            if (!_closing) _detail.Text = _describeDriveError(error);
        }
        catch (Exception error) when (error is IOException or HttpRequestException or InvalidOperationException
                                      or System.Runtime.InteropServices.COMException)
        {
            if (!_closing) _detail.Text = Text(IsDocument ? "DriveDocumentUnavailable" : "DriveTutorialUnavailable");
        }
        finally
        {
            // This clears the guard so the file can be opened again.
            _openingFile = null;
        }
    }
}
