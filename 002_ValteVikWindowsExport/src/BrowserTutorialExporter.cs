/*
 * Exports an edited browser tutorial either as a rendered video or as an SRT caption file. Both
 * paths check paid access, resolve the source and destination paths, and capture an export target
 * unless one is given. Each loads the tutorial plan inside a confirmed edit-state scope, then
 * passes a staging callback to ExportPublisher.PublishRecordingAsync. The entitlement is read
 * through a delegate, so it is checked again inside the callback and handed to the publisher as a
 * further check.
 */
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Export;

/// <summary>Exports edited browser tutorials as video and captions.</summary>
public static class BrowserTutorialExporter
{
    public static async Task SaveAsync(
        string recordingPath,
        double sourceDuration,
        string destinationPath,
        Func<ExportEntitlement> currentEntitlement,
        Func<string, RecordingTutorialPreview, string, CancellationToken, Task> render,
        CancellationToken cancellationToken = default,
        Func<IReadOnlyList<RecordingMediaRenderItem>, CancellationToken, Task<bool>>? placedAudio = null,
        RecordingVideoExportSettings? settings = null,
        RecordingExportTarget? target = null)
    {
        // A null render delegate throws before any file work starts.
        ArgumentNullException.ThrowIfNull(render);
        cancellationToken.ThrowIfCancellationRequested();
        EditedRecordingFiles.RequirePaidAccess(currentEntitlement);
        // Settings are validated before they pick the extension, which defaults to ".mp4".
        settings?.Validate();
        var (original, destination) = EditedRecordingFiles.GetPaths(
            recordingPath,
            destinationPath,
            settings?.Extension ?? ".mp4");
        // A target passed by the caller is used as it is; only when none is given is one captured
        // here.
        target ??= await RecordingExportTarget.CaptureAsync(
            RecordingExportSource.Capture(original, true, true), destination, settings?.Extension ?? ".mp4", cancellationToken).ConfigureAwait(false);
        await ExportPublisher.PublishRecordingAsync(
            original,
            destination,
            async (staging, token) =>
            {
                token.ThrowIfCancellationRequested();
                EditedRecordingFiles.RequirePaidAccess(currentEntitlement);
                RecordingTutorialPreview plan;
                // The edit-state handle is disposed right after the plan loads, so rendering runs
                // outside that scope.
                using (await target.OpenConfirmedEditStateAsync(token).ConfigureAwait(false))
                {
                    plan = await LoadPlanAsync(original, sourceDuration, token, settings).ConfigureAwait(false);
                }
                // The recording's own display canvas is read only when the plan's canvas needs it.
                var sourceCanvas = EditedRecordingFiles.NeedsSourceCanvas(plan.Canvas)
                ? RecordingTrackInventory.Read(original, token).DisplayCanvas
                : null;
                // An explicit export size in the plan takes precedence over the resolved canvas.
                var canvas = plan.ExportSize ?? EditedRecordingFiles.ResolveOutputCanvas(plan.Canvas, sourceCanvas);
                // Whether any segment shows video is passed in along with the placed media and
                // optional audio callback.
                var sound = await EditedRecordingFiles.ResolveEditedAudioAsync(
                    plan.Timeline.Segments.Any(segment => segment.ShowsVideo),
                    plan.PlacedMedia,
                    placedAudio,
                    token).ConfigureAwait(false);
                await EditedRecordingFiles.StageVideoAsync(
                    staging,
                    settings,
                    null,
                    path => render(original, plan, path, token),
                    token).ConfigureAwait(false);
                token.ThrowIfCancellationRequested();
                // The staged file is checked against the plan's duration, the resolved audio and
                // canvas, and the settings before it is published.
                EditedRecordingFiles.ValidateVideo(
                    staging,
                    plan.Timeline.Duration,
                    sound,
                    canvas,
                    token,
                    settings);
            },
            () => EditedRecordingFiles.RequirePaidAccess(currentEntitlement),
            cancellationToken,
            target,
            true).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns false when the plan has no captions and nothing is written, and true after the SRT
    /// file is published.
    /// </summary>
    public static async Task<bool> SaveCaptionsAsync(
        string recordingPath,
        double sourceDuration,
        string destinationPath,
        Func<ExportEntitlement> currentEntitlement,
        CancellationToken cancellationToken = default,
        RecordingExportTarget? target = null)
    {
        cancellationToken.ThrowIfCancellationRequested();
        EditedRecordingFiles.RequirePaidAccess(currentEntitlement);
        var (original, destination) = EditedRecordingFiles.GetPaths(recordingPath, destinationPath, ".srt");
        target ??= await RecordingExportTarget.CaptureAsync(
            RecordingExportSource.Capture(original, true, true), destination, ".srt", cancellationToken).ConfigureAwait(false);
        // This check against the original and destination paths runs on every call, including when
        // the caller supplied the target.
        target.RequireCurrent(original, destination);
        IReadOnlyList<RecordingCaption> captions;
        using (await target.OpenConfirmedEditStateAsync(cancellationToken).ConfigureAwait(false))
        {
            // Settings are not passed here, so the caption plan loads with its default export
            // settings.
            var plan = await LoadPlanAsync(original, sourceDuration, cancellationToken).ConfigureAwait(false);
            captions = plan.Captions;
        }
        if (captions.Count == 0)
        {
            // With no captions the source contents are still verified before returning.
            await target.VerifySourceContentsAsync(cancellationToken).ConfigureAwait(false);
            return false;
        }
        await ExportPublisher.PublishRecordingAsync(
            original,
            destination,
            (staging, token) =>
            {
                token.ThrowIfCancellationRequested();
                EditedRecordingFiles.RequirePaidAccess(currentEntitlement);
                // The writer's task is returned directly, so the callback needs no async state
                // machine.
                return SrtFileWriter.WriteAsync(captions, staging, token);
            },
            () => EditedRecordingFiles.RequirePaidAccess(currentEntitlement),
            cancellationToken,
            target,
            false).ConfigureAwait(false);
        return true;
    }

    private static async Task<RecordingTutorialPreview> LoadPlanAsync(
        string original,
        double sourceDuration,
        CancellationToken token,
        RecordingVideoExportSettings? settings = null)
    {
        // A null plan means the recording has no supported tutorial edits and becomes an
        // InvalidDataException.
        return await RecordingTutorialPreview.LoadAsync(original, sourceDuration, token, true, settings).ConfigureAwait(false)
            ?? throw new InvalidDataException("The project does not contain supported browser tutorial edits.");
    }
}
