/*
 * Turns pasted or typed text into timed caption cards placed in the free video time after the
 * playhead. The text is size-checked and normalized, then either kept as one card or split at
 * sentence ends and wrapped to a display width. Each card gets a preferred duration from its
 * reading width. A scale on those durations is searched so that all cards fit, in order, into the
 * gaps left by existing cues. Failures are reported as a typed exception carrying the reason. A
 * small helper also maps an interface language to a dictation language.
 */
#nullable enable
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace ValteVik.Windows.Project;

/// <summary>Typed failure from UI-independent card scheduling.</summary>
public sealed class RecordingCaptionDraftException(RecordingCaptionDraftFailure failure) :
   InvalidOperationException($"Speech caption card generation failed: {failure}.")
{
   public RecordingCaptionDraftFailure Failure { get; } = failure;
}

/// <summary>Choose displayed seconds per Unicode grapheme.</summary>
public static partial class RecordingCaptionDraft
{
   /// <summary>
   /// The byte limit is checked on raw UTF-8 input; the line width is in display columns, where
   /// wide characters count as two.
   /// </summary>
   private const int BatchByteLimit = 256 * 1024;
   private const int LineWidth = 54;
   public static IReadOnlyList<RecordingCaption> Schedule(string text, RecordingCaptionDraftMode mode,
      double playhead, IReadOnlyList<RecordingTimeRange> videoRanges,
      IReadOnlyList<RecordingCaption> existing)
   {
      // Reject unbounded paste before normalization and sentence matching.
      if (Encoding.UTF8.GetByteCount(text) > BatchByteLimit)
         throw new RecordingCaptionDraftException(RecordingCaptionDraftFailure.TooLong);
      var normalized = RecordingManualCaptions.NormalizeText(text);
      if (normalized.Length == 0) throw new RecordingCaptionDraftException(RecordingCaptionDraftFailure.Empty);
      var blocks = mode switch
      {
         RecordingCaptionDraftMode.Single => new List<string>(1) { normalized },
         _ => Split(normalized)
      };
      // A card over 2,000 graphemes cannot pass save validation.
      if (blocks.Count > 2000
         || blocks.Any(block => new StringInfo(block).LengthInTextElements > 2000))
         throw new RecordingCaptionDraftException(RecordingCaptionDraftFailure.TooLong);
      var gaps = FreeRanges(playhead, videoRanges, existing);
      // Reading width divided by 11 gives seconds. Width 22 gives 2.0 s, width 5 gives 0.45 s and
      // is raised to 1.2 s, and width 100 gives about 9.1 s and is capped at 5.5 s.
      var preferred = blocks.Select(block => Math.Clamp(ReadingWidth(block) / 11.0, 1.2, 5.5)).ToArray();
      var minimum = mode == RecordingCaptionDraftMode.Single ? 0.1 : 0.65;
      // Full preferred durations are used when they fit. Otherwise scale 0, which gives every card
      // its minimum, must fit or the call fails. Sixteen halvings then find the largest scale that
      // still fits, to within 1/65536.
      if (Fit(1) is { } possible) return possible;
      var best = Fit(0) ?? throw new RecordingCaptionDraftException(RecordingCaptionDraftFailure.InsufficientTime);
      var low = 0.0;
      var high = 1.0;
      for (var index = 0; index < 16; index++)
      {
         var value = (low + high) / 2;
         if (Fit(value) is { } cues)
         {
            best = cues;
            low = value;
         }
         else
            high = value;
      }
      return best;

      IReadOnlyList<RecordingCaption>? Fit(double scale)
      {
         var gap = 0;
         var start = gaps.Count == 0 ? 0 : gaps[0].Start;
         var result = new List<RecordingCaption>(blocks.Count);
         for (var index = 0; index < blocks.Count; index++)
         {
            var duration = Math.Max(minimum, preferred[index] * scale);
            // A card never spans two gaps. If it would run past the current gap's end, with a
            // small tolerance for rounding, it moves to the start of the next gap, and the fit
            // fails once no gap remains, including when there were no gaps at all.
            while (gap < gaps.Count && start + duration > gaps[gap].End + 1e-9)
            {
               gap++;
               if (gap < gaps.Count) start = gaps[gap].Start;
            }
            if (gap >= gaps.Count) return null;
            var ideal = start + duration;
            var end = Math.Min(ideal, gaps[gap].End);
            result.Add(new RecordingCaption(start, end, blocks[index]));
            start = end;
         }
         return result.AsReadOnly();
      }
   }

