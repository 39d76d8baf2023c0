/*
 * Finds, checks and repairs the local media that an edited recording depends on. A JSON sidecar
 * beside the recording, at version 1, names an optional music file and a library of assets.
 * FindFiles turns those references into file paths, with the sidecar first, and
 * FindUnavailableAttachments keeps only the media paths that are missing or empty.
 * RecoverAttachmentsAsync rewrites a copy of the sidecar without those references, while
 * ReadRanges and ReadNumber check clip times read from edit JSON.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ValteVik.Windows.Project;

/// <summary>Related local media that must travel with the source video in a project package.</summary>
internal static class RecordingEditMedia
{
    /// <summary>
    /// Upper bound for ReadRanges, which needs a clips array of between 1 and 2000 items.
    /// </summary>
    private const int MaximumClips = 2000;

    /// <summary>Largest size in bytes that the sidecar edit file may have.</summary>
    internal const int MaximumSidecarBytes = 1024 * 1024 * 8;

    internal static string SidecarPath(string recordingPath) => recordingPath + ".edits.json";

    /// <summary>
    /// Music names use the upper-case D format of the id, as in music-&lt;ID&gt;.mp3, while the
    /// asset paths built in FindFiles use the default lower-case format.
    /// </summary>
    internal static string AudioName(Guid id, string extension) => "music-" + id.ToString("D").ToUpperInvariant() + "." + extension;

    internal sealed record RecoveredAttachments(string Sidecar, ProjectFileFingerprint Fingerprint, HashSet<string> Unavailable, byte[] Edits);

    internal static JsonDocument? ReadSidecar(string recordingPath)
    {
        var sidecar = new FileInfo(SidecarPath(recordingPath));
        // Returns null, rather than throwing, for a sidecar that is missing or empty, larger than
        // 8 MiB, or a link or reparse point.
        if (!sidecar.Exists || sidecar.Length is <= 0 or > 1024 * 1024 * 8 || sidecar.LinkTarget is not null ||
            sidecar.Attributes.HasFlag(FileAttributes.ReparsePoint))
        {
            return null;
        }

        using FileStream stream = new(sidecar.FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
        // The length is checked again on the open stream because the file can change after the
        // FileInfo checks, and the cast to int below relies on this bound.
        if (stream.Length is <= 0 or > 1024 * 1024 * 8)
        {
            return null;
        }

        var bytes = new byte[(int)stream.Length];
        stream.ReadExactly(bytes);
        // A byte left over after the expected length means the file grew while it was being read,
        // so it is rejected.
        if (stream.ReadByte() is not -1)
        {
            return null;
        }

        var document = JsonDocument.Parse(bytes);
        var root = document.RootElement;
        // Only an object whose version is the integer 1 is accepted, and the caller then owns the
        // returned document and must dispose it.
        if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("version", out var version) &&
            version.ValueKind == JsonValueKind.Number && version.TryGetInt32(out var revision) && revision == 1)
        {
            return document;
        }

        document.Dispose();
        return null;
    }

    internal static IReadOnlyList<string> FindFiles(string recordingPath)
    {
        var sidecar = new FileInfo(SidecarPath(recordingPath));
        if (!ProjectPackageExporter.OptionalSidecar(sidecar, MaximumSidecarBytes))
        {
            // When OptionalSidecar returns false, the recording has no attachments to list.
            return [];
        }

        try
        {
            using var document = ReadSidecar(recordingPath) ?? throw new InvalidDataException("The recording edit file has an unsupported version.");
            var root = document.RootElement;
            // The sidecar goes first so that FindUnavailableAttachments can drop it with Skip(1)
            // and check only media files.
            var files = new List<string> { sidecar.FullName };
            if (root.TryGetProperty("music", out var audio) && audio.ValueKind is not JsonValueKind.Null)
            {
                var (id, extension) = MediaReference(audio, maxExtension: 8);
                // Music is looked up in the sidecar's directory and allows extensions of up to 8
                // characters, while library assets allow 10.
                files.Add(Path.Combine(sidecar.DirectoryName!, AudioName(id, extension)));
            }

            if (root.TryGetProperty("mediaLibrary", out var library) && library.ValueKind is not JsonValueKind.Null)
            {
                if (library.ValueKind is not JsonValueKind.Array || library.GetArrayLength() > 100)
                {
                    throw new InvalidDataException("The recording has an invalid media library.");
                }

                foreach (var item in library.EnumerateArray())
                {
                    var (id, extension) = MediaReference(item, maxExtension: 10);
                    // Asset paths extend the full recording path, for example
                    // video.mp4.asset-<id>.png.
                    files.Add($"{recordingPath}.asset-{id:D}.{extension}");
                }
            }

            return files.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        }
        catch (JsonException exception)
        {
            throw new InvalidDataException("The recording edit file is invalid.", exception);
        }
    }

    internal static (Guid Id, string Extension) MediaReference(JsonElement item, int maxExtension)
    {
        // The extension must have 1 to maxExtension characters, all lower-case ASCII letters or
        // digits, so 'mp3' passes while 'MP3', 'm.p3' or '../x' throw, and no separator can enter
        // a composed file name.
        if (item.ValueKind == JsonValueKind.Object && item.TryGetProperty("id", out var id) &&
            id.ValueKind == JsonValueKind.String && id.TryGetGuid(out var guid) &&
            item.TryGetProperty("fileExtension", out var extension) && extension.ValueKind == JsonValueKind.String &&
            extension.GetString() is { Length: > 0 } value && value.Length <= maxExtension &&
            value.All(ch => (ch is >= 'a' and <= 'z') || (ch is >= '0' and <= '9')))
        {
            return (guid, value);
        }

        throw new InvalidDataException("The recording refers to invalid editor media.");
    }

    /// <summary>Locates attachments that are missing or empty.</summary>
    internal static HashSet<string> FindUnavailableAttachments(string recordingPath) =>
        FindFiles(recordingPath).Skip(1).Where(ProjectImporter.IsUnavailableLocalMedia).ToHashSet(StringComparer.Ordinal);

    /// <summary>Captures the attachment now, failing when it is missing or empty.</summary>
    internal static RecordingMediaFile CaptureTimelineAttachment(string path) =>
        ProjectImporter.IsUnavailableLocalMedia(path)
            ? throw new RecordingTimelineAttachmentUnavailableException()
            : RecordingMediaFile.Capture(path);

    internal static async Task<RecoveredAttachments> RecoverAttachmentsAsync(string recordingPath, HashSet<string> unavailable, CancellationToken token)
    {
        var path = SidecarPath(recordingPath);
        // The sidecar's version must be readable and its size between 1 byte and 8 MiB; otherwise
        // the source is treated as changed.
        var version = ProjectMediaVersion.Read(path) ?? throw new ProjectPackageSourceChangedException();
        if (version.Length is <= 0 or > MaximumSidecarBytes)
        {
            throw new ProjectPackageSourceChangedException();
        }

        var fingerprint = await ProjectFileFingerprint.CaptureAsync(path, version, token).ConfigureAwait(false);
        // The stream is opened through the fingerprint captured just above, and that same
        // fingerprint is returned with the rewritten edits.
        await using var stream = await fingerprint.OpenVerifiedAsync(path, token).ConfigureAwait(false);
        using var document = await JsonDocument.ParseAsync(stream, cancellationToken: token).ConfigureAwait(false);
        var edits = document.RootElement;
        if (edits.ValueKind != JsonValueKind.Object)
        {
            throw new ProjectPackageSourceChangedException();
        }

        // A mutable copy is edited while the original element stays intact for reading references
        // and indices.
        var recovered = JsonNode.Parse(edits.GetRawText())!.AsObject();
        var removedReferences = 0;

        if (edits.TryGetProperty("music", out var musicElement) &&
            musicElement.ValueKind != JsonValueKind.Null)
        {
            var (id, extension) = MediaReference(musicElement, maxExtension: 8);
            if (unavailable.Contains(Path.Combine(Path.GetDirectoryName(path)!, AudioName(id, extension))))
            {
                recovered.Remove("music");
                removedReferences++;
            }
        }

        // The library and placements are parsed only when some unavailable file is an asset of
        // this recording.
        if (unavailable.Any(file => file.StartsWith(recordingPath + ".asset-", StringComparison.Ordinal)))
        {
            var library = RecordingMediaLibrary.Read(edits);
            var placements = RecordingMediaPlacements.Read(edits, library);
            var removedAssets = library.Assets.Where(asset => unavailable.Contains(asset.PathBeside(recordingPath)))
                                               .Select(asset => asset.Id)
                                               .ToHashSet();
            var libraryArray = recovered["mediaLibrary"]!.AsArray();
            // Removal runs from the last index down so that earlier indices stay valid, and it
            // relies on Assets and Items being in the same order as the mediaLibrary and
            // placedMedia arrays.
            for (var index = library.Assets.Count - 1; index >= 0; index--)
            {
                if (removedAssets.Contains(library.Assets[index].Id))
                {
                    libraryArray.RemoveAt(index);
                }
            }

            if (recovered["placedMedia"] is JsonArray placementsArray)
            {
                for (var index = placements.Items.Count - 1; index >= 0; index--)
                {
                    if (removedAssets.Contains(placements.Items[index].AssetId))
                    {
                        placementsArray.RemoveAt(index);
                    }
                }
            }

            removedReferences += removedAssets.Count;
        }

        // Each unavailable file must match exactly one removed reference. Music plus one missing
        // asset gives 2, and any path that matches nothing makes the counts differ and aborts.
        if (removedReferences != unavailable.Count)
        {
            throw new ProjectPackageSourceChangedException();
        }

        return new(path, fingerprint, unavailable, JsonSerializer.SerializeToUtf8Bytes(recovered));
    }

    internal static RecordingTimeRange[] ReadRanges(JsonElement clips, double duration)
    {
        if (clips.ValueKind is not JsonValueKind.Array || clips.GetArrayLength() is < 1 or > MaximumClips)
        {
            throw new InvalidDataException("The tutorial contains invalid time ranges.");
        }

        var ranges = new List<RecordingTimeRange>();
        foreach (var item in clips.EnumerateArray())
        {
            var start = ReadNumber(item, "start");
            var end = ReadNumber(item, "end");
            // Each range must start at 0 or later, end within duration, span at least 0.099999 and
            // start no earlier than the previous end. With duration 10, [0,2] then [2,5] passes,
            // while [0,2] then [1.5,3], or an end of 10.5, throws.
            if (start < 0 || end > duration || end - start < 0.099999 || (ranges.Count > 0 && start < ranges[^1].End))
            {
                throw new InvalidDataException("The tutorial time ranges do not match the original.");
            }

            ranges.Add(new RecordingTimeRange(start, end));
        }

        return ranges.ToArray();
    }

    internal static double ReadNumber(JsonElement root, string key)
    {
        if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty(key, out var value) ||
            value.ValueKind != JsonValueKind.Number || !value.TryGetDouble(out var number) || !double.IsFinite(number))
        {
            throw new InvalidDataException("The recording edits contain an invalid numeric value.");
        }

        return number;
    }
}

/// <summary>
/// Deriving from IOException lets code that already handles file I/O failures also catch a missing
/// or empty timeline attachment.
/// </summary>
public sealed class RecordingTimelineAttachmentUnavailableException : IOException
{
    public RecordingTimelineAttachmentUnavailableException() : base("An attachment used by the edited video is missing or empty.")
    {
    }
}
