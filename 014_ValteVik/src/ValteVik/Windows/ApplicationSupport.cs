/*
 * Builds the product's support links and opens them through delegates the caller supplies for
 * launching, dispatcher queuing and cancellation. Feedback first tries a composed mail link and
 * falls back to the contact page.
 */
namespace ValteVik.Windows;

internal static class ApplicationSupport
{
    internal static readonly Uri Website = new("https://product.example/");
    /// <summary>
    /// Each page URI is resolved against Website, so changing the base moves all four pages.
    /// </summary>
    internal static readonly Uri Privacy = new(Website, "privacy-policy/");
    internal static readonly Uri Terms = new(Website, "terms/");
    internal static readonly Uri Help = new(Website, "docs/");
    internal static readonly Uri Contact = new(Website, "contact/");
    internal const string Email = "support@product.example";

    /// <summary>
    /// Opens a link on the UI dispatcher. False when it can't be queued, is cancelled before it
    /// runs, or the shell refuses it.
    /// </summary>
    internal static Task<bool> TryLaunchAsync(Uri uri, Func<Uri, global::Windows.Foundation.IAsyncOperation<bool>> launch,
        Func<Microsoft.UI.Dispatching.DispatcherQueueHandler, bool> enqueue, Func<bool> cancelled)
    {
        // RunContinuationsAsynchronously keeps awaiting code from resuming inline inside the
        // dispatcher callback that sets the result.
        var result = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        // When enqueue returns false the callback never runs, so the result is set to false here
        // to keep the task from hanging.
        if (!enqueue(async () =>
        {
            // Cancellation is checked on the dispatcher just before launching; the &&
            // short-circuits, so a cancelled request skips launch and yields false.
            try { result.TrySetResult(!cancelled() && await launch(uri)); }
            catch (Exception error) when (error is System.Runtime.InteropServices.COMException or InvalidOperationException or UnauthorizedAccessException)
            { result.TrySetResult(false); }
        }))
            result.TrySetResult(false);
        return result.Task;
    }

    internal static async Task<bool> OpenFeedbackAsync(
        string subject,
        string body,
        Func<Uri, Task<bool>> open)
    {
        var mailto = new Uri(
            "mailto:" + Email +
            "?subject=" + Uri.EscapeDataString(subject) +
            "&body=" + Uri.EscapeDataString(body.ReplaceLineEndings("\r\n")));
        var opened = await open(mailto);
        // The contact page is tried only when the mail link fails to open, and its outcome becomes
        // the result.
        return opened || await open(Contact);
    }
}
