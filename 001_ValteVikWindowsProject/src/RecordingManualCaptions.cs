/*
 * Holds an immutable list of manual caption entries with negative integer keys, sorted by start
 * time, plus a cached total of their UTF-8 text size. Read builds an instance from the
 * "manualCaptions" JSON object and rejects bad keys, bad cues and anything over the count, length
 * or byte limits. The With and Without methods return a new instance, or the same one when nothing
 * changes. IndexedCaptions merges these entries with speech cues, which are keyed by their
 * non-negative list positions, and MovedRange and ResizedRange compute timing against that merged
 * order. Write then updates an existing JSON object in place.
 */
using System.Buffers;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ValteVik.Windows.Project;

/// <summary>Immutable manual captions and editor-only timing.</summary>
public sealed class RecordingManualCaptions
{
    /// <summary>
    /// Upper bound on the number of entries, checked by Read and WithAdded.
    /// </summary>
    internal const int MaximumCount = 2000;
    internal const int MaximumTextElements = 2000;
    /// <summary>
    /// Budget for the UTF-8 bytes of all caption texts together. Read, WithAdded and CanReplaceText
    /// check it against the running or cached total.
    /// </summary>
    private const int MaximumTextBytes = 1024 * 1024;
    /// <summary>
    /// Read and Without return this shared instance, so an emptied collection is reference-equal to
    /// it, which Same checks first.
    /// </summary>
    public static RecordingManualCaptions Empty { get; } = new([]);

    /// <summary>Manual captions sorted by start time and stable caption key.</summary>
    public IReadOnlyList<RecordingCaptionEntry> Items { get; }
    /// <summary>
    /// Cached byte total, so edits can check the budget by difference without measuring every text
    /// again.
    /// </summary>
    private readonly int _textBytes;

    private RecordingManualCaptions(IEnumerable<RecordingCaptionEntry> items)
    {
        // For equal starts, the higher key sorts first. Keys -1 and -3 at the same time order as
        // -1 then -3, so earlier-added manual cues come first.
        Items = Array.AsReadOnly(items.OrderBy(entry => entry.Cue.Start).ThenByDescending(entry => entry.Index)
            .ToArray());
        _textBytes = Items.Sum(entry => Encoding.UTF8.GetByteCount(entry.Cue.Text));
    }

    /// <summary>Returns an empty or validated manual collection.</summary>
    internal static RecordingManualCaptions Read(JsonElement root, double duration = double.PositiveInfinity)
    {
        // A missing or null property means no manual captions. Any other non-object value is an
        // error.
        if (!root.TryGetProperty("manualCaptions", out var captions) ||
            captions.ValueKind == JsonValueKind.Null)
            return Empty;
        if (captions.ValueKind != JsonValueKind.Object)
            throw new InvalidDataException("Invalid manual caption list.");
        var values = new List<RecordingCaptionEntry>();
        var indices = new HashSet<int>();
        var textBytes = 0;
        foreach (var property in captions.EnumerateObject())
        {
            // Keys must parse as negative integers, which keeps them apart from speech positions.
            // The HashSet catches duplicates even when spelled differently, such as "-1" and
            // "-01". With the default infinite duration, the end check never fails.
            if (values.Count >= MaximumCount ||
                !int.TryParse(property.Name, NumberStyles.AllowLeadingSign,
                    CultureInfo.InvariantCulture, out var index) || index >= 0 || !indices.Add(index) ||
                property.Value.Deserialize<RecordingCaption>() is not { } cue ||
                !RecordingCaptions.IsValid(cue) || cue.End > duration ||
                new StringInfo(cue.Text).LengthInTextElements > MaximumTextElements)
                throw new InvalidDataException("The tutorial contains an invalid caption.");
            // The total is updated before the entry is kept, so the first cue that crosses the
            // budget aborts the whole read.
            textBytes += Encoding.UTF8.GetByteCount(cue.Text);
            if (textBytes > MaximumTextBytes)
                throw new InvalidDataException("The manual captions exceed the project text limit.");
            values.Add(new(index, cue));
        }
        // An object with no members yields the shared Empty instance.
        return values.Count == 0 ? Empty : new(values);
    }

    /// <summary>Whether a draft changes one manual cue to valid kept text.</summary>
    public bool CanChangeText(RecordingCaptionEntry entry, string draft) =>
        CanReplaceText(entry.Cue.Text, NormalizeText(draft));

    /// <summary>Replaces the text of one manual cue.</summary>
    public RecordingManualCaptions WithText(int index, string draft)
    {
        // When no entry matches, the default entry's Index is not negative, so the next check
        // returns this unchanged. Speech keys are rejected the same way.
        var item = Items.FirstOrDefault(entry => entry.Index == index);
        // Normalizing first means a draft that differs only in whitespace or blank lines counts as
        // unchanged and is refused.
        var text = NormalizeText(draft);
        return item.Index >= 0 || !CanReplaceText(item.Cue.Text, text) ? this :
            new(Items.Select(entry => entry.Index != index ? entry : entry with
            {
                Cue = entry.Cue with { Text = text },
            }));
    }

