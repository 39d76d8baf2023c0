/*
 * Keeps a recording's camera layout as an ordered, gap-free list of scenes, each giving one layout
 * to a span of source time. Edits return a new instance rather than changing this one: null when
 * the input is rejected, and `this` when nothing would change. Lookups binary-search on scene
 * ends, and TransitionAt eases between neighbouring scenes whose layouts differ near the cut
 * between them. Read checks the JSON array strictly, and Write emits it again while keeping any
 * extra properties of scenes whose ids were already present.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>
/// Single editor-owned authority for camera layout, held as contiguous scenes.
/// </summary>
public readonly record struct RecordingCameraScene(Guid Id, double Start, double End, RecordingCameraLayout Layout)
{
    public RecordingTimeRange Range => new(Start, End);

    /// <summary>
    /// Picks the source time to preview for this scene. A playhead at least 1/30 s past Start and
    /// before End is used as is. Otherwise the pick is Start plus the smaller of 0.2133 s and half
    /// the duration: for a 10–10.2 scene that is 10.1. With a time map, the result is the nearest
    /// reachable point to that pick, or null if no overlap gives one.
    /// </summary>
    public double? PreviewTime(
        double current,
        RecordingVideoTimeMap? timeline,
        RecordingCameraPreview camera)
    {
        // A scene must remain stable while the playhead stepwise-scrubs through it. Entering
        // a scene selects a point near its beginning, but the selected span is not lost when
        // frames inside the span change.
        var preferred = current >= Start + 1.0 / 30 &&
                        current < End
            ? current
            : Start + Math.Min(0.21333333333333332, Range.Duration / 2.0);
        if (timeline is null) return preferred;

        // Screen-only is generated from its source domain even when the camera stream has
        // missing spans; camera-backed scenes still choose only guaranteed camera frames.
        var fallback = Layout == RecordingCameraLayout.ScreenOnly ? Array.Empty<RecordingTimeRange>() : camera.AvailableRanges.ToArray();
        double? best = null;
        // Ties keep the earlier candidate because the comparison is strict. With range 4–6 and
        // preferred 7, the clamp gives 5.999.
        void Consider(double start, double end) {
            if (end <= start) return;
            // Pin it away from its sampled endpoint; otherwise the later column wins
            // and can select video that belongs to the *next* scene.
            var chosen = Math.Clamp(
                preferred,
                start,
                end - Math.Min(0.001, (end - start) / 2.0));
            if (best is null || Math.Abs(chosen - preferred) < Math.Abs(best.Value - preferred))
                best = chosen;
        }
        foreach (var segment in timeline.Segments) {
            // Stopping here relies on segments being ordered by source start.
            if (segment.Source.Start >= End) break;
            // Visit only explicit overlaps. Using an endpoint neighbour here would copy
            // video from the next scene into this scene's chosen source range.
            if (segment.Intersect(Range) is not { } overlap) continue;
            if (overlap.ShowsVideo) Consider(overlap.Source.Start, overlap.Source.End);
            else foreach (var range in fallback) Consider(
                Math.Max(overlap.Source.Start, range.Start),
                Math.Min(overlap.Source.End, range.End));
        }
        return best;
    }
}

/// <summary>
/// Cut is the start of the incoming scene, and Progress is the eased 0–1 blend.
/// </summary>
public readonly record struct RecordingCameraTransition(
    RecordingCameraLayout From,
    RecordingCameraLayout To,
    double Cut,
    double Progress);

public sealed class RecordingCameraScenes
{
    /// <summary>
    /// A fixed id makes two Original lists of equal duration compare equal in SameScenes.
    /// </summary>
    private static readonly Guid OriginalId = Guid.Parse("00000000-0000-0000-0000-000000000001");
    public const double MaximumTransitionHalfDuration = 0.18;
    private const double MinimumSceneDuration = 0.1;
    /// <summary>
    /// Both Split and Read enforce this cap.
    /// </summary>
    private const int MaximumScenes = 2000;

    private RecordingCameraScenes(IReadOnlyList<RecordingCameraScene> scenes) => Items = scenes;
    public IReadOnlyList<RecordingCameraScene> Items { get; }

    public static RecordingCameraScenes Original(double duration) =>
        new([new RecordingCameraScene(OriginalId, 0, duration, RecordingCameraLayout.CameraOverlay)]);

    /// <summary>
    /// Only the last End is checked, so a list shorter than the duration still matches. Items is
    /// never empty, because every constructor path supplies at least one scene.
    /// </summary>
    public bool MatchesDuration(double duration) =>
        double.IsFinite(duration) && duration > 0 && Items[^1].End <= duration + 1e-6;

    public RecordingCameraScenes? SetLayout(Guid id, RecordingCameraLayout layout) {
        var list = Items.ToList();
        var index = list.FindIndex(scene => scene.Id == id);
        if (index < 0 || !Enum.IsDefined(layout)) return null;
        // Returning the same instance lets SameScenes short-circuit on reference equality.
        if (list[index].Layout == layout) return this;
        var scene = list[index];
        list[index] = scene with { Layout = layout };
        return new RecordingCameraScenes(list.AsReadOnly());
    }

    public RecordingCameraScenes? Split(Guid id, double position, out Guid nextId) {
        nextId = Guid.Empty;
        if (!double.IsFinite(position) || Items.Count >= MaximumScenes) return null;
        // Snaps to a 1/600 s grid: 1.2345 becomes 741/600 = 1.235.
        var time = Math.Round(position * 600.0, MidpointRounding.AwayFromZero) / 600.0;
        var list = Items.ToList();
        // Both halves must keep at least 0.1 s, so a 0–1 scene splits only between 0.1 and 0.9.
        // The second half copies the layout and gets the fresh id handed out through nextId.
        var index = list.FindIndex(scene =>
            scene.Id == id && time >= scene.Start + MinimumSceneDuration && time <= scene.End - MinimumSceneDuration);
        if (index < 0) return null;
        var scene = list[index];
        nextId = Guid.NewGuid();
        list[index] = scene with { End = time };
        list.Insert(index + 1, scene with { Id = nextId, Start = time });
        return new RecordingCameraScenes(list.AsReadOnly());
    }

    /// <summary>
    /// Collects the camera-showing time inside boundary, clipped to cameraEnd, and merges touching
    /// scenes. For example, overlay 0–2, overlay 2–3 and screenOnly 3–5 with boundary 1–4 give one
    /// range, 1–3. The exact equality merge works because scenes are contiguous.
    /// </summary>
    internal IReadOnlyList<RecordingTimeRange> RetainedRanges(RecordingTimeRange boundary, double cameraEnd) {
        var result = new List<RecordingTimeRange>();
        var end = Math.Min(boundary.End, cameraEnd);
        foreach (var scene in Items) {
            if (scene.Start >= end) break;
            if (scene.Layout == RecordingCameraLayout.ScreenOnly) continue;
            var start = Math.Max(boundary.Start, scene.Start);
            var stop = Math.Min(end, scene.End);
            if (stop <= start) continue;
            if (result.Count > 0 && result[^1].End == start) result[^1] = result[^1] with { End = stop };
            else result.Add(new RecordingTimeRange(start, stop));
        }
        return result;
    }

    /// <summary>
    /// Times outside every scene count as ScreenOnly.
    /// </summary>
    public RecordingCameraLayout LayoutAt(double time) => SceneAt(time)?.Layout ?? RecordingCameraLayout.ScreenOnly;

    public RecordingCameraScene? Find(Guid id) {
        foreach (var scene in Items) if (scene.Id == id) return scene;
        return null;
    }

    public RecordingCameraScene? SceneForInspector(Guid? selectedScene, double sourceTime, double duration) {
        if (selectedScene is { } id && Find(id) is { } selected) return selected;
        // FirstEndingAfter skips scenes that end at or before the time, so a time equal to the
        // duration would find nothing; stepping one ulp below keeps the last scene.
        return SceneAt(Math.Min(sourceTime, Math.BitDecrement(duration)));
    }

    private RecordingCameraScene? SceneAt(double time) {
        var index = FirstEndingAfter(time);
        return index < Items.Count && Items[index].Range.Contains(time) ? Items[index] : null;
    }

    public RecordingCameraTransition? TransitionAt(double time, RecordingVideoTimeMap? available = null) {
        var index = FirstEndingAfter(time);
        // Only the cut at the start of the found scene and the cut after it can be close enough to
        // matter.
        for (var i = Math.Max(1, index); i <= index + 1 && i < Items.Count; i++) {
            var left = Items[i - 1];
            var right = Items[i];
            if (left.Layout == right.Layout) continue;
            // Skips a cut whose 2 ms around it does not play at normal rate in output time, or
            // whose distance from time changes between source and output, as when edits remove or
            // shift it.
            if (available is not null && (
                Math.Abs(available.OutputTimeFor(right.Start + 0.001) -
                         available.OutputTimeFor(right.Start - 0.001) -
                         0.002) >= 0.0001 ||
                Math.Abs(available.OutputTimeFor(right.Start) - available.OutputTimeFor(time) -
                         (right.Start - time)) >= 0.0001)) continue;
            // The half-width is the smaller of 0.18 s and 45% of the shorter neighbour: scenes of
            // 1 s and 0.2 s give 0.09.
            var half = Math.Min(MaximumTransitionHalfDuration, Math.Min(left.Range.Duration, right.Range.Duration) * .45);
            // raw is 0 at cut − half and 1 at cut + half, so a time exactly on the cut gives 0.5.
            var raw = (time - right.Start + half) / (2 * half);
            if (!(raw > 0 && raw < 1)) continue;
            // Smoothstep 3r² − 2r³ eases both ends and maps 0.5 to 0.5.
            return new RecordingCameraTransition(left.Layout, right.Layout, right.Start, raw * raw * (3 - 2 * raw));
        }
        return null;
    }

    /// <summary>
    /// Returns the first index whose End is greater than time, or Count if there is none.
    /// </summary>
    private int FirstEndingAfter(double time) {
        var low = 0; var high = Items.Count;
        while (low < high) {
            var middle = low + (high - low) / 2;
            if (Items[middle].End <= time) low = middle + 1;
            else high = middle;
        }
        return low;
    }

    /// <summary>
    /// Record-struct equality compares id, bounds and layout item by item.
    /// </summary>
    internal static bool SameScenes(RecordingCameraScenes? before, RecordingCameraScenes? after) =>
        ReferenceEquals(before, after) || (before is not null && after is not null && before.Items.SequenceEqual(after.Items));

    internal static RecordingCameraScenes? Read(JsonElement root) {
        // An absent or null property yields null instead of an error.
        if (!root.TryGetProperty("cameraScenes", out var element) || element.ValueKind == JsonValueKind.Null) return null;
        if (element.ValueKind != JsonValueKind.Array || element.GetArrayLength() is < 1 or > MaximumScenes)
            throw new InvalidDataException("The recording has invalid camera scenes.");
        var scenes = new List<RecordingCameraScene>();
        var ids = new HashSet<Guid>();
        foreach (var value in element.EnumerateArray()) {
            var start = RecordingEditMedia.ReadNumber(value, "start");
            var end = RecordingEditMedia.ReadNumber(value, "end");
            // Each scene must start exactly where the previous one ended, and the first at 0. Each
            // id must be unique, and the duration must reach 0.1 s within a small tolerance. The
            // WireName check rejects spellings that a case-insensitive TryParse accepts, such as
            // "ScreenOnly" or "0".
            if (!value.TryGetProperty("id", out var idElement) || idElement.ValueKind != JsonValueKind.String ||
                !idElement.TryGetGuid(out var id) || !ids.Add(id) || start != (scenes.Count == 0 ? 0 : scenes[^1].End) ||
                end - start < 0.099999 ||
                !value.TryGetProperty("layout", out var layoutElement) || layoutElement.ValueKind != JsonValueKind.String ||
                !Enum.TryParse<RecordingCameraLayout>(layoutElement.GetString(), true, out var layout) ||
                layoutElement.GetString() != WireName(layout))
                throw new InvalidDataException("The recording has an invalid camera scene.");
            scenes.Add(new RecordingCameraScene(id, start, end, layout));
        }
        return new RecordingCameraScenes(scenes.AsReadOnly());
    }

    internal JsonArray Write(JsonArray? existing) {
        // Earlier JSON objects keyed by id let unknown properties survive a rewrite.
        var retained = existing?.OfType<JsonObject>()
            .ToDictionary(scene => Guid.Parse(scene["id"]!.GetValue<string>())) ?? null;
        var array = new JsonArray();
        foreach (var scene in Items) {
            var node = (retained is not null && retained.TryGetValue(scene.Id, out var previous)
                ? previous.DeepClone().AsObject()
                : null) ?? new JsonObject();
            // Ids are written as uppercase hyphenated text.
            node["id"] = scene.Id.ToString("D").ToUpperInvariant();
            node["start"] = scene.Start;
            node["end"] = scene.End;
            node["layout"] = WireName(scene.Layout);
            array.Add(node);
        }
        return array;
    }

    /// <summary>
    /// Undefined values map to null, so Read accepts only these five spellings.
    /// </summary>
    private static string? WireName(RecordingCameraLayout layout) => layout switch {
        RecordingCameraLayout.ScreenOnly => "screenOnly",
        RecordingCameraLayout.FullscreenCamera => "fullscreenCamera",
        RecordingCameraLayout.SplitScreen => "splitScreen",
        RecordingCameraLayout.CameraOverlay => "cameraOverlay",
        RecordingCameraLayout.CameraCutout => "cameraCutout",
        _ => null
    };
}
