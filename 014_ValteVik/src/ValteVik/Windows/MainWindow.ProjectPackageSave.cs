/*
 * Writes a prepared project package to a file the user picks, and saves edits to one video
 * caption. Package saving loops through picker, destination capture and a progress dialog until
 * the user stops or the write ends without asking for another location. Caption saving builds an
 * edited trim state and saves it only if the project, trim state, selection and text are unchanged
 * after each await. Both use the shared status text and `_lifetimeCancellation`, and both give up
 * once the opened project has changed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Windows.Storage.Pickers;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Each pass asks for a path and writes at most once. The loop runs only while the navigation
    /// still matches and no local export is in progress.
    /// </summary>
    private async Task SaveProjectPackageAsync(
        OpenedProject project, ProjectPackageExporter.PreparedPackage prepared, bool recoveredGuide, long? navigation)
    {
        if (RootLayout.XamlRoot is not { } dialogRoot) return;
        var typeDescription = LicenseText("LibraryPackageType");
        while (IsProjectNavigationCurrent(project, navigation) && _localExportProgress is null)
        {
            // The name suffix comes from two flags: recovered with an unavailable recording adds
            // "-guide", recovered otherwise adds "-recovered", and a normal save adds nothing.
            var picker = new FileSavePicker(AppWindow.Id)
            {
                SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
                SuggestedFileName = SafeExportName(project.Manifest.Name) + (recoveredGuide
                    ? project.HasUnavailableRecording ? "-guide" : "-recovered"
                    : string.Empty),
                DefaultFileExtension = ".valtevik",
            };
            picker.FileTypeChoices.Add(typeDescription, [".valtevik"]);
            var selected = await picker.PickSaveFileAsync();
            var path = selected?.Path;
            // The same project can open again while the native picker is active.
            // Never resume into the earlier ownership as if nothing changed.
            if (path is null || !IsProjectNavigationCurrent(project, navigation)) return;
            ProjectPackageDestination destination;
            try
            {
                // `Capture` runs on a thread-pool thread, so the UI stays responsive while the
                // destination is read.
                destination = await Task.Run(
                    () => ProjectPackageDestination.Capture(path), _lifetimeCancellation.Token);
            }
            catch (ProjectPackageDestinationChangedException)
            {
                // Choosing the primary button goes back to the picker; closing the dialog ends the
                // save.
                if (!IsProjectNavigationCurrent(project, navigation)) return;
                var conflict = new ContentDialog
                {
                    XamlRoot = dialogRoot,
                    Title = LicenseText("ProjectPackageDestinationChanged"),
                    Content = Path.GetFileName(path),
                    PrimaryButtonText = LicenseText("RecordingExportChooseLocation"),
                    CloseButtonText = LicenseText("LibraryCancel"),
                    DefaultButton = ContentDialogButton.Close
                };
                AutomationProperties.SetAutomationId(conflict, "ProjectPackageDestinationConflictDialog");
                if (await conflict.ShowAsync() != ContentDialogResult.Primary)
                    return;
                continue;
            }
            if (!IsProjectNavigationCurrent(project, navigation)) return;
            // Pending edits on the current project stop the save with a status message, and no
            // file is written.
            if (TryGetCurrentProject(project, out var currentProject) &&
                HasPendingProjectEdits(currentProject))
            {
                StatusText.Text = LicenseText("LibraryPackageSaveEdits");
                return;
            }
            // The status shown before the write is restored if the dialog does not report success.
            var previousStatus = StatusText.Text;
            // Both the write and the reveal callbacks use the captured destination, not the raw
            // path.
            var dialog = new LocalExportProgressDialog(
                dialogRoot, typeDescription, Path.GetFileName(path), LicenseText,
                ct => prepared.WriteAsync(destination, ct),
                ct => RevealProjectPackageAsync(destination, ct),
                _lifetimeCancellation.Token, "ProjectPackageExportTitle", "ProjectPackageExportDetail", true, false);
            StatusText.Text = LicenseText("ExportWriteBusy", typeDescription);
            await ShowLocalExportProgressAsync(dialog);
            // Once the window has closed, the status text is no longer updated.
            if (_windowClosed) return;
            StatusText.Text = dialog.Succeeded
                ? LicenseText("ExportWriteComplete", typeDescription, path)
                : previousStatus;
            // Only an explicit request for another location sends control back to the picker.
            if (!dialog.ChooseAnotherLocation) return;
        }
    }

    private async Task SaveVideoManualCaptionAsync()
    {
        if (_openedProject is not { } project) return;
        var recordingPath = project.RecordingPath;
        if (recordingPath is null || _captionJobs.ContainsKey(recordingPath)) return;
        if (_videoTrimState is not { } trimState) return;
        if (trimState.ManualCaptions is not { } manualCaptions) return;
        if (SelectedCaption is not { } caption || !CanAuthorCaptions) return;
        var edited = trimState;
        var text = VideoManualCaptionText.Text;
        // A negative index edits manual caption text. A non-negative index edits a correction to
        // an original speech cue, but only while the shown cues still equal
        // `OriginalSpeechCues()`. If neither branch applies, `edited` stays `trimState`.
        if (caption.Index < 0)
        {
            edited = trimState with { ManualCaptions = manualCaptions.WithText(caption.Index, text) };
        }
        else if (trimState.CaptionCorrections is { } corrections &&
                 _shownOriginalSpeech is { } shown &&
                 caption.Index < shown.Count &&
                 shown.SequenceEqual(OriginalSpeechCues()))
        {
            edited = trimState with
            {
                CaptionCorrections = corrections.WithText(caption.Index, shown[caption.Index], text)
            };
        }
        if (trimState.HasSameEdits(edited) || !await RequireVideoEditingAccessAsync()) return;
        // The access check awaits, so the trim state is compared by reference to reject one
        // replaced in the meantime.
        if (!IsCurrentRecordingExportProject(project) || !ReferenceEquals(_videoTrimState, trimState)) return;
        try
        {
            var source = RecordingExportSource.Capture(recordingPath, false, true, null, null);
            // Speech-backed captions are reloaded from disk. If they differ from the cues on
            // screen, the correction would point at stale text, so the save stops.
            if (caption.Index >= 0)
            {
                var captions = await RecordingCaptions.LoadAsync(recordingPath, _lifetimeCancellation.Token);
                source.RequireCurrent();
                if (_shownOriginalSpeech is not { } shownSpeech ||
                    !shownSpeech.SequenceEqual(captions?.SourceCues() ?? Array.Empty<RecordingCaption>()))
                {
                    StatusText.Text = LicenseText("VideoCaptionSourceChanged");
                    return;
                }
            }
            // Every await above can let the user change the selection or text. Saving goes ahead
            // only if both still match what was captured.
            if (!IsCurrentRecordingExportProject(project) || !ReferenceEquals(_videoTrimState, trimState) ||
                SelectedCaption != caption || VideoManualCaptionText.Text != text)
                return;
            // `source.RequireCurrent` is passed so the save can check the recording again. If
            // saving fails while the same caption is selected, the typed text is put back in the
            // box.
            if (!await SaveVideoEditAsync(project, edited, "VideoManualCaptionSaveFailed", true, true,
                    null, null, null, source.RequireCurrent) &&
                IsCurrentRecordingExportProject(project) && SelectedCaption == caption)
            {
                VideoManualCaptionText.Text = text;
            }
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
        }
        catch (Exception error) when (IsVideoEditError(error))
        {
            if (IsCurrentRecordingExportProject(project))
                StatusText.Text = LicenseText("VideoCaptionSourceChanged");
        }
    }
}
