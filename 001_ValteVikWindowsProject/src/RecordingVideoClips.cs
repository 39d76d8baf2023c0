using System.Text.Json;
using System.Text.Json.Nodes;

namespace ValteVik.Windows.Project;

/// <summary>
/// The screen clips kept from a recording, stored as "videoClips" in the edit sidecar. Each clip
/// shows its own source range at its source time; time no clip covers is cut from the output.
/// </summary>
public sealed class RecordingVideoClips
{
    private static readonly Guid OriginalId = Guid.Parse("00000000-0000-0000-0000-000000000002");
    private const double MinimumClipDuration = 0.1;
    private const int MaximumClips = 2000;

    private RecordingVideoClips(IReadOnlyList<RecordingVideoClip> clips) => Items = clips;
    public IReadOnlyList<RecordingVideoClip> Items { get; }

    public static RecordingVideoClips Empty { get; } = new(Array.Empty<RecordingVideoClip>());

    public static RecordingVideoClips Original(double duration) =>
        new([new RecordingVideoClip(OriginalId, 0, Math.Max(0, duration))]);

    public bool MatchesDuration(double duration) =>
        double.IsFinite(duration) && duration > 0 && Items.All(clip => clip.End <= duration + 1e-6);

    public static bool SameRanges(RecordingVideoClips? before, RecordingVideoClips? after) =>
        ReferenceEquals(before, after) || (before is not null && after is not null && before.Items.SequenceEqual(after.Items));

    /// <summary>Builds the output timeline: kept clips inside the trim, plus camera-backed spans.</summary>
    public RecordingVideoTimeMap Timeline(double duration, RecordingTrim trim = default,
        RecordingCameraScenes? cameraScenes = null, double cameraTrackEnd = 0)
    {
        var bounds = trim.Resolve(duration);
        var video = Merge(Items.Select(clip => new RecordingTimeRange(
            Math.Max(clip.Start, bounds.Start), Math.Min(clip.End, bounds.End))));
        var camera = cameraScenes is null ? null : Merge(cameraScenes.RetainedRanges(bounds, cameraTrackEnd));
        return new RecordingVideoTimeMap(video, camera);
    }

    private static List<RecordingTimeRange> Merge(IEnumerable<RecordingTimeRange> ranges)
    {
        var merged = new List<RecordingTimeRange>();
        foreach (var range in ranges.Where(range => range.End > range.Start).OrderBy(range => range.Start))
        {
            if (merged.Count > 0 && range.Start <= merged[^1].End)
                merged[^1] = merged[^1] with { End = Math.Max(merged[^1].End, range.End) };
            else merged.Add(range);
        }
        return merged;
    }

    /// <summary>Cuts the selected clip (or the first lane-0 clip under the position) in two; null when none can be cut there.</summary>
    public RecordingVideoClips? Split(double position, double duration, Guid? selected, out Guid created)
    {
        created = Guid.Empty;
        if (!double.IsFinite(position) || !double.IsFinite(duration) || Items.Count >= MaximumClips) return null;
        var time = Math.Round(Math.Clamp(position, 0, duration) * 600.0, MidpointRounding.AwayFromZero) / 600.0;
        var list = Items.ToList();
        bool Fits(RecordingVideoClip clip) =>
            time >= clip.Start + MinimumClipDuration && time <= clip.End - MinimumClipDuration;
        var index = selected is { } id ? list.FindIndex(clip => clip.Id == id && Fits(clip)) : -1;
        if (index < 0) index = list.FindIndex(clip => clip.Lane == 0 && Fits(clip));
        if (index < 0) return null;
        var clip = list[index];
        created = Guid.NewGuid();
        list[index] = clip with { End = time };
        list.Insert(index + 1, clip with { Id = created, Start = time });
        return new RecordingVideoClips(list.AsReadOnly());
    }

    /// <summary>Moves a clip to another lane (at most one past the highest used); null for an unknown clip or lane.</summary>
    public RecordingVideoClips? Move(Guid id, int lane)
    {
        var index = Items.ToList().FindIndex(clip => clip.Id == id);
        if (index < 0 || lane < 0 || lane > Items.Max(clip => clip.Lane) + 1) return null;
        if (Items[index].Lane == lane) return this;
        var list = Items.ToList();
        list[index] = list[index] with { Lane = lane };
        return new RecordingVideoClips(list.AsReadOnly());
    }

