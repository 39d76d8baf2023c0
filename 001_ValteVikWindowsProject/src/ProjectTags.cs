/*
 * Turns editor text or a tag sequence into a trimmed, case-insensitively unique list that is
 * capped in count and length.
 */
namespace ValteVik.Windows.Project;

/// <summary>Normalized tags for a project.</summary>
public static class ProjectTags
{
    public const int MaximumCount = 100;

    public const int MaximumLength = 128;

    public static List<string> ParseEditorText(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        // Tags may be separated by ASCII or fullwidth commas or by line breaks.
        return Normalize(text.Split(',', '，', '\r', '\n'));
    }

    public static bool Contains(IEnumerable<string> tags, string tag)
        => tags.Any(value => Matches(value, tag));

    /// <summary>
    /// Both sides are trimmed and case is ignored, and a null candidate never matches.
    /// </summary>
    public static bool Matches(string? candidate, string tag)
        => string.Equals(candidate?.Trim(), tag.Trim(), StringComparison.OrdinalIgnoreCase);

    public static List<string> Normalize(IEnumerable<string> tags)
    {
        ArgumentNullException.ThrowIfNull(tags);
        var normalized = new List<string>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var raw in tags)
        {
            if (raw is null) continue;
            var tag = raw.Trim();
            // Blank entries and case-insensitive repeats are skipped before the limits are
            // checked, and the first spelling seen is kept.
            if (tag.Length == 0 || !seen.Add(tag)) continue;
            if (tag.Length > MaximumLength)
                throw new InvalidDataException($"A project tag cannot exceed {MaximumLength} characters.");
            // A 101st distinct tag throws rather than being dropped.
            if (normalized.Count == MaximumCount)
                throw new InvalidDataException($"A project cannot contain more than {MaximumCount} tags.");
            normalized.Add(tag);
        }
        return normalized;
    }
}
