/*
 * Filters, searches and tallies library projects. Filter narrows by mode, tag and recording state
 * before any text search. RetainSelection keeps only selected manifest paths that still point to
 * the same project after a refresh. Tags counts how many projects use each tag.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

public static class ProjectLibraryQuery
{
    public static IReadOnlyList<ProjectLibraryItem> Filter(
        IEnumerable<ProjectLibraryItem> projects,
        string? searchText = null,
        CaptureMode? mode = null,
        string? tag = null,
        bool recordingsOnly = false,
        Guid? activeRecording = null)
    {
        // A null mode or tag skips that test; with recordingsOnly, a null activeRecording lets
        // every project with a recording through.
        var filtered = projects.Where(project => (mode is not { } selectedMode || project.Mode == selectedMode)
            && (tag is null || ProjectTags.Contains(project.Tags, tag))
            && (!recordingsOnly || project.HasRecording && project.Id != activeRecording));
        // Without search text the structured filters alone decide the result.
        if (string.IsNullOrEmpty(searchText)) return filtered.ToArray();

        // Text matches if the name, any tag or any step title contains it, ignoring case under the
        // current culture.
        return filtered.Where(project => Contains(project.Name) || project.Tags.Any(Contains)
            || project.StepTitles.Any(Contains)).ToArray();

        bool Contains(string? text) => text?.Contains(searchText, StringComparison.CurrentCultureIgnoreCase) ?? false;
    }

    public static bool IsSameProject(ProjectLibraryItem left, ProjectLibraryItem right)
        => left.Id == right.Id && left.CreatedAt == right.CreatedAt
            && string.Equals(left.ManifestPath, right.ManifestPath, StringComparison.OrdinalIgnoreCase);

    public static IReadOnlySet<string> RetainSelection(
        IEnumerable<ProjectLibraryItem> updated,
        IEnumerable<ProjectLibraryItem> selected)
    {
        // The path alone is not enough: Id and CreatedAt must also match, so a different project
        // recreated at the same path drops out of the selection.
        var paths = updated.ToLookup(project => project.ManifestPath, StringComparer.OrdinalIgnoreCase);
        return selected
            .Where(project => paths[project.ManifestPath].Any(next => IsSameProject(project, next)))
            .Select(project => project.ManifestPath)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
    }

    public static IReadOnlyList<ProjectLibraryTag> Tags(IEnumerable<ProjectLibraryItem> projects)
    {
        var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (var project in projects.OrderByDescending(project => project.CreatedAt))
        {
            // Tags are trimmed, blanks dropped and case-variants merged per project, so "A" and
            // "a" on one project count once.
            var tags = project.Tags.Select(tag => tag?.Trim()).OfType<string>()
                .Where(tag => tag.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase);
            // An existing key keeps its first spelling, and projects come newest first, so "Demo"
            // (new) plus "demo" (old) gives ("Demo", 2).
            foreach (var tag in tags) counts[tag] = counts.GetValueOrDefault(tag) + 1;
        }
        return counts.OrderBy(pair => pair.Key, StringComparer.CurrentCultureIgnoreCase)
            .Select(pair => new ProjectLibraryTag(pair.Key, pair.Value)).ToArray();
    }
}
