/*
 * Holds one recording's background audio reference and its optional list of clips, and converts it
 * to and from JSON. While no segment list exists, the whole track acts as one implicit clip that
 * carries the record's own Id and a single whole-track fade. The edit methods (SetClip, SetFade,
 * Split, Remove) return modified copies made with `with`, switching to an explicit segment list
 * when a cut is needed, or return null when an edit is rejected or no audio remains. Read checks
 * the metadata, a flat fades array and ordered, non-overlapping segments, and keeps a clone of its
 * input. Write starts from that clone, so unknown properties are kept, then overwrites the known
 * ones.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ValteVik.Windows.Project;

/// <summary>Immutable package reference for one recording's background audio.</summary>
public sealed record RecordingBackgroundAudio(Guid Id, string Title, string FileExtension, double Volume = 0.2, string? CatalogId = null)
{
    /// <summary>
    /// Upper limit in bytes that ValidateAsset enforces; a file of exactly this size passes.
    /// </summary>
    public const long MaximumAssetBytes = 150_000_000L;
    /// <summary>
    /// Split refuses to grow the list past this count, and Read rejects longer segment arrays.
    /// </summary>
    private const int MaximumClips = 2_000;
    /// <summary>
    /// Null means the audio has not been cut; otherwise the clips are in start order and none
    /// starts before the previous one ends.
    /// </summary>
    private readonly IReadOnlyList<RecordingAudioClip>? _segments;
    private readonly RecordingAudioFade _wholeFade;
    /// <summary>
    /// Write merges the current values onto this JSON, so properties it does not know survive a
    /// round trip.
    /// </summary>
    private readonly JsonElement? _importedFields;

    /// <summary>
    /// Private init accessors let `with` expressions inside the record set these fields without
    /// exposing them.
    /// </summary>
    private IReadOnlyList<RecordingAudioClip>? Segments { get => _segments; init => _segments = value; }
    private RecordingAudioFade WholeFade { get => _wholeFade; init => _wholeFade = value; }
    private JsonElement? ImportedFields { get => _importedFields; init => _importedFields = value; }

    public static RecordingBackgroundAudio FromFile(string filename)
    {
        // StringInfo counts text elements, so cutting to 180 does not split a surrogate pair or a
        // combining sequence.
        var title = new StringInfo(Path.GetFileNameWithoutExtension(filename));
        return new(Guid.NewGuid(), title.SubstringByTextElements(0, Math.Min(title.LengthInTextElements, 180)),
            Path.GetExtension(filename).TrimStart('.').ToLowerInvariant(), 0.2, null);
    }

    /// <summary>
    /// The extension must be 1 to 8 lowercase ASCII letters or digits, so FromFile can still
    /// produce an invalid record, for example from a file with no extension.
    /// </summary>
    internal bool IsValid => Id != Guid.Empty && !string.IsNullOrWhiteSpace(Title) && new StringInfo(Title).LengthInTextElements <= 180
        && FileExtension.Length is >= 1 and <= 8 && FileExtension.All(ch => ch is >= 'a' and <= 'z' or >= '0' and <= '9')
        && Volume is >= 0 and <= 1 && (CatalogId is not { } catalog || new StringInfo(catalog).LengthInTextElements <= 100);

    /// <summary>
    /// Throws instead of building a path from a failing reference, so the file name is formed only
    /// from a checked Id and extension.
    /// </summary>
    public string PathBeside(string recordingPath) => IsValid
        ? Path.Combine(Path.GetDirectoryName(Path.GetFullPath(recordingPath))!, RecordingEditMedia.AudioName(Id, FileExtension))
        : throw new InvalidDataException("The recording refers to invalid background audio.");
    public static void ValidateAsset(string path)
    {
        ProjectPackageExporter.ValidateSourceFile(path);
        // An empty file or one over MaximumAssetBytes is rejected after the general source-file
        // check.
        var size = new FileInfo(path).Length;
        if (size is <= 0 or > MaximumAssetBytes) throw new InvalidDataException("The background audio is empty or exceeds the supported file size.");
    }

    /// <summary>Returns the active clips for this recording in package/cue form, or an empty list when the duration is too short.</summary>
    public IReadOnlyList<RecordingAudioClip>? Clips(double duration)
    {
        // A non-finite duration or one under 0.1 yields no clips at all.
        if (!double.IsFinite(duration) || duration < .1) return [];
        // TakeWhile relies on start order; clips [0,5], [5,12] and [12,20] with duration 10 become
        // [0,5] and [5,10].
        return _segments == null
            ? [new(Id, 0, duration, WholeFade)]
            : _segments.TakeWhile(clip => clip.Start < duration)
                .Select(clip => clip with { End = Math.Min(clip.End, duration) })
                .ToArray();
    }

    /// <summary>
    /// Without segments, the only clip id is the record's own Id.
    /// </summary>
    public bool ContainsClip(Guid id) => _segments?.Any(clip => clip.Id == id) ?? Id == id;
    public RecordingBackgroundAudio? SetClip(Guid id, double start, double end, RecordingAudioFade fade, double duration)
    {
        // For unsplit audio with a duration under 0.1, Clips returns an empty list, so the lookup
        // fails and null is returned.
        var current = (_segments ?? Clips(duration)!).ToArray();
        var index = Array.FindIndex(current, clip => clip.Id == id);
        var next = new RecordingAudioClip(id, start, end, fade);
        // Rejects an unknown id, an invalid clip, an end past the duration, or overlap with either
        // neighbour; touching neighbours are allowed.
        if (index < 0 || !next.IsValid || end > duration || (index > 0 && current[index - 1].End > start) ||
            (index + 1 < current.Length && end > current[index + 1].Start)) return null;
        // A clip that still spans the whole duration keeps the implicit form, and only the fade
        // changes.
        if (_segments == null && start == 0 && end == duration) return this with { WholeFade = fade };
        current[index] = next;
        // Once explicit segments exist, WholeFade is reset so it no longer makes Same report a
        // difference.
        return this with { Segments = Array.AsReadOnly(current), WholeFade = RecordingAudioFade.Automatic };
    }
    public RecordingBackgroundAudio? SetFade(Guid id, RecordingAudioFade fade)
    {
        // Undefined fade values, like unchanged ones below, return the same instance.
        if (!Enum.IsDefined(fade)) return this;
        if (_segments == null) return id == Id && _wholeFade != fade ? this with { WholeFade = fade } : this;
        var current = _segments.ToArray();
        var index = Array.FindIndex(current, clip => clip.Id == id);
        if (index < 0 || current[index].Fade == fade) return this;
        current[index] = current[index] with { Fade = fade };
        return this with { Segments = Array.AsReadOnly(current) };
    }
    public RecordingBackgroundAudio? Split(Guid id, double position, double duration, out Guid newId)
    {
        newId = Guid.Empty;
        // Splitting unsplit audio first turns the implicit whole-track clip into an explicit list.
        var clips = (_segments ?? Clips(duration)!).ToList();
        var index = clips.FindIndex(clip => clip.Id == id);
        // The split point must leave at least 0.1 before the smaller of the duration and the
        // clip's end; for a clip [0,10] in an 8-second recording, the position can be at most 7.9.
        if (index < 0 || clips.Count >= MaximumClips || !double.IsFinite(position) || !double.IsFinite(duration) ||
            position > Math.Min(duration, clips[index].End) - .1) return null;
        var original = clips[index];
        // The head keeps only the fade-in part, and the tail below keeps only the fade-out part:
        // FadeInOut becomes FadeIn plus FadeOut, FadeOut becomes None plus FadeOut, and Automatic
        // stays Automatic on both.
        var head = original with
        {
            End = position,
            Fade = original.Fade is RecordingAudioFade.FadeIn or RecordingAudioFade.FadeInOut
                ? RecordingAudioFade.FadeIn
                : original.Fade == RecordingAudioFade.Automatic ? RecordingAudioFade.Automatic : RecordingAudioFade.None
        };
        var tail = original with
        {
            Id = Guid.NewGuid(), Start = position,
            Fade = original.Fade is RecordingAudioFade.FadeOut or RecordingAudioFade.FadeInOut
                ? RecordingAudioFade.FadeOut
                : original.Fade == RecordingAudioFade.Automatic ? RecordingAudioFade.Automatic : RecordingAudioFade.None
        };
        // The head's validity check also guards the lower bound of the position, which the test
        // above does not check.
        if (!head.IsValid || !tail.IsValid) return null;
        clips[index] = head;
        clips.Insert(index + 1, tail);
        newId = tail.Id;
        return this with { Segments = clips.AsReadOnly(), WholeFade = RecordingAudioFade.Automatic };
    }
    public RecordingBackgroundAudio? Remove(Guid id)
    {
        // Removing the only implicit clip removes the whole background audio.
        if (_segments == null) return id == Id ? null : this;
        var remaining = _segments.Where(clip => clip.Id != id).ToArray();
        // Null when the last explicit clip is removed.
        return remaining.Length == 0 ? null : this with { Segments = Array.AsReadOnly(remaining) };
    }
    internal bool Fits(double duration) => IsValid && double.IsFinite(duration) && duration > 0;
    /// <summary>
    /// The compiler-generated record equality would compare the segment lists by reference and
    /// include ImportedFields; this compares the clips element by element and ignores the imported
    /// JSON.
    /// </summary>
    internal static bool Same(RecordingBackgroundAudio? left, RecordingBackgroundAudio? right)
        => ReferenceEquals(left, right) || left is not null && right is not null && left.Id == right.Id && left.Title == right.Title
            && left.FileExtension == right.FileExtension && left.Volume == right.Volume && left.CatalogId == right.CatalogId
            && left._wholeFade == right._wholeFade && left._segments is null == right._segments is null
            && (left._segments is null || left._segments.SequenceEqual(right._segments!));
    internal static RecordingBackgroundAudio Read(JsonElement item)
    {
        var (id, extension) = RecordingEditMedia.MediaReference(item, 8);
        var title = item.TryGetProperty("title", out var titleElement) && titleElement.ValueKind == JsonValueKind.String ? titleElement.GetString() : null;
        var catalogId = item.TryGetProperty("catalogID", out var catalogElement) && catalogElement.ValueKind == JsonValueKind.String ? catalogElement.GetString() : null;
        var audio = new RecordingBackgroundAudio(id, title ?? string.Empty, extension, RecordingEditMedia.ReadNumber(item, "volume"), catalogId)
        { ImportedFields = item.Clone() };
        if (!audio.IsValid) throw new InvalidDataException("The background audio metadata is invalid.");
        var fades = new Dictionary<Guid, RecordingAudioFade>();
        if (item.TryGetProperty("fades", out var fadesElement) && fadesElement.ValueKind != JsonValueKind.Null)
        {
            // Fades is a flat array that alternates clip id and fade name, so its length must be
            // even; 4,000 entries is 2,000 pairs, matching MaximumClips.
            if (fadesElement.ValueKind != JsonValueKind.Array || fadesElement.GetArrayLength() > 4_000 ||
                fadesElement.GetArrayLength() % 2 != 0) throw new InvalidDataException("The recording has invalid audio fades.");
            for (var index = 0; index < fadesElement.GetArrayLength(); index += 2)
            {
                // TryAdd rejects a second fade for the same clip.
                if (fadesElement[index].ValueKind != JsonValueKind.String || !fadesElement[index].TryGetGuid(out var clipId) ||
                    fadesElement[index + 1].ValueKind != JsonValueKind.String || !TryReadFade(fadesElement[index + 1].GetString(), out var fade) ||
                    !fades.TryAdd(clipId, fade)) throw new InvalidDataException("The recording has invalid audio fades.");
            }
        }
        if (!item.TryGetProperty("segments", out var segments) || segments.ValueKind == JsonValueKind.Null)
        {
            var fade = fades.GetValueOrDefault(id);
            // Without segments, a fade may refer only to the audio's own Id; a clip with no fade
            // gets the default enum value.
            return fades.Keys.Any(key => key != id) ? throw new InvalidDataException("An audio fade refers to a missing clip.") : audio with { WholeFade = fade };
        }
        // An explicit segment list must hold 1 to MaximumClips entries.
        if (segments.ValueKind != JsonValueKind.Array || segments.GetArrayLength() is < 1 or > MaximumClips)
            throw new InvalidDataException("The recording has invalid background audio clips.");
        var clips = new List<RecordingAudioClip>();
        var seen = new HashSet<Guid>();
        foreach (var element in segments.EnumerateArray())
        {
            if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty("id", out var idElement) || idElement.ValueKind != JsonValueKind.String || !idElement.TryGetGuid(out var clipId) || !seen.Add(clipId))
                throw new InvalidDataException("An audio clip has an invalid ID.");
            var clip = new RecordingAudioClip(clipId, RecordingEditMedia.ReadNumber(element, "start"), RecordingEditMedia.ReadNumber(element, "end"),
                fades.GetValueOrDefault(clipId));
            // Clips must come sorted; a start equal to the previous end is accepted, while a start
            // before it is an overlap.
            if (!clip.IsValid || clips.Count > 0 && clip.Start < clips[^1].End) throw new InvalidDataException("An audio clip is invalid or overlaps another clip.");
            clips.Add(clip);
        }
        // Every fade must name a clip that appears in the segments.
        return fades.Keys.All(seen.Contains) ? audio with { Segments = clips.AsReadOnly() } : throw new InvalidDataException("An audio fade refers to a missing clip.");
    }
    /// <summary>The audio as JSON text, for comparing two edit states.</summary>
    public string Text => Write().ToJsonString();
    internal JsonObject Write()
    {
        // Starts from the imported JSON, so unknown fields are written back unchanged.
        var values = ImportedFields is { } value ? JsonNode.Parse(value.GetRawText())!.AsObject() : new JsonObject();
        values["id"] = Id.ToString("D").ToUpperInvariant();
        values["title"] = Title;
        values["fileExtension"] = FileExtension;
        values["volume"] = Volume;
        values["purpose"] = "background";
        if (CatalogId is { } catalog) values["catalogID"] = catalog;
        var fades = new JsonArray();
        void AddFade(Guid clip, RecordingAudioFade fade)
        {
            // Automatic is left out of the fades array.
            if (fade == RecordingAudioFade.Automatic) return;
            fades.Add(clip.ToString("D").ToUpperInvariant());
            // The camelCase enum name matches the names that TryReadFade accepts.
            fades.Add(JsonNamingPolicy.CamelCase.ConvertName(fade.ToString()));
        }
        if (_segments == null)
        {
            // Drops any imported segment list, because the audio is now unsplit.
            values.Remove("segments");
            AddFade(Id, _wholeFade);
        }
        else
        {
            var segments = new JsonArray();
            // Old segment objects are keyed by id, so each kept clip keeps its extra fields.
            var existing = values["segments"] is JsonArray old
                ? old.OfType<JsonObject>().ToDictionary(clip => Guid.Parse(clip["id"]!.GetValue<string>()))
                : null;
            foreach (var clip in _segments)
            {
                var segment = existing?.GetValueOrDefault(clip.Id)?.DeepClone().AsObject() ?? new JsonObject();
                segment["id"] = clip.Id.ToString("D").ToUpperInvariant();
                segment["start"] = clip.Start;
                segment["end"] = clip.End;
                segments.Add(segment);
                AddFade(clip.Id, clip.Fade);
            }
            values["segments"] = segments;
        }
        // An empty fades array is removed rather than written.
        if (fades.Count > 0) values["fades"] = fades; else values.Remove("fades");
        return values;
    }
    private static bool TryReadFade(string? name, out RecordingAudioFade fade)
    {
        // Any other name maps to -1, which the Enum.IsDefined check below then judges.
        fade = name switch { "automatic" => RecordingAudioFade.Automatic, "none" => RecordingAudioFade.None,
            "fadeIn" => RecordingAudioFade.FadeIn, "fadeOut" => RecordingAudioFade.FadeOut,
            "fadeInOut" => RecordingAudioFade.FadeInOut, _ => (RecordingAudioFade)(-1) };
        return Enum.IsDefined(fade);
    }
}