   private static List<RecordingTimeRange> FreeRanges(double playhead, IReadOnlyList<RecordingTimeRange> video,
      IReadOnlyList<RecordingCaption> existing)
   {
      // Cues are sorted by start and consumed by one cursor shared by every video range, so the
      // ranges are expected to come in ascending order.
      var ordered = existing.OrderBy(cue => cue.Start).ToArray();
      var existingCursor = 0;
      var result = new List<RecordingTimeRange>();
      foreach (var range in video)
      {
         var cursor = Math.Max(range.Start, playhead);
         while (cursor < range.End && existingCursor < ordered.Length)
         {
            var cue = ordered[existingCursor];
            if (cue.Start >= range.End) break;
            if (cue.Start > cursor)
               result.Add(new RecordingTimeRange(cursor, cue.Start));
            cursor = Math.Max(cursor, cue.End);
            // A cue running past this range's end is not consumed, so it also blocks the start of
            // the next range. For example, range 0–10 with playhead 2 and cues 3–4 and 8–12 gives
            // gaps 2–3 and 4–8, and a following range 11–20 then starts at 12.
            if (cue.End > range.End) break;
            existingCursor++;
         }
         if (cursor < range.End) result.Add(new RecordingTimeRange(cursor, range.End));
      }
      return result;
   }

   /// <summary>Split paragraphs at sentence ends, then wrap by display width.</summary>
   private static List<string> Split(string normalized)
   {
      var blocks = new List<string>();
      foreach (var paragraph in normalized.Split('\n'))
      {
         var start = 0;
         // Each sentence includes its ending punctuation and any closing quotes or brackets, and
         // the text after the last match is wrapped as its own sentence.
         foreach (Match match in SentenceEnd().Matches(paragraph))
         {
            var end = match.Index + match.Length;
            Wrap(paragraph[start..end], blocks);
            start = end;
         }
         Wrap(paragraph[start..], blocks);
      }
      return blocks;
   }

   private static void Wrap(string sentence, List<string> blocks)
   {
      sentence = sentence.Trim();
      var cursors = StringInfo.ParseCombiningCharacters(sentence);
      for (var offset = 0; offset < cursors.Length;)
      {
         var end = offset;
         var width = 0;
         var wordBreak = offset;
         while (end < cursors.Length)
         {
            var pair = Rune.TryGetRuneAt(sentence, cursors[end], out var rune);
            var characterWidth = pair ? ReadingWidth(rune) : 1;
            // Every grapheme is at most two columns wide, so each line takes at least one grapheme
            // and the loop always advances.
            if (width + characterWidth > LineWidth) break;
            width += characterWidth;
            var nextEnd = end + 1 < cursors.Length ? cursors[end + 1] : sentence.Length;
            var clause = nextEnd - cursors[end] == 1 && "，、,：:—".Contains(sentence[cursors[end]]);
            end++;
            // Prefer whitespace while keeping CJK punctuation/line structure glued.
            if ((pair && Rune.IsWhiteSpace(rune)) || clause) wordBreak = end;
         }
         // When the line overflowed, it is cut after the last whitespace or single-character
         // clause mark; without one it is cut hard at the width limit.
         if (end < cursors.Length && wordBreak > offset) end = wordBreak;
         var finish = end < cursors.Length ? cursors[end] : sentence.Length;
         var line = sentence[cursors[offset]..finish].Trim();
         if (line.Length > 0) blocks.Add(line);
         offset = end;
      }
   }

   /// <summary>
   /// Each grapheme counts as the width of its first rune, and an unpaired surrogate counts as one
   /// column.
   /// </summary>
   private static int ReadingWidth(string text) => StringInfo.ParseCombiningCharacters(text).Sum(offset =>
      Rune.TryGetRuneAt(text, offset, out var rune) ? ReadingWidth(rune) : 1);
   /// <summary>
   /// Code points inside the listed ranges count as two columns, and all others as one.
   /// </summary>
   private static int ReadingWidth(Rune rune) =>
      rune.Value is >= 0x2E80 and <= 0xA4CF or >= 0xAC00 and <= 0xD7AF
         or >= 0xF900 and <= 0xFAFF or >= 0xFE10 and <= 0xFE6F or >= 0xFF01 and <= 0xFF60
         or >= 0x1F000 and <= 0x1FAFF or >= 0x20000 and <= 0x3FFFF ? 2 : 1;

   /// <summary>
   /// A period only ends a sentence before whitespace or the end of the text, so "3.5" is not
   /// split.
   /// </summary>
   [GeneratedRegex(@"(?:[。！？!?；;]+|\.+(?=\s|$))[""'”’」』）】)]*", RegexOptions.CultureInvariant)]
   private static partial Regex SentenceEnd();
}

/// <summary>Map interface language to dictation locale.</summary>
/// <remarks>Never guess speech language from text because of mixed notation.</remarks>
public static class RecordingSpeechLanguages
{
   /// <summary>
   /// The prefix match ignores case, so "zh-TW" and "ZH" both map to Chinese, and any other
   /// language, including an empty string, maps to English.
   /// </summary>
   public static RecordingSpeechLanguage ForInterfaceLanguage(string language) => language
      .StartsWith("zh", StringComparison.OrdinalIgnoreCase) ? RecordingSpeechLanguage.Chinese
      : language.StartsWith("ja", StringComparison.OrdinalIgnoreCase) ? RecordingSpeechLanguage.Japanese
      : RecordingSpeechLanguage.English;
}

/// <summary>Outcome of one-shot dictation.</summary>
public sealed record RecordingSpeechResult(CaptionGenerationStatus Status,
   IReadOnlyList<RecordingCaption>? Captions = null);
