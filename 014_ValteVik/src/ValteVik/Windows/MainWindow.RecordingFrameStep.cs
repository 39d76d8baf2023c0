/*
 * Captures the frame shown at the current playback position of the original screen recording and
 * stores it as a new step, as a split of the selected step or as the selected step's replacement
 * screenshot, then applies one numeric inspector field to the selected video placement. The frame
 * path pauses playback, clamps the position, reads and PNG-encodes the frame and hands it to
 * ProjectManifestStore. Between awaited stages it rechecks the captured navigation revision and
 * the selected step. _recordingStepEdit holds the edited step and its cancellation source until
 * the finally block clears it.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Windows.Project;
using ValteVik.Windows.Services;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private async Task ExtractRecordingFrameStepAsync(RecordingFrameStepAction action)
    {
        var project = _openedProject;
        var session = _playbackSession;
        if (!CanEditVideoFrameStep() || project is null || session is null || ProjectPlayer.MediaPlayer is null) return;

        // Add needs no selected step; Split and Replace stop silently when no step is selected.
        var stepId = action == RecordingFrameStepAction.Add ? null : SelectedRecordingActionStepId();
        if (action != RecordingFrameStepAction.Add && stepId is null) return;

        ProjectPlayer.MediaPlayer.Pause();
        var duration = OriginalVideoDuration();
        var sourcePosition = SourcePositionForPlayback(session.Position).TotalSeconds;
        if (!double.IsFinite(sourcePosition) || sourcePosition < 0)
        {
            StatusText.Text = LicenseText("RecordingFrameStepTimeUnavailable");
            return;
        }
        // Keeps the requested time at least 1/600 s before the end, e.g. duration 10 s and source
        // 12 s gives 9.99833 s; Math.Max stops the bound going negative for very short videos.
        var position = TimeSpan.FromSeconds(Math.Min(sourcePosition, Math.Max(0, duration - 1d / 600)));
        // Later TryGetRecordingStepView calls compare against this revision, so results are
        // dropped if the user navigated away meanwhile.
        var revision = _projectNavigationRevision;
        // Linked to the window lifetime token, so closing cancels the work; it is also cancelled
        // locally when the selected step changes.
        using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(_lifetimeCancellation.Token);
        _recordingStepEdit = (stepId, cancellation);
        var cancellationToken = cancellation.Token;
        try
        {
            UpdateVideoFrameStepControls();
            StatusText.Text = LicenseText("RecordingFrameStepExtracting");
            var recording = _editorRecording?.Original;
            // Extraction only proceeds when the original recording's file is current; otherwise
            // the preview is invalidated and nothing is saved.
            if (recording is not { File.IsCurrent: true })
            {
                InvalidateChangedRecordingPreview();
                return;
            }

            ProjectFileFingerprint? oldScreenshot;
            // For Replace, the existing screenshot is fingerprinted before extraction and passed
            // to the store as the expected old content.
            if (action == RecordingFrameStepAction.Replace
                && stepId is { } id
                && project.ScreenshotPaths.TryGetValue(id, out var path)
                && ProjectMediaVersion.Read(path) is { } screenshotVersion)
            {
                oldScreenshot = await ProjectFileFingerprint.CaptureAsync(path, screenshotVersion, cancellationToken);
            }
            else
            {
                oldScreenshot = null;
            }

            using var reader = await RecordingFrameReader.OpenScreenAsync(recording, cancellationToken);
            var frame = await reader.ReadDisplayedFrameAsync(position, cancellationToken);
            if (!TryGetRecordingStepView(project, revision, out _)) return;
            // If another step was selected during the read, cancelling makes the next line throw,
            // and the catch below reports the no-selection message.
            if (stepId is { } editedStepId && SelectedRecordingActionStepId() != editedStepId) cancellation.Cancel();
            cancellationToken.ThrowIfCancellationRequested();
            if (frame is null)
            {
                StatusText.Text = LicenseText("RecordingFrameStepFailed", LicenseText("RecordingFrameStepTimeUnavailable"));
                return;
            }

            using var encoded = await frame.EncodePngAsync(cancellationToken);
            if (!TryGetRecordingStepView(project, revision, out _)) return;
            if (stepId is { } savedStepId && SelectedRecordingActionStepId() != savedStepId) cancellation.Cancel();
            cancellationToken.ThrowIfCancellationRequested();
            using var screenshot = encoded.AsStreamForRead();
            // Records the frame's own recording time and upright size, which can differ from the
            // requested position.
            var savedFrame = new RecordingStepFrame(frame.RecordingTime.TotalSeconds, frame.UprightSize.Item1, frame.UprightSize.Item2);
            var reason = LicenseText("RecordingFrameStepAuthorReason");
            var saved = action switch
            {
                RecordingFrameStepAction.Split => await ProjectManifestStore.SplitRecordingFrameStepAsync(
                    project, recording, stepId!.Value, savedFrame, ReadLocalizedTemplate("RecordingFrameStepSplitTitle"), reason, screenshot, cancellationToken),
                RecordingFrameStepAction.Replace => await ProjectManifestStore.ReplaceRecordingStepScreenshotAsync(
                    project, recording, stepId!.Value, oldScreenshot, LicenseText("RecordingFrameStepReplaceReason"), screenshot, cancellationToken, savedFrame),
                _ => await ProjectManifestStore.AddRecordingFrameStepAsync(
                    project, recording, savedFrame, LicenseText("RecordingFrameStepTitle"), reason, screenshot, cancellationToken)
            };
            if (!TryGetRecordingStepView(project, revision, out var savedProject)) return;
            // A null result means the store made no change; the message depends on the action.
            if (saved is null)
            {
                var message = action switch
                {
                    RecordingFrameStepAction.Replace => "RecordingFrameStepChanged",
                    RecordingFrameStepAction.Split => "RecordingFrameStepSplitTime",
                    _ => "RecordingFrameStepTimeUnavailable"
                };
                // The recording is opened and released before the status is set, so if opening
                // throws a handled exception, that handler reports it instead of this message.
                await using (await recording.OpenReadAsync(cancellationToken))
                {
                    if (TryGetRecordingStepView(project, revision, out savedProject))
                        StatusText.Text = LicenseText("RecordingFrameStepFailed", LicenseText(message));
                }
                return;
            }

            // The step id is cleared once the step is saved, while the cancellation source stays
            // until finally.
            _recordingStepEdit = (null, cancellation);
            // Copies the paths and adds or overwrites the entry for the saved step.
            var screenshotPaths = new Dictionary<Guid, string>(savedProject.ScreenshotPaths) { [saved.StepId] = saved.ScreenshotPath };
            // Replace keeps the list's current selection; Add and Split select the saved step.
            var selectedStepId = action == RecordingFrameStepAction.Replace && ProjectStepList.SelectedItem is ProjectStepItem selectedStep
                ? selectedStep.Id
                : saved.StepId;
            savedProject = savedProject with { Manifest = saved.Saved, ScreenshotPaths = screenshotPaths };
            var changedMessage = action switch
            {
                RecordingFrameStepAction.Replace => "RecordingFrameStepReplaced",
                RecordingFrameStepAction.Split => "RecordingFrameStepSplitDone",
                _ => "RecordingFrameStepAdded"
            };
            PresentRecordingStepChange(savedProject, saved.Previous, saved.Screenshots, selectedStepId, changedMessage);
            await RefreshProjectLibraryAsync();
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            if (!_lifetimeCancellation.IsCancellationRequested && TryGetRecordingStepView(project, revision, out project))
                StatusText.Text = LicenseText("RecordingFrameStepFailed", LicenseText("RecordingFrameStepNoSelection"));
        }
        catch (ProjectFileContentChangedException)
        {
            if (TryGetRecordingStepView(project, revision, out project))
                StatusText.Text = LicenseText("RecordingFrameStepFailed", LicenseText("RecordingFrameStepChanged"));
        }
        catch (Exception exception) when (exception is IOException or InvalidDataException or UnauthorizedAccessException or InvalidOperationException
            or ArgumentException or JsonException or COMException or NotImplementedException or NotSupportedException or DllNotFoundException or EntryPointNotFoundException)
        {
            if (TryGetRecordingStepView(project, revision, out project))
                StatusText.Text = LicenseText("RecordingFrameStepFailed", exception.Message);
        }
        finally
        {
            _recordingStepEdit = null;
            // The controls are refreshed on every exit path except after the window has closed.
            if (!_windowClosed) UpdateVideoFrameStepControls();
        }
    }

    private async Task ApplyVideoPlacementFieldAsync(double value, NumberBox field)
    {
        // Skipped while the inspector is being filled with values, when placements can't be
        // edited, or when the placement's asset is missing from the media library.
        if (_showingPlacementValues || !CanEditVideoPlacements || SelectedVideoPlacement is not { } placement
            || _videoTrimState?.MediaLibrary?.Assets.FirstOrDefault(asset => asset.Id == placement.AssetId) is not { } asset) return;
        // Since && binds tighter than ||, non-finite values are rejected for every field, and zero
        // or negative values only for width and height.
        if (!double.IsFinite(value) || value <= 0 && (field == VideoPlacementWidth || field == VideoPlacementHeight))
        {
            ShowVideoMediaMessage("VideoPlacementValues");
            _shownPlacementFields = null;
            UpdateVideoMediaInspector();
            return;
        }
        var duration = OriginalVideoDuration();
        var canvas = VideoPlacementCanvas;
        var current = placement.Fit(canvas.Width, canvas.Height, asset);
        if (current.Width <= 0 || current.Height <= 0) return;
        var changed = placement;
        if (field == VideoPlacementStart)
        {
            // The start is clamped so the placement keeps its length: duration 20, length 5, value
            // 18 gives start 15 and end 20.
            var start = Math.Clamp(value, 0, Math.Max(0, duration - placement.Duration));
            changed = placement with { Start = start, End = Math.Min(duration, start + placement.Duration) };
        }
        else if (field == VideoPlacementLength)
        {
            var remaining = duration - placement.Start;
            // Length is capped by the time left and by the asset duration, or by the video
            // duration when the asset's is unknown, with a floor of 0.033 s unless the cap is
            // lower: start 8, duration 10, asset 5 gives a cap of 2, so 0.01 becomes 0.033.
            var maximum = Math.Min(remaining, asset.Duration ?? duration);
            if (maximum > 0)
                changed = placement with { End = placement.Start + Math.Clamp(value, Math.Min(maximum, 0.033), maximum) };
        }
        else
        {
            // X and Y are converted from canvas units to fractions; width and height become a
            // scale factor, e.g. a fractional width of 0.5 on a 1920 canvas is 960, so a value of
            // 480 gives 0.5.
            var rect = field == VideoPlacementX
                ? RecordingMediaPlacement.Move(current, value / canvas.Width, current.Y)
                : field == VideoPlacementY ? RecordingMediaPlacement.Move(current, current.X, value / canvas.Height)
                : RecordingMediaPlacement.Resize(current, field == VideoPlacementWidth ? value / (current.Width * canvas.Width) : value / (current.Height * canvas.Height));
            changed = placement with { Rect = rect };
        }
        // An unchanged value only refreshes the inspector; clearing _shownPlacementFields ensures
        // the fields are shown again.
        if (changed == placement)
        {
            _shownPlacementFields = null;
            UpdateVideoMediaInspector();
            return;
        }
        // The flag tells the commit whether the start time was the edited field.
        await CommitVideoPlacementAsync(changed, asset, field == VideoPlacementStart);
        _shownPlacementFields = null;
        UpdateVideoMediaInspector();
    }
}
