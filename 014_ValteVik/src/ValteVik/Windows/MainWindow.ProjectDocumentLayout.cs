/*
 * Sizes the steps and inspector columns of the project document workspace, handles divider drags
 * and arrow-key resizing, and fills the canvas placeholder shown when a step has no image. The
 * widths the user asked for live in _desiredDocumentSteps and _desiredDocumentInspector.
 * DocumentWorkspaceLayout.Fit turns them and the available width into actual column widths, and
 * ApplyDocumentWorkspaceLayout writes those to the grid. A snapshot taken in
 * _documentDividerBeforeDrag lets a cancelled drag restore the earlier desired widths.
 */
using System.Linq;
using System.Runtime.InteropServices;
using global::Windows.ApplicationModel.Activation;
using global::Windows.Storage;
using global::Windows.System;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Windows.ApplicationModel.Resources;
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using ValteVik.Windows.Storage;
using ValteVik.Windows.VideoCompositing;
using CaptureMode = ValteVik.Contracts.CaptureMode;
using Microsoft.Graphics.Canvas;
using System.Numerics;
using Windows.Graphics;
using Windows.UI;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private void ProjectDocumentWorkspace_SizeChanged(object _, SizeChangedEventArgs e)
    {
        // A zero width, as when the workspace is collapsed or not yet measured, is skipped so no
        // layout is fitted to nothing.
        if (e.NewSize.Width > 0)
        {
            ApplyDocumentWorkspaceLayout(MeasureDocumentWorkspace(e.NewSize.Width));
        }
    }

    private DocumentWorkspaceLayout MeasureDocumentWorkspace(double width)
        => DocumentWorkspaceLayout.Fit(width, _desiredDocumentSteps, _desiredDocumentInspector);

    private void ApplyDocumentWorkspaceLayout(DocumentWorkspaceLayout layout)
    {
        // Both dividers are disabled together when the fitted layout leaves no room to resize.
        ProjectDocumentStepsColumn.Width = new GridLength(layout.Steps);
        ProjectDocumentInspectorColumn.Width = new GridLength(layout.Inspector);
        ProjectDocumentStepsDivider.IsEnabled = layout.CanResize;
        ProjectDocumentInspectorDivider.IsEnabled = layout.CanResize;
    }

    private void ProjectDocumentDivider_DragStarted(object sender, Microsoft.UI.Xaml.Controls.Primitives.DragStartedEventArgs e)
        => _documentDividerBeforeDrag = (_desiredDocumentSteps, _desiredDocumentInspector);

    private void ProjectDocumentDivider_DragDelta(object sender, Microsoft.UI.Xaml.Controls.Primitives.DragDeltaEventArgs e)
    {
        // Deltas without a snapshot, such as ones arriving after DragCompleted, are ignored.
        if (_documentDividerBeforeDrag is not null)
        {
            ResizeDocumentDivider(sender == ProjectDocumentStepsDivider, e.HorizontalChange, useDefault: false);
        }
    }

    private void ProjectDocumentDivider_DragCompleted(object sender, Microsoft.UI.Xaml.Controls.Primitives.DragCompletedEventArgs e)
    {
        var beforeDrag = _documentDividerBeforeDrag;
        _documentDividerBeforeDrag = null;
        // Only a cancelled drag reverts. A completed drag keeps the desired widths already written
        // by each delta.
        if (e.Canceled && beforeDrag is { } restored)
        {
            (_desiredDocumentSteps, _desiredDocumentInspector) = restored;
            ApplyDocumentWorkspaceLayout(MeasureDocumentWorkspace(ProjectDocumentWorkspace.ActualWidth));
        }
    }

    private void ProjectDocumentDivider_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Other keys are left unhandled so they keep their normal routing.
        if (e.Key is not (VirtualKey.Left or VirtualKey.Right or VirtualKey.Home))
        {
            return;
        }
        e.Handled = true;
        // Left moves by -16 and Right by +16. Home also passes 16, but useDefault replaces the
        // result with the default width.
        ResizeDocumentDivider(
            sender == ProjectDocumentStepsDivider,
            e.Key == VirtualKey.Left ? -16 : 16,
            e.Key == VirtualKey.Home);
    }

    private void ResizeDocumentDivider(bool stepsPane, double horizontalChange, bool useDefault)
    {
        var current = MeasureDocumentWorkspace(ProjectDocumentWorkspace.ActualWidth);
        // The inspector sits to the right of its divider, so dragging right shrinks it. With an
        // inspector of 300 and a change of +20, desired becomes 280.
        double desired = stepsPane
            ? current.Steps + horizontalChange
            : current.Inspector - horizontalChange;
        if (useDefault)
        {
            // Home resets to 208 for the steps pane or 272 for the inspector.
            desired = stepsPane ? 208 : 272;
        }
        DocumentWorkspaceLayout layout = current.Resize(stepsPane, desired);
        // When Resize gives back the current layout, for example because the request was clamped
        // to the same size, the desired widths stay as they were.
        if (layout == current)
        {
            return;
        }

        (_desiredDocumentSteps, _desiredDocumentInspector) = (layout.Steps, layout.Inspector);
        // The stored desired widths come from the resolved layout rather than the raw request, so
        // later fits start from the widths actually shown.
        ApplyDocumentWorkspaceLayout(layout);
    }

    private void HideProjectCanvasPlaceholder()
    {
        ProjectCanvasPlaceholderProgress.IsActive = false;
        ProjectCanvasPlaceholder.Visibility = Visibility.Collapsed;
    }

    private void UpdateProjectCanvasPlaceholder(ProjectStepItem? row, bool loading = false)
    {
        OpenedProject? project = _openedProject;
        // A row whose id is not in the manifest gets no step. The switch arms are tried in order,
        // so Heading, Text and notes (a browser-captured text-only note first) win before the
        // empty check and browser mode.
        CaptureStep? step = row is null || project is null
            ? null
            : project.Manifest.Steps.FirstOrDefault(step => step.Id == row.Id);
        (string titleKey, string detailKey, string glyph) = step?.Kind switch
        {
            ActionKind.Heading => ("ProjectCanvasSectionTitle", "ProjectCanvasTextDetail", "\uE8FD"),
            ActionKind.Text => ("ProjectCanvasNoteTitle", "ProjectCanvasTextDetail", "\uE70B"),
            ActionKind.Note when step is not null
                    && step.ScreenshotFile is null
                    && project?.Manifest.OriginPlatform == CapturePlatform.Browser
                => ("BrowserTextStep", "CaptureManualTextOnly", "\uE8A5"),
            ActionKind.Note => ("ProjectCanvasNoteTitle", "ProjectCanvasTextDetail", "\uE70B"),
            _ when row is null => ("ProjectCanvasEmptyTitle", "ProjectCanvasEmptyDetail", "\uE739"),
            _ when project?.Manifest.Mode == CaptureMode.Browser && step is not null && step.ScreenshotFile is null
                => ("BrowserTextStep", "BrowserTextStepDetail", "\uE8A5"),
            _ => loading
                ? ("ProjectCanvasLoadingTitle", "ProjectCanvasLoadingDetail", string.Empty)
                : ("ProjectCanvasMissingTitle", "ProjectCanvasMissingDetail", "\uE91B")
        };
        // Only the loading arm yields an empty glyph. In that case the progress ring replaces the
        // icon, otherwise the icon shows and the ring stops.
        ProjectCanvasPlaceholderIcon.Glyph = glyph;
        ProjectCanvasPlaceholderIcon.Visibility = glyph.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        ProjectCanvasPlaceholderProgress.IsActive = glyph.Length == 0;
        ProjectCanvasPlaceholderProgress.Visibility = ProjectCanvasPlaceholderProgress.IsActive
            ? Visibility.Visible
            : Visibility.Collapsed;
        // Title and detail are looked up by resource key, so each switch arm above must name keys
        // that exist.
        ProjectCanvasPlaceholderTitle.Text = LicenseText(titleKey);
        ProjectCanvasPlaceholderDetail.Text = LicenseText(detailKey);
        // The placeholder is made visible every time, and HideProjectCanvasPlaceholder is the only
        // place here that collapses it again.
        ProjectCanvasPlaceholder.Visibility = Visibility.Visible;
    }

}
