/*
 * Declares private, immutable records that group capture settings and canvas annotation edit data,
 * so each of these sets travels as one value.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Project;
using ValteVik.Windows.Services;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    private sealed partial record DesktopCaptureHandoff;

    private sealed record CaptureSetupSelection(
        RecordingRequest Request,
        RecordableWindowInfo? Window,
        LogicalRect? Region);

    /// <summary>
    /// Bundles a project, step, annotation kind, start point, two bounds and a fingerprint; record
    /// equality compares all of them.
    /// </summary>
    private sealed record ProjectAnnotationPlacement(
        OpenedProject Project,
        CaptureStep Step,
        AnnotationKind Kind,
        LogicalPoint Start,
        LogicalRect SourceBounds,
        LogicalRect VisibleBounds,
        ProjectFileFingerprint Fingerprint);

    /// <summary>
    /// Original keeps the annotation as it was, next to the placement and the text style.
    /// </summary>
    private sealed record CanvasTextEdit(
        ProjectAnnotationPlacement Placement,
        StepAnnotation Original,
        CanvasTextStyle Style);

    private sealed record CanvasStyleTarget(
        OpenedProject Project,
        CaptureStep Step,
        StepAnnotation Mark,
        ProjectFileFingerprint Fingerprint,
        bool IsInline);

    /// <summary>
    /// Only Restore is required; the guard and the Guid-keyed check functions default to null.
    /// </summary>
    private sealed record ProjectReviewEdit(
        DocumentChangeSet Restore,
        DocumentChangeSet? VisualRedoGuard = null,
        IReadOnlyDictionary<Guid, Func<bool>>? VisualSourceChecks = null);

}
