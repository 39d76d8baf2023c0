using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>
/// A media file owned by a recording. <see cref="Id"/> identifies the file and
/// determines its path beside the recording. Duration is the video's full natural
/// length — how far a placement's source range may reach; images have none.
/// </summary>
public sealed partial record RecordingMediaAsset(
    Guid Id,
    string Name,
    string FileExtension,
    double Width,
    double Height,
    double? Duration = null)
{
    /// <summary>
    /// A valid asset has an identity, a non-blank name of at most 180 text
    /// elements, a lowercase alphanumeric extension of one to ten characters,
    /// and finite positive dimensions. A duration, when present, must be finite
    /// and positive.
    /// </summary>
    internal bool IsValid =>
        Id != Guid.Empty
            && !string.IsNullOrWhiteSpace(Name) && new System.Globalization.StringInfo(Name).LengthInTextElements <= 180
            && FileExtension.Length is >= 1 and <= 10
            && FileExtension.All(value => value is (>= 'a' and <= 'z') or (>= '0' and <= '9'))
            && double.IsFinite(Width) && Width > 0
            && double.IsFinite(Height) && Height > 0
            && (Duration is null || (double.IsFinite(Duration.Value) && Duration.Value > 0));

    /// <summary>
    /// The bundle spelling: the recording's own full path, ".asset-", this id in
    /// hyphenated form, one dot, and the extension, so a recording and its
    /// assets share a path prefix.
    /// </summary>
    public string PathBeside(string recordingPath) => $"{recordingPath}.asset-{Id:D}.{FileExtension}";

    /// <summary>Serializes the asset, preserving any future fields on a known identity.</summary>
    internal JsonObject Write(JsonObject? before)
    {
        // The clone leaves the caller's tree untouched while keeping unknown members. The known
        // members below overwrite whatever the clone held.
        var item = before?.DeepClone().AsObject() ?? new JsonObject();
        // Read matches ids with Guid.TryParse, which ignores case, so the uppercase spelling still
        // round-trips.
        item["id"] = Id.ToString("D").ToUpperInvariant();
        item["name"] = Name;
        item["kind"] = IsVideo ? "video" : "image";
        item["fileExtension"] = FileExtension;
        // Read expects exactly two numbers here, width first and then height.
        item["size"] = new JsonArray(System.Text.Json.Nodes.JsonValue.Create(Width), System.Text.Json.Nodes.JsonValue.Create(Height));
        // Removing the member stops a stale duration copied from before from surviving on an
        // image.
        if (Duration is { } duration) item["duration"] = duration; else item.Remove("duration");
        return item;
    }

    /// <summary>
    /// Reads one item with the same rules as the editor's wire format; any
    /// malformed field makes the item invalid rather than guessed.
    /// </summary>
    internal static RecordingMediaAsset Read(JsonElement item)
    {
        var (id, kind) = RecordingEditMedia.MediaReference(item, 10);
        if (!item.TryGetProperty("name", out var name) || name.ValueKind != JsonValueKind.String
            || !item.TryGetProperty("kind", out var declaredKind) || declaredKind.ValueKind != JsonValueKind.String
            || !item.TryGetProperty("size", out var size) || size.ValueKind != JsonValueKind.Array || size.GetArrayLength() is not 2
            || size[0].ValueKind != JsonValueKind.Number || !size[0].TryGetDouble(out var width)
            || size[1].ValueKind != JsonValueKind.Number || !size[1].TryGetDouble(out var height))
        {
            throw new InvalidDataException("The recording contains invalid asset metadata.");
        }

        double? duration = null;
        // A missing duration and a JSON null both mean the asset has none.
        if (item.TryGetProperty("duration", out var containerDuration) && containerDuration.ValueKind is not JsonValueKind.Null)
        {
            duration = RecordingEditMedia.ReadNumber(item, "duration");
        }

        var asset = new RecordingMediaAsset(id, name.GetString()!, kind, width, height, duration);
        // The stored kind must agree with the kind the asset implies. A mismatch rejects the item
        // instead of correcting it.
        if (!asset.IsValid || declaredKind.GetString() != (asset.IsVideo ? "video" : "image"))
            throw new InvalidDataException("The recording contains an invalid media asset.");
        return asset;
    }
}

