/*
 * Imports a chosen image or video for a recording. The file is copied, under a size cap, to a
 * hidden staging file in the recording's folder, and that copy is probed for pixel size; videos
 * also get their duration and orientation. The caller receives an asset description and a captured
 * handle on the staged copy. On any failure or cancellation the staging file is deleted, and
 * DeleteStaging is also available to other code.
 */
using System.Globalization;
using System.Diagnostics;
using ValteVik.Windows.Project;
using Windows.Graphics.Imaging;
using Windows.Foundation;
using Windows.Media.Core;
using Windows.Media.MediaProperties;
using Windows.Storage;
using Windows.Storage.FileProperties;

namespace ValteVik.Windows;

internal static class RecordingMediaInput
{
    private static readonly string[] MovieExtensions = [".mp4", ".mov", ".m4v", ".wmv", ".avi", ".webm", ".mkv", ".mpg", ".mpeg"];

    internal static IEnumerable<string> Extensions() =>
        LocalImageFile.FileExtensions().Concat(MovieExtensions).Distinct(StringComparer.OrdinalIgnoreCase);

    internal static async Task<(RecordingMediaAsset Asset, RecordingMediaFile File)> StageAsync(StorageFile file, string recording, CancellationToken token)
    {
        var extension = file.FileType.TrimStart('.').ToLowerInvariant();
        // The extension goes into the staging file name, so it must be 1 to 10 lowercase ASCII
        // letters or digits: "jpg" passes, while "tar.gz" or an empty type throws.
        if (extension is not { Length: > 0 and <= 10 } || extension.Any(value => value is not ((>= 'a' and <= 'z') or (>= '0' and <= '9'))))
            throw new InvalidDataException("The media file extension is unsupported.");
        var id = Guid.NewGuid();
        var directory = Path.GetDirectoryName(recording)!;
        var staging = Path.Combine(directory, $".asset-import-{id:N}.{extension}");
        var characters = new StringInfo(file.Name);
        // Cutting by text elements rather than chars keeps the first 180 grapheme clusters of a
        // longer name without splitting a surrogate pair or combining sequence.
        var title = characters.SubstringByTextElements(0, Math.Min(180, characters.LengthInTextElements));
        var isVideo = MovieExtensions.Contains(file.FileType, StringComparer.OrdinalIgnoreCase);
        // 1L << 30 is 1 GiB for videos and 64L << 20 is 64 MiB for images.
        var limit = isVideo ? 1L << 30 : 64L << 20;
        try
        {
            token.ThrowIfCancellationRequested();
            var source = RecordingMediaFile.Capture(file.Path);
            // CreateNew throws instead of overwriting if the name already exists.
            await using (var destination = new FileStream(staging, FileMode.CreateNew, FileAccess.Write, FileShare.None, 65536, true))
            {
                await source.CopyToAsync(destination, limit, token).ConfigureAwait(false);
                await destination.FlushAsync(token).ConfigureAwait(false);
                // After the async flush empties the buffer, Flush(true) also asks the OS to write
                // the data through to disk.
                destination.Flush(true);
            }
            var copied = RecordingMediaFile.Capture(staging);
            var owned = await StorageFile.GetFileFromPathAsync(staging).AsTask(token).ConfigureAwait(false);
            if (!isVideo)
            {
                using var bitmap = await LocalImageFile.ReadBitmapAsync(owned, 4096, BitmapAlphaMode.Premultiplied, token).ConfigureAwait(false);
                copied.RequireCurrent();
                token.ThrowIfCancellationRequested();
                return (new(id, title, extension, bitmap.PixelWidth, bitmap.PixelHeight), copied);
            }
            using var media = MediaSource.CreateFromStorageFile(owned);
            await media.OpenAsync().AsTask(token).ConfigureAwait(false);
            var profile = await MediaEncodingProfile.CreateFromFileAsync(owned).AsTask(token).ConfigureAwait(false);
            var duration = media.Duration?.TotalSeconds ?? 0;
            var video = profile.Video;
            // A missing video stream, a zero dimension or a missing or non-positive duration
            // rejects the file.
            if (video is null || video.Width == 0 || video.Height == 0 || duration <= 0)
                throw new InvalidDataException("The selected file does not contain a playable video.");
            var properties = await owned.Properties.GetVideoPropertiesAsync().AsTask(token).ConfigureAwait(false);
            // A quarter-turn swaps the reported sizes, so a 1920x1080 stream marked Rotate90 is
            // stored as 1080 wide and 1920 high.
            var rotated = properties.Orientation is VideoOrientation.Rotate90 or VideoOrientation.Rotate270;
            copied.RequireCurrent();
            token.ThrowIfCancellationRequested();
            return (new(id, title, extension, rotated ? video.Height : video.Width, rotated ? video.Width : video.Height, duration), copied);
        }
        catch
        {
            // This bare catch also runs on cancellation, so a partial copy is removed before the
            // exception is rethrown.
            DeleteStaging(staging);
            throw;
        }
    }

    internal static void DeleteStaging(string staging)
    {
        // Only IO and access errors are logged and swallowed; any other exception propagates.
        try
        {
            File.Delete(staging);
        }
        catch (Exception exc) when (exc is IOException or UnauthorizedAccessException)
        {
            Trace.TraceWarning("Could not remove a media import staging file: {0}", exc.Message);
        }
    }
}
