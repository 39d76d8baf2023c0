/*
 * Runs export of the project's original recording and adapts the editor header that hosts the
 * export buttons. ExportOriginalVideoAsync refuses to start while another save, export or progress
 * dialog is active. It then raises _exportingOriginalVideo and calls UpdateOriginalVideoExport, so
 * the buttons are disabled for the whole run. It captures and confirms the recording source,
 * probes which pointer and keystroke tracks exist, and asks for settings and a destination.
 * RunRecordingExportWithProgressAsync runs the export in a progress dialog and loops when the user
 * picks another location. A finally block clears the flag and refreshes the buttons, unless the
 * window has closed.
 */
using System.IO;
using System.Runtime.ExceptionServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SkiaSharp;
using ValteVik.Windows.Export;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System;
using WinRT.Interop;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    void InitializeOriginalVideoExport()
    {
        var label = LicenseText("ExportOriginalVideo");
        var detail = LicenseText("ExportOriginalVideoDetail");
        ExportOriginalVideoItem.Text = label;
        VideoExportButtonLabel.Text = LicenseText("VideoExportPrimary");
        SetAccessibleLabel(ExportVideoButton, "VideoExportPrimary");
        SetAccessibleLabel(ShareExportedVideoButton, "VideoExportShare");
        SetAccessibleLabel(CopyExportedVideoButton, "VideoExportCopy");
        ExportEditedVideoItem.Text = LicenseText("ExportEditedVideo");
        ToolTipService.SetToolTip(ExportOriginalVideoItem, detail);
        // Recomputes the header layout on every size change, using the new width.
        ProjectEditorHeader.SizeChanged += (_, args) => ApplyProjectEditorHeaderLayout(args.NewSize.Width);
    }

    void ApplyProjectEditorHeaderLayout(double width)
    {
        // Button and workspace labels are shown only when the header is at least 880 wide. Below
        // that, only the icons remain.
        var visibility = width >= 880 ? Visibility.Visible : Visibility.Collapsed;
        DocumentWorkspaceLabel.Visibility = VideoWorkspaceLabel.Visibility =
            TutorialUpdateButtonLabel.Visibility = visibility;
        DocumentOptimizationLabel.Visibility = TutorialPreviewButtonLabel.Visibility =
            VideoExportButtonLabel.Visibility = visibility;
        // Below 720 wide, the export actions move to row 1, column 0 and span all 7 columns, with
        // a small top margin. At 720 or more they sit in row 0, column 5.
        var wrap = width < 720;
        Grid.SetRow(VideoExportActions, wrap ? 1 : 0);
        Grid.SetColumn(VideoExportActions, wrap ? 0 : 5);
        Grid.SetColumnSpan(VideoExportActions, wrap ? 7 : 1);
        VideoExportActions.Margin = wrap ? new Thickness(0, 4, 0, 0) : new Thickness();
    }

    void UpdateOriginalVideoExport()
    {
        // The original-export commands exist only when the opened project has a recording path.
        var available = _openedProject?.RecordingPath != null;
        ExportOriginalVideoItem.Visibility = available ? Visibility.Visible : Visibility.Collapsed;
        ProjectRecordingActions.Visibility = available && ShowingProjectVideo
            ? Visibility.Visible
            : Visibility.Collapsed;
        VideoExportActions.Visibility = ProjectRecordingActions.Visibility;
        ProjectDocumentHeaderActions.Visibility = ShowingProjectVideo
            ? Visibility.Collapsed
            : Visibility.Visible;
        // A new export cannot start while a recording export is running or while an export result
        // is in use.
        var canStartOriginalExport = !RecordingExportInProgress &&
                                     !UsingVideoExportResult;
        ExportOriginalVideoItem.IsEnabled = available && canStartOriginalExport;
        ExportVideoButton.IsEnabled = available && canStartOriginalExport && !_windowClosed;
        ExportEditedVideoItem.Visibility = available ? Visibility.Visible : Visibility.Collapsed;
        ExportEditedVideoItem.IsEnabled = ExportVideoButton.IsEnabled;
        UpdateVideoExportResult();
    }

    async void ExportOriginalVideo_Click(object sender, RoutedEventArgs e)
    {
        await ExportOriginalVideoAsync();
    }

    async Task ExportOriginalVideoAsync(bool editedFallback = false,
        RecordingOverlaySelection? overlays = null, RecordingVideoExportSettings? draft = null)
    {
        // Returns silently if any other save, export or progress dialog is active. The only
        // exception is an edited-recording export, which may call in with editedFallback set.
        if (_windowClosed || _savingStepFraming || _exportingOriginalVideo || _exportingOriginalCaptions ||
            (_exportingEditedRecording && !editedFallback) || _localExportProgress != null ||
            _savingVideoEdit || UsingVideoExportResult || _openedProject is not { } project ||
            project.RecordingPath is not { } recordingPath)
            return;
        // The flag is set before the first await, so a second click reaches the guard above and
        // returns.
        _exportingOriginalVideo = true;
        UpdateOriginalVideoExport();
        UpdateOriginalCaptionExport();
        try
        {
            var selected = overlays ?? SelectedRecordingOverlays();
            var source = await CaptureOriginalRecordingSourceAsync(project, selected.Subtitles);
            var lifetime = _lifetimeCancellation.Token;
            // Runs off the UI thread. When neither pointer nor keystrokes are selected, it returns
            // without opening the media. Otherwise each overlay is kept only if its track was
            // actually found in the recording.
            var (includeCursor, includeKeys) = await Task.Run(async () =>
            {
                if (!selected.Pointer && !selected.Keystrokes)
                    return (false, false);
                // The confirmed media stays open while the input tracks are read, and is disposed
                // when this block ends.
                using var media = await source.OpenConfirmedMediaAsync(lifetime);
                var presentation = RecordingInputTracks.Read(source.Path,
                    selected.Pointer, selected.Keystrokes, false, lifetime);
                return (presentation.EditableCursor is not null, presentation.Keystrokes is not null);
            }, lifetime);
            var presentation = new OriginalRecordingPresentation(
                selected.Subtitles, includeCursor || includeKeys,
                (path, plan, staging, cancellation) => RecordingMp4Composition.RenderTrimmedMp4Async(
                    path, plan, staging, project.Manifest.SourceLanguage, cancellation,
                    includeCursor, includeKeys));
            // A null result from either picker means the user backed out. Returning here still
            // runs the finally block, which re-enables the buttons.
            var settings = await ChooseVideoExportSettingsAsync(source, project, true,
                draft?.ForOriginalRecording(), null);
            if (settings == null)
                return;
            var target = await ChooseRecordingExportTargetAsync(source, project,
                settings.Extension, true);
            if (target == null)
                return;
            // Each attempt passes its own target, so a retry at another location writes to
            // attempt.Path and not to the first target.
            var exported = await RunRecordingExportWithProgressAsync(project, source, target, true,
                "ExportOriginalVideo", "ExportOriginalVideoBusy", (attempt, token) =>
                    OriginalRecordingExporter.SaveConfiguredAsync(recordingPath, attempt.Path, settings,
                        source.ReadDuration(token),
                        RecordingMp4Composition.RenderOriginalAsync, token, attempt,
                        presentation));
            if (exported != null)
                ReportVideoExportResult(project, exported, "ExportOriginalVideoComplete");
        }
        catch (OperationCanceledException)
        {
            // Status text is written only while the window is still open, here and in the other
            // handlers below.
            if (!_windowClosed)
                StatusText.Text = LicenseText("ExportOriginalVideoCancelled");
        }
        catch (Exception error)
        {
            if (!_windowClosed)
                StatusText.Text = RecordingExportFailure(error, "ExportOriginalVideoFailed");
        }
        finally
        {
            _exportingOriginalVideo = false;
            if (!_windowClosed)
            {
                UpdateOriginalVideoExport();
                UpdateOriginalCaptionExport();
            }
        }
    }

    /// <summary>
    /// The editor recording is read on the calling thread. The capture runs on the thread pool, and
    /// the contents are confirmed before the source is returned. All three steps use the window's
    /// lifetime token.
    /// </summary>
    async Task<RecordingExportSource> CaptureOriginalRecordingSourceAsync(OpenedProject project,
        bool captions)
    {
        var token = _lifetimeCancellation.Token;
        var recording = ReadEditorRecording(project, token);
        var source = await Task.Run(() => RecordingExportSource.CaptureOriginal(recording, captions), token);
        await source.ConfirmContentsAsync(token);
        return source;
    }

    /// <summary>
    /// The paths are compared ignoring case, so "C:\Rec\a.mp4" and "c:\rec\A.MP4" count as the same
    /// project recording.
    /// </summary>
    bool IsCurrentRecordingExportProject(OpenedProject project)
    {
        return !_windowClosed && !_applicationExitInProgress &&
               TryGetCurrentProject(project, out var current) &&
               string.Equals(current.RecordingPath, project.RecordingPath,
                   StringComparison.OrdinalIgnoreCase);
    }

    async Task<RecordingExportedFile?> RunRecordingExportWithProgressAsync(OpenedProject project,
        RecordingExportSource source, RecordingExportTarget target, bool original, string title,
        string writingDetail,
        Func<RecordingExportTarget, CancellationToken, Task> export)
    {
        var root = RootLayout.XamlRoot;
        // Returns null without showing anything when there is no XAML root or another local export
        // progress dialog is already open.
        if (root == null || _localExportProgress != null)
            return null;
        // The extension keeps its leading dot, which [1..] strips below, so ".mp4" is shown as
        // "MP4".
        var extension = Path.GetExtension(target.Path);
        while (IsCurrentRecordingExportProject(project))
        {
            // Access is re-checked on every attempt, and RequireRecordingExportAccess throws if it
            // is no longer allowed.
            RequireRecordingExportAccess(original);
            var attempt = target;
            var work = new RecordingExportAttempt { attempt = attempt, reveal = new RecordingExportReveal { export = export, window = this } };
            var progress = new LocalExportProgressDialog(root, extension[1..].ToUpperInvariant(),
                Path.GetFileName(attempt.Path), LicenseText,
                work.RunAsync,
                work.RevealAsync,
                _lifetimeCancellation.Token, title, writingDetail, true, !original);
            StatusText.Text = LicenseText(writingDetail);
            await ShowLocalExportProgressAsync(progress);
            if (progress.Succeeded)
                return attempt.PublishedFile;
            // If the project or window changed while the dialog was open, this returns null
            // without writing a cancellation status.
            if (!IsCurrentRecordingExportProject(project))
                return null;
            // Picking another location restarts the loop with the new target. Dismissing that
            // picker ends the loop with the cancellation status.
            if (progress.ChooseAnotherLocation)
            {
                var alternative = await ChooseRecordingExportTargetAsync(source, project,
                    extension, original);
                if (alternative == null)
                    break;
                target = alternative;
                continue;
            }
            // Rethrows the dialog's failure with its original stack trace, so the caller's catch
            // sees the real exception.
            if (progress.Failure is { } failure)
                ExceptionDispatchInfo.Throw(failure);
            break;
        }
        // Reached when the loop ends without success. The title selects the caption or the video
        // cancellation message.
        if (!_windowClosed)
            StatusText.Text = LicenseText(title == "ExportCaptions"
                ? "RecordingCaptionExportCancelled"
                : "ExportOriginalVideoCancelled");
        return null;
    }

}
