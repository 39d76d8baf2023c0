using System.IO.Compression;

namespace ValteVik.Windows.Project;

public sealed partial class ProjectPackageExporter
{
    public sealed partial class PreparedPackage
    {
        /// <summary>
        /// Writes session.json and every media entry to a temporary archive beside the destination
        /// while all sources stay open and verified, checks sources and destination again, then
        /// moves the archive over the destination. A destination that no longer has the expected
        /// version (none meaning no file) is refused.
        /// </summary>
        private async Task WriteCoreAsync(string path, ProjectMediaVersion? expected,
            ProjectPackageDestination? destination, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            var full = System.IO.Path.GetFullPath(path);
            ValidateDestination(full);
            if (destination is not null) await destination.RequireSelectedContentAsync(token).ConfigureAwait(false);
            void RequireDestination()
            {
                // The version must match exactly. When none is expected, an existing file is
                // refused, and so is a link whose target is missing, which File.Exists does not
                // report.
                if (ProjectMediaVersion.Read(full) != expected ||
                    (expected is null && (File.Exists(full) || new FileInfo(full).LinkTarget is not null)))
                    throw new ProjectPackageDestinationChangedException();
            }
            // This check runs before any archive work, so a destination that has already changed
            // fails early.
            RequireDestination();
            // The temporary file sits in the destination's folder so the final move stays in one
            // directory. The random name together with CreateNew means an existing file is never
            // reused.
            var temporary = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(full)!,
                $".{System.IO.Path.GetFileName(full)}-{Guid.NewGuid():N}.tmp");
            try
            {
                using (await OpenVerifiedMediaAsync(_media, token).ConfigureAwait(false))
                using (OpenManifestForPublication())
                {
                    // Sources are checked before and after the write while they are held open. The
                    // archive therefore matches sources that did not change in between.
                    RequireCurrentSources();
                    await using (var output = new FileStream(temporary, FileMode.CreateNew, FileAccess.ReadWrite,
                        FileShare.None, 81920, FileOptions.Asynchronous))
                    {
                        // The archive is disposed before the flush. Disposing writes the central
                        // directory, and leaveOpen keeps the stream open so it can still be
                        // flushed.
                        using (var archive = new ZipArchive(output, ZipArchiveMode.Create, leaveOpen: true))
                        {
                            var manifest = archive.CreateEntry("session.json", CompressionLevel.Optimal);
                            await using (var stream = manifest.Open())
                                await stream.WriteAsync(_manifest, token).ConfigureAwait(false);
                            var buffer = new byte[81920];
                            foreach (var file in _media)
                            {
                                token.ThrowIfCancellationRequested();
                                // Only .json entries are compressed; every other entry is stored
                                // as is.
                                var entry = archive.CreateEntry(file.Name, System.IO.Path.GetExtension(file.Name)
                                    .Equals(".json", StringComparison.OrdinalIgnoreCase) ? CompressionLevel.Optimal : CompressionLevel.NoCompression);
                                await using var stream = entry.Open();
                                await file.CopyToAsync(stream, buffer, token).ConfigureAwait(false);
                            }
                        }
                        await output.FlushAsync(token).ConfigureAwait(false);
                        // The bytes reach the disk before the move replaces the destination.
                        output.Flush(flushToDisk: true);
                    }
                    RequireCurrentSources();
                }
                token.ThrowIfCancellationRequested();
                RequireDestination();
                File.Move(temporary, full, overwrite: true);
                // A null version here means the moved file disappeared.
                var published = ProjectMediaVersion.Read(full) ?? throw new ProjectPackageResultChangedException();
                destination?.SetPublishedFile(await ProjectFileFingerprint.CaptureAsync(full, published, token).ConfigureAwait(false));
            }
            finally
            {
                // After a successful move the temporary file no longer exists. This line deletes
                // it only when a failure occurred.
                if (File.Exists(temporary)) File.Delete(temporary);
            }
        }
    }
}