    /// <summary>Adds speech cues with descending manual keys for equal starts.</summary>
    public (RecordingManualCaptions Value, int First) WithAdded(IReadOnlyList<RecordingCaption> cues)
    {
        // New keys count down from the smallest existing key, or from 0 when empty. With keys -1
        // and -2, adding three cues gives -3, -4 and -5, and First is -3.
        var minimum = Items.Select(entry => entry.Index).DefaultIfEmpty(0).Min();
        // Every failure, including invalid timing, a full list or key overflow near int.MinValue,
        // is reported as TooLong. Texts must already be in normalized form.
        if (cues.Count == 0 || cues.Count > MaximumCount - Items.Count ||
            minimum < int.MinValue + cues.Count || cues.Any(cue => !RecordingCaptions.IsValid(cue) ||
            cue.Text != NormalizeText(cue.Text) || new StringInfo(cue.Text).LengthInTextElements > MaximumTextElements) ||
            cues.Sum(cue => (long)Encoding.UTF8.GetByteCount(cue.Text)) + _textBytes > MaximumTextBytes)
            throw new RecordingCaptionDraftException(RecordingCaptionDraftFailure.TooLong);
        var first = minimum - 1;
        return (new(Items.Concat(cues.Select((cue, offset) => new RecordingCaptionEntry(first - offset, cue)))), first);
    }

    /// <summary>Removes one manual cue by its native key.</summary>
    public RecordingManualCaptions Without(int index) =>
        !Items.Any(entry => entry.Index == index) ? this :
        Items.Count == 1 ? Empty : new(Items.Where(entry => entry.Index != index));

    /// <summary>Moves a timed span to the nearest gap that fits it.</summary>
    public RecordingTimeRange? MovedRange(int index, double time, double duration,
        IReadOnlyList<RecordingCaption> speech)
    {
        if (!double.IsFinite(time) || !double.IsFinite(duration))
            return null;
        // The merged order of manual and speech cues defines the gaps between neighbours.
        var cues = IndexedCaptions(speech);
        var cue = cues.FirstOrDefault(item => item.Index == index).Cue;
        var length = cue is null ? 0 : cue.End - cue.Start;
        RecordingTimeRange? nearest = null;
        var distance = double.PositiveInfinity;
        // Tracks the furthest end reached by earlier cues, so gaps start after any overlap.
        var gapStart = 0.0;
        void Candidate(double gapEnd)
        {
            // A gap shorter than the cue is skipped, with a small tolerance for rounding. In a gap
            // from 2 to 10, a cue of length 3 dropped at 9 is clamped to start at 7 and end at 10,
            // a movement of 2.
            if (gapEnd - gapStart < length - 1e-9)
                return;
            var start = Math.Clamp(time, gapStart, Math.Max(gapStart, gapEnd - length));
            var movement = Math.Abs(start - time);
            var end = Math.Min(gapEnd, start + length);
            // Only a strictly smaller movement replaces the current best, so the earlier gap wins
            // a tie.
            if (movement >= distance || end <= start)
                return;
            distance = movement;
            // When the cue stays where it is and still fits, its exact original bounds are
            // returned rather than start plus length.
            nearest = start == cue!.Start && cue.End <= gapEnd
                ? new RecordingTimeRange(cue.Start, cue.End)
                : new RecordingTimeRange(start, end);
        }
        if (cue is null || length <= 0 || length > duration)
            return null;
        foreach (var item in cues)
        {
            if (item.Index == index)
                continue;
            // Cues starting at or after the duration cannot bound a gap inside it.
            if (item.Cue.Start >= duration)
                break;
            Candidate(item.Cue.Start);
            gapStart = Math.Max(gapStart, Math.Min(duration, item.Cue.End));
        }
        // The last gap runs from the final cue's end to the duration.
        Candidate(duration);
        return nearest;
    }

