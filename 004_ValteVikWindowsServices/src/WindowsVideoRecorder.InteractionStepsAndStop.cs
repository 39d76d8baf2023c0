using System.Diagnostics;
using ValteVik.Contracts;
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Services;

public sealed partial class WindowsVideoRecorder
{
    public Task<bool> PauseAsync(CancellationToken cancellationToken = default) =>
        SetPausedAsync(true, cancellationToken);

    public Task<bool> ResumeAsync(CancellationToken cancellationToken = default) =>
        SetPausedAsync(false, cancellationToken);

    /// <summary>Writes one observed interaction as a draft step: its screenshot when the frame
    /// shows it, its target, and the local planner's caption; then publishes and schedules the
    /// optional live plan.</summary>
    private async Task<CaptureStep?> RecordInteractionAsync(
        ObservedInteraction interaction, CaptureStepText stepText, RecordingRequest request,
        Guid? sessionID = null, CancellationToken cancellationToken = default)
    {
        // All manifest changes are serialized through this gate, so two steps never save over each
        // other.
        await _manifestWriteGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Interactions that arrive while stopping or paused, after disposal, or from an
            // earlier session are dropped rather than written.
            if (_stopping || _disposed || _paused || _recorder is null ||
                _manifest is not { IsFinished: false } manifest ||
                sessionID is { } expected && manifest.Id != expected ||
                _projectDirectory is not { } directory)
            {
                return null;
            }
            var stepID = Guid.NewGuid();
            // The screenshot may be null. DisplayFrame then falls back to the request's frame and,
            // failing that, the interaction's own frame.
            var screenshot = TryCaptureStepScreenshot(directory, stepID, request, interaction);
            var step = new CaptureStep
            {
                Id = stepID,
                Kind = interaction.Kind,
                Target = ToActionTarget(interaction, stepText),
                CapturedAt = interaction.CapturedAt,
                RecordingTime = interaction.RecordingTime,
                ScreenshotFile = screenshot?.File,
                DisplayID = 0,
                DisplayFrame = screenshot?.Frame ?? ReadScreenshotFrame(request) ?? interaction.DisplayFrame,
                ScaleFactor = 1,
                ActionPoint = interaction.Point,
                DragEndPoint = interaction.DragEndPoint,
                TypingIntent = interaction.TypingIntent,
                KeyboardShortcut = interaction.KeyboardShortcut,
                OutcomeTarget = interaction.Outcome is { } outcome ? ToActionTarget(outcome, stepText) : null,
                IsOutcomeUnchangedConfirmed = interaction.SelectionUnchanged,
                Title = stepText.TargetLabel(interaction),
                Caption = string.Empty,
                IsSkipped = false,
                IsFramed = request.FramesNewSteps && interaction.HasSpecificTarget,
                FramingTightness = request.Options.FramingTightness,
                ShowsClickHighlight = request.Options.HighlightsActions && interaction.Point is not null,
                Annotations = []
            };
            // The planner runs over the whole step list with the new step added, so earlier steps
            // may change as well.
            var planned = _localDocumentPlanner.PlanDesktopCapture(
                manifest with { Steps = [.. manifest.Steps, step] }).Session;
            var updated = planned with { UpdatedAt = DateTimeOffset.UtcNow };
            // Saved before _manifest is replaced, so if the save fails the in-memory manifest
            // stays at the last saved state.
            await SaveManifestAsync(updated, cancellationToken).ConfigureAwait(false);
            _manifest = updated;
            PublishStepUpdate(updated);
            ScheduleLivePlanning(updated);
            // Returns the planner's version of the step, or null if planning removed it.
            return updated.Steps.FirstOrDefault(saved => saved.Id == stepID);
        }
        finally
        {
            _manifestWriteGate.Release();
        }
    }

    /// <summary>Stops input and planning first, then the native recorder; verifies the video,
    /// appends the keystroke/cursor tracks and the camera track, probes the microphone audio and
    /// saves the finished manifest. The recorder is released whatever fails.</summary>
    private async Task<RecordingStopResult> StopCoreAsync(CancellationToken cancellationToken)
    {
        // Fails before any state is touched when no recording is active.
        var recorder = _recorder ?? throw new InvalidOperationException("No recording is active.");
        var completion = _completion?.Task ?? Task.CompletedTask;
        var videoPath = _videoPath!;
        var options = _activeCaptureOptions;
        try
        {
            Task pendingEdit;
            // The pending edit is read under the same lock that the edit requests use.
            lock (_stepEditRequestGate)
            {
                pendingEdit = _pendingStepEdit;
            }
            var keystrokeTrackFailed = false;
            try
            {
                // Flushing comes before _stopping is set, because RecordInteractionAsync refuses
                // new steps once it is set. A failed flush is only logged, and the stop goes on.
                await Task.WhenAll(
                    _interactionMonitor?.FlushAsync() ?? Task.CompletedTask,
                    _keyboardInteractionMonitor?.FlushAsync() ?? Task.CompletedTask).ConfigureAwait(false);
            }
            catch (Exception error)
            {
                Trace.TraceWarning("Could not flush the capture input monitors: {0}", error.Message);
            }
            await WaitForStepEditCompletionAsync(pendingEdit).ConfigureAwait(false);
            _stopping = true;
            await StopInteractionMonitorsAsync().ConfigureAwait(false);
            StopLivePlanning();
            // The stopwatch time is the fallback duration when the video cannot report one.
            _elapsed.Stop();
            var elapsed = _elapsed.Elapsed;
            var cameraInterrupted = CameraInterrupted;
            // An interrupted camera keeps the finalization that already started. Otherwise
            // finalization starts here, alongside the video stop.
            var camera = _interruptedCameraFinalization ?? _cameraRecording?.FinalizeAsync(cancellationToken);
            var cameraPath = _cameraRecording?.Path;
            FinalizedRecordingFile? video = null;
            Exception? videoError = null;
            try
            {
                video = await RecordingFinalization.FinishAsync(videoPath, completion, () =>
                {
                    lock (_nativeRecorderGate)
                    {
                        // Stopping under the native gate keeps Stop from overlapping other calls
                        // that hold this gate.
                        recorder.Stop();
                    }
                }, token: cancellationToken).ConfigureAwait(false);
            }
            catch (Exception error) when (RecordingFinalization.IsMediaError(error))
            {
                // The stop error is kept for the manifest, and recovery may still produce a usable
                // file or return null.
                videoError = error;
                video = await RecordingFinalization.RecoverAfterStopAsync(videoPath, cancellationToken).ConfigureAwait(false);
            }
            // The native recorder is released before the camera wait, so a slow camera does not
            // hold it.
            ReleaseNativeRecorder();
            var cameraFinalized = await FinishOptionalCameraAsync(camera).ConfigureAwait(false);
            var fingerprint = video?.Fingerprint;
            // The container's duration in seconds wins over the stopwatch.
            var duration = video?.Duration is { } seconds ? TimeSpan.FromSeconds(seconds) : elapsed;
            var cursorTrackFailed = false;
            if (video is not null)
            {
                List<RecordingKeystrokeSample> keys;
                lock (_stepEditRequestGate)
                {
                    keys = [.. _recordedKeys];
                }
                try
                {
                    // A null result keeps the previous fingerprint.
                    fingerprint = await RecordingInputTracks.AppendConfirmedAsync(
                        videoPath, keys, _cursorCapture?.Samples, options.EditableCursor, duration,
                        fingerprint, cancellationToken).ConfigureAwait(false) ?? fingerprint;
                }
                catch (Exception error) when (RecordingFinalization.IsMediaError(error))
                {
                    Trace.TraceWarning("Could not attach the keystroke and cursor tracks: {0}", error.Message);
                    // Failure is reported only for tracks that had something to attach.
                    keystrokeTrackFailed = keys.Count > 0;
                    cursorTrackFailed = _cursorCapture is not null;
                }
            }
            var cameraTrackMissing = false;
            string? cameraRecoveryPath = null;
            if (options.RecordsCamera)
            {
                // Without a fingerprint or camera file, the track counts as missing. The raw
                // camera file is offered for recovery only if it still exists.
                var combined = fingerprint is null || cameraPath is null ? null : await SaveCameraTrackAsync(
                    videoPath, cameraPath, cameraFinalized, _cameraDelay, duration, fingerprint,
                    cancellationToken).ConfigureAwait(false);
                fingerprint = combined ?? fingerprint;
                cameraTrackMissing = combined is null;
                cameraRecoveryPath = combined is null && cameraPath is not null && File.Exists(cameraPath) ? cameraPath : null;
            }
            var audio = !options.RecordsMicrophone ? RecordingAudioStatus.Disabled
                : video is null ? RecordingAudioStatus.Unavailable
                : RecordingAudioProbe.Verify(videoPath, cancellationToken);
            var manifest = await SaveFinishedRecordingManifestAsync(video, elapsed, videoError, cancellationToken)
                .ConfigureAwait(false);
            await AppendAppLogAsync($"Recording stopped after {elapsed.TotalSeconds:0.0} s; audio {audio}.")
                .ConfigureAwait(false);
            // The fingerprint is reported only when a video file exists.
            return new RecordingStopResult(videoPath, duration, keystrokeTrackFailed,
                audio, cameraTrackMissing, cameraRecoveryPath, cursorTrackFailed, options.CaptionLanguageFor(audio))
            {
                FinalizedManifest = manifest,
                RecordingFingerprint = video is null ? null : fingerprint,
                RecoveredAfterStopError = video?.RecoveredAfterStopError == true,
                CameraInterrupted = cameraInterrupted
            };
        }
        finally
        {
            // Reset runs on every path, so a failed stop still leaves the recorder ready for a new
            // session.
            _elapsed.Reset();
            ReleaseRecorder();
            _manifest = null;
            _projectDirectory = null;
            _videoPath = null;
        }
    }
}
