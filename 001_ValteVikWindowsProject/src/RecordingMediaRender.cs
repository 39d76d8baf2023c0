/*
 * Keeps an immutable, capped list of media overlays placed on a recording's canvas and timeline,
 * and turns them into render items. Add, Set and Remove each return a new instance after checking
 * the placement against its asset and the timeline length. Read parses the "placedMedia" JSON
 * array and checks it with Fits, while Write rebuilds that array and keeps the extra keys of
 * entries matched by id. RetainIn and RenderItems both map placements through a
 * RecordingVideoTimeMap: the first merges overlay ranges into the removed ranges, and the second
 * cuts each overlay into output-time spans and captures each asset file once.
 */
using ValteVik.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading;

namespace ValteVik.Windows.Project;

/// <summary>
/// Pairs one placement with its asset, the file captured for that asset, and the spans where the
/// overlay appears in output time.
/// </summary>
public sealed record RecordingMediaRenderItem(
    RecordingMediaPlacement Placement,
    RecordingMediaAsset Asset,
    RecordingMediaFile File,
    IReadOnlyList<RecordingMediaSpan> Spans)
{
    public string Path => File.Path;
}

public sealed class RecordingMediaPlacements
{
    /// <summary>
    /// Set enforces this cap when it appends a new id, and Read and Fits enforce it when loading.
    /// </summary>
    public const int Limit = 100;
    public IReadOnlyList<RecordingMediaPlacement> Items { get; }
    public bool HasItems => Items.Count > 0;
    /// <summary>
    /// The constructor is private, so every instance comes from Empty, the edit methods or Read.
    /// </summary>
    private RecordingMediaPlacements(RecordingMediaPlacement[] items) { Items = Array.AsReadOnly(items); }
    public static RecordingMediaPlacements Empty { get; } = new([]);
    public RecordingMediaPlacements Add(
        RecordingMediaAsset asset, LogicalPoint center, RecordingCanvasSize canvas,
        double playhead, double duration, out RecordingMediaPlacement placement)
    {
        // A zero canvas dimension is rejected here because the aspect calculation below divides by
        // it.
        if (!asset.IsValid || canvas.Width == 0 || canvas.Height == 0 || !double.IsFinite(duration)
            || duration <= 0 || !double.IsFinite(playhead) || !double.IsFinite(center.X) || !double.IsFinite(center.Y))
        {
            throw new InvalidDataException("The media asset cannot be placed on this canvas.");
        }
        // Uses the asset's own duration, or 5 seconds when it has none, and never more than the
        // timeline.
        var asset_duration = Math.Min(duration, asset.Duration ?? 5);
        // Keeps at least a short piece of the overlay on the timeline. With duration 10, an asset
        // of 3 s and a playhead of 12, start is clamped to 9.9 and end becomes min(10, 12.9) = 10.
        var start = Math.Clamp(playhead, 0, duration - Math.Min(asset_duration, 0.1));
        // This is the asset's aspect relative to the canvas aspect, so the normalized width and
        // height below keep the asset's shape on screen.
        var aspect = asset.Width / asset.Height / ((double)canvas.Width / canvas.Height);
        // Size derives from the asset so the canvas centre is the true visual centre.
        var width = Math.Min(0.42, 0.42 * aspect);
        // The longer normalized side becomes 0.42. With aspect 2, width is 0.42 and height is
        // 0.21. With aspect 0.5, width is 0.21 and height is 0.42.
        var height = width / aspect;
        // The offsets are the top-left corner that puts the rectangle's middle on center.
        var rect = RecordingMediaPlacement.Move(
            new(0, 0, width, height), center.X - width / 2, center.Y - height / 2);
        placement = new(Guid.NewGuid(), asset.Id, rect, start, Math.Min(duration, start + asset_duration));
        return Set(placement, asset, duration);
    }
    public RecordingMediaPlacements Set(RecordingMediaPlacement placement, RecordingMediaAsset asset, double duration)
    {
        // Allows 1e-6 of slack so that rounding in End does not reject an overlay ending exactly
        // at the timeline end.
        if (!placement.IsValid(asset) || !double.IsFinite(duration) || placement.End > duration + 1e-6)
            throw new InvalidDataException("The overlay extends outside the video canvas or timeline.");
        var values = Items.ToList();
        // An existing id is replaced in place, so the list order stays the same, and a new id is
        // appended.
        var index = values.FindIndex(value => value.Id == placement.Id);
        if (index >= 0) values[index] = placement;
        else if (values.Count < Limit) values.Add(placement);
        else throw new InvalidDataException("The video canvas has reached the overlay limit.");
        return new([.. values]);
    }
    public RecordingMediaPlacements Remove(Guid id) => new([.. Items.Where(item => item.Id != id)]);
    /// <summary>
    /// True when both arguments are the same reference, or when both are non-null with equal items
    /// in the same order.
    /// </summary>
    public static bool Same(RecordingMediaPlacements? left, RecordingMediaPlacements? right) =>
        ReferenceEquals(left, right) || left is not null && right is not null && left.Items.SequenceEqual(right.Items);
    /// <summary>
    /// Requires the cap, unique ids, ends within duration, and an asset for each item that the item
    /// is valid against. A null library fails whenever there are items.
    /// </summary>
    internal bool Fits(RecordingMediaLibrary? library, double duration) =>
        Items.Count <= Limit && Items.Select(item => item.Id).Distinct().Count() == Items.Count
        && Items.All(item => item.End <= duration + 1e-6
            && library?.Assets.FirstOrDefault(asset => asset.Id == item.AssetId) is { } asset && item.IsValid(asset));
    public RecordingVideoTimeMap RetainIn(RecordingVideoTimeMap picture, RecordingTimeRange bounds)
    {
        if (!HasItems) return picture;
        // Collects the sources of hidden segments plus each overlay clipped to bounds. Ranges
        // shorter than 1/60000 s are dropped, including inverted ones from overlays outside
        // bounds.
        var removed = picture.Segments.Where(segment => !segment.ShowsVideo).Select(segment => segment.Source)
            .Concat(Items.Select(item => new RecordingTimeRange(Math.Max(item.Start, bounds.Start), Math.Min(item.End, bounds.End))))
            .Where(range => range.Duration >= 1.0 / 60000).OrderBy(range => range.Start).ToList();
        var normalized = new List<RecordingTimeRange>();
        // Merges overlapping or touching ranges in start order, so [1,3], [2,5] and [6,7] become
        // [1,5] and [6,7].
        foreach (var range in removed)
        {
            if (normalized.Count > 0 && range.Start <= normalized[^1].End)
                normalized[^1] = normalized[^1] with { End = Math.Max(range.End, normalized[^1].End) };
            else normalized.Add(range);
        }
        return new(picture.Segments.Where(segment => segment.ShowsVideo).Select(segment => segment.Source), normalized);
    }
    /// <summary>
    /// The public overload has no staged assets and sets reportUnavailable to true.
    /// </summary>
    public IReadOnlyList<RecordingMediaRenderItem> RenderItems(
        RecordingMediaLibrary? library, string recording, RecordingVideoTimeMap timeline,
        CancellationToken token = default) =>
        RenderItems(library, recording, timeline, token, null, true);
    internal IReadOnlyList<RecordingMediaRenderItem> RenderItems(
        RecordingMediaLibrary? library, string recording, RecordingVideoTimeMap timeline,
        CancellationToken token, IReadOnlyDictionary<Guid, string>? stagedAssets, bool reportUnavailable = false)
    {
        var items = new List<RecordingMediaRenderItem>();
        // Caches captured files by asset id, so an asset shared by several overlays is captured
        // only once per call.
        var files = new Dictionary<Guid, RecordingMediaFile>();
        foreach (var item in Items)
        {
            token.ThrowIfCancellationRequested();
            // Retain every overlay fragment that overlaps a source range of the timeline.
            var spans = new List<RecordingMediaSpan>();
            foreach (var segment in timeline.Segments)
            {
                var source_start = Math.Max(item.Start, segment.Source.Start);
                var source_end = Math.Min(item.End, segment.Source.End);
                if (source_end - source_start < 1.0 / 60000) continue;
                // Converts the overlap into output time. For a segment with source [10,20] and
                // output start 3, and an item over [12,30], the offset is 5 and the asset range is
                // 0 to 8.
                var inputOffset = segment.OutputStart + (source_start - segment.Source.Start);
                var rangeStart = source_start - item.Start;
                var rangeEnd = source_end - item.Start;
                // Extends the previous span only when it is contiguous in both asset time and
                // output time. Otherwise a new span starts.
                if (spans.Count > 0 && Math.Abs(spans[^1].AssetRange.End - rangeStart) < 1e-9
                    && Math.Abs(spans[^1].OutputStart + spans[^1].AssetRange.Duration - inputOffset) < 1e-9)
                    spans[^1] = spans[^1] with { AssetRange = spans[^1].AssetRange with { End = rangeEnd } };
                else
                    spans.Add(new RecordingMediaSpan(inputOffset, new(rangeStart, rangeEnd)));
            }
            // Overlays that show in no segment are skipped before the asset lookup, so a missing
            // asset only throws for a visible overlay.
            if (spans.Count == 0) continue;
            var asset = library?.Assets.FirstOrDefault(value => value.Id == item.AssetId)
                ?? throw new InvalidDataException("An overlay refers to missing project media.");
            if (!files.TryGetValue(asset.Id, out var file))
            {
                // A staged path, when given, is used instead of the path beside the recording.
                var source = stagedAssets?.GetValueOrDefault(asset.Id) ?? asset.PathBeside(recording);
                file = reportUnavailable
                    ? RecordingEditMedia.CaptureTimelineAttachment(source)
                    : RecordingMediaFile.Capture(source);
                files.Add(asset.Id, file);
            }
            items.Add(new(item, asset, file, spans.AsReadOnly()));
        }
        return items.AsReadOnly();
    }
    internal static RecordingMediaPlacements Read(JsonElement root, RecordingMediaLibrary? library)
    {
        // A missing or null property means there are no placements.
        if (!root.TryGetProperty("placedMedia", out var value) || value.ValueKind == JsonValueKind.Null) return Empty;
        if (value.ValueKind != JsonValueKind.Array || value.GetArrayLength() > Limit)
            throw new InvalidDataException("The recording contains invalid media placements.");
        var placements = new RecordingMediaPlacements(value.EnumerateArray().Select(ReadPlacement).ToArray());
        // double.MaxValue turns off the timeline-length check, because the duration is not known
        // while reading.
        if (!placements.Fits(library, double.MaxValue)) throw new InvalidDataException("The recording contains invalid media placements.");
        return placements;
    }
    private static RecordingMediaPlacement ReadPlacement(JsonElement item)
    {
        // Each entry needs GUID strings for "id" and "assetID" and a rect shaped [[x, y], [width,
        // height]].
        if (item.ValueKind != JsonValueKind.Object || !item.TryGetProperty("id", out var id)
            || !ReadId(id, out var guid) || !item.TryGetProperty("assetID", out var asset_id)
            || !ReadId(asset_id, out var asset) || !item.TryGetProperty("rect", out var rect)
            || rect.ValueKind != JsonValueKind.Array || rect.GetArrayLength() != 2
            || !ReadPair(rect[0], out var x, out var y) || !ReadPair(rect[1], out var width, out var height))
            throw new InvalidDataException("The recording contains malformed overlay metadata.");
        return new(guid, asset, new(x, y, width, height),
            RecordingEditMedia.ReadNumber(item, "start"), RecordingEditMedia.ReadNumber(item, "end"));
    }
    private static bool ReadId(JsonElement value, out Guid id)
    {
        id = default;
        return value.ValueKind == JsonValueKind.String && value.TryGetGuid(out id);
    }
    private static bool ReadPair(JsonElement value, out double first, out double second)
    {
        // Both outputs are zeroed first, because the && chain can stop before assigning them.
        first = second = 0;
        return value.ValueKind == JsonValueKind.Array && value.GetArrayLength() == 2
            && value[0].ValueKind == JsonValueKind.Number && value[0].TryGetDouble(out first)
            && value[1].ValueKind == JsonValueKind.Number && value[1].TryGetDouble(out second);
    }
    internal JsonArray Write(JsonArray? original)
    {
        // Indexes the previous entries by id, so keys this class does not write survive in the
        // rewritten entries.
        var existing = original?.OfType<JsonObject>().ToDictionary(
            item => Guid.Parse(item["id"]!.GetValue<string>()))
            ?? new Dictionary<Guid, JsonObject>();
        var array = new JsonArray();
        foreach (var item in Items)
        {
            // Clones the entry so the original array is left unchanged.
            var placement = existing.GetValueOrDefault(item.Id)?.DeepClone().AsObject() ?? new JsonObject();
            placement["id"] = item.Id.ToString("D").ToUpperInvariant();
            placement["assetID"] = item.AssetId.ToString("D").ToUpperInvariant();
            placement["rect"] = new JsonArray(
                new JsonArray(JsonValue.Create(item.Rect.X), JsonValue.Create(item.Rect.Y)),
                new JsonArray(JsonValue.Create(item.Rect.Width), JsonValue.Create(item.Rect.Height)));
            placement["start"] = item.Start;
            placement["end"] = item.End;
            // The output follows the order of Items, and previous entries whose id is no longer
            // present are dropped.
            array.Add(placement);
        }
        return array;
    }
}