    /// <summary>Resizes one edge of a timed span within its neighboring gap.</summary>
    public RecordingTimeRange? ResizedRange(int index, bool leading, double time, double duration,
        IReadOnlyList<RecordingCaption> speech)
    {
        if (!double.IsFinite(time) || !double.IsFinite(duration))
            return null;
        var cues = IndexedCaptions(speech);
        var position = Array.FindIndex(cues, entry => entry.Index == index);
        if (position < 0)
            return null;
        var original = cues[position].Cue;
        // The edited span is first clipped to the duration. A cue lying wholly past it cannot be
        // resized.
        var end = Math.Min(original.End, duration);
        if (original.Start >= end)
            return null;
        // Keeps at least 0.1 seconds, or the current length if the cue is already shorter.
        var minimum = Math.Min(0.1, end - original.Start);
        if (leading)
        {
            var previousEnd = cues.Take(position).Select(entry => entry.Cue.End).DefaultIfEmpty().Max();
            // The start may move back only to the furthest earlier end, or stay at its own start
            // if it already overlaps. For a cue from 5 to 8 with a previous end of 3, a time of 1
            // gives 3 and a time of 8 gives 7.9.
            var start = Math.Max(Math.Min(original.Start, previousEnd), Math.Min(time, Math.Max(original.Start, end - minimum)));
            return new(start, end);
        }
        var nextStart = position + 1 < cues.Length ? cues[position + 1].Cue.Start : duration;
        // For a cue from 5 to 8 whose next cue starts at 12, with a duration of 20, a time of 15
        // gives an end of 12.
        var maximum = Math.Min(duration, Math.Max(end, nextStart));
        return new(original.Start, Math.Min(maximum, Math.Max(time, Math.Min(end, original.Start + minimum))));
    }

    /// <summary>Replaces the range of one manual cue.</summary>
    public RecordingManualCaptions WithRange(int index, RecordingTimeRange range)
    {
        var item = Items.FirstOrDefault(entry => entry.Index == index);
        // Missing or speech keys, and ranges equal to the current one, leave the collection
        // unchanged.
        if (item.Index >= 0 || range == new RecordingTimeRange(item.Cue.Start, item.Cue.End))
            return this;
        var cue = item.Cue with { Start = range.Start, End = range.End };
        return !RecordingCaptions.IsValid(cue) ? this :
            new(Items.Select(entry => entry.Index != index ? entry : entry with { Cue = cue }));
    }

    /// <summary>Returns all cues with their final stable keys.</summary>
    public RecordingCaptionEntry[] IndexedCaptions(IReadOnlyList<RecordingCaption> speech) =>
        Items.Concat(speech.Select((cue, index) => new RecordingCaptionEntry(index, cue))).OrderBy(entry => entry.Cue.Start)
            .ThenByDescending(entry => entry.Index).ToArray();

    /// <summary>
    /// The new text must be non-empty, different from the old text, within the text-element limit,
    /// and still within the byte budget after swapping the old text's size for the new one's.
    /// </summary>
    private bool CanReplaceText(string previous, string text) => text.Length > 0 && previous != text &&
        new StringInfo(text).LengthInTextElements <= MaximumTextElements && _textBytes -
        Encoding.UTF8.GetByteCount(previous) + Encoding.UTF8.GetByteCount(text) <= MaximumTextBytes;

    /// <summary>
    /// Two nulls are equal. Otherwise both must hold equal entries in the same order.
    /// </summary>
    internal static bool Same(RecordingManualCaptions? first, RecordingManualCaptions? second) =>
        ReferenceEquals(first, second) || (first is not null && second is not null &&
        first.Items.SequenceEqual(second.Items));

    /// <summary>
    /// A non-finite duration, such as the infinite default used by Read, cannot be written.
    /// </summary>
    internal bool CanWrite(double duration) => double.IsFinite(duration) &&
        Items.All(entry => entry.Cue.End <= duration);

    /// <summary>Updates the existing manual object without replacing unrelated members.</summary>
    internal void Write(JsonObject values)
    {
        var remaining = Items.ToDictionary(entry => entry.Index, entry => entry.Cue);
        // Iterates over a snapshot because members are removed during the loop. Members whose keys
        // are no longer in Items are dropped, and matched members have only their changed fields
        // rewritten, so any other fields are kept.
        foreach (var (name, node) in values.ToArray())
        {
            var id = int.Parse(name, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
            if (!remaining.Remove(id, out var cue)) {
                values.Remove(name);
                continue;
            }
            if (node!["text"]!.GetValue<string>() != cue.Text)
                node["text"] = cue.Text;
            if (node["start"]!.GetValue<double>() != cue.Start)
                node["start"] = cue.Start;
            if (node["end"]!.GetValue<double>() != cue.End)
                node["end"] = cue.End;
        }
        // Entries not already present in the object are added as new members named by their
        // invariant-culture key.
        foreach (var (index, cue) in remaining)
            values[index.ToString(CultureInfo.InvariantCulture)] = JsonSerializer.SerializeToNode(cue);
    }

    /// <summary>
    /// Splits on every line-break character, trims each line, drops empty lines and joins the rest
    /// with "\n". For example, " a \r\n\r\n b " becomes "a\nb".
    /// </summary>
    internal static string NormalizeText(string text) =>
        string.Join('\n', from line in text.Split('\r', '\n', '\v', '\f', '\u0085', '\u2028', '\u2029')
            select line.Trim() into line where line.Length > 0 select line);
}
