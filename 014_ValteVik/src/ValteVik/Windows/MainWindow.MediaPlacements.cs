/*
 * Placement edits reach disk by copying the current trim state with a changed placement list and
 * saving it through SaveVideoPlacementAsync. Commit updates an existing placement and then selects
 * it. Remove deletes the selected placement and then clears the selection. Selection, inspector,
 * preview and clip controls change only after a save reports success. ResetVideoPlacements drops
 * the cached placement, drag and display state when the project view is torn down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using ValteVik.Contracts;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private async Task CommitVideoPlacementAsync(
        RecordingMediaPlacement item,
        RecordingMediaAsset asset,
        bool seek = false,
        RecordingMediaFile? input = null)
    {
        // Commit only updates a placement whose Id is already in the list; an unknown Id, a locked
        // editor or a missing project makes the call a silent no-op.
        if (!CanEditVideoPlacements
            || _videoTrimState?.Placements is not { } placements
            || placements.Items.All(existing => existing.Id != item.Id)
            || _openedProject is not { } project)
        {
            return;
        }

        var state = _videoTrimState;
        try
        {
            // When a source file is supplied, its RequireCurrent check is passed down as the
            // publish gate, so the save can be refused if that file is no longer current.
            Action? authorizePublish = input is { } file ? file.RequireCurrent : null;
            // placements.Set runs inside the try, so an InvalidDataException it throws while
            // validating against the source duration is shown to the user like a failed save.
            if (await SaveVideoPlacementAsync(project, state with
            {
                Placements = placements.Set(item, asset, OriginalVideoDuration()),
            }, authorizePublish))
                SelectVideoPlacement(item, seek);
        }
        catch (InvalidDataException error)
        {
            ShowVideoMediaMessage("VideoPlacementFailed", error.Message);
        }
    }

    private async Task RemoveSelectedVideoPlacementAsync()
    {
        if (!CanEditVideoPlacements
            || SelectedVideoPlacement is not { } item
            || _openedProject is not { } project
            || _videoTrimState?.Placements is not { } placements)
        {
            return;
        }

        var state = _videoTrimState;
        // The selection is cleared only after the save succeeds; on failure the removed placement
        // stays selected and visible.
        if (await SaveVideoPlacementAsync(project, state with { Placements = placements.Remove(item.Id) }))
        {
            _selectedVideoPlacement = null;
            UpdateVideoMediaInspector();
            DrawVideoPlacementPreview(_playbackSession);
            UpdateVideoClipControls();
        }
    }

    private Task<bool> SaveVideoPlacementAsync(
        OpenedProject project,
        RecordingTrimState state,
        Action? authorizePublish = null)
    {
        // Hiding the feedback first keeps a message from an earlier attempt from lingering next to
        // a new result.
        VideoMediaFeedback.Visibility = Visibility.Collapsed;
        return SaveVideoEditAsync(
            project,
            state,
            "VideoPlacementFailed",
            true,
            true,
            error => ShowVideoMediaMessage("VideoPlacementFailed", error),
            authorizePublish: authorizePublish);
    }

    private void SelectVideoPlacement(RecordingMediaPlacement item, bool seek)
    {
        _selectedVideoPlacement = item.Id;
        // Clip and caption selections are cleared so only one kind of timeline item is selected at
        // a time.
        SetSelectedVideoClip(null);
        ClearCaptionSelection();
        if (seek)
        {
            // Playback time is mapped back to source time before the range test. For example, with
            // a range of 5–8 s and the source at 3 s, the playhead jumps to Start.
            var position = SourcePositionForPlayback(_playbackSession?.Position ?? TimeSpan.Zero).TotalSeconds;
            var range = item.Range;
            if (!range.Contains(position))
                SeekSourceVideoTimeline(item.Start);
        }
        UpdateVideoMediaInspector();
        DrawVideoPlacementPreview(_playbackSession);
        UpdateVideoClipControls();
    }

    private void ResetVideoPlacements()
    {
        _draggingRecordingAsset = null;
        _selectedVideoPlacement = null;
        _shownVideoPlacements = null;
        _shownPlacementLibrary = null;
        _shownPlacementFields = null;
        ClearVideoPlacementPreview();
        // The row panel is left alone once the window is closed.
        if (!_windowClosed)
            VideoPlacementRows.Children.Clear();
    }
}