/// <summary>
/// The assets a recording owns during its editing life. A fresh recording begins
/// with an empty library; unknown members of each asset survive save and open.
/// </summary>
public sealed class RecordingMediaLibrary
{
    /// <summary>A recording holds at most this many assets; further adds are refused.</summary>
    public const int MaximumAssets = 100;
    public const int MaxAssetsPerRecording = MaximumAssets;

    /// <summary>The most one video asset's file may weigh: one gigabyte.</summary>
    public const long MaximumVideoBytes = 1_073_741_824L;

    /// <summary>
    /// The single value a fresh recording holds. Every empty library is this one
    /// instance.
    /// </summary>
    public static RecordingMediaLibrary Empty { get; } = new([]);

    public IReadOnlyList<RecordingMediaAsset> Assets { get; }

    /// <summary>
    /// The array is used as given. Every caller passes a freshly built array.
    /// </summary>
    private RecordingMediaLibrary(RecordingMediaAsset[] assets) => Assets = Array.AsReadOnly(assets);

    /// <summary>
    /// The library with these assets added; each must be valid, id-unique, and the
    /// cap respected.
    /// </summary>
    public RecordingMediaLibrary AddRange(IEnumerable<RecordingMediaAsset> additions) =>
        Create(Assets.Concat(additions).Take(MaximumAssets + 1).ToArray());

    /// <summary>Whether two libraries hold the same assets in the same order.</summary>
    public static bool Same(RecordingMediaLibrary a, RecordingMediaLibrary b) =>
        ReferenceEquals(a, b) || (a is not null && b is not null && a.Assets.SequenceEqual(b.Assets));

    internal static RecordingMediaLibrary Read(JsonElement root)
    {
        // A file with no media library, or a null one, opens as the empty library.
        if (!root.TryGetProperty("mediaLibrary", out var media) || media.ValueKind is JsonValueKind.Null)
            return Empty;
        // The length is checked before any item is parsed, so an oversized array fails without
        // reading its items.
        if (media.ValueKind is not JsonValueKind.Array || media.GetArrayLength() > MaximumAssets)
            throw new InvalidDataException("The recording contains an invalid media library.");

        // Create also rejects invalid items and duplicate ids.
        return Create(media.EnumerateArray().Select(RecordingMediaAsset.Read).ToArray());
    }

    /// <summary>Serializes in asset order, preserving every item's unknown members.</summary>
    internal JsonArray Write(JsonArray? before)
    {
        var originals = new Dictionary<Guid, JsonObject>();
        if (before is not null)
        {
            // Entries that are not objects are skipped and contribute nothing.
            foreach (var item in before.OfType<JsonObject>())
            {
                // Unreadable ids keep nothing they could not be matched to.
                if (Guid.TryParse(item["id"]?.GetValue<string>(), out var uid))
                    originals.Add(uid, item);
            }
        }

        // Output follows Assets order. Stored items whose id no longer appears in Assets are
        // dropped.
        return new([.. Assets.Select(asset => asset.Write(originals.GetValueOrDefault(asset.Id)))]);
    }

    private static RecordingMediaLibrary Create(RecordingMediaAsset[] assets)
    {
        // AddRange passes at most MaximumAssets + 1 items, which is enough for this length test to
        // catch overflow without enumerating every addition.
        if (assets.Length > MaximumAssets
            || assets.Any(asset => !asset.IsValid)
            || assets.Select(asset => asset.Id).Distinct().Count() != assets.Length)
        {
            throw new InvalidDataException("The recording contains an invalid media library.");
        }
        // Reusing the shared Empty instance lets Same compare empty libraries by reference.
        return assets.Length is 0 ? Empty : new(assets);
    }
}

/// <summary>
/// One placed piece of a recording's media: an asset occupying an on-canvas
/// rectangle over an output-time range. <see cref="Rect"/> defines the fit box;
/// the largest rectangle with the asset's own aspect ratio, centered inside it, is
/// what is drawn. <see cref="Start"/> and <see cref="End"/> are output times;
/// <see cref="AssetId"/> refers to the asset in the recording's library.
/// </summary>
public sealed record RecordingMediaPlacement(Guid Id, Guid AssetId, LogicalRect Rect, double Start, double End)
{
    /// <summary>Output length of the time the placement occupies.</summary>
    public double Duration => End - Start;

