using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Project;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;

namespace ValteVik.Windows;

internal static class ProjectManifestValidator
{
    public const int MaximumNameLength = 200;
}

internal static class ProjectExportContract
{
    // Drive receives the exported file; Notion publishes pages instead of a file.
    public static bool GoogleDriveAvailable(ProjectExportFormat format)
        => format is not (ProjectExportFormat.Notion or ProjectExportFormat.NotionDocumentation);

    /// <summary>
    /// PNG is the only format treated as a single-step image.
    /// </summary>
    public static bool IsSingleStepImageFormat(ProjectExportFormat format) => format == ProjectExportFormat.Png;
}

internal static class VisualTreeDescendants
{
    /// <summary>
    /// Enumeration is lazy and depth-first, yielding each child before its descendants. The child
    /// count is read again on each loop pass.
    /// </summary>
    public static IEnumerable<DependencyObject> FindDescendants(this DependencyObject root)
    {
        for (var index = 0; index < VisualTreeHelper.GetChildrenCount(root); index++)
        {
            var child = VisualTreeHelper.GetChild(root, index);
            yield return child;
            foreach (var descendant in child.FindDescendants()) yield return descendant;
        }
    }
}

/// <summary>Hands a file to the Windows share sheet of one window.</summary>
internal static class WindowsFileShare
{
    public static async Task ShowAsync(IntPtr window, IFileShareAttachment attachment, string title, string failure,
        string accessDenied, CancellationToken token, Func<bool> isCurrent)
    {
        // The access failure is replaced with the supplied accessDenied message.
        try { attachment.RequireCurrentAccess(); }
        catch (UnauthorizedAccessException) { throw new UnauthorizedAccessException(accessDenied); }
        // Each share gets its own folder, so two shares of the same file name do not overwrite
        // each other. GetFileName drops any directory part.
        var folder = Path.Combine(Path.GetTempPath(), "ValteVik", "Share", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, Path.GetFileName(attachment.FileName));
        // The stream is closed before the file is opened as a StorageFile.
        await using (var stream = File.Create(path)) await attachment.WriteToAsync(stream);
        var file = await StorageFile.GetFileFromPathAsync(path).AsTask(token);
        await ShowFileAsync(window, file, title, failure, () =>
        {
            // The caller's isCurrent check is run again when the share sheet asks for data, not
            // only before it is shown.
            if (!isCurrent()) throw new OperationCanceledException(token);
        }, token);
    }

    public static async Task<StorageFile> CreateAttachmentFileAsync(RecordingExportedFile file, CancellationToken token)
    {
        file.RequireCurrentAccess();
        return await StorageFile.GetFileFromPathAsync(file.Path).AsTask(token);
    }

    public static Task ShowFileAsync(IntPtr window, StorageFile file, string title, string failure,
        Action requireCurrent, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        requireCurrent();
        var manager = DataTransferManagerInterop.GetForWindow(window);
        void Requested(DataTransferManager sender, DataRequestedEventArgs args)
        {
            // The handler removes itself on the first request, so repeated shares on one window
            // never stack handlers.
            manager.DataRequested -= Requested;
            // Any failure here is reported to the share sheet as the failure text instead of being
            // thrown from the event.
            try
            {
                requireCurrent();
                args.Request.Data.Properties.Title = title;
                args.Request.Data.SetStorageItems([file]);
            }
            catch (Exception) { args.Request.FailWithDisplayText(failure); }
        }
        manager.DataRequested += Requested;
        DataTransferManagerInterop.ShowShareUIForWindow(window);
        // This returns once the share UI is requested; it does not wait for the user to finish
        // sharing.
        return Task.CompletedTask;
    }
}
