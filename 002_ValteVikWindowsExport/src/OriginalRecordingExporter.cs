/*
 * Exports a recording to an MP4 destination through ExportPublisher, which calls a delegate to
 * write into a staging path. SaveAsync copies an existing .mp4 file as is and passes any other
 * file to the caller's converter. SaveConfiguredAsync checks that the settings ask for MP4 and
 * captures or reuses an export target. Inside its delegate it reads the track inventory, resolves
 * the output size and the duration, then either copies the file, renders overlays through the
 * presentation, or calls the caller's encoder, and finally validates the staged file.
 */
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Export;

/// <summary>Exports the original recording as MP4.</summary>
public static class OriginalRecordingExporter
{
    public static async Task SaveAsync(
        string recordingPath,
        string destinationPath,
        Func<string, string, CancellationToken, Task> convertMovToMp4,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(convertMovToMp4);
        (string source, string destination) = EditedRecordingFiles.GetPaths(recordingPath, destinationPath, ".mp4");
        // The check ignores case, so "clip.MP4" is copied rather than converted.
        bool isMp4 = Path.GetExtension(source).Equals(".mp4", StringComparison.OrdinalIgnoreCase);
        RecordingExportTarget target = await RecordingExportTarget.CaptureAsync(
            RecordingExportSource.Capture(source, false, false), destination, ".mp4", cancellationToken).ConfigureAwait(false);
        await ExportPublisher.PublishRecordingAsync(source, destination, (staging, token) =>
        {
            // Cancellation is checked before CopyAsync creates the staging file or the converter
            // starts.
            token.ThrowIfCancellationRequested();
            return isMp4 ? CopyAsync(source, staging, token) : convertMovToMp4(source, staging, token);
        }, static () => { }, cancellationToken, target, false).ConfigureAwait(false);
    }

