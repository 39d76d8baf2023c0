/*
 * Lets the user pick where a screenshot reply is saved in a given format, then runs the delivery's
 * save on the thread pool. The flow is picker, then the chosen path, then a record of what the
 * destination holds now, then a staleness check, then authorization, then the save. It returns
 * false when the picker is cancelled, the request is no longer current, or authorization is
 * refused. It returns true only after the save has finished, and failures from the save reach the
 * caller.
 */
using global::ValteVik.Windows.Export;
using global::ValteVik.Windows.Project;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Windows.Storage.Pickers;

namespace ValteVik.Windows;

internal static class ScreenshotDeliveryFileDialog
{
    private sealed record Destination(string Path, ProjectFileFingerprint Contents);

    public static async Task<bool> ShowAsync(
        Window owner, ScreenshotReplyDelivery delivery, ScreenshotReplyFormat format,
        string suggestedName, Func<string, object[], string> text, Func<bool> isCurrent,
        Func<Task<bool>> authorize, Func<ExportEntitlement> access, CancellationToken token,
        Action? validatePublication = null)
    {
        FileSavePicker picker = new(owner.AppWindow.Id)
        {
            SuggestedFileName = suggestedName,
            SuggestedStartLocation = PickerLocationId.PicturesLibrary,
            DefaultFileExtension = ScreenshotReplyFormats.FileExtension(format),
        };
        // JPEG and TIFF accept both of their common extensions; every other format offers just its
        // single extension.
        picker.FileTypeChoices.Add(ScreenshotReplyFormats.Title(format), format switch
        {
            ScreenshotReplyFormat.Jpeg => [".jpg", ".jpeg"],
            ScreenshotReplyFormat.Tiff => [".tiff", ".tif"],
            _ => [ScreenshotReplyFormats.FileExtension(format)],
        });
        string? path = (await picker.PickSaveFileAsync())?.Path;
        if (path is null) return false;
        // The destination's current contents are recorded right after picking and before
        // authorization, and are passed to the save together with the path.
        ProjectFileFingerprint destinationBefore = await Task.Run(() => ScreenshotReplyDelivery.CaptureDestination(path));
        Destination destination = new(path, destinationBefore);
        // The picker and the fingerprint are both awaited, so the request may have gone stale by
        // now; the user is then never asked to authorize.
        if (!isCurrent()) return false;
        if (!await authorize()) return false;
        await Task.Run(() => delivery.SaveAsync(destination.Path, destination.Contents, format, access, token,
            ScreenshotReplyTiffEncoder.WriteAsync, validatePublication));
        return true;
    }
}
