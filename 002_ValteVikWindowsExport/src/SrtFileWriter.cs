/*
 * Writes captions as an SRT text file: numbered cues with start and end times, separated by blank
 * lines, in UTF-8 without a byte-order mark.
 */
using ValteVik.Windows.Project;
using System.IO;
using System.Text;

namespace ValteVik.Windows.Export;

internal static class SrtFileWriter
{
    public static async Task WriteAsync(IReadOnlyList<RecordingCaption> cues, string path, CancellationToken token)
    {
        // CreateNew makes the write fail instead of overwriting when the path already exists.
        await using var file = new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None,
            bufferSize: 65536, FileOptions.SequentialScan | FileOptions.Asynchronous);
        await using var text = new StreamWriter(file, new UTF8Encoding(false), leaveOpen: true);
        for (int index = 0; index < cues.Count; index++)
        {
            token.ThrowIfCancellationRequested();
            var cue = cues[index];
            // Every cue after the first starts with an extra newline, so cues are separated by one
            // blank line and the file has no trailing blank line.
            var prefix = index == 0 ? "" : "\n";
            var body = FormattableString.Invariant($"{prefix}{index + 1}\n{Timestamp(cue.Start)} --> {Timestamp(cue.End)}\n{cue.Text}\n");
            await text.WriteAsync(body.AsMemory(), token).ConfigureAwait(false);
        }
        await text.FlushAsync(token).ConfigureAwait(false);
        await file.FlushAsync(token).ConfigureAwait(false);
        // After the async flushes, Flush(true) also asks the OS to write the file's buffers
        // through to disk.
        file.Flush(true);
    }

    private static string Timestamp(double seconds)
    {
        // Rounds to whole milliseconds, so 3725.5 seconds becomes 3725500 ms and is written as
        // 01:02:05,500.
        var milliseconds = (long)Math.Round(seconds * 1000, MidpointRounding.AwayFromZero);
        return FormattableString.Invariant($"{milliseconds / 3_600_000:00}:{milliseconds / 60_000 % 60:00}:{milliseconds / 1000 % 60:00},{milliseconds % 1000:000}");
    }
}
