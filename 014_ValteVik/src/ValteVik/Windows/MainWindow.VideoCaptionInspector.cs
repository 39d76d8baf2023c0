/*
 * Drives the captions inspector of the project video view. It lists manual captions together with
 * the original speech cues (after any corrections), keeps the selected entry's text editor and its
 * Save and Unlock buttons in step, and draws caption blocks with drag handles on the timeline
 * track. The list is rebuilt only when one of its input objects is replaced, so repeated updates
 * with the same objects only refresh button states. Programmatic list changes run with
 * _bindingManualCaptions set, so the selection handler ignores them. Edits are committed by saving
 * a copy of the trim state with new manual captions or corrections through SaveVideoEditAsync,
 * then the timeline is redrawn.
 */
using System.Linq;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Text.Json;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Update;
using ValteVik.Windows.VideoCompositing;
using Rect = Windows.Foundation.Rect;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private void ResetVideoCaptionInspector()
    {
        // Clearing every cached reference makes the next UpdateVideoCaptionInspector treat all
        // inputs as changed and rebuild the list. The binding flag keeps the Items.Clear from
        // reaching the selection handler.
        _bindingManualCaptions = true;
        _shownManualCaptions = null;
        _shownCaptionClips = null;
        _shownCaptionMap = null;
        _shownOriginalSpeech = null;
        _shownCaptionCorrections = null;
        VideoManualCaptionList.Items.Clear();
        _bindingManualCaptions = false;
        ShowSelectedCaption();
    }

    private void VideoInspectorCaptions_Click(object sender, RoutedEventArgs args)
    {
        SetVideoInspector(VideoInspector.Captions);
        UpdateVideoCaptionInspector();
    }

    private void UpdateVideoCaptionInspector()
    {
        // Captions need a project video with a recording path and manual captions in the trim
        // state. Without them the tab button is hidden, and an open captions inspector falls back
        // to Steps.
        var manual = ShowingProjectVideo && _openedProject?.RecordingPath is not null ? _videoTrimState?.ManualCaptions : null;
        VideoInspectorCaptionsButton.Visibility = manual is null ? Visibility.Collapsed : Visibility.Visible;
        if (_videoInspector != VideoInspector.Captions) return;
        if (manual is null) { SetVideoInspector(VideoInspector.Steps); return; }

        var clips = _videoTrimState?.Clips;
        var timeline = BrowserPlaybackTimeline;
        var originalSpeech = OriginalSpeechCues();
        var corrections = _videoTrimState?.CaptionCorrections;
        // Corrections are layered over the original speech cues when present. Otherwise the raw
        // cues are listed.
        var captionSource = corrections?.Apply(originalSpeech) ?? originalSpeech;
        // Inputs are compared by reference, so an instance changed in place does not trigger a
        // rebuild; only a replaced object does.
        if (!ReferenceEquals(manual, _shownManualCaptions) || !ReferenceEquals(clips, _shownCaptionClips) ||
            !ReferenceEquals(timeline, _shownCaptionMap) ||
            !ReferenceEquals(originalSpeech, _shownOriginalSpeech) ||
            !ReferenceEquals(corrections, _shownCaptionCorrections))
        {
            var wasRecorded = SelectedCaption;
            var draft = VideoManualCaptionText.Text;
            int? selected = wasRecorded?.Index;
            // A non-negative index points into the speech cues. If their content changed, that
            // index may now name a different cue, so the selection is dropped. Negative (manual)
            // indexes survive, and a null index compares false here.
            if (selected >= 0 && !ReferenceEquals(originalSpeech, _shownOriginalSpeech) &&
                (_shownOriginalSpeech is null || !originalSpeech.SequenceEqual(_shownOriginalSpeech)))
                selected = null;
            _bindingManualCaptions = true; _shownManualCaptions = manual;
            _shownCaptionClips = clips;
            _shownCaptionMap = timeline; _shownOriginalSpeech = originalSpeech;
            _shownCaptionCorrections = corrections;
            VideoManualCaptionList.Items.Clear();
            var pictureSegments = timeline?.PictureSegments().ToArray();
            foreach (var entry in manual.IndexedCaptions(captionSource))
            {
                var range = new RecordingTimeRange(entry.Cue.Start, entry.Cue.End);
                // An entry overlapping no picture segment, or with no timeline map no clip, was
                // cut from the edit and is skipped. When both the map and the clips are null,
                // every entry is listed.
                if (pictureSegments is not null
                    ? !pictureSegments.Any(segment => segment.Intersect(range) is not null)
                    : clips is not null && !clips.Items.Any(clip => clip.Start < range.End && clip.End > range.Start)) continue;
                var item = new ListViewItem { Tag = entry, Content = new TextBlock { Text = entry.Cue.Text, TextWrapping = TextWrapping.WrapWholeWords, MaxLines = 2, TextTrimming = TextTrimming.CharacterEllipsis } };
                VideoManualCaptionList.Items.Add(item);
                // Restoring the selection while the binding flag is set selects the item without
                // triggering a seek.
                if (entry.Index == selected) VideoManualCaptionList.SelectedItem = item;
            }
            _bindingManualCaptions = false;
            // Unsaved editor text is kept only when the same index is still selected and its cue
            // text is unchanged. Otherwise the editor shows the stored text.
            var recordedUnchanged = wasRecorded is { } before && SelectedCaption is { } after && before.Index == after.Index && before.Cue.Text == after.Cue.Text;
            ShowSelectedCaption(recordedUnchanged ? draft : null);
        }
        RefreshManualCaptionSave();
    }

    private async void VideoManualCaptionList_SelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        // Programmatic selection changes return here. User selections clear any camera scene, show
        // the editor and then seek the preview.
        if (_bindingManualCaptions) return;
        if (SelectedCaption is not null) ClearSelectedCameraScene();
        ShowSelectedCaption();
        await SeekSelectedCaptionAsync();
    }

    private async Task SeekSelectedCaptionAsync()
    {
        // The entry is captured before the preview may load. After the await, the seek happens
        // only if the inspector, project and selected index still match, so a selection changed
        // during loading is not seeked to a stale cue.
        if (SelectedCaption is not { } entry || _openedProject is not { } project) return;
        if (_activeRecordingPreview is null && HasBrowserTutorial(project))
            await ShowBrowserTutorialPreviewAsync(project, false, false);
        if (_videoInspector == VideoInspector.Captions && IsCurrentRecordingExportProject(project) &&
            SelectedCaption is { } current && current.Index == entry.Index)
            SeekSourceVideoTimeline(CaptionPreviewTime(current.Cue, PlaybackTimeline), play: false);
    }

    /// <summary>
    /// Prefers the active preview's tutorial speech captions, then the playback captions' source
    /// cues. It returns an empty array rather than null.
    /// </summary>
    private IReadOnlyList<RecordingCaption> OriginalSpeechCues() =>
        _activeRecordingPreview?.Tutorial?.SourceSpeechCaptions ??
        _playbackCaptions?.SourceCues() ?? Array.Empty<RecordingCaption>();

    private void UpdateRecordingSpeech(bool refreshedSource = false)
    {
        // Runs only for browser tutorials whose trim state has both manual captions and
        // corrections. Original cues are passed only when refreshedSource is true, otherwise null.
        if (HasBrowserTutorial(_openedProject) && _videoTrimState is { ManualCaptions: { } manual, CaptionCorrections: { } corrections })
        {
            try
            {
                var original = refreshedSource ? _playbackCaptions?.SourceCues() ?? Array.Empty<RecordingCaption>() : null;
                _activeRecordingPreview?.UpdateCaptionEdits(manual, corrections, original);
            }
            catch (InvalidDataException) { StatusText.Text = LicenseText("BrowserTutorialPreviewFailed"); }
        }
        // Runs whether or not the preview update succeeded or threw.
        UpdateVideoTimeline();
    }

    /// <summary>
    /// Uses the source range of the first picture segment the cue overlaps, or the cue range itself
    /// without a map. The result is the start plus one 30 fps frame, capped at half the duration.
    /// For example, 10–12 gives about 10.033, and 10–10.02 gives 10.01, which stays inside the
    /// short cue.
    /// </summary>
    private static double CaptionPreviewTime(RecordingCaption cue, RecordingVideoTimeMap? timeline)
    {
        var range = new RecordingTimeRange(cue.Start, cue.End);
        var source = timeline?.PictureSegments().Select(segment => segment.Intersect(range))
            .FirstOrDefault(segment => segment is not null)?.Source ?? range;
        return source.Start + Math.Min(1 / 30d, source.Duration / 2);
    }

    private void ShowSelectedCaption(string? draft = null)
    {
        var caption = SelectedCaption;
        // In the captions inspector, picking a caption deselects any video clip and camera scene,
        // so only one kind of timeline item is selected at once.
        if (caption is not null && _videoInspector == VideoInspector.Captions)
        {
            _selectedVideoClipId = null;
            _selectedCameraSceneId = null;
            UpdateVideoTrackRows();
            UpdateCameraSceneSelection();
            DrawVideoClipMarkers();
        }
        VideoManualCaptionEditor.Visibility = caption is null ? Visibility.Collapsed : Visibility.Visible;
        VideoManualCaptionRange.Text = caption is { } selection
            ? FormatTrimBoundary(selection.Cue.Start) + " – " + FormatTrimBoundary(selection.Cue.End)
            : string.Empty;
        var text = draft ?? caption?.Cue.Text ?? string.Empty;
        // Text is written only when it differs, so an editor that already holds the same text is
        // not reassigned.
        if (VideoManualCaptionText.Text != text) VideoManualCaptionText.Text = text;
        RefreshManualCaptionSave();
        DrawTimelineCaptions();
        UpdateVideoClipControls();
    }

    private void VideoManualCaptionText_Changed(object sender, TextChangedEventArgs args) => RefreshManualCaptionSave();

    private void RefreshManualCaptionSave()
    {
        // Authoring rights enable add, paste and typing. Editing access swaps the Save button for
        // Unlock.
        var canEdit = CanEditVideo();
        var canAuthor = CanAuthorCaptions;
        VideoAddCaptionButton.IsEnabled = canAuthor; VideoPasteCaptionScriptButton.IsEnabled = canAuthor;
        VideoManualCaptionText.IsReadOnly = !canAuthor || !canEdit;
        VideoSaveManualCaptionButton.Visibility = canEdit ? Visibility.Visible : Visibility.Collapsed;
        VideoUnlockManualCaptionButton.Visibility = canEdit ? Visibility.Collapsed : Visibility.Visible;
        // Negative indexes are manual captions and are checked against the shown manual set.
        // Non-negative indexes are speech cues and are checked by the static corrections rule.
        // Each case also requires its shown collection to be non-null.
        VideoSaveManualCaptionButton.IsEnabled = canAuthor && canEdit &&
            SelectedCaption is { } selection &&
            (selection.Index < 0 ? _shownManualCaptions is not null : _shownCaptionCorrections is not null) &&
            (selection.Index < 0
                ? _shownManualCaptions!.CanChangeText(selection, VideoManualCaptionText.Text)
                : RecordingCaptionCorrections.CanChangeText(selection.Cue, VideoManualCaptionText.Text));
    }

    /// <summary>
    /// Only requests editing access. The returned result is not used here.
    /// </summary>
    private async void UnlockVideoManualCaption_Click(object sender, RoutedEventArgs args) => await RequireVideoEditingAccessAsync();

    private async void SaveVideoManualCaption_Click(object sender, RoutedEventArgs args) => await SaveSelectedCaptionTextAsync();

    private void ClearCaptionSelection()
    {
        if (SelectedCaption is null) return;
        // The selection is cleared under the binding flag so no seek runs, then the editor is
        // hidden through ShowSelectedCaption.
        _bindingManualCaptions = true;
        VideoManualCaptionList.SelectedItem = null;
        _bindingManualCaptions = false;
        ShowSelectedCaption();
    }

    private async Task DeleteSelectedManualCaptionAsync()
    {
        // Only manual captions (negative index) can be deleted. After awaiting access, the project
        // must still be current and the trim state the same instance, so a state replaced during
        // the prompt is not overwritten.
        if (!HasCaptionSelection || !CanAuthorCaptions || SelectedCaption is not { } selection ||
            selection.Index >= 0 || _videoTrimState is not { ManualCaptions: { } captions } state ||
            _openedProject is not { } project ||
            !await RequireVideoEditingAccessAsync() || !IsCurrentRecordingExportProject(project) ||
            !ReferenceEquals(_videoTrimState, state)) return;
        var committedCaptions = captions.Without(selection.Index);
        if (await SaveVideoEditAsync(project, state with { ManualCaptions = committedCaptions },
            "VideoManualCaptionSaveFailed")) UpdateVideoTimeline();
    }

    private async Task SaveSelectedCaptionTextAsync()
    {
        if (!CanAuthorCaptions || SelectedCaption is not { } selection ||
            _videoTrimState is not { } state || _openedProject is not { } project) return;
        var text = VideoManualCaptionText.Text;
        // A speech cue's text is not edited in place. The change is stored as a correction keyed
        // by its index and original cue.
        if (selection.Index >= 0)
        {
            if (state.CaptionCorrections is not { } corrections ||
                !RecordingCaptionCorrections.CanChangeText(selection.Cue, text)) return;
            var committedCorrections = corrections.WithText(selection.Index, selection.Cue, text);
            if (await SaveVideoEditAsync(project, state with { CaptionCorrections = committedCorrections },
                "VideoManualCaptionSaveFailed")) UpdateVideoTimeline();
            return;
        }
        // Manual captions, with negative indexes, are rewritten directly in the manual caption
        // set.
        if (state.ManualCaptions is not { } manual || !manual.CanChangeText(selection, text)) return;
        var committedCaptions = manual.WithText(selection.Index, text);
        if (await SaveVideoEditAsync(project, state with { ManualCaptions = committedCaptions },
            "VideoManualCaptionSaveFailed")) UpdateVideoTimeline();
    }

    /// <summary>
    /// True when a recording exists and there is at least one manual caption or speech cue.
    /// </summary>
    private bool HasTimelineCaptions => _openedProject?.RecordingPath is not null &&
        (_videoTrimState?.ManualCaptions?.Items.Count > 0 ||
         OriginalSpeechCues().Count > 0);

    private static SolidColorBrush CaptionBrush(byte a, byte r, byte g, byte b) =>
        new(global::Windows.UI.Color.FromArgb(a, r, g, b));

    private void AddCaptionTrackHeader()
    {
        // Adds a button to the track label column, level with the caption track, that opens the
        // captions inspector.
        var caption = new Button { Width = 59, Height = CaptionTrackHeight,
            Content = new FontIcon { Glyph = "\uED1E", FontSize = 11 }, Padding = new Thickness(0), BorderThickness = new Thickness(0),
            HorizontalContentAlignment = HorizontalAlignment.Center };
        SetAccessibleLabel(caption, "VideoInspectorCaptions"); caption.Click += VideoInspectorCaptions_Click;
        Canvas.SetTop(caption, CaptionTrackTop);
        VideoTimelineTrackLabels.Children.Add(caption);
    }

    private void DrawTimelineCaptions()
    {
        if (VideoTimelineCaptionClips is null || !ShowingProjectVideo) return;
        VideoTimelineCaptionClips.Children.Clear();
        // Children.Clear has already detached the outline canvas, so the reference is dropped and
        // DrawCaptionDragOutline recreates it.
        _captionDragOutline = null;
        if (!HasTimelineCaptions || _videoTrimState?.ManualCaptions is not { } manual || _videoTimelineViewport.Duration <= 0) return;
        // The lane is inset 14 px on each side, so 14 + width + 14 equals the content width.
        var width = _videoTimelineViewport.ContentWidth - 28;
        DrawTimelineRectangle(14, CaptionTrackTop, width, CaptionTrackHeight, CaptionLaneBrush, VideoTimelineCaptionClips);
        int? selected = SelectedCaption?.Index;
        var picture = BrowserPlaybackTimeline?.PictureSegments().ToArray();
        var originalSpeech = OriginalSpeechCues();
        // OrderBy sorts false before true, so the selected entry is drawn last and its blocks and
        // handles sit on top.
        foreach (var entry in manual.IndexedCaptions(_videoTrimState.CaptionCorrections?.Apply(originalSpeech) ?? originalSpeech).OrderBy(entry => entry.Index == selected))
        {
            var ranges = CaptionTrackSpans(new RecordingTimeRange(entry.Cue.Start, entry.Cue.End), picture);
            var active = selected == entry.Index;
            foreach (var range in ranges)
            {
                var start = _videoTimelineViewport.XAt(range.Start); var end = _videoTimelineViewport.XAt(range.End);
                var block = new Border
                {
                    Width = Math.Max(1, end - start - 1), Height = CaptionTrackHeight, CornerRadius = new CornerRadius(4),
                    Background = active ? CaptionSelectedFill : CaptionFill,
                    Padding = new Thickness(7, 0, 7, 0),
                    Child = new TextBlock { Text = entry.Cue.Text.ReplaceLineEndings(" "), FontSize = 11, MaxLines = 1, TextTrimming = TextTrimming.CharacterEllipsis,
                        VerticalAlignment = VerticalAlignment.Center, IsHitTestVisible = false }
                };
                AutomationProperties.SetName(block, LicenseText("VideoCaptionTimelineItem", entry.Cue.Text,
                    FormatTrimBoundary(range.Start), FormatTrimBoundary(range.End)));
                ToolTipService.SetToolTip(block, entry.Cue.Text + "\n" + LicenseText("VideoCaptionTimelineMove"));
                block.PointerPressed += (_, e) => BeginVideoCaptionDrag(entry, CaptionGesture.Move, e);
                Canvas.SetTop(block, CaptionTrackTop); Canvas.SetLeft(block, start); VideoTimelineCaptionClips.Children.Add(block);
            }
            // A cue split by cuts gets its start handle on the first span and its end handle on
            // the last. Each handle is sized to the width of its span.
            if (active && ranges.Count > 0)
            {
                var first = ranges[0]; var last = ranges[^1];
                var firstStart = _videoTimelineViewport.XAt(first.Start); var lastEnd = _videoTimelineViewport.XAt(last.End);
                AddCaptionHandle(entry, firstStart, _videoTimelineViewport.XAt(first.End) - firstStart,
                    CaptionGesture.Start, first.Start);
                AddCaptionHandle(entry, lastEnd, lastEnd - _videoTimelineViewport.XAt(last.Start),
                    CaptionGesture.End, last.End);
            }
        }
        DrawCaptionDragOutline();
    }

    /// <summary>
    /// Without a picture map, the cue range is returned when its duration is positive. With a map,
    /// each overlapping segment contributes its output range, so a cue crossing a cut yields
    /// several pieces and a fully cut cue yields none.
    /// </summary>
    private static IReadOnlyList<RecordingTimeRange> CaptionTrackSpans(
        RecordingTimeRange range, IReadOnlyList<RecordingVideoSegment>? picture) => picture is null
            ? range.Duration > 0 ? new[] { range } : Array.Empty<RecordingTimeRange>()
            : picture.Select(segment => segment.Intersect(range)).OfType<RecordingVideoSegment>()
                .Select(fragment => fragment.OutputRange()).ToArray();

    private void DrawCaptionDragOutline()
    {
        // With no drag in progress, the outline canvas is emptied but kept for reuse.
        if (_videoCaptionDrag?.Range is not { } range)
        {
            _captionDragOutline?.Children.Clear();
            return;
        }
        if (_captionDragOutline is null)
        {
            // Created on demand over the caption track. It is not hit-testable, so pointer presses
            // still reach the caption blocks beneath.
            _captionDragOutline = new Canvas { Width = _videoTimelineViewport.ContentWidth, Height = CaptionTrackHeight,
                IsHitTestVisible = false };
            Canvas.SetTop(_captionDragOutline, CaptionTrackTop);
            VideoTimelineCaptionClips!.Children.Add(_captionDragOutline);
        }
        _captionDragOutline.Children.Clear();
        var picture = BrowserPlaybackTimeline?.PictureSegments().ToArray();
        // The dragged range is split at cuts in the same way as the caption blocks, so the outline
        // matches where the caption would land.
        foreach (var part in CaptionTrackSpans(range, picture))
        {
            var start = _videoTimelineViewport.XAt(part.Start);
            var rectangle = new Border { Width = Math.Max(1, _videoTimelineViewport.XAt(part.End) - start),
                Height = CaptionTrackHeight, CornerRadius = new CornerRadius(4), BorderThickness = new Thickness(1),
                BorderBrush = App.AccentTextBrush };
            Canvas.SetLeft(rectangle, start);
            _captionDragOutline.Children.Add(rectangle);
        }
    }
}
