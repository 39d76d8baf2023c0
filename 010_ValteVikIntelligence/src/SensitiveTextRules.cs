/*
 * Finds spans of text that look like email addresses, tokens with one of a fixed set of prefixes,
 * values written after labels such as password or account, and card numbers that pass the Luhn
 * check. FindRanges runs each pattern in turn, collects start and end offsets, and merges
 * overlapping spans into a list sorted by start. ContainsSensitiveContent only asks whether that
 * list is non-empty. The two OCR classes hold recognized text together with its bounds.
 */
using System.Text.RegularExpressions;
using ValteVik.Contracts;

namespace ValteVik.Intelligence;

public static class SensitiveTextRules
{
    /// <summary>
    /// Each regex gets this 100 ms match timeout. When it is exceeded, RegexMatchTimeoutException
    /// is raised and FindRanges handles it.
    /// </summary>
    private static readonly TimeSpan MatchTimeout = TimeSpan.FromMilliseconds(100);
    private static readonly Regex Email = new(
        @"[A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,}",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, MatchTimeout);
    private static readonly Regex ProviderToken = new(
        @"\b(?:sk|pk|ghp|github_pat|xox[baprs]|ya29)[-_][A-Za-z0-9_-]{8,}\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, MatchTimeout);
    /// <summary>
    /// Group 1 is only the value after the label and separator: at least four characters, up to
    /// whitespace, a quote, a comma or a semicolon, full-width forms included. The label itself is
    /// not recorded.
    /// </summary>
    private static readonly Regex LabelledValue = new(
        @"(?:api[_ -]?key|token|secret|password|passwd|pwd|account|账号|账户)\s*[:=：]\s*[""']?([^\s""',;，；]{4,})",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, MatchTimeout);
    /// <summary>
    /// Matches 13 to 19 digits, each optionally followed by a space or hyphen, with no other digit
    /// directly before or after. PassesLuhn then filters the matches.
    /// </summary>
    private static readonly Regex CardNumber = new(
        @"(?<!\d)(?:\d[ -]?){13,19}(?!\d)", RegexOptions.CultureInvariant, MatchTimeout);

    public static bool ContainsSensitiveContent(string text) => FindRanges(text).Count > 0;

    private const RegexOptions CaseInsensitive = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

    /// <summary>
    /// End is exclusive, equal to Start plus the match length.
    /// </summary>
    internal readonly record struct TextRange(int Start, int End);

    /// <summary>
    /// When requireCompleteScan is true, a timeout propagates instead of returning a partial list.
    /// </summary>
    internal static IReadOnlyList<TextRange> FindRanges(string text, bool requireCompleteScan = false)
    {
        List<TextRange> ranges = [];
        try
        {
            AddMatches(Email, text, ranges);
            AddMatches(ProviderToken, text, ranges);
            AddMatches(LabelledValue, text, ranges, group: 1);
            // Matches are produced as the loop enumerates them, so a timeout can stop partway
            // through and keep the card ranges already added.
            foreach (Match match in CardNumber.Matches(text))
            {
                if (PassesLuhn(match.ValueSpan))
                    ranges.Add(new TextRange(match.Index, match.Index + match.Length));
            }
        }
        catch (RegexMatchTimeoutException) when (!requireCompleteScan)
        {
            // Variable-length card/secret patterns have defensive timeouts. Keep detections already
            // made.
        }
        // A range overlapping the last kept one is merged into it. [0,10) and [5,20) become
        // [0,20). On equal starts, the ranges are merged the same way.
        return ranges
            .OrderBy(range => range.Start)
            .Aggregate(new List<TextRange>(), (merged, range) =>
            {
                // Touching ranges such as [0,5) and [5,8) stay separate, because an End equal to
                // the next Start is not an overlap.
                if (merged.Count == 0 || merged[^1].End <= range.Start)
                {
                    merged.Add(range);
                    return merged;
                }
                merged[merged.Count - 1] = merged[^1] with { End = Math.Max(merged[^1].End, range.End) };
                return merged;
            });
    }

    /// <summary>
    /// Walks the digits from right to left and skips separators. Every second digit is doubled, and
    /// 9 is subtracted when the doubled value exceeds 9. For example, 4111 1111 1111 1111 sums to
    /// 30 and passes.
    /// </summary>
    private static bool PassesLuhn(ReadOnlySpan<char> candidate)
    {
        var digitCount = 0;
        var checksum = 0;
        for (var position = candidate.Length - 1; position >= 0; position--)
        {
            if (!char.IsDigit(candidate[position])) continue;
            var digit = (int)char.GetNumericValue(candidate[position]);
            var isSecondDigit = digitCount++ % 2 == 1;
            var value = isSecondDigit ? digit * 2 : digit;
            checksum += value > 9 ? value - 9 : value;
        }
        // A zero checksum is rejected, so a run of only zeros never passes.
        return digitCount is >= 13 and <= 19 && checksum > 0 && checksum % 10 == 0;
    }

    /// <summary>
    /// A group of 0 records the whole match; LabelledValue passes 1 so only its value is recorded.
    /// </summary>
    private static void AddMatches(Regex pattern, string text, ICollection<TextRange> ranges, int group = 0)
    {
        foreach (Match match in pattern.Matches(text))
        {
            var captured = match.Groups[group];
            ranges.Add(new TextRange(captured.Index, captured.Index + captured.Length));
        }
    }
}

/// <summary>
/// Holds one recognized word and its bounds. Both are set at construction and cannot change
/// afterwards.
/// </summary>
public sealed class SensitiveOcrWord(string text, LogicalRect bounds)
{
    public string Text { get; } = text;
    public LogicalRect Bounds { get; } = bounds;
}

public sealed class SensitiveOcrLine(string text, IReadOnlyList<SensitiveOcrWord> words)
{
    public string Text { get; } = text;
    public IReadOnlyList<SensitiveOcrWord> Words { get; } = words;
}
