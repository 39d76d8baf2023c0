using ValteVik.Contracts;
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Export;

/// <summary>Describes an export request against the current step range.</summary>
/// <param name="IncludedCaptureSteps">Captured action screenshots that will be rendered.</param>
/// <param name="OmittedCaptureSteps">Screens omitted by the active entitlement.</param>
/// <param name="HasExportableBlocks">Whether the selected range can produce any step blocks.</param>
/// <param name="PendingRedactions">Rectangles still requiring review before trusted disclosure.</param>
/// <param name="FirstPendingReviewInRange">First pending mark or body block within the exported step range.</param>
/// <param name="SelectedStep">Step whose edits should be exported when current-step mode is active.</param>
/// <param name="SelectedStepIsAvailable">Whether the selected step is exportable under the active entitlement.</param>
public sealed record ExportRangeSummary(
    int IncludedCaptureSteps,
    int OmittedCaptureSteps,
    bool HasExportableBlocks,
    int PendingRedactions,
    RedactionReviewTarget? FirstPendingReviewInRange,
    CaptureStep? SelectedStep,
    bool SelectedStepIsAvailable)
{
    /// <summary>Snapshots the whole range plus the invariant step addressed by the current selection.</summary>
    public static ExportRangeSummary Analyze(
        SessionManifest manifest,
        ExportEntitlement entitlement,
        Guid? selectedStepId = null)
    {
        // Materialized once because the blocks are enumerated several times below.
        var permittedBlocks = ExportEntitlementPolicy
            .PermittedBlocks(entitlement, manifest.Steps).ToArray();
        // Looked up among all steps, so a selected step can be found but still not be permitted.
        // An unknown id yields null.
        var selected = selectedStepId is { } id
            ? manifest.Steps.FirstOrDefault(step => step.Id == id)
            : null;
        // Pending counts and the first pending review cover permitted blocks only, so omitted
        // steps never hold back an export.
        return new ExportRangeSummary(
            permittedBlocks.Count(ExportEntitlementPolicy.IsCaptured),
            ExportEntitlementPolicy.OmittedCaptureCount(entitlement, manifest.Steps),
            permittedBlocks.Length > 0,
            permittedBlocks.Sum(CountPendingRedactions),
            RedactionReview.FindPending(permittedBlocks),
            selected,
            selected is not null && permittedBlocks.Any(step => step.Id == selected.Id));
    }

    /// <summary>Pending marks that would be exported under the selected scope.</summary>
    public int PendingReviewCount(bool currentStepOnly)
    {
        // An unavailable selection counts 0, but CanExport still fails in that case because
        // SelectedStepIsAvailable is false.
        return currentStepOnly
            ? CountPendingRedactions(AvailableSelectedStep)
            : PendingRedactions;
    }

    /// <summary>Next pending review inside the selected scope.</summary>
    public RedactionReviewTarget? FirstPendingReview(bool currentStepOnly)
    {
        if (!currentStepOnly) return FirstPendingReviewInRange;
        var step = AvailableSelectedStep;
        return step is null ? null : RedactionReview.FindPending(new[] { step });
    }

    /// <summary>Whether the already-filtered range contains exportable output with no pending marks.</summary>
    public bool CanExport(bool currentStepOnly)
        => (currentStepOnly ? SelectedStepIsAvailable : HasExportableBlocks)
            && PendingReviewCount(currentStepOnly) == 0;

    /// <summary>
    /// Null unless the selected step is among the permitted blocks.
    /// </summary>
    private CaptureStep? AvailableSelectedStep
        => SelectedStepIsAvailable ? SelectedStep : null;

    private static int CountPendingRedactions(CaptureStep? step)
        => step is null
            ? 0
            : step.Annotations.Count(RedactionReview.IsPending);
}
