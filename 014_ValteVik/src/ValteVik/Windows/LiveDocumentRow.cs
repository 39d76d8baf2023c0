/*
 * Holds the values for one row of the live document and derives from them the Visibility and
 * opacity values a XAML template binds to. A row without a step ID shows as a skipped group, and
 * any other row shows as a step.
 */
namespace ValteVik.Windows;

using System;
using Microsoft.UI.Xaml;
using ValteVik.Contracts;

/// <summary>
/// One rendered row in the live document.
/// </summary>
public sealed record LiveDocumentRow(
    string Title,
  Guid? StepID = null,
  int? Number = null,
  string? Caption = null,
  string? AppName = null,
  string? Reason = null,
  string? ScreenshotPath = null,
  string? RestoreLabel = null,
  string? GroupGlyph = null,
  LiveDocumentRestoreState? RestoreState = null,
  CaptureStep? ThumbnailStep = null,
  bool IsAuthorDecision = false
)
{
    public Visibility SkippedGroupVisibility =>
        Show(StepID == null);

    public Visibility StepVisibility =>
        Show(StepID != null);

    public Visibility NumberVisibility =>
        Show(Number != null);

    /// <summary>
    /// A step with an ID but no number shows the skipped icon instead of a number, since
    /// NumberVisibility collapses for the same row.
    /// </summary>
    public Visibility SkippedIconVisibility =>
        Show(StepID != null && Number == null);

    /// <summary>
    /// Steps that carry a restore label are dimmed to 0.72. All other steps stay fully opaque.
    /// </summary>
    public double StepOpacity =>
        RestoreLabel == null
            ? 1.0
            : 0.72;

    public Visibility CaptionVisibility =>
        Show(!string.IsNullOrWhiteSpace(Caption));

    public Visibility AppVisibility =>
        Show(!string.IsNullOrWhiteSpace(AppName));

    public Visibility ReasonVisibility =>
        Show(!string.IsNullOrWhiteSpace(Reason));

    /// <summary>
    /// The author and planner parts test opposite values of the same flag, so exactly one of them
    /// is visible for every row.
    /// </summary>
    public Visibility AuthorDecisionVisibility =>
        Show(IsAuthorDecision);

    public Visibility PlannerDecisionVisibility =>
        Show(!IsAuthorDecision);

    public Visibility RestoreVisibility =>
        Show(RestoreLabel != null);

    /// <summary>
    /// Collapsed removes the element from layout, so hidden parts take no space.
    /// </summary>
    private static Visibility Show(bool visible) =>
        visible
            ? Visibility.Visible
            : Visibility.Collapsed;
}
