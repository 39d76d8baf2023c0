/*
 * Produces edited outputs of a recording: a video file, using the settings' extension or ".mp4",
 * or a SubRip captions file. Both paths load project edits while a confirmed edit state is held
 * and publish through ExportPublisher.PublishRecordingAsync to a staging file. Paid access is
 * checked on entry, again inside the staging callback, and through the authorisation callback
 * given to the publisher. For video, the plan is checked against the source's tracks and audio
 * probe before the caller's render delegate writes the staging file. The result is then validated
 * against the timeline duration, the expected audio and the output canvas.
 */
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Export;

public static class TrimmedRecordingExporter
{
    /// <summary>
    /// Composes the timeline and audio from the project, decodes the original video and publishes
    /// a new MP4.
    /// </summary>
    public static async Task SaveAsync(
        string recordingPath,
        double sourceDuration,
        string destinationPath,
        bool includeCaptions,
        Func<ExportEntitlement> currentEntitlement,
        Func<string, TrimmedRecordingExportPlan, string, CancellationToken, Task> render,
        CancellationToken cancellationToken = default,
        Func<string, CancellationToken, Task<double>>? audioDuration = null,
        Func<IReadOnlyList<RecordingMediaRenderItem>, CancellationToken, Task<bool>>? placedAudio = null,
        RecordingVideoExportSettings? settings = null,
        RecordingExportTarget? target = null)
    {
        ArgumentNullException.ThrowIfNull(render);
        cancellationToken.ThrowIfCancellationRequested();
        // Checked before any file is read or work is done, so an exit that becomes due now
        // cannot hand out a finished MP4.
        EditedRecordingFiles.RequirePaidAccess(currentEntitlement);
        // Validated before the paths are resolved, because the output extension comes from these
        // settings.
        settings?.Validate();
        var (original, destination) = EditedRecordingFiles.GetPaths(
            recordingPath, destinationPath, settings?.Extension ?? ".mp4");
        // A target is captured only when the caller passes none, using the same destination and
        // extension.
        target ??= await RecordingExportTarget.CaptureAsync(
            RecordingExportSource.Capture(original, true, includeCaptions, null),
            destination, settings?.Extension ?? ".mp4", cancellationToken);
        await ExportPublisher.PublishRecordingAsync(original, destination, async (staging, token) =>
        {
            // Check before reading a potentially large project snapshot: an exit that became
            // due only a moment ago must not do the work it exists to deny.
            EditedRecordingFiles.RequirePaidAccess(currentEntitlement);
            TrimmedRecordingExportPlan plan;
            // The edit state is held only while the plan is read, and it is released when the
            // using block ends.
            using (await target.OpenConfirmedEditStateAsync(token))
            {
                // Read only after the shared snapshot has been confirmed unchanged.
                plan = await TrimmedRecordingExportPlan.LoadAsync(
                    original,
                    sourceDuration,
                    includeCaptions,
                    token,
                    audioDuration,
                    settings is not null || target.UsesUnsavedStandardCanvas,
                    target.UsesUnsavedStandardCanvas);
            }
            var tracks = RecordingTrackInventory.Read(
                original, token, settings is not null || EditedRecordingFiles.NeedsSourceCanvas(plan.Canvas));
            // A plan with a camera needs exactly two video tracks, and one without needs exactly
            // one. For example, a camera plan on a one-track source throws NotSupportedException.
            var expectedVideo = plan.Camera is null ? 1 : 2;
            if (tracks.Video != expectedVideo || tracks.Audio > 1)
                throw new NotSupportedException("Edited MP4 export requires supported video tracks and up to one audio track.");
            // A source with no audio track is treated as silent without probing; an Indeterminate
            // probe result aborts the export.
            var sourceAudioStatus = tracks.Audio == 0
                ? RecordingAudioStatus.Silent
                : RecordingAudioProbe.Verify(original, token);
            if (sourceAudioStatus == RecordingAudioStatus.Indeterminate)
                throw new InvalidDataException("The original recording audio could not be verified.");
            var outputCanvas = settings is not null
                ? settings.Resolve(plan.Canvas, tracks.DisplayCanvas)
                : EditedRecordingFiles.ResolveOutputCanvas(plan.Canvas, tracks.DisplayCanvas);
            // When SourceAudio is null, the comparison null != 0 is true, so present source audio
            // is kept. Only an explicitly empty segment list drops it.
            var includesAudio = sourceAudioStatus == RecordingAudioStatus.Present
                && plan.SourceAudio?.Segments.Count != 0;
            // The first argument is true when audible music or kept source audio is expected in
            // the output.
            var audioStatus = await EditedRecordingFiles.ResolveEditedAudioAsync(
                plan.Music?.HasAudibleMusic == true || includesAudio,
                plan.PlacedMedia, placedAudio, token);
            // The with expression copies the plan. ExportSize stays null without settings, and the
            // frame rate defaults to 30.
            var renderPlan = plan with {
                IncludesAudio = includesAudio,
                ExportSize = settings is null ? null : outputCanvas,
                ExportFrameRate = settings?.FrameRate ?? 30,
            };
            await EditedRecordingFiles.StageVideoAsync(staging, settings, plan.MusicCredit,
                path => render(original, renderPlan, path, token), token);
            // Checked after rendering so that a cancellation during the render skips the
            // validation pass.
            token.ThrowIfCancellationRequested();
            // The timeline duration is the expected length of the staged video.
            EditedRecordingFiles.ValidateVideo(staging, plan.Timeline.Duration,
                audioStatus, outputCanvas, token, settings);
        }, () => EditedRecordingFiles.RequirePaidAccess(currentEntitlement), cancellationToken, target);
    }