    /// <summary>
    /// Removes a clip; null when it is unknown or when nothing would remain to show: no kept
    /// screen or camera time inside the trim and no placed media.
    /// </summary>
    public RecordingVideoClips? Delete(Guid id, double duration, RecordingTrim trim, RecordingCameraScenes? cameraScenes,
        double cameraTrackEnd, RecordingMediaPlacements? placements = null)
    {
        if (Items.All(clip => clip.Id != id)) return null;
        var updated = new RecordingVideoClips(Items.Where(clip => clip.Id != id).ToList().AsReadOnly());
        return updated.Timeline(duration, trim, cameraScenes, cameraTrackEnd).Segments.Count > 0 || placements?.HasItems == true
            ? updated : null;
    }

    /// <summary>True while these clips still leave screen or camera time inside the trim, or placed media.</summary>
    public bool HasRetainedTimeline(double duration, RecordingTrim trim, RecordingCameraScenes? cameraScenes,
        double cameraTrackEnd, RecordingMediaPlacements? placements = null) =>
        Timeline(duration, trim, cameraScenes, cameraTrackEnd).Segments.Count > 0 || placements?.HasItems == true;

    /// <summary>
    /// Moves the leading or trailing edge of a clip by delta seconds, kept inside the recording and
    /// at least the minimum clip length; null for an unknown clip or a non-finite value.
    /// </summary>
    public RecordingVideoClips? Resize(Guid id, bool leading, double delta, double duration)
    {
        var index = Items.ToList().FindIndex(clip => clip.Id == id);
        if (index < 0 || !double.IsFinite(delta) || !double.IsFinite(duration) || duration < MinimumClipDuration) return null;
        var clip = Items[index];
        static double Snap(double value) => Math.Round(value * 600.0, MidpointRounding.AwayFromZero) / 600.0;
        var resized = leading
            ? clip with { Start = Snap(Math.Clamp(clip.Start + delta, 0, clip.End - MinimumClipDuration)) }
            : clip with { End = Snap(Math.Clamp(clip.End + delta, clip.Start + MinimumClipDuration, duration)) };
        if (resized == clip) return this;
        var list = Items.ToList();
        list[index] = resized;
        return new RecordingVideoClips(list.OrderBy(item => item.Start).ToList().AsReadOnly());
    }

    public static RecordingVideoClips? Read(JsonElement root)
    {
        if (!root.TryGetProperty("videoClips", out var element) || element.ValueKind == JsonValueKind.Null) return null;
        if (element.ValueKind != JsonValueKind.Array || element.GetArrayLength() > MaximumClips)
            throw new InvalidDataException("The recording has invalid video clips.");
        var clips = new List<RecordingVideoClip>();
        var ids = new HashSet<Guid>();
        foreach (var value in element.EnumerateArray())
        {
            var start = RecordingEditMedia.ReadNumber(value, "start");
            var end = RecordingEditMedia.ReadNumber(value, "end");
            var lane = value.TryGetProperty("lane", out var laneElement) && laneElement.ValueKind == JsonValueKind.Number
                && laneElement.TryGetInt32(out var parsed) ? parsed : 0;
            if (!value.TryGetProperty("id", out var idElement) || idElement.ValueKind != JsonValueKind.String ||
                !idElement.TryGetGuid(out var id) || !ids.Add(id) || !double.IsFinite(start) || !double.IsFinite(end) ||
                start < 0 || end - start < MinimumClipDuration - 1e-6 || lane < 0)
                throw new InvalidDataException("The recording has an invalid video clip.");
            clips.Add(new RecordingVideoClip(id, start, end, lane));
        }
        return new RecordingVideoClips(clips.OrderBy(clip => clip.Start).ToList().AsReadOnly());
    }

    public JsonArray Write(JsonArray? before)
    {
        // Unknown properties of a clip saved earlier under the same id are kept.
        var retained = before?.OfType<JsonObject>().Where(node => node["id"] is JsonValue)
            .GroupBy(node => node["id"]!.GetValue<string>().ToUpperInvariant())
            .ToDictionary(group => group.Key, group => group.First());
        var array = new JsonArray();
        foreach (var clip in Items)
        {
            var key = clip.Id.ToString("D").ToUpperInvariant();
            var node = retained?.GetValueOrDefault(key)?.DeepClone().AsObject() ?? new JsonObject();
            node["id"] = key;
            node["start"] = clip.Start;
            node["end"] = clip.End;
            node["lane"] = clip.Lane;
            array.Add(node);
        }
        return array;
    }
}
