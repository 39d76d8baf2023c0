/*
 * Maps an export entitlement to the features and formats it unlocks, and limits free exports to a
 * fixed number of captured steps. Pro and Team count as paid. Chapters and notes never count as
 * captures.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Export;

public static class ExportEntitlementPolicy
{
    public const int FreeCaptureStepLimit = 10;

    public static bool AllowsBranding(this ExportEntitlement entitlement) =>
        entitlement is ExportEntitlement.Pro or ExportEntitlement.Team;
    public static bool AllowsSharedBrandPresets(this ExportEntitlement entitlement) =>
        entitlement == ExportEntitlement.Team;
    public static bool AllowsScreenshotProFeatures(this ExportEntitlement entitlement) =>
        entitlement is ExportEntitlement.Pro or ExportEntitlement.Team;
    public static bool AllowsVideoEditing(this ExportEntitlement entitlement) =>
        entitlement is ExportEntitlement.Pro or ExportEntitlement.Team;

    /// <summary>
    /// Counts captured, non-skipped steps beyond the free limit: a Free plan with 13 such steps
    /// omits 3, and a paid plan omits none.
    /// </summary>
    public static int OmittedCaptureCount(this ExportEntitlement entitlement, IEnumerable<CaptureStep> steps) =>
        entitlement.AllowsBranding() ? 0 : Math.Max(0, steps.Count(step => !step.IsSkipped && IsCaptured(step)) - FreeCaptureStepLimit);

    public static bool Allows(this ExportEntitlement entitlement, ProjectExportFormat format) => format switch
    {
        ProjectExportFormat.Pdf => entitlement.AllowsBranding(),
        ProjectExportFormat.Html or ProjectExportFormat.Markdown or ProjectExportFormat.Notion => true,
        _ => false,
    };

    public static ProjectExportFormat ResolveDefaultFormat(this ExportEntitlement entitlement, string? savedFormat)
    {
        // An unknown or null saved value falls back to PDF, which a plan without branding then
        // turns into HTML.
        var requested = savedFormat switch
        {
            "markdown" => ProjectExportFormat.Markdown,
            "notion" => ProjectExportFormat.Notion,
            "html" => ProjectExportFormat.Html,
            _ => ProjectExportFormat.Pdf,
        };
        return entitlement.Allows(requested) ? requested : ProjectExportFormat.Html;
    }

    public static IEnumerable<CaptureStep> PermittedBlocks(this ExportEntitlement entitlement, IEnumerable<CaptureStep> steps)
    {
        var isPaid = entitlement.AllowsBranding();
        var captured = 0;
        foreach (var step in steps.Where(step => !step.IsSkipped))
        {
            yield return step;
            // The step is yielded before the check, so the tenth capture is kept and everything
            // after it is dropped, including notes and chapters.
            if (!isPaid && IsCaptured(step) && ++captured == FreeCaptureStepLimit) break;
        }
    }

    internal static bool IsCaptured(CaptureStep step) => step.Kind is not ActionKind.Chapter and not ActionKind.Note;
}

public sealed class ExportLicenseRequiredException(ProjectExportFormat format)
    : InvalidOperationException($"The {format} format requires a paid license.")
{
    public ProjectExportFormat Format { get; } = format;
}

public sealed class ExportEntitlementChangedException()
    : InvalidOperationException("Paid access changed. Reopen export to use the current plan.");
