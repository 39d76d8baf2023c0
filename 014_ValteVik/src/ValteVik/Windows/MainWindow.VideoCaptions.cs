/*
 * Lets the user write or paste manual captions for the shown recording and edit the selected one
 * in the captions inspector. OpenManualCaptionDraftAsync sets _manualCaptionDraftOpen and pauses
 * playback, shows the dialog, then checks that the project and trim state are unchanged. It then
 * schedules the lines into free kept time, saves through SaveVideoEditAsync and selects the first
 * new caption. CanAuthorCaptions is the shared gate, and it is false while a draft is open, a save
 * or caption drag is running, or a caption job exists for the recording.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using ValteVik.Windows.Project;
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.System;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private bool CanAuthorCaptions
    {
        get
        {
            // Any edit, open draft, caption drag or pending playback transition blocks authoring.
            if (_savingVideoEdit || _manualCaptionDraftOpen || _videoCaptionDrag is not null || VideoPlaybackTransitionPending)
            {
                return false;
            }
            var project = _openedProject?.RecordingPath;
            // False with no recording path, or while a caption job is registered for that path.
            return project is not null && !_captionJobs.ContainsKey(project);
        }
    }

    private async void AddVideoCaption_Click(object sender, RoutedEventArgs args) => await OpenManualCaptionDraftAsync(RecordingCaptionDraftMode.Manual);

    private async void PasteVideoCaptionScript_Click(object sender, RoutedEventArgs args) => await OpenManualCaptionDraftAsync(RecordingCaptionDraftMode.Paste);

    private async Task OpenManualCaptionDraftAsync(RecordingCaptionDraftMode mode)
    {
        if (!await RequireVideoEditingAccessAsync() || !CanAuthorCaptions || _videoTrimState is not { } trim)
        {
            return;
        }

        var project = _openedProject;
        var window = new ManualCaptionWindow(mode, () => 8d)
        {
            Owner = this,
        };
        window.SetRuntimeLanguage(UiLanguage);
        // Setting the flag makes CanAuthorCaptions false, so a second draft cannot open; the pause
        // keeps the playhead, which sets where new lines start, from moving.
        _manualCaptionDraftOpen = true;
        ProjectPlayer.MediaPlayer?.Pause();
        UpdateVideoTimeline();
        RefreshVideoFullScreenControls();
        try
        {
            await window.ShowDialog(this);
            // Cleared as soon as the dialog closes, so the CanAuthorCaptions check below does not
            // see this draft as blocking.
            _manualCaptionDraftOpen = false;
            if (window.Cancelled || _windowClosed || VideoIsFullScreen || !window.Lines.Any())
            {
                return;
            }
            // A different project, a replaced trim state or another action that now blocks
            // authoring makes the draft stale, and it is not saved.
            if (!IsCurrentRecordingExportProject(project) || _videoTrimState != trim || !CanAuthorCaptions)
            {
                WinUiHelpers.ShowError(RootLayout.XamlRoot, LicenseText("VideoManualCaptionsStale"), LicenseText("VideoManualCaptionInspector"));
                return;
            }
            // Lines are placed from the playhead into kept video that no caption covers; a script that
            // does not fit is reported and nothing is saved.
            var keep = new RecordingTimeRange(trim.Trim.Start ?? 0, trim.Trim.End ?? OriginalVideoDuration());
            RecordingManualCaptions captions; int first;
            try
            {
                // Typed text is scheduled as a single caption and pasted scripts as multiple ones,
                // starting at the playhead mapped to source time; without a timeline the whole
                // kept range is the only free range.
                var paced = RecordingCaptionDraft.Schedule(string.Join('\n', window.Lines),
                    mode == RecordingCaptionDraftMode.Manual ? RecordingCaptionDraftMode.Single : RecordingCaptionDraftMode.Multiple,
                    SourcePositionForPlayback(_playbackSession?.Position ?? TimeSpan.Zero).TotalSeconds,
                    PlaybackTimeline?.PictureRanges(keep) ?? [keep],
                    trim.ManualCaptions.IndexedCaptions(OriginalSpeechCues()).Select(entry => entry.Cue).ToArray());
                (captions, first) = trim.ManualCaptions.WithAdded(paced);
            }
            catch (RecordingCaptionDraftException)
            {
                WinUiHelpers.ShowError(RootLayout.XamlRoot, LicenseText("ErrorManualCaptionsTooLong"), LicenseText("VideoManualCaptionInspector"));
                return;
            }
            SetBusy(true, LicenseText("VideoManualCaptionUnderstanding"));
            try
            {
                // The new captions are shown only if the same project is still shown.
                if (await SaveVideoEditAsync(project, trim with { ManualCaptions = captions }, "VideoManualCaptionSaveFailed")
                    && !_windowClosed && IsCurrentRecordingExportProject(project))
                {
                    UpdateVideoTimeline();
                    StatusText.Text = LicenseText("VideoManualCaptionSaved");
                    SelectTimelineCaption(first);
                }
            }
            finally { if (!_windowClosed) SetBusy(false); }
        }
        finally
        {
            // Clears the flag again on exit paths the earlier reset missed, such as an exception
            // from the dialog.
            if (!_windowClosed)
            {
                _manualCaptionDraftOpen = false;
                UpdateVideoTimeline();
                RefreshVideoFullScreenControls();
            }
        }
    }

    /// <summary>
    /// Null when nothing is selected or the selected item's tag is not a caption entry.
    /// </summary>
    private RecordingCaptionEntry? SelectedCaption => (VideoManualCaptionList.SelectedItem as ListViewItem)?.Tag as RecordingCaptionEntry?;

    private void InitializeVideoCaptionInspector()
    {
        SetAccessibleLabel(VideoInspectorCaptionsButton, "VideoInspectorCaptions");
        ToolTipService.SetPlacement(VideoInspectorCaptionsButton, Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Right);
        VideoCaptionsInspectorTitle.Text = LicenseText("VideoInspectorCaptions");
        SetAccessibleLabel(VideoManualCaptionList, "VideoInspectorCaptions");
        SetAccessibleLabel(VideoManualCaptionText, "VideoManualCaptionText");
        VideoSaveManualCaptionButton.Content = LicenseText("VideoManualCaptionSave");
        VideoUnlockManualCaptionButton.Content = LicenseText("VideoInspectorUnlock");
        VideoAddCaptionButton.Content = LicenseText("VideoAddCaption");
        VideoPasteCaptionScriptButton.Content = LicenseText("VideoPasteCaptionScript");
        // Ctrl+Enter is scoped to the caption text box.
        var save = new KeyboardAccelerator { Key = VirtualKey.Enter, Modifiers = VirtualKeyModifiers.Control, ScopeOwner = VideoManualCaptionText };
        save.Invoked += async (_, args) =>
        {
            // The shortcut saves only when the save button is enabled and the captions inspector
            // is open; otherwise it is left unhandled.
            if (VideoSaveManualCaptionButton.IsEnabled && _videoInspector == VideoInspector.Captions)
            {
                args.Handled = true;
                await SaveSelectedCaptionTextAsync();
            }
        };
        VideoManualCaptionText.KeyboardAccelerators.Add(save);
    }
}
