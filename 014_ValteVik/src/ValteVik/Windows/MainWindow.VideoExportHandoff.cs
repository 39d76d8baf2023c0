/*
 * Handles three actions on the main window: previewing the tutorial as a PDF, copying or sharing a
 * finished video export, and placing a manual focus point on the video by clicking it. Each action
 * checks window state flags before it starts and uses the window's lifetime cancellation token.
 * After each await it checks that the project or export result it began with is still current, and
 * it drops its work quietly when it is not. The preview and the handoff restore UI state in
 * finally blocks, then resume deferred work: draining activated project files, or honoring a
 * pending exit request.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Numerics;
using System.Text.Json;
using System.Runtime.CompilerServices;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using MicrosoftUIXaml = Microsoft.UI.Xaml;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using MicrosoftUIContent = Microsoft.UI.Content;
using MicrosoftUIWindowing = Microsoft.UI.Windowing;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.Update;
using ValteVik.Windows.VideoCompositing;
using ValteVik.Windows.Settings;
using SkiaSharp;
using TranslateTransform = Microsoft.UI.Xaml.Media.TranslateTransform;
using UiDispatcherPriority = Microsoft.UI.Dispatching.DispatcherQueuePriority;
using UiKeyRoutedEventArgs = Microsoft.UI.Xaml.Input.KeyRoutedEventArgs;
using UiPointerRoutedEventArgs = Microsoft.UI.Xaml.Input.PointerRoutedEventArgs;
using UiToolTipService = Microsoft.UI.Xaml.Controls.ToolTipService;
using UiVerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment;
using UiVirtualKey = Windows.System.VirtualKey;
using UiVirtualKeyModifiers = Windows.System.VirtualKeyModifiers;
using SystemDrawing = System.Drawing;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Set while the preview flow runs so that repeated clicks are ignored, and cleared in the
    /// finally block whatever the outcome.
    /// </summary>
    private bool _tutorialPreviewOpen;

    private async void TutorialPreviewButton_Click(object sender, RoutedEventArgs e)
    {
        var openedProject = _openedProject;
        // Nothing happens when no project is open, a video is showing, a preview or tutorial
        // export is already running, the button is disabled or the license dialog is open.
        if (openedProject is null || ShowingProjectVideo || _tutorialPreviewOpen ||
            _tutorialExportInProgress || !TutorialPreviewButton.IsEnabled || _licenseDialogOpen)
        {
            return;
        }

        // The flag is set and the button disabled before the first await, so a second click during
        // preparation stops at the guard above.
        _tutorialPreviewOpen = true;
        TutorialPreviewButton.IsEnabled = false;
        var cancellationToken = _lifetimeCancellation.Token;
        try
        {
            var preparedProject = await PrepareTutorialProjectAsync(openedProject);
            // ShowingProjectVideo is checked again because the view may have switched while
            // preparation was awaited.
            if (preparedProject is null || ShowingProjectVideo) return;
            var xamlRoot = RootLayout.XamlRoot;
            if (xamlRoot is null) return;
            // Emptiness is judged against the standard entitlement, and an empty project only gets
            // an explanatory dialog with no capture. The range check after this uses the current
            // entitlement instead.
            if (!ExportRangeSummary.Analyze(
                    preparedProject.Manifest,
                    ExportEntitlement.Standard).HasExportableBlocks)
            {
                var emptyDialog = new ContentDialog
                {
                    XamlRoot = xamlRoot,
                    Title = LicenseText("TutorialPreviewEmptyTitle"),
                    Content = new TextBlock
                    {
                        Text = LicenseText("TutorialPreviewEmptyDetail"),
                        TextWrapping = TextWrapping.Wrap,
                    },
                    CloseButtonText = LicenseText("TutorialPreviewClose"),
                };
                await emptyDialog.ShowAsync();
                return;
            }

            if (!ValidateTutorialExportRange(preparedProject, null, CurrentExportEntitlement()))
            {
                return;
            }

            var pdfLayout = _preferences.PdfLayout;
            // The preview is always a PDF in the saved layout. Image quality maps the preference
            // "standard" to Standard and any other value to High.
            var previewChoice = new TutorialExportChoice(
                ProjectExportFormat.Pdf,
                _preferences.ImageQuality == "standard"
                    ? ProjectImageQuality.Standard
                    : ProjectImageQuality.High,
                null,
                pdfLayout,
                null,
                null,
                false);
            var subtitle = LicenseText(
                "TutorialPreviewSubtitle",
                LicenseText(pdfLayout.Paper == PdfPaper.UsLetter ? "PdfPaperLetter" : "PdfPaperA4"),
                LicenseText(pdfLayout.Density == PdfPageDensity.Compact
                    ? "PdfDensityCompact"
                    : "PdfDensityOnePerPage"));
            // The capture reads session.json from the prepared project's directory and stops when
            // the window's lifetime token is cancelled.
            var previewDocument = await TutorialPreviewDocument.CaptureAsync(
                Path.Combine(preparedProject.ProjectDirectory, "session.json"),
                CreateTutorialExportProject(preparedProject, previewChoice, CurrentExportEntitlement(), true),
                cancellationToken);
            // The dialog is skipped if the window closed or the project changed while the capture
            // ran.
            if (_windowClosed || !TryGetCurrentProject(preparedProject, out _)) return;
            var previewDialog = new TutorialPreviewDialog(
                xamlRoot,
                previewDocument,
                subtitle,
                _preferences.IncludesWatermark,
                LicenseText,
                cancellationToken);
            await previewDialog.ShowAsync();
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
        }
        catch (TutorialExportSourceChangedException)
        {
            // Cancellation caused by the lifetime token is swallowed silently above. Source
            // changes and other failures are reported on the status line only while the window is
            // still open.
            if (!_windowClosed)
            {
                StatusText.Text = LicenseText("TutorialExportSourceChanged");
            }
        }
        catch (Exception exception)
        {
            if (!_windowClosed)
            {
                StatusText.Text = LicenseText("ExportWriteFailure", exception.Message);
            }
        }
        finally
        {
            _tutorialPreviewOpen = false;
            if (!_windowClosed)
            {
                TutorialPreviewButton.IsEnabled = true;
                // Fire-and-forget: project files activated while the preview was open are
                // processed now that the flow has ended.
                _ = DrainActivatedProjectFilesAsync();
            }
        }
    }

    private async Task CopyOrShareVideoExportAsync(bool share)
    {
        // Returns early while the result is already in use, a recording export is running, or the
        // stored result is missing, unavailable or no longer current.
        if (UsingVideoExportResult || RecordingExportInProgress) return;
        var result = _videoExportResult;
        if (result is null || result.Unavailable || !IsCurrentVideoExportResult(result)) return;

        // The linked source also cancels when the window's lifetime ends. It is kept in a field
        // only for the duration of this transfer and cleared in the finally block.
        using var transferCancellation = CancellationTokenSource.CreateLinkedTokenSource(
            _lifetimeCancellation.Token);
        _videoExportResultTransfer = transferCancellation;
        var cancellationToken = transferCancellation.Token;
        var failureResourceName = share
            ? "VideoExportShareFailed"
            : "VideoExportCopyFailed";
        // The status text is saved so that a cancelled transfer can put it back.
        var currentStatus = VideoExportResultStatus.Text;
        try
        {
            try
            {
                UpdateOriginalVideoExport();
                UpdateOriginalCaptionExport();
                // ThrowIfResultReplaced turns a replaced export result into an
                // OperationCanceledException, so replacement takes the same path as cancellation.
                ThrowIfResultReplaced();
                if (share)
                {
                    // The verified stream stays open until the share call below has finished, then
                    // it is disposed.
                    await using var stream = await result.File.OpenVerifiedAsync(cancellationToken);
                    ThrowIfResultReplaced();
                    var item = await WindowsFileShare.CreateAttachmentFileAsync(
                        result.File,
                        cancellationToken);
                    await WindowsFileShare.ShowFileAsync(
                        _windowHandle,
                        item,
                        item.Name,
                        LicenseText(failureResourceName),
                        ThrowIfResultReplaced,
                        cancellationToken);
                }
                else
                {
                    SetVideoExportResultStatus("VideoExportCopying");
                    using var copy = await RecordingClipboardCopy.PrepareAsync(
                        result.File,
                        cancellationToken);
                    await using var stream = await copy.OpenForHandoffAsync(cancellationToken);
                    var file = await StorageFile
                        .GetFileFromPathAsync(copy.Path)
                        .AsTask(cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                    // If the result was replaced during preparation, the method returns without
                    // touching the clipboard, and the using statement disposes the prepared copy.
                    if (IsCurrentVideoExportResult(result))
                    {
                        var package = new DataPackage
                        {
                            RequestedOperation = DataPackageOperation.Copy,
                        };
                        package.SetStorageItems(new[] { file }, true);
                        // The order matters: the content is set first, then KeepForClipboard is
                        // called before Flush, and all of this happens before the using statement
                        // disposes the copy.
                        Clipboard.SetContent(package);
                        copy.KeepForClipboard();
                        Clipboard.Flush();
                        SetVideoExportResultStatus("VideoExportCopied");
                        StatusText.Text = LicenseText("VideoExportCopied");
                    }
                    else
                    {
                        return;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // The saved status text and tooltip are restored only if this result is still the
                // current one.
                if (IsCurrentVideoExportResult(result))
                {
                    VideoExportResultStatus.Text = currentStatus;
                    UiToolTipService.SetToolTip(
                        VideoExportResultStatus,
                        currentStatus);
                }
            }
            catch (Exception exception) when (
                exception is System.IO.IOException or UnauthorizedAccessException
                    or InvalidOperationException or InvalidCastException
                    or TimeoutException or ExternalException or TypeLoadException)
            {
                if (IsCurrentVideoExportResult(result))
                {
                    // Worked case: a FileNotFoundException while the file exists again gives
                    // missing false and changed false, so the generic copy or share message is
                    // shown. A change exception with the file gone gives missing true.
                    var changed = exception is RecordingExportResultChangedException;
                    var missing = changed ||
                        exception is FileNotFoundException or DirectoryNotFoundException;
                    missing = missing && !File.Exists(result.File.Path);
                    if (missing || changed)
                    {
                        // Marking the record unavailable makes later copy or share attempts return
                        // at the guard at the top.
                        _videoExportResult = result with { Unavailable = true };
                    }
                    var resourceName = missing
                        ? "VideoExportFileMissing"
                        : changed
                        ? "RecordingExportResultChanged"
                        : failureResourceName;
                    SetVideoExportResultStatus(resourceName);
                    StatusText.Text = LicenseText(resourceName);
                }
            }
        }
        finally
        {
            _videoExportResultTransfer = null;
            // The pending exit revision is read and cleared before any await, and the exit is
            // requested only after the export UI has been refreshed.
            var exitAfterHandoff = _exitAfterVideoHandoffRequestRevision;
            _exitAfterVideoHandoffRequestRevision = null;
            if (!_windowClosed)
            {
                UpdateOriginalVideoExport();
                UpdateOriginalCaptionExport();
                if (exitAfterHandoff is { } requestRevision)
                {
                    await RequestApplicationExitAsync(requestRevision);
                }
            }
        }

        // Compares against the result captured at entry, not against the field, which may since
        // have been replaced.
        void ThrowIfResultReplaced()
        {
            if (!IsCurrentVideoExportResult(result))
            {
                throw new OperationCanceledException();
            }
        }
    }

    private async void VideoFocusLayer_PointerPressed(object sender, UiPointerRoutedEventArgs args)
    {
        var pick = _videoFocusPick;
        if (pick is null || _videoCanvasLayout is not { } canvas) return;
        var currentPoint = args.GetCurrentPoint(PlaybackScreenScene);
        // Only primary left-button presses pick a point; other presses are left unhandled.
        if (!currentPoint.Properties.IsPrimary || !currentPoint.Properties.IsLeftButtonPressed) return;
        // The press is marked handled before validation, so it does not reach underlying controls
        // even when the pick is then cancelled.
        args.Handled = true;
        if (!CanUseVideoFocus || !IsCurrentVideoFocusPick(pick) ||
            pick.State.Focus is not { } focusClips)
        {
            CancelVideoFocusPick();
            return;
        }
        var position = currentPoint.Position;
        // A press where the canvas yields no focus point returns without cancelling, so pick mode
        // stays active for another click.
        if (canvas.FocusPointAt(new LogicalPoint(position.X, position.Y)) is not { } focus)
        {
            return;
        }
        CancelVideoFocusPick();
        // The clip chosen for picking is reused by id; otherwise a new clip is created at the pick
        // time. Either way it becomes manual with a fixed focus, and Set can still reject it.
        var clip = focusClips.Find(pick.ClipId) ??
            focusClips.NewAt(pick.Time, OriginalVideoDuration(), focus);
        if (clip is not { } focusClip || focusClips.Set(focusClip with
            {
                Focus = focus,
                Automatic = false,
                FollowsCursor = false,
            }, OriginalVideoDuration()) is not { } next)
        {
            ShowVideoFocusMessage("VideoFocusInvalid");
            return;
        }
        // The clip is selected only when saving succeeds; a failed save leaves the selection
        // unchanged.
        if (await SaveVideoFocusAsync(
                pick.Project,
                pick.State,
                next,
                pick.Input))
        {
            SelectVideoFocus(focusClip.Id);
        }
    }
}
