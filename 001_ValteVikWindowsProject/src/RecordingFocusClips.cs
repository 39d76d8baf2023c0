/*
 * Holds an ordered, non-overlapping list of zoom clips and edits it without mutation. Each edit
 * returns the same instance when nothing changes and a new instance when something does. Set,
 * Resize, ResizeFromTrack, NewAt and Generate return null when they reject a request, and they run
 * all placement checks through Fits, At and Set. ReadArray validates JSON clips and keeps whole
 * entries that carry unrecognised properties. Write later overwrites only the known fields on
 * those stored entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

public sealed class RecordingFocusClips
{
    public static RecordingFocusClips Empty { get; } = new([]);
    /// <summary>
    /// Caps both the number of parsed clips and the number of distinct clips Set and Generate will
    /// add.
    /// </summary>
    private const int MaximumCount = 2000;

    // Preserve source markers that belong to future or third-party editor fields
    // while keeping known clip fields normalised on every save.
    private readonly IReadOnlyDictionary<Guid, JsonElement> _extendedClips;
    /// <summary>
    /// Callers must pass clips sorted by Start and non-overlapping, because At's binary search
    /// relies on that order.
    /// </summary>
    private RecordingFocusClips(IEnumerable<RecordingFocusClip> clips, IReadOnlyDictionary<Guid, JsonElement>? extended = null)
    {
        Items = Array.AsReadOnly(clips.ToArray());
        _extendedClips = extended;
    }
    public IReadOnlyList<RecordingFocusClip> Items { get; }
    public bool HasClips => Items.Count != 0;
    public bool UsesCursor => Items.Any(clip => clip.FollowsCursor == true);
    /// <summary>
    /// Example: with the last clip ending at 10, a duration of 9.9999995 still fits because of the
    /// 0.000001 tolerance, while 9.99 does not.
    /// </summary>
    public bool Fits(double duration) =>
        duration > 0 && duration < TimeSpan.MaxValue.TotalSeconds && (!HasClips || Items[^1].End <= duration + 0.000001d);

    /// <summary>
    /// Binary search for the first clip starting after time, then a check of the clip just before
    /// it. Example: for clips [0,1) and [2,3), time 2.5 ends with low 2 and returns the second
    /// clip. Time 1.5 ends with low 1 and returns null, since End is exclusive.
    /// </summary>
    public RecordingFocusClip? At(double time)
    {
        int low = 0, high = Items.Count;
        while (low < high)
        {
            int middle = (low + high) / 2;
            if (Items[middle].Start <= time) low = middle + 1; else high = middle;
        }
        return low > 0 && time < Items[low - 1].End ? Items[low - 1] : null;
    }

    public RecordingFocusClip? Find(Guid? id)
    {
        // A linear scan, so a null id matches no clip.
        foreach (RecordingFocusClip clip in Items) if (clip.Id == id) return clip;
        return null;
    }

    /// <summary>
    /// Returns frame unchanged outside every clip; the cursor point is passed only to clips that
    /// follow the cursor.
    /// </summary>
    public RecordingCanvasLayout PlaceAt(RecordingCanvasLayout frame, uint sourceWidth, uint sourceHeight, TimeSpan time, RecordingCursor? cursor) =>
        At(time.TotalSeconds) is { } clip ? clip.Place(frame, sourceWidth, sourceHeight, time.TotalSeconds, clip.FollowsCursor == true ? cursor?.FocusPointAt(time) : null) : frame;

    /// <summary>
    /// Builds a clip spanning 0.62 s before to 1.4 s after time, trimmed to its neighbours and the
    /// duration. Example: for time 5, with the previous clip ending at 4.8 and the next starting at
    /// 6, the new clip is [4.8, 6].
    /// </summary>
    public RecordingFocusClip? NewAt(double time, double duration, LogicalPoint point)
    {
        if (!Fits(duration) || time < 0 || time >= duration || At(time) is not null) return null;
        RecordingFocusClip previous = Items.LastOrDefault(clip => clip.End <= time);
        double start = Math.Max(previous.End, time - 0.62);
        RecordingFocusClip next = Items.FirstOrDefault(clip => clip.Start > time);
        // Comparing to default means no later clip exists, so the clip is capped by duration
        // instead.
        double end = Math.Min(next == default ? duration : next.Start, time + 1.4);
        RecordingFocusClip clip = new(Guid.NewGuid(), start, end, point, 1.8, false, FollowsCursor: false);
        return clip.IsValid ? clip : null;
    }

    /// <summary>
    /// Inserts or replaces by Id and re-sorts by Start. Strict comparisons let clips touch end to
    /// start without counting as overlap. The count cap applies only to ids not already present.
    /// </summary>
    public RecordingFocusClips? Set(RecordingFocusClip clip, double duration)
    {
        if (!clip.IsValid || !double.IsFinite(duration) || clip.End > duration + 0.000001d ||
            (Items.Count >= MaximumCount && Find(clip.Id) is null) ||
            Items.Any(other => other.Id != clip.Id && other.Start < clip.End && clip.Start < other.End)) return null;
        return Find(clip.Id) == clip ? this : new(Items.Where(item => item.Id != clip.Id).Append(clip).OrderBy(item => item.Start), _extendedClips);
    }

    /// <summary>
    /// Moves one edge between the neighbouring clips while keeping at least 0.3 s of length.
    /// Example: for clip [2,4] with the previous clip ending at 1, a leading move to 3.9 is clamped
    /// to 3.7.
    /// </summary>
    public RecordingFocusClips? Resize(Guid id, bool leading, double time, double duration)
    {
        if (!double.IsFinite(time) || !Fits(duration) || Find(id) is not { } clip) return null;
        RecordingFocusClip? previous = Items.LastOrDefault(item => item.Id != id && item.End <= clip.Start);
        double lower = previous?.End ?? 0;
        RecordingFocusClip next = Items.FirstOrDefault(item => item.Id != id && item.Start >= clip.End);
        double upper = next == default ? duration : next.Start;
        RecordingFocusClip updated = leading
            ? clip with { Start = Math.Clamp(time, lower, Math.Max(lower, clip.End - 0.3)) }
            : clip with { End = Math.Clamp(time, Math.Min(upper, clip.Start + 0.3), upper) };
        // A changed clip becomes manual, and Set still rechecks overlap and duration; a failed Set
        // yields null.
        return updated == clip ? this : (updated with { Automatic = false }) is var changed && Set(changed, duration) is { } resized ? resized : null;
    }

    // Dragging the divider moves the clip endpoint itself: we convert its output x coordinate through the real
    // edit map and preserve neighbours.
    public RecordingFocusClips? ResizeFromTrack(Guid id, bool leading, double displayedEdge, double delta, double duration, RecordingVideoTimeMap? timeline)
    {
        if (!double.IsFinite(delta) || !double.IsFinite(displayedEdge) || Find(id) is null) return null;
        // Movements under a millisecond count as no change, and the same instance is returned.
        if (Math.Abs(delta) < 1e-3) return this;
        double output = displayedEdge + delta;
        double time = output;
        // Without a timeline, the output position is used directly as source time.
        if (timeline is not null)
        {
            // The trailing input edge intentionally has the same output x as the next clip.
            double query = leading ? output : Math.BitDecrement(output);
            // Maps the output position back into source time through the segment's offset, clamped
            // to that segment's source range.
            if (timeline.SegmentAtOutputTime(query) is { } segment)
                time = Math.Clamp(segment.Source.Start + (output - segment.OutputStart), segment.Source.Start, segment.Source.End);
        }
        return Resize(id, leading, time, duration);
    }

    /// <summary>
    /// Never returns null; a missing id yields the same instance.
    /// </summary>
    public RecordingFocusClips? Remove(Guid id) =>
        Find(id) is null ? this : new(Items.Where(clip => clip.Id != id), _extendedClips);

    public RecordingFocusClips SetMagnification(double magnification)
    {
        // Values outside 1.15 to 3 are ignored. Every clip whose value changes is also marked
        // manual.
        if (magnification is not (>= 1.15 and <= 3) || Items.All(clip => clip.Magnification == magnification)) return this;
        return new(Items.Select(clip => clip.Magnification == magnification ? clip :
            (clip with { Magnification = magnification }) is var changed ? changed with { Automatic = false } : changed), _extendedClips);
    }

    /// <summary>
    /// Drops automatic clips, keeps manual ones, then tries anchor sources in order: click times
    /// first, then stable cursor anchors, then one anchor nearest position within the gaps between
    /// manual clips. The first source that adds any clip wins, and null means none added anything.
    /// </summary>
    public RecordingFocusClips? Generate(RecordingCursor cursor, IEnumerable<double> clickTimes, double position, double duration, CancellationToken token = default)
    {
        if (!Fits(duration) || duration < 0.5) return null;
        RecordingFocusClips manual = new(Items.Where(clip => !clip.Automatic), _extendedClips);
        RecordingFocusClips? AddAnchors(IEnumerable<(double Time, LogicalPoint? Point)> anchors)
        {
            RecordingFocusClips result = manual;
            foreach ((double time, LogicalPoint? point) in anchors)
            {
                token.ThrowIfCancellationRequested();
                // Stops adding once the cap is reached rather than failing.
                if (result.Items.Count == MaximumCount) break;
                // Skips anchors that leave under 0.5 s of clip after the anchor time. Added clips
                // are automatic and follow the cursor.
                if (point is { } actualPoint && result.NewAt(time, duration, actualPoint) is { } clip && clip.End - time >= 0.5 &&
                    result.Set(clip with { Automatic = true, FollowsCursor = true }, duration) is { } added) result = added;
            }
            // Returning null when nothing was added lets Generate fall through to the next anchor
            // source.
            return ReferenceEquals(result, manual) ? null : result;
        }
        RecordingFocusClips? clickResult = AddAnchors(clickTimes.Where(time => double.IsFinite(time) && time >= 0 && time < duration).
            Select(time => (Time: time, Point: cursor.PointAt(TimeSpan.FromSeconds(time)))).OrderBy(anchor => anchor.Item1));
        if (clickResult is not null) return clickResult;
        RecordingFocusClips? stableResult = AddAnchors(cursor.StableFocusAnchors(token).Select(anchor => (anchor.Item1, (LogicalPoint?)anchor.Item2)));
        if (stableResult is not null) return stableResult;
        // Example: for a manual clip [1,2] and duration 5, the gaps are [0,1) and [2,5).
        var gaps = new List<RecordingTimeRange>();
        double cursorTime = 0;
        foreach (RecordingFocusClip clip in manual.Items)
        {
            if (cursorTime < clip.Start) gaps.Add(new(cursorTime, clip.Start));
            cursorTime = clip.End;
        }
        if (cursorTime < duration) gaps.Add(new(cursorTime, duration));
        return cursor.NearestFocusAnchor(position, gaps) is { } stable ? AddAnchors([(stable.Item1, (LogicalPoint?)stable.Item2)]) : null;
    }

    /// <summary>
    /// Compares only Items, so differences in preserved extra JSON do not count.
    /// </summary>
    internal static bool Same(RecordingFocusClips? before, RecordingFocusClips? after) => ReferenceEquals(before, after) ||
        before is not null && after is not null && before.Items.SequenceEqual(after.Items);

    /// <summary>
    /// A missing or null "zooms" property reads as an empty track; any other non-array value throws
    /// in ReadArray.
    /// </summary>
    internal static RecordingFocusClips Read(JsonElement root) =>
        !root.TryGetProperty("zooms", out JsonElement array) || array.ValueKind == JsonValueKind.Null ? Empty : ReadArray(array);

    public static RecordingFocusClips Parse(string json)
    {
        using JsonDocument document = JsonDocument.Parse(json);
        return ReadArray(document.RootElement);
    }

    private static RecordingFocusClips ReadArray(JsonElement array)
    {
        if (array.ValueKind != JsonValueKind.Array || array.GetArrayLength() > MaximumCount) throw new InvalidDataException("The recording focus track is invalid.");
        var clips = new List<RecordingFocusClip>();
        var identities = new HashSet<Guid>();
        Dictionary<Guid, JsonElement>? extended = null;
        foreach (JsonElement item in array.EnumerateArray())
        {
            // Each entry needs a GUID string id and a focus array of exactly two numbers.
            if (item.ValueKind != JsonValueKind.Object || !item.TryGetProperty("id", out JsonElement id) ||
                id.ValueKind != JsonValueKind.String || !id.TryGetGuid(out Guid guid) ||
                !item.TryGetProperty("focus", out JsonElement focus) || focus.ValueKind != JsonValueKind.Array || focus.GetArrayLength() != 2 ||
                focus[0].ValueKind != JsonValueKind.Number || focus[1].ValueKind != JsonValueKind.Number || !focus[0].TryGetDouble(out double x) || !focus[1].TryGetDouble(out double y))
                throw new InvalidDataException("The recording contains an invalid focus point.");
            var clip = new RecordingFocusClip(guid, RecordingEditMedia.ReadNumber(item, "start"), RecordingEditMedia.ReadNumber(item, "end"), new(x, y),
                RecordingEditMedia.ReadNumber(item, "magnification"), ReadFlag(item, "automatic") == true, ReadFlag(item, "followsCursor"),
                item.TryGetProperty("transitionDuration", out JsonElement transition) && transition.ValueKind != JsonValueKind.Null ? RecordingEditMedia.ReadNumber(item, "transitionDuration") : null);
            // Rejects duplicate ids and entries that start before the previous end, so stored
            // clips must already be sorted.
            if (!clip.IsValid || !identities.Add(guid) || (clips.Count > 0 && clips[^1].End > clip.Start)) throw new InvalidDataException("The recording contains an invalid or overlapping focus clip.");
            clips.Add(clip);
            // The whole entry is cloned so it outlives the parsed document, which Parse disposes.
            if (item.EnumerateObject().Any(property => property.Name is not ("id" or "start" or "focus" or "end" or "magnification" or
                "followsCursor" or "automatic" or "transitionDuration"))) (extended ??= new()).Add(guid, item.Clone());
        }
        return clips.Count == 0 ? Empty : new(clips, extended);
    }

    /// <summary>
    /// A missing or null flag reads as null, and a non-boolean value throws.
    /// </summary>
    private static bool? ReadFlag(JsonElement item, string key) => !item.TryGetProperty(key, out JsonElement value) || value.ValueKind == JsonValueKind.Null ? null :
        value.ValueKind is JsonValueKind.True or JsonValueKind.False ? value.GetBoolean() : throw new InvalidDataException("The recording contains an invalid focus flag.");
    public string Serialize() => Write(null).ToJsonString();
    /// <summary>
    /// Builds each clip's object from the first matching entry in existing by id, else from the
    /// preserved extended element, else a new object. It then overwrites the known fields, so
    /// unknown properties survive. Entries in existing with no matching clip are dropped.
    /// </summary>
    internal JsonArray Write(JsonArray? existing)
    {
        var existingClips = new Dictionary<Guid, JsonObject>();
        if (existing is not null) foreach (JsonObject clip in existing.OfType<JsonObject>()) if (clip["id"] is JsonValue value && value.TryGetValue(out string? text) && Guid.TryParse(text, out Guid id)) existingClips.TryAdd(id, clip);
        var array = new JsonArray();
        foreach (RecordingFocusClip clip in Items)
        {
            JsonObject item = existingClips.TryGetValue(clip.Id, out JsonObject? stored) ? stored.DeepClone().AsObject() :
                _extendedClips?.TryGetValue(clip.Id, out JsonElement extended) == true ? JsonNode.Parse(extended.GetRawText())!.AsObject() : new JsonObject();
            // Ids are written uppercase in hyphenated form.
            item["id"] = clip.Id.ToString("D").ToUpperInvariant();
            item["start"] = clip.Start;
            item["end"] = clip.End;
            item["focus"] = new JsonArray(clip.Focus.X, clip.Focus.Y);
            item["magnification"] = clip.Magnification;
            item["automatic"] = clip.Automatic;
            // A null flag or transition removes the property instead of writing null.
            if (clip.FollowsCursor is { } follows) item["followsCursor"] = follows; else item.Remove("followsCursor");
            if (clip.TransitionDuration is { } transition) item["transitionDuration"] = transition; else item.Remove("transitionDuration");
            array.Add(item);
        }
        return array;
    }
}
