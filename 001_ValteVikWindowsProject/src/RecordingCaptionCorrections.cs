/*
 * Stores caption edits as an immutable map from a source caption's position to a correction that
 * keeps a copy of the cue it was made against. The caller rebuilds the effective cue list with
 * Apply. Each WithText or WithRange call returns a new instance, or the same one when nothing
 * changes. Corrections are read from a "captionCorrections" JSON object and written back by
 * serializing the same map. An override whose stored original no longer equals the cue at its
 * position is ignored, so captions reloaded from a changed source fall back to their own text and
 * timing.
 */
#nullable enable
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace ValteVik.Windows.Project;

/// <summary>Apply speech text and timing changes.</summary>
public sealed class RecordingCaptionCorrections
{
   /// <summary>
   /// Shared instance that Read and With return whenever no entries remain, so callers never
   /// receive a second empty object from them.
   /// </summary>
   public static RecordingCaptionCorrections Empty { get; } = new(new Dictionary<int, Correction>());

   /// <summary>Captured original cues are inseparable from their local edit.</summary>
   private sealed record Correction
   {
      public Correction(RecordingCaption Original, string Text, double? Start = null, double? End = null) =>
         (this.Original, this.Text, this.Start, this.End) = (Original, Text, Start, End);

      [JsonPropertyName("original"), JsonRequired]
      public RecordingCaption Original { get; init; }
      [JsonPropertyName("text"), JsonRequired]
      public string Text { get; init; }
      [JsonPropertyName("start"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
      public double? Start { get; init; }
      [JsonPropertyName("end"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
      public double? End { get; init; }
      [JsonIgnore]
      public RecordingCaption Cue => new(this.Start ?? this.Original.Start,
         this.End ?? this.Original.End, this.Text);
      /// <summary>
      /// Text equal to the original is always accepted; any other text must already be normalized
      /// and at most 2,000 graphemes, and both the captured original and the resulting cue must
      /// pass caption validation.
      /// </summary>
      public bool IsValid() => this.Original is not null
         && RecordingCaptions.IsValid(this.Original) && RecordingCaptions.IsValid(this.Cue)
         && (this.Text == this.Original.Text || this.Text == RecordingManualCaptions.NormalizeText(this.Text)
            && new StringInfo(this.Text).LengthInTextElements <= 2000);
   }

   private readonly Dictionary<int, Correction> _items;

   private RecordingCaptionCorrections(Dictionary<int, Correction> items) => _items = items;

   /// <summary>True when source captions are not overridden.</summary>
   internal bool IsEmpty => _items.Count == 0;
   /// <summary>Read at most one valid correction per source index.</summary>
   internal static RecordingCaptionCorrections Read(JsonElement root)
   {
      if (!root.TryGetProperty("captionCorrections", out var property)
         || property.ValueKind == JsonValueKind.Null)
         return Empty;
      if (property.ValueKind != JsonValueKind.Object) throw new InvalidDataException("Invalid speech caption correction list.");
      var items = new Dictionary<int, Correction>();
      // Keys must be plain digits, since NumberStyles.None rejects signs and spaces. An unparsable
      // key, an invalid correction or a repeated index such as "7" and "07" rejects the whole list
      // rather than skipping the entry.
      foreach (var item in property.EnumerateObject())
         if (int.TryParse(item.Name, NumberStyles.None, CultureInfo.InvariantCulture, out var index)
            && item.Value.Deserialize<Correction>() is { } correction
            && correction.IsValid() && items.TryAdd(index, correction)) continue;
         else throw new InvalidDataException("The recording contains an invalid speech caption correction.");
      return items.Count == 0 ? Empty : new RecordingCaptionCorrections(items);
   }
   /// <summary>Keep only valid overrides still matching original speech timing/text.</summary>
   public IReadOnlyList<RecordingCaption> Apply(IReadOnlyList<RecordingCaption> originals) =>
      this.IsEmpty ? originals : [.. originals.Select((cue, index) => this.Effective(index, cue).Cue)];
   /// <summary>Accept changed normalized text within the grapheme limit.</summary>
   public static bool CanChangeText(RecordingCaption displayed, string draft)
   {
      var text = RecordingManualCaptions.NormalizeText(draft);
      return text.Length != 0 && text != displayed.Text && new StringInfo(text).LengthInTextElements <= 2000;
   }
   public RecordingCaptionCorrections WithText(int index, RecordingCaption original, string draft)
   {
      var current = this.Effective(index, original);
      // The draft is checked against the cue as currently displayed, so retyping the current text
      // leaves the instance unchanged; text typed back to the original is removed in With.
      return CanChangeText(current.Cue, draft) ? this.With(index, current with { Text = RecordingManualCaptions.NormalizeText(draft) }) : this;
   }
   public RecordingCaptionCorrections WithRange(int index, RecordingCaption original, RecordingTimeRange range)
   {
      var current = this.Effective(index, original);
      // Times equal to the original are stored as null, so the entry keeps only real differences
      // and With can drop it once both the text and the times match again.
      return this.With(index, current with
      {
         Start = range.Start == original.Start ? null : range.Start,
         End = range.End == original.End ? null : range.End
      });
   }
   /// <summary>
   /// Falls back to an unedited correction when the index has no entry or its captured original
   /// differs from the cue now at that position.
   /// </summary>
   private Correction Effective(int index, RecordingCaption original) =>
      this._items.TryGetValue(index, out var item) && item.Original == original ? item : new(original, original.Text);
   /// <summary>Match original text/timing and remove no-op overrides.</summary>
   private RecordingCaptionCorrections With(int index, Correction correction)
   {
      // Returns the same instance for a negative index, an invalid correction or an entry that is
      // already stored, so callers can detect a no-op by reference.
      if (index < 0 || !correction.IsValid() || this._items.GetValueOrDefault(index) == correction)
         return this;
      // Copies the map so earlier instances stay unchanged.
      var items = new Dictionary<int, Correction>(this._items);
      // A correction that reproduces its original is removed instead of stored; if there was
      // nothing to remove, the current instance is returned.
      if (correction.Cue == correction.Original)
      {
         if (!items.Remove(index)) return this;
      }
      else
         items[index] = correction;
      return items.Count == 0 ? Empty : new RecordingCaptionCorrections(items);
   }
   /// <summary>
   /// Two instances are equal when they hold the same number of entries and every index maps to an
   /// equal correction.
   /// </summary>
   internal static bool Same(RecordingCaptionCorrections first, RecordingCaptionCorrections second) =>
      ReferenceEquals(first, second) || first is not null && second is not null
      && first._items.Count == second._items.Count
      && first._items.All(item => second._items.GetValueOrDefault(item.Key) == item.Value);
   /// <summary>
   /// Integer keys serialize as JSON property names, which is the key format that Read parses back.
   /// </summary>
   internal JsonNode? Write() => JsonSerializer.SerializeToNode(this._items);
   /// <summary>The corrections as JSON text, for comparing two edit states.</summary>
   public string Text => Write()?.ToJsonString() ?? "";
}
