/*
 * Derives the reply cards of the Screenshot library from project and step data and filters them by
 * a search string. Selection identity is delegated to ProjectLibraryQuery, and SameCards decides
 * whether a rescan changed anything a card shows.
 */
using System.Globalization;
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>Testable slice derivation for the Screenshot library.</summary>
public static class ScreenshotLibraryQuery
{
    /// <summary>Newest screenshots first, matching the live strip.</summary>
    public static CaptureStep[] PreviewSteps(IEnumerable<CaptureStep> steps)
        => steps.Reverse().Where(step => step.ScreenshotFile is not null).ToArray();

    /// <summary>Captured replies only, newest first with ID as the stable tie-breaker.</summary>
    public static ProjectLibraryItem[] Replies(IEnumerable<ProjectLibraryItem> projects)
        => projects.Where(item => item.CaptureStepCount > 0 && item.ThumbnailPath is not null)
            .OrderByDescending(item => item.CreatedAt).ThenBy(item => item.Id).ToArray();

    public static ProjectLibraryItem[] Filter(
        ProjectLibraryItem[] replies,
        string search,
        CultureInfo culture)
    {
        var query = search.Trim();
        // A blank or whitespace-only search returns the same array instance, unfiltered.
        if (query.Length == 0)
        {
            return replies;
        }
        // Culture-aware substring test that ignores case and diacritics; it is matched against the
        // displayed date label and against every step caption.
        bool Matches(string text) => culture.CompareInfo.IndexOf(
            text, query, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0;
        return replies.Where(item => Matches(DateLabel(item, culture))
            || item.StepCaptions.Any(Matches)).ToArray();
    }

    /// <summary>
    /// Uses local time and the culture's short date and time pattern, so searches match the label
    /// as it is shown.
    /// </summary>
    public static string DateLabel(ProjectLibraryItem item, CultureInfo culture)
        => item.CreatedAt.ToLocalTime().ToString("g", culture);

    public static bool IsSameReply(ProjectLibraryItem left, ProjectLibraryItem right)
        => ProjectLibraryQuery.IsSameProject(left, right);

    public static IReadOnlySet<string> RetainSelection(
        IEnumerable<ProjectLibraryItem> updated,
        IEnumerable<ProjectLibraryItem> selected) => ProjectLibraryQuery.RetainSelection(updated, selected);

    /// <summary>Detects scans that change captions without changing Project.Label.</summary>
    public static bool SameCards(ProjectLibrarySnapshot previous, ProjectLibrarySnapshot updated) =>
        previous.UnreadableProjectCount == updated.UnreadableProjectCount
        && previous.Projects.Count == updated.Projects.Count
        && previous.Projects.Zip(updated.Projects).All(pair =>
            IsSameReply(pair.First, pair.Second)
            && pair.First.UpdatedAt == pair.Second.UpdatedAt
            && pair.First.CaptureStepCount == pair.Second.CaptureStepCount
            && pair.First.ThumbnailPath == pair.Second.ThumbnailPath
            && pair.First.ThumbnailStyle == pair.Second.ThumbnailStyle
            && pair.First.StepCaptions.SequenceEqual(pair.Second.StepCaptions));
}