    public static async Task SaveConfiguredAsync(
        string recordingPath,
        string destinationPath,
        RecordingVideoExportSettings settings,
        double sourceDuration,
        Func<string, string, RecordingCanvasSize, int, CancellationToken, Task> encode,
        CancellationToken cancellationToken = default,
        RecordingExportTarget? target = null,
        OriginalRecordingPresentation? presentation = null)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(encode);
        // Validate runs first, so invalid settings fail before the format check.
        settings.Validate();
        if (settings.Format != RecordingVideoExportFormat.Mp4)
        {
            throw new InvalidDataException("Original recordings export as MP4.");
        }
        cancellationToken.ThrowIfCancellationRequested();
        (string source, string destination) = EditedRecordingFiles.GetPaths(recordingPath, destinationPath, settings.Extension);
        bool includeCaptions = presentation?.IncludeCaptions ?? false;
        // A target passed in by the caller is used as it is; otherwise one is captured, with
        // includeCaptions as the last flag.
        target ??= await RecordingExportTarget.CaptureAsync(
            RecordingExportSource.Capture(source, false, includeCaptions), destination,
            settings.Extension, cancellationToken).ConfigureAwait(false);
        // When captions are requested, the target must report TracksSpeechCaptions; a
        // caller-supplied target that does not report them is rejected.
        if (includeCaptions && !target.TracksSpeechCaptions)
        {
            throw new ArgumentException("The original speech captions were not confirmed for this export.", nameof(target));
        }
        await ExportPublisher.PublishRecordingAsync(source, destination, async (staging, token) =>
        {
            RecordingTrackInventory inventory = RecordingTrackInventory.Read(source, token, true);
            // The export is rejected when there are no video tracks or no display canvas to size
            // the output from.
            if (inventory.Video <= 0 || inventory.DisplayCanvas is not { } display)
            {
                throw new InvalidDataException("The original recording has no playable video dimensions.");
            }
            RecordingCanvasSize size = settings.Resolve(display);
            // The caller's duration is used only when it is finite and positive; NaN, infinity,
            // zero or a negative value falls back to reading the duration from the file.
            double duration = double.IsFinite(sourceDuration) && sourceDuration > 0
                ? sourceDuration : RecordingTrackInventory.ReadDuration(source, token);
            if (duration <= 0d)
            {
                throw new InvalidDataException("The original recording duration is unavailable.");
            }
            TrimmedRecordingExportPlan? originalPlan = null;
            if (presentation is not null)
            {
                // The confirmed edit state stays open until this block ends, which covers the
                // loading of the original plan.
                using var confirmed = await target.OpenConfirmedEditStateAsync(token).ConfigureAwait(false);
                originalPlan = await TrimmedRecordingExportPlan.LoadOriginalAsync(
                    source, duration, inventory.Video, includeCaptions, token).ConfigureAwait(false);
            }
            // originalPlan is non-null only when presentation is non-null, so the null-forgiving
            // use of presentation here cannot reach null.
            bool overlay = originalPlan is not null && (originalPlan.Camera is not null || originalPlan.Captions.Count > 0 ||
                presentation!.IncludeEmbeddedOverlays);
            // The copy shortcut needs no overlay, exactly one video track, at most one audio
            // track, a size unchanged by the settings, and an .mp4 source. Because &&
            // short-circuits, MatchesOriginal runs only when all of these pass.
            if (!overlay && inventory.Video == 1 && inventory.Audio <= 1 && display == size &&
                Path.GetExtension(source).Equals(".mp4", StringComparison.OrdinalIgnoreCase) &&
                MatchesOriginal(source, settings, token))
            {
                await CopyAsync(source, staging, token).ConfigureAwait(false);
                return;
            }
            // Audio is verified only on the render and encode paths; the copy path skips this
            // check.
            RecordingAudioStatus audio = RecordingAudioProbe.Verify(source, token);
            if (audio == RecordingAudioStatus.Invalid)
            {
                throw new InvalidDataException("The original recording audio could not be verified.");
            }
            if (overlay)
            {
                var plan = originalPlan! with
                {
                    // Only a Verified status turns audio on, so any other status that is not
                    // Invalid gives a render without audio.
                    IncludesAudio = audio == RecordingAudioStatus.Verified,
                    ExportSize = size,
                    ExportFrameRate = settings.FrameRate
                };
                await presentation!.Render(source, plan, staging, token).ConfigureAwait(false);
            }
            else
            {
            await encode(source, staging, size, settings.FrameRate, token).ConfigureAwait(false);
            }
            // The staged file is checked against the duration, the audio status, the size and the
            // settings before it is published.
            EditedRecordingFiles.ValidateVideo(staging, duration, audio, size, token, settings);
        }, static () => { }, cancellationToken, target).ConfigureAwait(false);
    }

    /// <summary>True when the source already matches the export settings, so no transcode is needed.</summary>
    private static bool MatchesOriginal(string source, RecordingVideoExportSettings settings, CancellationToken cancellationToken)
    {
        try
        {
            // A positive result from Validate counts as a match; an InvalidDataException means no
            // match, and any other exception propagates.
            return RecordingVideoOutput.Validate(source, settings, cancellationToken) > 0d;
        }
        catch (InvalidDataException)
        {
            return false;
        }
    }

    private static async Task CopyAsync(string source, string staging, CancellationToken cancellationToken)
    {
        await using var input = new FileStream(
            source, FileMode.Open, FileAccess.Read, FileShare.Read, 64 * 1024,
            FileOptions.Asynchronous | FileOptions.SequentialScan);
        // CreateNew throws if the staging file already exists.
        await using var output = new FileStream(
            staging, FileMode.CreateNew, FileAccess.Write, FileShare.None, 64 * 1024,
            FileOptions.Asynchronous | FileOptions.SequentialScan);
        await input.CopyToAsync(output, cancellationToken).ConfigureAwait(false);
        await output.FlushAsync(cancellationToken).ConfigureAwait(false);
        // Flush(true) asks the OS to write the data to disk after the buffered async flush.
        output.Flush(true);
    }
}
