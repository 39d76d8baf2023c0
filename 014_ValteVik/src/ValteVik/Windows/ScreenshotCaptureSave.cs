using global::ValteVik.Windows.Project;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace ValteVik.Windows;

internal static class ScreenshotCaptureSave
{
    /// <summary>
    /// Runs a capture's archive save and, if scrolling was active, offers one retry of the save
    /// alone when it fails. Returns the archived entry, or null when the save failed and the retry
    /// was declined or failed as well.
    /// </summary>
    public static async Task<T?> RunAsync<T>(
        bool isScrolling,
        Func<Task<T>> save,
        Func<Task<bool>> confirmRetry,
        CancellationToken token,
        Func<bool>? isDestinationOpen = null)
        where T : class
    {
        // Only I/O and access errors are caught here; any other exception reaches the caller.
        try { return await save(); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Only scrolling captures are offered a retry, and never after cancellation. A second
            // failure returns null without asking again.
            if (!isScrolling || token.IsCancellationRequested || !await confirmRetry()) return null;
            try { return await save(); }
            catch (Exception retryEx) when (retryEx is IOException or UnauthorizedAccessException) { return null; }
        }
    }

    /// <summary>
    /// The retry prompt shown when a scrolled capture's archive save failed: retry once or give
    /// up. Returns whether the user asked to retry.
    ///
    /// <paramref name="text"/> resolves a resource key to its localized string. It is only asked
    /// once the prompt is about to be shown.
    ///
    /// Returns false immediately when <paramref name="root"/> is missing or its host is not visible.
    /// </summary>
    public static async Task<bool> ConfirmRetryAsync(XamlRoot? root, Func<string, string> text)
    {
        // With no root or a hidden host, no dialog is shown and this counts as declining.
        if (root is null || !root.IsHostVisible) return false;
        ContentDialog dialog = new()
        {
            XamlRoot = root,
            Title = text("ScreenshotArchiveFailed"),
            Content = text("ScreenshotScrollSaveRetryDetail"),
            PrimaryButtonText = text("TutorialExportProgressRetry"),
            CloseButtonText = text("ScreenshotScrollCancel"),
            DefaultButton = ContentDialogButton.Primary,
        };
        // The close button or any other dismissal gives a result other than Primary, so it returns
        // false.
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }
}