    /// <summary>
    /// Publishes only a valid SubRip transcript from project edits.
    /// </summary>
    public static async Task<bool> SaveCaptionsAsync(
        string recordingPath,
        double sourceDuration,
        string destinationPath,
        Func<ExportEntitlement> currentEntitlement,
        CancellationToken cancellationToken = default,
        Func<string, CancellationToken, Task<double>>? audioDuration = null,
        RecordingExportTarget? target = null)
    {
        cancellationToken.ThrowIfCancellationRequested();
        EditedRecordingFiles.RequirePaidAccess(currentEntitlement);
        var (original, destination) = EditedRecordingFiles.GetPaths(
            recordingPath, destinationPath, ".srt");
        target ??= await RecordingExportTarget.CaptureAsync(
            RecordingExportSource.Capture(original, true, true, null),
            destination, ".srt", cancellationToken);
        // A target passed in by the caller is checked against the resolved source and destination
        // paths before any captions are read.
        target.RequireCurrent(original, destination);
        IReadOnlyList<RecordingCaption> captions;
        using (await target.OpenConfirmedEditStateAsync(cancellationToken))
        {
            captions = await TrimmedRecordingExportPlan.LoadCaptionsAsync(
                original, sourceDuration, cancellationToken, audioDuration,
                target.UsesUnsavedStandardCanvas);
        }
        // With no captions, nothing is published and false is returned, after the source contents
        // are verified through the target.
        if (captions.Count == 0)
        {
            await target.VerifySourceContentsAsync(cancellationToken);
            return false;
        }
        await ExportPublisher.PublishRecordingAsync(original, destination,
            (staging, token) => {
                token.ThrowIfCancellationRequested();
                EditedRecordingFiles.RequirePaidAccess(currentEntitlement);
                // Cancellation and access are checked again before the SRT is written to the
                // staging path.
                return SrtFileWriter.WriteAsync(captions, staging, token);
            },
            () => { EditedRecordingFiles.RequirePaidAccess(currentEntitlement); },
            cancellationToken, target);
        // True means a captions file was published to the destination.
        return true;
    }
}
