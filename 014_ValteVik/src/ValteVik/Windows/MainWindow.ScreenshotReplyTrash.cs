/*
 * Moves screenshot replies to the trash after the user confirms. The targets are the grid
 * selection, or only the right-clicked card when it is not part of that selection, narrowed to
 * visible items and de-duplicated by manifest path. A reply that is open in a
 * ScreenshotReplyWindow must first agree to be trashed. The library then moves the accepted
 * replies in one batch, and each open window is told whether its reply went. The library is then
 * refreshed and any failures are reported in a single message.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private async Task TrashContextScreenshotReplyAsync(ScreenshotLibraryCard contextCard)
    {
        if (!CanTrashScreenshotReplies())
        {
            return;
        }

        var selectedReplies = ScreenshotCards.SelectedItems
            .OfType<ScreenshotLibraryCard>()
            .Select(card => card.Item)
            .ToArray();
        // Right-clicking an unselected card acts on that card alone: with three cards selected,
        // right-clicking a fourth trashes only the fourth.
        if (contextCard is not null && !selectedReplies.Any(item => ReadContextSelectionKey(item) == ReadContextSelectionKey(contextCard.Item)))
        {
            selectedReplies = [contextCard.Item];
        }

        var visibleReplies = ScreenshotCards.Items
            .OfType<ScreenshotLibraryCard>()
            .Select(card => card.Item)
            .ToArray();
        // Matching is by ManifestPath without regard to case, and DistinctBy keeps one item per
        // path.
        var selectedPaths = ScreenshotLibraryQuery.RetainSelection(visibleReplies, selectedReplies);
        var repliesToTrash = visibleReplies
            .Where(item => selectedPaths.Any(path => string.Equals(path, item.ManifestPath, StringComparison.OrdinalIgnoreCase)))
            .DistinctBy(item => item.ManifestPath, StringComparer.OrdinalIgnoreCase)
            .ToArray();
        if (repliesToTrash.Length == 0)
        {
            return;
        }
        _trashingScreenshotReplies = true;
        try
        {
            UpdateLibrarySelectionBar();
            var singleReply = repliesToTrash.Length == 1;
            var dialog = new ContentDialog
            {
                XamlRoot = Content.XamlRoot,
                Title = singleReply
                    ? LicenseText("ScreenshotTrashTitle")
                    : LicenseText("ScreenshotTrashBatchTitle", repliesToTrash.Length),
                PrimaryButtonText = LicenseText("ScreenshotTrash"),
                CloseButtonText = LicenseText("LibraryCancel"),
                DefaultButton = ContentDialogButton.Close,
                Content = new TextBlock
                {
                    Text = LicenseText(singleReply ? "ScreenshotTrashHint" : "ScreenshotTrashBatchHint"),
                    TextWrapping = TextWrapping.Wrap
                }
            };

            // Close is the default button, so dismissing the dialog, or the window closing while
            // it was shown, leaves everything in place.
            if (await dialog.ShowAsync() != ContentDialogResult.Primary || _windowClosed)
            {
                return;
            }

            var trashedReplies = new List<ProjectLibraryItem>();
            var failureMessages = new List<string>();
            var pendingTrashes = new Dictionary<Guid, ScreenshotReplyWindow>();
            var trashedReplyIds = new HashSet<Guid>();
            try
            {
                foreach (var reply in repliesToTrash)
                {
                    // An open reply is trashed only if its window still matches it and
                    // PrepareForTrashAsync succeeds; otherwise it is skipped with an in-use
                    // message. An accepted one is remembered so its window can be completed later.
                    if (_screenshotReplies.TryGetValue(reply.Id, out var openReply))
                    {
                        var canTrash = openReply.MatchesReply(reply) && await openReply.PrepareForTrashAsync();
                        if (!canTrash)
                        {
                            failureMessages.Add(LicenseText("ScreenshotTrashInUse"));
                            continue;
                        }

                        pendingTrashes.Add(reply.Id, openReply);
                    }

                    trashedReplies.Add(reply);
                }

                // Progress messages go straight to the status bar, and the token is cancelled with
                // the window's lifetime.
                var batchResults = await _screenshotLibrary.MoveScreenshotRepliesToTrashAsync(
                    trashedReplies,
                    status =>
                    {
                        StatusText.Text = status;
                        return Task.CompletedTask;
                    },
                    _lifetimeCancellation.Token);
                foreach (var batchResult in batchResults)
                {
                    if (batchResult.Error is not null)
                    {
                        failureMessages.Add(batchResult.Error.Message);
                    }
                    else
                    {
                        trashedReplyIds.Add(batchResult.Reply.Id);
                    }
                }
            }
            finally
            {
                // Runs even if the batch throws, so every prepared window is released; it gets
                // true only for ids the batch reported as trashed.
                foreach (var (id, openReply) in pendingTrashes)
                {
                    openReply.CompleteTrash(trashedReplyIds.Contains(id));
                }
            }

            await RefreshScreenshotLibraryAsync();
            if (!_windowClosed && failureMessages.Count > 0)
            {
                // One reply shows its error as-is; a batch shows a count summary such as 2
                // failures out of 5, followed by the first error.
                var message = singleReply
                    ? failureMessages[0]
                    : LicenseText("ScreenshotTrashBatchFailed", failureMessages.Count, repliesToTrash.Length) + "\n\n" + failureMessages[0];
                await ReportScreenshotTrashFailureAsync(message);
            }
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
        }
        catch (Exception ex)
        {
            // Cancellation caused by window shutdown is swallowed by the handler above; other
            // errors are shown only while the window is still open.
            if (!_windowClosed)
            {
                await ReportScreenshotTrashFailureAsync(ex.Message);
            }
        }
        finally
        {
            // Cleared in every path, including cancel and failure, so the selection bar is usable
            // again.
            _trashingScreenshotReplies = false;
            if (!_windowClosed)
            {
                UpdateLibrarySelectionBar();
            }
        }
    }
}
