using System.IO;
using System.Net.Http;
using System.Text.Json;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;

namespace ValteVik.Windows;

// The publish step and the operation runner the dialog's buttons start.
internal sealed partial class NotionPublishDialog
{
    /// <summary>Publishes the reply (or completes its receipt) or the tutorial under the chosen page.</summary>
    private Task PublishAsync()
    {
        // The guard is repeated here because a button can start this after the publish conditions
        // have changed.
        if (!CanPublish) return Task.CompletedTask;
        // The page is read before the operation starts, so changing the selection while it runs
        // does not change where it publishes.
        var destination = SelectedPage;
        return RunAsync(async token =>
        {
            _started = true;
            if (_reply is { } reply)
            {
                // The link is captured once. The save callback compares against it, so if the
                // stored target changes mid-publish it throws ReplyTargetChanged instead of
                // overwriting.
                var link = _link;
                if (NeedsReceipt)
                    await _client.RecoverScreenshotReplyReceiptAsync(reply, link, token);
                else
                {
                    var artifact = await ScreenshotReplyExporter.PrepareNotionAsync(reply, _screenshotEntitlement!, token,
                        _delivery!.RequireCurrentSources, _delivery.RequireConfirmedSources);
                    // A chosen page is passed only when the reply has no linked page yet; an
                    // already linked reply goes to its existing page.
                    await _client.PublishScreenshotReplyAsync(reply, artifact, link?.PageId is null ? destination : null, token,
                        saved => { if (saved != link) throw new NotionConnectionException(NotionConnectionError.ReplyTargetChanged); });
                }
                ReloadLink(reply);
            }
            else
            {
                // The artifact and job are kept after a failure, so a retry resumes the same job
                // instead of preparing the tutorial again.
                if (_tutorialJob is null)
                {
                    _tutorialArtifact ??= await NotionTutorialArtifact.PrepareAsync(_tutorial!, _lifetime, token);
                    _tutorialJob = _client.CreateTutorialPublishJob(destination!, _tutorialArtifact);
                }
                await _tutorialJob.PublishAsync(token);
            }
            // This is reached only when every step above finished without throwing.
            _succeeded = true;
            _notice.Text = string.Empty;
        });
    }

    /// <summary>Runs one operation at a time; closing the dialog cancels it, and its failure is shown in the notice.</summary>
    private async Task RunAsync(Func<CancellationToken, Task> operation)
    {
        // Only one operation runs at a time, and none starts once the dialog is closing.
        if (_closing || _operation is not null) return;
        // Linking to the dialog lifetime makes closing cancel the running operation.
        using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(_lifetime);
        _operation = cancellation;
        _notice.Text = string.Empty;
        Present();
        try
        {
            await operation(cancellation.Token);
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
        {
        }
        catch (NotionConnectionException error)
        {
            _notice.Text = NotionPresentation.ErrorText(error, _text, IsScreenshotReply);
            // These errors mean the account connection itself changed, so its state is reread.
            if (error.Error is NotionConnectionError.Disconnected or NotionConnectionError.AccountChanged
                or NotionConnectionError.Authorization) ReloadConnection();
            // Busy is excluded, so the link is reloaded only for errors other than a busy reply.
            if (_reply is { } reply && error.Error is not NotionConnectionError.Busy) ReloadLink(reply);
        }
        catch (ScreenshotReplyNotionImageTooLargeException)
        {
            _notice.Text = Text("NotionReplyTooLarge");
        }
        catch (ExportEntitlementChangedException)
        {
            _notice.Text = Text("ExportAfterDowngrade");
        }
        catch (Exception error) when (error is IOException or InvalidDataException or UnauthorizedAccessException
            or HttpRequestException or JsonException or InvalidOperationException)
        {
            _notice.Text = Text("NotionErrorResponse");
        }
        finally
        {
            _operation = null;
            // The prepared tutorial is kept for a retry while the dialog stays open, and disposed
            // only once it is closing.
            if (_closing) _tutorialArtifact?.Dispose();
            else Present();
        }
    }
}