    /// <summary>The occupied output-time range.</summary>
    public RecordingTimeRange Range => new(Start, End);

    /// <summary>
    /// The rectangle this asset's aspect ratio yields inside <see cref="Rect"/>:
    /// the largest fit with the same aspect ratio as the asset, centered —
    /// a tall video's rectangle is narrower than the box and a wide one's shorter.
    /// <paramref name="canvasWidth"/>/<paramref name="canvasHeight"/> convert the
    /// unit rectangle's own ratios into the pixel ratio the asset's aspect lives in.
    /// </summary>
    public LogicalRect Fit(double canvasWidth, double canvasHeight, RecordingMediaAsset asset)
    {
        // Converts the asset's pixel aspect into unit-rectangle terms. For a 1080x1920 asset on a
        // 1920x1080 canvas, ratio = 0.5625 / 1.7778 ≈ 0.316, so a 0.5 by 0.5 box draws 0.158 wide
        // and 0.5 tall, inset 0.171 on each side.
        var ratio = asset.Width / asset.Height / (canvasWidth / canvasHeight);
        var width = Math.Min(Rect.Width, Rect.Height * ratio);
        var height = Math.Min(Rect.Height, Rect.Width / ratio);
        // A zero or non-finite canvas or asset dimension makes the ratio NaN or infinite, and then
        // the empty default rectangle is returned.
        return double.IsFinite(width) && double.IsFinite(height) && width > 0 && height > 0
            ? new(Rect.X + (Rect.Width - width) / 2, Rect.Y + (Rect.Height - height) / 2, width, height)
            : default;
    }

    /// <summary>
    /// The rectangle moved to (x, y), clamped entirely on the canvas.
    /// </summary>
    public static LogicalRect Move(LogicalRect rect, double x, double y) => rect with
    {
        X = Math.Clamp(x, 0, Math.Max(0, 1 - rect.Width)),
        Y = Math.Clamp(y, 0, Math.Max(0, 1 - rect.Height)),
    };

    /// <summary>
    /// The rectangle scaled by <paramref name="factor"/> about its top-left corner,
    /// staying on the canvas and keeping its larger side at least one hundredth of it.
    /// </summary>
    public static LogicalRect Resize(LogicalRect rect, double factor)
    {
        // This is the largest factor that keeps the right and bottom edges at 1. For X 0.6, width
        // 0.2, Y 0.1, height 0.3 it is min(2, 3) = 2. Max with 0 covers a rectangle already past
        // an edge.
        var maximum = Math.Max(0, Math.Min((1 - rect.X) / rect.Width, (1 - rect.Y) / rect.Height));
        // The lower bound brings the larger side to 0.01, so a 0.2-wide rectangle may shrink to a
        // factor of 0.05. Taking the minimum with maximum keeps the lower bound from exceeding the
        // upper one, which Math.Clamp would reject with an exception.
        var clamped = Math.Clamp(factor, Math.Min(maximum, 0.01 / Math.Max(rect.Width, rect.Height)), maximum);
        return rect with
        {
            Width = rect.Width * clamped,
            Height = rect.Height * clamped,
        };
    }

    /// <summary>
    /// A valid placement references <paramref name="asset"/>, carries an identity and
    /// finite normalized geometry on the canvas, and spans a finite non-negative
    /// output-time range no longer than a video asset's known natural duration,
    /// up to floating-point tolerance.
    /// </summary>
    internal bool IsValid(RecordingMediaAsset asset) =>
        Id != Guid.Empty
            && AssetId == asset.Id
            && double.IsFinite(Start) && double.IsFinite(End)
            && Start >= 0 && End > Start
            && (asset.Duration is null || Duration <= asset.Duration.Value + 1e-6)
            && double.IsFinite(Rect.X) && double.IsFinite(Rect.Y) && Rect.X >= 0 && Rect.Y >= 0
            && double.IsFinite(Rect.Width) && double.IsFinite(Rect.Height) && Rect.Width > 0 && Rect.Height > 0
            && Rect.X + Rect.Width <= 1 + 1e-6
            && Rect.Y + Rect.Height <= 1 + 1e-6;
}

/// <summary>
/// Maps an output start time of a placed asset onto a range of the asset's own time.
/// </summary>
public readonly record struct RecordingMediaSpan(double OutputStart, RecordingTimeRange AssetRange);
