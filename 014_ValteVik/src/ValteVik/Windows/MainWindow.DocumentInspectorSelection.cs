/*
 * Switches the project editor's inspector between a page view and an object view and keeps it in
 * step with what is selected on the canvas. Button clicks and selection changes all end in
 * SelectProjectDocumentInspector, which records the choice and refreshes the screenshot
 * background. UpdateProjectDocumentInspector then decides which inspector and step panels are
 * visible. The click-highlight toggle saves through ProjectManifestStore while _savingDocumentStep
 * is set. PresentProjectDocumentEdit then merges the saved result with the current project and
 * displays it again.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Windows.ApplicationModel.Resources;
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Update;
using CaptureMode = ValteVik.Contracts.CaptureMode;
using global::Windows.ApplicationModel.Activation;
using Windows.Graphics;
using Windows.UI;


namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private void ProjectPageInspectorButton_Click(object _, RoutedEventArgs __) =>
        SelectProjectDocumentInspector(false);

    private void ProjectObjectInspectorButton_Click(object _, RoutedEventArgs __) =>
        SelectProjectDocumentInspector(true);

    /// <summary>
    /// Increments _projectBackgroundRequestVersion and unchecks the background button before the
    /// refresh runs, so the refresh starts with the background toggle off.
    /// </summary>
    private void SelectProjectDocumentInspector(bool showObject)
    {
        _showProjectObjectInspector = showObject;
        _projectBackgroundRequestVersion++;
        ProjectScreenshotBackgroundButton.IsChecked = false;
        RefreshProjectScreenshotBackground();
    }

    /// <summary>
    /// Returns early when nothing is selected, so an already empty selection does not rerun the
    /// canvas update or the inspector switching.
    /// </summary>
    private void ClearProjectCanvasObjectSelection()
    {
        if (!_clickHighlightCanvasSelected && AnnotationList.SelectedItem is null)
        {
            return;
        }
        _clickHighlightCanvasSelected = false;
        AnnotationList.SelectedItem = null;
        UpdateCanvasSelection(null);
        FollowProjectCanvasSelection();
    }

    private void FollowProjectCanvasSelection()
    {
        // Batch mode counts as no selection even while an annotation is still selected in the
        // list.
        bool hasSelection = !UsingProjectStepBatchActions &&
            (_clickHighlightCanvasSelected || AnnotationList.SelectedItem is not null);
        // Switches only when selection presence flips, for example from nothing to an annotation,
        // which opens the object inspector. In batch mode with the object inspector open,
        // hasSelection is false, so the page view is forced back. Otherwise the panels are
        // refreshed in place, and a page view the user picked while an object stays selected is
        // kept.
        if (_projectCanvasHadSelectedObject != hasSelection ||
            (UsingProjectStepBatchActions && _showProjectObjectInspector))
        {
            _projectCanvasHadSelectedObject = hasSelection;
            SelectProjectDocumentInspector(hasSelection);
            return;
        }
        UpdateProjectDocumentInspector();
    }

    private void UpdateProjectDocumentInspector()
    {
        // While the screenshot background panel is visible, both inspectors stay collapsed
        // whichever button is checked.
        var canvasActive = ProjectScreenshotBackgroundPanel.Visibility == Visibility.Visible;
        var showProjectPage = !canvasActive && !_showProjectObjectInspector;
        var showObject = !canvasActive && _showProjectObjectInspector;
        // This compares against the visibilities from before the assignments below, so it must be
        // computed before they run.
        var scrollChanged =
            ProjectDocumentPageInspector.Visibility != (showProjectPage ? Visibility.Visible : Visibility.Collapsed) ||
            ProjectDocumentObjectInspector.Visibility != (showObject ? Visibility.Visible : Visibility.Collapsed);
        ProjectPageInspectorButton.IsChecked = !_showProjectObjectInspector;
        ProjectObjectInspectorButton.IsChecked = _showProjectObjectInspector;
        ProjectDocumentPageInspector.Visibility = showProjectPage ? Visibility.Visible : Visibility.Collapsed;
        ProjectDocumentObjectInspector.Visibility = showObject ? Visibility.Visible : Visibility.Collapsed;

        // Empty in batch mode: the single-step editor would act on an unselected
        // step underneath the fan.
        var stepSelected = !UsingProjectStepBatchActions && PrimaryProjectStepRow()?.ScreenshotPath is not null;
        // The click-highlight panel and the annotation panel never show together. A step with a
        // screenshot shows the annotation panel unless its click highlight is selected.
        var clickSelected = stepSelected && _clickHighlightCanvasSelected;
        StepClickHighlightPanel.Visibility = clickSelected ? Visibility.Visible : Visibility.Collapsed;
        StepAnnotationPanel.Visibility = stepSelected && !clickSelected ? Visibility.Visible : Visibility.Collapsed;
        // Uses clickSelected rather than the raw flag, so in batch mode a selected click highlight
        // still leaves the empty message visible.
        ProjectObjectInspectorEmpty.Visibility = !clickSelected && AnnotationList.SelectedItem is null
            ? Visibility.Visible
            : Visibility.Collapsed;
        if (scrollChanged)
        {
            // Scrolls to the top without animation, and only when an inspector actually appeared
            // or disappeared.
            ProjectDocumentInspectorScroll.ChangeView(null, 0, null, true);
        }
    }

    private async void ClickHighlightVisibilityToggle_Click(object sender, RoutedEventArgs e)
        => await SetProjectClickHighlightVisibilityAsync(ClickHighlightVisibilityToggle.IsChecked == true);

    private async void ProjectRemoveClickHighlightButton_Click(object sender, RoutedEventArgs e)
        => await SetProjectClickHighlightVisibilityAsync(false);

    private async Task SetProjectClickHighlightVisibilityAsync(bool visible)
    {
        if (!TryGetSelectedProjectStep(out var project, out var step))
        {
            return;
        }
        // When the edit is not allowed, the toggle is put back to the step's stored state so it
        // does not show an unsaved value.
        if (!CanEditProjectSteps() || !ProjectClickHighlight.CanShow(step))
        {
            ClickHighlightVisibilityToggle.IsChecked = step.ShowsClickHighlight;
            return;
        }

        // Cancellation is swallowed silently only when it comes from the window's lifetime token.
        // Any other failure reports a save error if the window is still open.
        CancellationToken token = _lifetimeCancellation.Token;
        try
        {
            _savingDocumentStep = true;
            SetClickHighlightControlsEnabled(false);
            var result = await ProjectManifestStore.SetProjectClickHighlightVisibleAsync(
                project, step.Id, visible, token);
            // A null result or a refused presentation, for example after the window closed or the
            // project changed, leaves the status text untouched.
            if (result is not null && PresentProjectDocumentEdit(project, result))
            {
                StatusText.Text = LicenseText("ProjectStepSaved");
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
        catch (Exception)
        {
            if (!_windowClosed)
            {
                StatusText.Text = LicenseText("EditorFramingSaveFailed");
            }
        }
        finally
        {
            _savingDocumentStep = false;
            // Settle the toggle and panel from the scene that won, whatever that is.
            if (!_windowClosed && TryGetSelectedProjectStep(out OpenedProject? current, out CaptureStep? settled))
            {
                PopulateClickHighlightEditor(settled.Id);
            }
        }
    }

    /// <summary>
    /// Returns false without recording history when the window is closed, the project panel is
    /// hidden or the project is no longer the current one.
    /// </summary>
    private bool PresentProjectDocumentEdit(OpenedProject project, SavedProjectStepEdit saved, ProjectHistoryEntry? history = null)
    {
        if (_windowClosed || ProjectPanel.Visibility != Visibility.Visible || !TryGetCurrentProject(project, out var current))
        {
            return false;
        }
        // The selected step and the tag text are captured first because DisplayProject repaints
        // the project. The tags are written back afterwards.
        Guid? selectedStep = PrimaryProjectStepRow()?.Id;
        string tags = ProjectTagsEditor.Text;
        // Without a caller-supplied entry, history keeps only saved.Previous and leaves the other
        // fields null.
        RecordProjectEdit(history ?? new ProjectHistoryEntry(saved.Previous, null, null, null, null));
        // The newer manifest by UpdatedAt wins. If the current one is later it is kept, and equal
        // timestamps choose the saved one.
        SessionManifest manifest = current.Manifest.UpdatedAt > saved.Saved.UpdatedAt ? current.Manifest : saved.Saved;
        DisplayProject(current with { Manifest = manifest }, selectedStep, true, false, null);
        ProjectTagsEditor.Text = tags;
        return true;
    }
}
