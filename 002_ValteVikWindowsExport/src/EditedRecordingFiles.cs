/*
 * Checks the paths for an edited recording export, derives the canvas and audio the output should
 * have, stages the rendered video and then checks the staged file against those expectations.
 * GetPaths and RequirePaidAccess gate the export first. ResolveOutputCanvas and
 * ResolveEditedAudioAsync produce the expected values, StageVideoAsync writes the render, and
 * ValidateVideo compares the result. The methods share no state; callers pass one method's results
 * into the next.
 */
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Export;

internal static class EditedRecordingFiles
{
    /// <summary>
    /// Largest allowed gap between the measured and expected duration in ValidateVideo, in the same
    /// units as the values being compared.
    /// </summary>
    private const double DurationTolerance = 0.15;

    public static (string Recording, string Destination) GetPaths(string recordingPath, string destinationPath, string extension)
    {
        var recording = new FileInfo(recordingPath);
        var destination = Path.GetFullPath(destinationPath);
        // Matches a media asset name: the prefix, then a 36-character hyphenated GUID, then the
        // export extension. For a 20-character prefix and ".mp4", a match is exactly 60 characters
        // long.
        bool IsAssetPath(string prefix) => destination.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) &&
            destination.Length == prefix.Length + 36 + extension.Length &&
            Guid.TryParseExact(destination.AsSpan(prefix.Length, 36), "D", out _);
        if (!Path.GetExtension(destination).Equals(extension, StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("Edited recording exports require a " + extension + " destination.");
        // Compared ignoring case, so a destination that differs only in letter case still counts
        // as the original recording.
        if (string.Equals(recording.FullName, destination, StringComparison.OrdinalIgnoreCase))
            throw new IOException("An edited export cannot replace its original recording.");
        var assetPrefix = recording.FullName + ".asset-";
        var musicPrefix = Path.Combine(recording.DirectoryName!, "music-");
        if (IsAssetPath(assetPrefix) || IsAssetPath(musicPrefix))
            throw new IOException("An edited export cannot replace a project media asset.");
        if (!recording.Extension.Equals(".mp4", StringComparison.OrdinalIgnoreCase) &&
            !recording.Extension.Equals(".mov", StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("Edited exports require an MP4 or MOV recording.");
        // Exists is checked first, so Length is only read for a file that exists; links and
        // reparse points are refused as the source.
        if (!recording.Exists || recording.Length == 0 || recording.LinkTarget is not null ||
            recording.Attributes.HasFlag(FileAttributes.ReparsePoint)) throw new IOException("The original recording is missing or unavailable.");
        return (recording.FullName, destination);
    }

    public static void RequirePaidAccess(Func<ExportEntitlement> currentEntitlement)
    {
        ArgumentNullException.ThrowIfNull(currentEntitlement);
        // The delegate is read at call time, so a plan that lost video editing since the export
        // began is caught here.
        if (!ExportEntitlementPolicy.AllowsVideoEditing(currentEntitlement()))
            throw new ExportEntitlementChangedException();
    }

    public static bool NeedsSourceCanvas(RecordingCanvas canvas) =>
        !canvas.IsOriginal && canvas.Aspect == RecordingAspect.Original && canvas.CustomSize is null;

    public static RecordingCanvasSize? ResolveOutputCanvas(RecordingCanvas canvas, RecordingCanvasSize? source)
    {
        if (canvas.IsOriginal) return null;
        // Only an original-aspect canvas with no custom size depends on the recording's
        // dimensions; other canvases resolve from zeros when source is null.
        if (NeedsSourceCanvas(canvas) && source is null)
            throw new InvalidDataException("The original recording has no usable screen dimensions.");
        return canvas.Resolve(source?.Width ?? 0, source?.Height ?? 0);
    }

    public static async Task<RecordingAudioStatus> ResolveEditedAudioAsync(bool baseAudio,
        IReadOnlyList<RecordingMediaRenderItem> placedMedia,
        Func<IReadOnlyList<RecordingMediaRenderItem>, CancellationToken, Task<bool>>? probe,
        CancellationToken token)
    {
        // Base audio settles the answer without probing; without it, only placed video items can
        // add sound.
        if (baseAudio) return RecordingAudioStatus.Present;
        if (!placedMedia.Any(media => media.Asset.IsVideo)) return RecordingAudioStatus.Absent;
        // With no custom probe, placed videos are checked in order and the search stops at the
        // first one whose audio is present.
        var present = probe is not null
            ? await probe(placedMedia, token).ConfigureAwait(false)
            : placedMedia.Where(media => media.Asset.IsVideo).Any(media =>
                RecordingAudioProbe.Verify(media.Path, token) == RecordingAudioStatus.Present);
        return present ? RecordingAudioStatus.Present : RecordingAudioStatus.Absent;
    }

    public static void ValidateVideo(string path, double expectedDuration,
        RecordingAudioStatus expectedAudio, RecordingCanvasSize? expectedCanvas, CancellationToken token,
        RecordingVideoExportSettings? settings = null)
    {
        var duration = settings is null
            ? BrowserRecordingFile.ReadPlaybackDuration(path, token)
            : RecordingVideoOutput.Validate(path, settings, token);
        var tracks = RecordingTrackInventory.Read(path, token, expectedCanvas.HasValue);
        // Requires one video track, one audio track when audio is expected and none otherwise, and
        // an audio probe that agrees with the expectation.
        if (Math.Abs(duration - expectedDuration) > DurationTolerance ||
            tracks.Video != 1 ||
            tracks.Audio != (expectedAudio == RecordingAudioStatus.Present ? 1 : 0) ||
            RecordingAudioProbe.Verify(path, token) != expectedAudio)
            throw new InvalidDataException("The exported video does not contain the expected timeline and audio.");
        // The canvas is compared only when one was requested, which is also the only case where
        // tracks are read with canvas data.
        if (expectedCanvas is { } canvas && tracks.DisplayCanvas != canvas) throw new InvalidDataException("The exported video does not have the requested canvas size.");
    }

    public static async Task StageVideoAsync(string staging,
        RecordingVideoExportSettings? settings, string? musicCredit,
        Func<string, Task> render, CancellationToken token)
    {
        if (settings is null && musicCredit is null)
        {
            await render(staging).ConfigureAwait(false);
            return;
        }
        var encoded = staging + ".encode.mp4";
        try
        {
            await render(encoded).ConfigureAwait(false);
            token.ThrowIfCancellationRequested();
            var desired = settings?.Format ?? RecordingVideoExportFormat.Mp4;
            // Plain MP4 with no credit needs no container rewrite, so the intermediate file is
            // moved into place and the finally delete has nothing left to remove.
            if (desired == RecordingVideoExportFormat.Mp4 && musicCredit is null)
                File.Move(encoded, staging);
            else await RecordingVideoContainer.WriteAsync(encoded, staging, desired, musicCredit, token).ConfigureAwait(false);
        }
        finally { File.Delete(encoded); }
    }
}
