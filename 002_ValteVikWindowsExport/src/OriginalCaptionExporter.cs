/*
 * Exports caption cues as an SRT file. It resolves the paths, captures a target unless one is
 * given, requires that the target tracks speech captions and still matches the paths, and loads
 * the cues while holding the confirmed edit state. With no cues it verifies the source contents
 * and returns false without writing. Otherwise ExportPublisher publishes a staging file that
 * SrtFileWriter fills, and the method returns true.
 */
namespace ValteVik.Windows.Export;

/// <summary>
/// Exports the recording's original speech captions as an SRT file.
/// </summary>
public static class OriginalCaptionExporter
{
    /// <summary>Writes the recording's caption cues to <paramref name="destinationPath"/>.</summary>
    public static async Task<bool> SaveAsync(
        string recordingPath,
        string destinationPath,
        double? duration,
        CancellationToken cancellationToken = default,
        RecordingExportTarget? target = null)
    {
        var (source, destination) = EditedRecordingFiles.GetPaths(recordingPath, destinationPath, ".srt");
        target ??= await RecordingExportTarget.CaptureAsync(
            Project.RecordingExportSource.Capture(source, false, true), destination, ".srt", cancellationToken).ConfigureAwait(false);
        if (!target.TracksSpeechCaptions)
            throw new ArgumentException("The original speech captions were not confirmed for this export.", nameof(target));
        target.RequireCurrent(source, destination);
        IReadOnlyList<Project.RecordingCaption>? cues;
        // Captions are loaded only while the confirmed edit state is held; writing happens after
        // it is released.
        using (await target.OpenConfirmedEditStateAsync(cancellationToken).ConfigureAwait(false))
        {
            var captions = await Project.RecordingCaptions.LoadAsync(source, cancellationToken).ConfigureAwait(false);
            cues = captions?.SourceCues(duration);
        }
        // Null captions and an empty cue list both count as nothing to export.
        if (cues is not { Count: > 0 })
        {
            await target.VerifySourceContentsAsync(cancellationToken).ConfigureAwait(false);
            return false;
        }
        await ExportPublisher.PublishRecordingAsync(
            source,
            destination,
            (staging, token) => SrtFileWriter.WriteAsync(cues, staging, token),
            () => { },
            cancellationToken,
            target).ConfigureAwait(false);
        return true;
    }
}

/// <summary>Presentation options for exporting the original recording.</summary>
public sealed record OriginalRecordingPresentation(
    bool IncludeCaptions,
    bool IncludeEmbeddedOverlays,
    Func<string, Project.TrimmedRecordingExportPlan, string, CancellationToken, Task> Render);
