/*
 * Makes a private temporary copy of a verified exported recording for the clipboard and deletes it
 * again unless ownership is handed over. PrepareAsync copies the file into a fresh temp folder,
 * OpenForHandoffAsync rechecks the copy's length and digest, and KeepForClipboard stops Dispose
 * from deleting it.
 */
using System.Diagnostics;
using System.IO;

namespace ValteVik.Windows.Export;

public sealed class RecordingClipboardCopy : IDisposable
{
    private readonly DirectoryInfo _directory;
    private readonly RecordingExportedFile _result;
    /// <summary>
    /// Set by KeepForClipboard; once it is true, Dispose leaves the file and the folder in place.
    /// </summary>
    private bool _delivered;

    private RecordingClipboardCopy(DirectoryInfo directory, RecordingExportedFile result)
    {
        _directory = directory;
        _result = result;
        Path = System.IO.Path.Combine(directory.FullName, result.FileName);
    }

    public string Path { get; }

    /// <summary>Copies the verified result once so clipboard consumers never read a changing video.</summary>
    public static async Task<RecordingClipboardCopy> PrepareAsync(
        RecordingExportedFile result,
        CancellationToken token = default)
    {
        // The source stream is returned only after its digest matches the recorded one.
        await using FileStream input = await result.OpenVerifiedAsync(token).ConfigureAwait(false);
        RecordingClipboardCopy? copy = null;
        try
        {
            // A new uniquely named temp folder, together with CreateNew below, keeps the copy from
            // reusing any existing file.
            copy = new RecordingClipboardCopy(Directory.CreateTempSubdirectory("ValteVik-video-"), result);
            await using (FileStream output = new(
                copy.Path,
                FileMode.CreateNew,
                FileAccess.Write,
                FileShare.None,
                65_536,
                FileOptions.Asynchronous | FileOptions.SequentialScan))
            {
                await input.CopyToAsync(output, token).ConfigureAwait(false);
            }
            // Confirms the source was not replaced while it was being copied.
            result.RequireCurrentAccess();
            token.ThrowIfCancellationRequested();
            return copy;
        }
        catch
        {
            // Any failure, cancellation included, deletes what was created before the exception is
            // rethrown.
            copy?.Dispose();
            throw;
        }
    }

    /// <summary>Reopens the local copy and confirms it still matches before handoff.</summary>
    public async Task<FileStream> OpenForHandoffAsync(CancellationToken token)
    {
        try
        {
            return await _result.OpenVerifiedCopyAsync(Path, token).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // A changed-result exception is also an IOException, so it is wrapped here too.
            throw new IOException("Could not confirm the temporary clipboard file.", exception);
        }
    }

    /// <summary>Gives ownership to the clipboard consumer; the consumer must clean it up.</summary>
    public void KeepForClipboard()
    {
        _delivered = true;
    }

    public void Dispose()
    {
        if (_delivered) return;
        try
        {
            File.Delete(Path);
            // The folder is deleted without recursion, so the delete succeeds only when the copy
            // was its sole content.
            _directory.Delete();
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            Trace.TraceWarning("Could not remove an unfinished clipboard copy: {0}", exception.Message);
        }
    }
}
