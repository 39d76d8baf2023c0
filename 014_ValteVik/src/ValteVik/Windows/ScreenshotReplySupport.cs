using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

/// <summary>What a screenshot preview card or the reply editor does with the reply.</summary>
internal enum ScreenshotPreviewAction { Copy, CopyReply, Save, Share }

/// <summary>One collapsible group of the screenshot editor's tool panel.</summary>
internal sealed record ScreenshotToolSection(string Key, UIElement Content);

internal sealed partial class FloatingScreenshotPreviewWindow
{
    /// <summary>Quick Look shows the rendered reply; the other actions stage its file and hand it to the shell.</summary>
    private async Task OpenPreviewFileAsync(Window owner, ScreenshotReplyPreviewSource source,
        ScreenshotFileAction action, TextBlock status)
    {
        // A second request is ignored while a transfer is running.
        if (_sharing) return;
        _sharing = true;
        string? staged = null;
        try
        {
            // Quick Look stages no file, so the finally block has nothing to discard for it.
            if (action == ScreenshotFileAction.QuickLook)
            {
                var (preview, message) = await Editor.PrepareQuickLookAsync(source);
                if (preview is null) { status.Text = message; return; }
                await ShowQuickLookAsync(preview, owner);
                return;
            }
            var (prepared, failure) = await Editor.PreparePreviewFileAsync(source, _fileTransfer);
            if (prepared is null) { status.Text = failure; return; }
            // From here on, any failure discards the staged file in the finally block.
            staged = prepared.Value;
            var file = await global::Windows.Storage.StorageFile.GetFileFromPathAsync(staged);
            // Any action other than Reveal and OpenWith falls back to a mail link that carries the
            // escaped staged path.
            var opened = action switch
            {
                ScreenshotFileAction.Reveal => await global::Windows.System.Launcher.LaunchFolderPathAsync(
                    System.IO.Path.GetDirectoryName(staged)!, new global::Windows.System.FolderLauncherOptions { ItemsToSelect = { file } }),
                ScreenshotFileAction.OpenWith => await global::Windows.System.Launcher.LaunchFileAsync(file,
                    new global::Windows.System.LauncherOptions { DisplayApplicationPicker = true }),
                _ => await global::Windows.System.Launcher.LaunchUriAsync(new Uri("mailto:?attachment=" + Uri.EscapeDataString(staged)))
            };
            // After a successful launch the recipient owns the file, and clearing staged keeps the
            // finally block from deleting it.
            if (opened) { _fileTransfer.KeepForRecipient(staged); staged = null; }
            else status.Text = Text("ScreenshotExportFailed");
        }
        catch (ScreenshotReplyDeliveryChangedException)
        {
            status.Text = Text("ScreenshotDeliveryChanged");
            // The preview is marked for a refresh so it is rebuilt from the changed delivery.
            _previewNeedsRefresh = true;
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Runtime.InteropServices.COMException or InvalidOperationException)
        {
            status.Text = Text("ScreenshotExportFailed");
        }
        finally
        {
            if (staged is not null) _fileTransfer.Discard(staged);
            EndPreviewTransfer(source);
        }
    }
}
