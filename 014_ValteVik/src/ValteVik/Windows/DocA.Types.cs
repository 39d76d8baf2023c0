using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using ValteVik.Windows.Export;

namespace ValteVik.Windows;

internal static class ProjectManifestValidator
{
    public const int MaximumNameLength = 200;
}

internal static class ProjectExportContract
{
    // Drive receives the exported file; Notion publishes pages instead of a file.
    public static bool GoogleDriveAvailable(ProjectExportFormat format)
        => format is not (ProjectExportFormat.Notion or ProjectExportFormat.NotionDocumentation);

    public static bool IsSingleStepImageFormat(ProjectExportFormat format) => format == ProjectExportFormat.Png;
}

internal static class VisualTreeDescendants
{
    public static IEnumerable<DependencyObject> FindDescendants(this DependencyObject root)
    {
        for (var index = 0; index < VisualTreeHelper.GetChildrenCount(root); index++)
        {
            var child = VisualTreeHelper.GetChild(root, index);
            yield return child;
            foreach (var descendant in child.FindDescendants()) yield return descendant;
        }
    }
}
