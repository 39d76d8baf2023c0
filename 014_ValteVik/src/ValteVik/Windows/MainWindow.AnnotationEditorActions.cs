/*
 * Shows and edits the annotations of the selected capture step in the main window. It draws a
 * selection border and drag handles over the annotation canvas for the chosen annotation or click
 * highlight. It handles the add, update, delete and layer-order buttons, and copies values between
 * the editor controls and StepAnnotation records. Each edit builds a new CaptureStep through
 * ProjectAnnotations and passes it to SaveStepEditAsync, which puts it into the manifest, saves,
 * redisplays the project and reselects the edited annotation. Control enablement runs from
 * SetAnnotationControlsEnabled through RefreshAnnotationKindFields and
 * UpdateAnnotationLayerButtons.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.UI.Windowing;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Web.WebView2.Core;
using Microsoft.Windows.AppLifecycle;
using Microsoft.Windows.ApplicationModel.Resources;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Export;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Storage;
using ValteVik.Windows.VideoCompositing;
using global::Windows.Graphics;
using SkiaSharp;
using global::Windows.ApplicationModel.DataTransfer;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Places the click-highlight border and four radius handles over the canvas, or hides them
    /// when there is nothing to show. A live drag center and radius take precedence over the stored
    /// step values.
    /// </summary>
    private void UpdateClickHighlightCanvasSelection()
    {
        var center = _clickHighlightCanvasCurrentCenter;
        var radius = _clickHighlightCanvasCurrentRadius;
        // With no live center but the highlight selected, the stored step values are used. A
        // missing radius defaults to 12 times the scale factor, floored at 0.01: a scale of 2
        // gives 24, and a scale of 0 gives 0.12.
        if (center is null && _clickHighlightCanvasSelected
            && TryGetSelectedProjectStep(out _, out var step))
        {
            center = ProjectClickHighlight.EffectivePoint(step);
            radius = step.ClickHighlightRadius
                ?? 12 * Math.Max(step.ScaleFactor, 0.01);
        }

        // A canvas that has not been laid out yet has zero size and cannot map source points, so
        // everything stays collapsed until layout produces a real size.
        if (!_clickHighlightCanvasSelected
            || center is not LogicalPoint point
            || _selectedStepVisibleBounds is not LogicalRect bounds
            || AnnotationCanvas.ActualWidth <= 0
            || AnnotationCanvas.ActualHeight <= 0)
        {
            SetClickHighlightCanvasSelectionVisibility(Visibility.Collapsed);
            return;
        }

        // Composition bounds, when set, replace the visible bounds as the mapping reference. The
        // handles below use the same reference so they line up with the center.
        var center_view = AnnotationCanvasEditing.SourceToView(
            point,
            _selectedStepCompositionBounds ?? bounds,
            AnnotationCanvas.ActualWidth,
            AnnotationCanvas.ActualHeight);
        // The handle array is read by index below as top, right, bottom and left, so that order
        // has to hold.
        var handles = ClickHighlightCanvasEditing.HandlePoints(point, radius)
            .Select(handle_point => AnnotationCanvasEditing.SourceToView(
                handle_point,
                _selectedStepCompositionBounds ?? bounds,
                AnnotationCanvas.ActualWidth,
                AnnotationCanvas.ActualHeight))
            .ToArray();
        // The view radius is measured from the right handle, so it already includes canvas
        // scaling. The border adds 4 px on each side: a center at x 100 with the right handle at
        // 130 gives radius 30, left 66 and width 68.
        var view_radius = Math.Abs(handles[1].X - center_view.X);
        Canvas.SetLeft(ClickHighlightSelectionBorder, center_view.X - view_radius - 4);
        Canvas.SetTop(ClickHighlightSelectionBorder, center_view.Y - view_radius - 4);
        ClickHighlightSelectionBorder.Width = view_radius * 2 + 8;
        ClickHighlightSelectionBorder.Height = view_radius * 2 + 8;

        PositionAnnotationHandle(ClickHighlightTopHandle, handles[0]);
        PositionAnnotationHandle(ClickHighlightRightHandle, handles[1]);
        PositionAnnotationHandle(ClickHighlightBottomHandle, handles[2]);
        PositionAnnotationHandle(ClickHighlightLeftHandle, handles[3]);
        SetClickHighlightCanvasSelectionVisibility(Visibility.Visible);
    }

    private void SetClickHighlightCanvasSelectionVisibility(Visibility visibility)
    {
        ClickHighlightSelectionBorder.Visibility = visibility;
        ClickHighlightTopHandle.Visibility = visibility;
        ClickHighlightRightHandle.Visibility = visibility;
        ClickHighlightBottomHandle.Visibility = visibility;
        ClickHighlightLeftHandle.Visibility = visibility;
    }

    /// <summary>
    /// Fits the selection border and the start and end handles to one annotation, or collapses them
    /// when there is no annotation, no visible bounds or no laid-out canvas.
    /// </summary>
    private void UpdateAnnotationCanvasSelection(StepAnnotation? annotation)
    {
        if (annotation is null
            || _selectedStepVisibleBounds is not LogicalRect bounds
            || AnnotationCanvas.ActualWidth <= 0
            || AnnotationCanvas.ActualHeight <= 0)
        {
            SetAnnotationCanvasSelectionVisibility(Visibility.Collapsed);
            return;
        }

        // Text and mouse-pointer annotations are boxes taken from their rendered bounds rather
        // than a start-to-end line. They get no start handle; a pointer gets one size handle and
        // text gets none.
        if (annotation.Kind is AnnotationKind.Text or AnnotationKind.MousePointer)
        {
            var isMousePointer = annotation.Kind == AnnotationKind.MousePointer;
            var mouse_rect = isMousePointer
                ? MousePointerAnnotation.Bounds(annotation)
                : StepPreviewRenderer.TextAnnotationBounds(annotation);
            var mouse_start_view = ProjectAnnotationViewPoint(new LogicalPoint(mouse_rect.X, mouse_rect.Y), bounds);
            var mouse_end_view = ProjectAnnotationViewPoint(
                new LogicalPoint(mouse_rect.X + mouse_rect.Width, mouse_rect.Y + mouse_rect.Height), bounds);
            Canvas.SetLeft(AnnotationSelectionBorder, mouse_start_view.X);
            Canvas.SetTop(AnnotationSelectionBorder, mouse_start_view.Y);
            // Width and height are clamped to at least 1 so an empty box still shows as a visible
            // border.
            AnnotationSelectionBorder.Width = Math.Max(1, mouse_end_view.X - mouse_start_view.X);
            AnnotationSelectionBorder.Height = Math.Max(1, mouse_end_view.Y - mouse_start_view.Y);
            SetAnnotationCanvasSelectionVisibility(Visibility.Visible);
            AnnotationStartHandle.Visibility = Visibility.Collapsed;
            if (isMousePointer)
            {
                var size_handle = ProjectAnnotationViewPoint(MousePointerAnnotation.SizeHandle(annotation), bounds);
                PositionAnnotationHandle(AnnotationEndHandle, size_handle);
            }
            else
            {
                AnnotationEndHandle.Visibility = Visibility.Collapsed;
            }

            return;
        }

        // Other kinds span from Start to End. Min and Abs normalise a backward drag: view start
        // (200,50) and end (120,90) give left 120, top 50, width 80 and height 40.
        var start_view = AnnotationCanvasEditing.SourceToView(
            annotation.Start,
            _selectedStepCompositionBounds ?? bounds,
            AnnotationCanvas.ActualWidth,
            AnnotationCanvas.ActualHeight);
        var end_view = AnnotationCanvasEditing.SourceToView(
            annotation.End,
            _selectedStepCompositionBounds ?? bounds,
            AnnotationCanvas.ActualWidth,
            AnnotationCanvas.ActualHeight);
        var left = Math.Min(start_view.X, end_view.X);
        var top = Math.Min(start_view.Y, end_view.Y);
        Canvas.SetLeft(AnnotationSelectionBorder, left);
        Canvas.SetTop(AnnotationSelectionBorder, top);
        AnnotationSelectionBorder.Width = Math.Max(1, Math.Abs(end_view.X - start_view.X));
        AnnotationSelectionBorder.Height = Math.Max(1, Math.Abs(end_view.Y - start_view.Y));
        PositionAnnotationHandle(AnnotationStartHandle, start_view);
        PositionAnnotationHandle(AnnotationEndHandle, end_view);
        SetAnnotationCanvasSelectionVisibility(Visibility.Visible);
    }

    /// <summary>
    /// Centers the handle on the point using its own Width and Height.
    /// </summary>
    private static void PositionAnnotationHandle(FrameworkElement handle, LogicalPoint point)
    {
        Canvas.SetLeft(handle, point.X - handle.Width / 2);
        Canvas.SetTop(handle, point.Y - handle.Height / 2);
    }

    private void SetAnnotationCanvasSelectionVisibility(Visibility visibility)
    {
        AnnotationSelectionBorder.Visibility = visibility;
        AnnotationStartHandle.Visibility = visibility;
        AnnotationEndHandle.Visibility = visibility;
    }

    /// <summary>
    /// Adds a default annotation of the picked kind to the selected step. It does nothing for
    /// freehand, when no single step is selected, or when the step has no screenshot path. The
    /// button is disabled during the work and re-enabled in finally, even on failure.
    /// </summary>
    private async void AddAnnotationButton_Click(object sender, RoutedEventArgs e)
    {
        if (SelectedAnnotationKind() == AnnotationKind.Freehand
            || !TryGetSelectedProjectStep(out var project, out var step)
            || !project.ScreenshotPaths.TryGetValue(step.Id, out var screenshot_path))
        {
            return;
        }

        try
        {
            AddAnnotationButton.IsEnabled = false;
            // The screenshot's source bounds are read on a worker thread, keeping the UI thread
            // free while the file is examined.
            var source_bounds = await Task.Run(() => StepPreviewRenderer.SourceBounds(screenshot_path));
            var annotation = StepAnnotation.CreateDefault(
                SelectedAnnotationKind(),
                source_bounds,
                AnnotationTextEditor.Text);
            // Baseline coordinates keep the default placement inside the source bounds instead of
            // whatever the X/Y editors currently hold. All other fields come from the editor.
            var validated = AnnotationFromEditor(annotation, useBaselineCoordinates: true);
            var updated = ProjectAnnotations.Add(step, validated);
            await SaveStepEditAsync(
                project,
                updated,
                validated.Id,
                LicenseText("ProjectAnnotationAdded", AnnotationKindName(validated.Kind)));
        }
        catch (Exception exception)
        {
            StatusText.Text = LicenseText("ProjectAnnotationAddFailed", exception.Message);
        }
        finally
        {
            AddAnnotationButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Applies every editor field to the annotation selected in the list and saves it. This is
    /// skipped while a privacy review confirmation is in progress. Afterwards the button is
    /// re-enabled only if an item is still selected.
    /// </summary>
    private async void UpdateAnnotationButton_Click(object sender, RoutedEventArgs e)
    {
        if (_confirmingPrivacyReview || !TryGetSelectedProjectStep(out var project, out var step)
            || AnnotationList.SelectedItem is not AnnotationEditorItem editor)
        {
            return;
        }

        try
        {
            UpdateAnnotationButton.IsEnabled = false;
            var validated = AnnotationFromEditor(editor.Annotation);
            var updated = ProjectAnnotations.Update(step, validated);
            await SaveStepEditAsync(
                project,
                updated,
                validated.Id,
                LicenseText("ProjectAnnotationUpdated"));
        }
        catch (Exception exception)
        {
            StatusText.Text = LicenseText("ProjectAnnotationUpdateFailed", exception.Message);
        }
        finally
        {
            UpdateAnnotationButton.IsEnabled = AnnotationList.SelectedItem is not null;
        }
    }

    private async void DeleteAnnotationButton_Click(object sender, RoutedEventArgs e)
    {
        await DeleteSelectedAnnotationAsync();
    }

    /// <summary>
    /// An offset of -1 moves the annotation one layer back, and +1 moves it one layer forward.
    /// </summary>
    private async void MoveAnnotationBackwardButton_Click(object sender, RoutedEventArgs e)
    {
        await MoveSelectedAnnotationLayerAsync(-1);
    }

    private async void MoveAnnotationForwardButton_Click(object sender, RoutedEventArgs e)
    {
        await MoveSelectedAnnotationLayerAsync(1);
    }

    private async void MoveAnnotationToBackButton_Click(object sender, RoutedEventArgs e)
    {
        await MoveSelectedAnnotationToEdgeAsync(moveToFront: false);
    }

    private async void MoveAnnotationToFrontButton_Click(object sender, RoutedEventArgs e)
    {
        await MoveSelectedAnnotationToEdgeAsync(moveToFront: true);
    }

    /// <summary>
    /// Shifts the selected annotation by offset positions in the step's layer order. The layer
    /// buttons are disabled during the work and recomputed in finally.
    /// </summary>
    private async Task MoveSelectedAnnotationLayerAsync(int offset)
    {
        if (!TryGetSelectedProjectStep(out var project, out var step)
            || AnnotationList.SelectedItem is not AnnotationEditorItem editor)
        {
            return;
        }

        try
        {
            SetAnnotationLayerButtonsEnabled(false);
            var updated = ProjectAnnotations.MoveLayer(step, editor.Annotation.Id, offset);
            // An unchanged instance means nothing moved, for example at the edge already, so no
            // save happens. finally still refreshes the buttons.
            if (ReferenceEquals(updated, step))
            {
                return;
            }

            await SaveStepEditAsync(
                project,
                updated,
                editor.Annotation.Id,
                offset > 0
                    ? LicenseText("ProjectAnnotationMovedForward")
                    : LicenseText("ProjectAnnotationMovedBackward"));
        }
        catch (Exception exception)
        {
            StatusText.Text = LicenseText("ProjectAnnotationLayerFailed", exception.Message);
        }
        finally
        {
            UpdateAnnotationLayerButtons();
        }
    }

    /// <summary>
    /// Same flow as MoveSelectedAnnotationLayerAsync, but jumps the annotation to the front or the
    /// back of the layer order.
    /// </summary>
    private async Task MoveSelectedAnnotationToEdgeAsync(bool moveToFront)
    {
        if (!TryGetSelectedProjectStep(out var project, out var step)
            || AnnotationList.SelectedItem is not AnnotationEditorItem editor)
        {
            return;
        }

        try
        {
            SetAnnotationLayerButtonsEnabled(false);
            var updated = moveToFront
                ? ProjectAnnotations.MoveLayerToFront(step, editor.Annotation.Id)
                : ProjectAnnotations.MoveLayerToBack(step, editor.Annotation.Id);
            if (ReferenceEquals(updated, step))
            {
                return;
            }

            await SaveStepEditAsync(
                project,
                updated,
                editor.Annotation.Id,
                moveToFront
                    ? LicenseText("ProjectAnnotationMovedToFront")
                    : LicenseText("ProjectAnnotationMovedToBack"));
        }
        catch (Exception exception)
        {
            StatusText.Text = LicenseText("ProjectAnnotationLayerFailed", exception.Message);
        }
        finally
        {
            UpdateAnnotationLayerButtons();
        }
    }

    /// <summary>
    /// Removes the selected annotation from its step and saves. Failures are only reported in the
    /// status text.
    /// </summary>
    private async Task DeleteSelectedAnnotationAsync()
    {
        if (!TryGetSelectedProjectStep(out var project, out var step)
            || AnnotationList.SelectedItem is not AnnotationEditorItem editor)
        {
            return;
        }

        try
        {
            DeleteAnnotationButton.IsEnabled = false;
            var updated = ProjectAnnotations.Remove(step, editor.Annotation.Id);
            // null is passed as the selection because the deleted annotation no longer exists to
            // reselect.
            await SaveStepEditAsync(project, updated, null, LicenseText("ProjectAnnotationDeleted"));
        }
        catch (Exception exception)
        {
            StatusText.Text = LicenseText("ProjectAnnotationDeleteFailed", exception.Message);
        }
    }

    /// <summary>
    /// Writes one changed step into the project manifest and refreshes the UI around it. The edit
    /// is dropped without saving if a pending document text write fails, or if the step or project
    /// is gone afterwards.
    /// </summary>
    private async Task SaveStepEditAsync(
        OpenedProject project,
        CaptureStep updatedStep,
        Guid? selectedAnnotationID,
        string successMessage,
        bool keepClickHighlightSelected = false)
    {
        // A document text write (title or caption) may still be running. It must finish first so
        // this save builds on its result rather than racing it.
        var pending_write = _documentTextWrite;
        if (pending_write is not null)
        {
            // When the write succeeded and the project is still current, the freshly loaded
            // project replaces the one passed in.
            if (await pending_write && TryGetCurrentProject(project, out var refreshed))
            {
                var persisted = refreshed.Manifest.Steps.FirstOrDefault(step => step.Id == updatedStep.Id);
                if (persisted is not null)
                {
                    project = refreshed;
                    // Title, Caption and Intelligence are taken from the persisted step, so the
                    // stale copy carried by updatedStep cannot overwrite text that was just
                    // written.
                    updatedStep = updatedStep with
                    {
                        Title = persisted.Title,
                        Caption = persisted.Caption,
                        Intelligence = persisted.Intelligence
                    };
                }
                else
                {
                    return;
                }
            }
            else
            {
                return;
            }
        }

        // Replaces the step by Id and keeps every other step and the step order as they are.
        var steps = project.Manifest.Steps
            .Select(step => step.Id == updatedStep.Id ? updatedStep : step)
            .ToList();
        var manifest = await ProjectManifestStore.SaveAsync(
            project,
            project.Manifest with { Steps = steps });
        // While the save was awaited, the window may have closed or a different project may have
        // been opened. Applying the result then would show it on the wrong project.
        if (_windowClosed || !ReferenceEquals(project, _openedProject))
        {
            return;
        }
        // Receives the manifest as it was before this save, not the newly saved one.
        RecordProjectEdit(project.Manifest);
        // Whether to keep the click highlight selected is decided before DisplayProject and
        // applied after it. It only applies if the same step is still primary and still shows the
        // highlight.
        var should_select_click_highlight = keepClickHighlightSelected
            && _clickHighlightCanvasSelected
            && PrimaryProjectStepRow()?.Id == updatedStep.Id
            && updatedStep.ShowsClickHighlight;
        DisplayProject(
            project with { Manifest = manifest },
            updatedStep.Id,
            reloadRecording: false);
        if (should_select_click_highlight)
        {
            _clickHighlightCanvasSelected = true;
            FollowProjectCanvasSelection();
            UpdateCanvasSelection(null);
        }
        // Reselects the edited annotation in the list; null clears the selection after a delete.
        SelectAnnotation(selectedAnnotationID);
        StatusText.Text = successMessage;
    }

    /// <summary>
    /// Succeeds only outside batch step mode, with a project open and a primary row selected. On
    /// false both outputs are null, so callers must check the result.
    /// </summary>
    private bool TryGetSelectedProjectStep(
        out OpenedProject project,
        out CaptureStep step)
    {
        if (!UsingProjectStepBatchActions
            && _openedProject is { } currentProject
            && PrimaryProjectStepRow() is { } selected)
        {
            project = currentProject;
            // Single throws if the row's Id is missing from the manifest or appears twice.
            step = currentProject.Manifest.Steps.Single(item => item.Id == selected.Id);
            return true;
        }

        project = null!;
        step = null!;
        return false;
    }

    /// <summary>
    /// Builds an annotation from the editor controls on top of baseline, keeping the baseline's
    /// other properties, and returns it through Validated.
    /// </summary>
    private StepAnnotation AnnotationFromEditor(
        StepAnnotation baseline,
        bool useBaselineCoordinates = false)
    {
        var kind = SelectedAnnotationKind();
        var start = useBaselineCoordinates
            ? baseline.Start
            : new LogicalPoint(NumberValue(AnnotationStartXEditor), NumberValue(AnnotationStartYEditor));
        // A mouse pointer is a single point, so End always equals Start whatever the end editors
        // hold.
        var end = kind == AnnotationKind.MousePointer
            ? start
            : useBaselineCoordinates
                ? baseline.End
                : new LogicalPoint(NumberValue(AnnotationEndXEditor), NumberValue(AnnotationEndYEditor));
        return (baseline with
        {
            Kind = kind,
            Start = start,
            End = end,
            Text = AnnotationTextEditor.Text.Trim(),
            ColorHex = ((uint)AnnotationColorPicker.Color.R << 16)
                | ((uint)AnnotationColorPicker.Color.G << 8)
                | AnnotationColorPicker.Color.B,
            LineWidth = NumberValue(AnnotationLineWidthEditor),
            IsFilled = AnnotationFilledCheckBox.IsChecked == true,
            Opacity = NumberValue(AnnotationOpacityEditor),
            FontSize = NumberValue(AnnotationFontSizeEditor)
        }).Validated();
    }

    private void FillAnnotationEditor(StepAnnotation annotation)
    {
        var items = AnnotationKindPicker.Items.OfType<ComboBoxItem>().ToArray();
        // FindIndex gives -1 when no item's tag matches the kind, which leaves the picker empty.
        // SelectedAnnotationKind then reads it as Arrow. Tags are parsed as SelectedAnnotationKind
        // parses them, so a kind with two names matches either.
        AnnotationKindPicker.SelectedIndex = Array.FindIndex(
            items,
            item => Enum.TryParse<AnnotationKind>(item.Tag?.ToString(), out var kind) && kind == annotation.Kind);
        AnnotationTextEditor.Text = annotation.Text;
        // Unpacks the colour in the reverse of the packing in AnnotationFromEditor. The byte casts
        // keep only the low 8 bits of each shift, and alpha is fixed at 255.
        AnnotationColorPicker.Color = global::Windows.UI.Color.FromArgb(
            255,
            (byte)(annotation.ColorHex >> 16),
            (byte)(annotation.ColorHex >> 8),
            (byte)annotation.ColorHex);
        AnnotationLineWidthEditor.Value = annotation.LineWidth;
        // Runs after the kind is selected so that field enablement and the size header follow the
        // loaded kind.
        RefreshAnnotationKindFields();
        AnnotationFontSizeEditor.Value = annotation.FontSize;
        AnnotationOpacityEditor.Value = annotation.Opacity;
        AnnotationFilledCheckBox.IsChecked = annotation.IsFilled;
        AnnotationStartXEditor.Value = annotation.Start.X;
        AnnotationStartYEditor.Value = annotation.Start.Y;
        AnnotationEndXEditor.Value = annotation.End.X;
        AnnotationEndYEditor.Value = annotation.End.Y;
    }

    /// <summary>
    /// Reads the kind from the picked item's Tag. With no selection or an unparsable tag it falls
    /// back to Arrow.
    /// </summary>
    private AnnotationKind SelectedAnnotationKind()
    {
        return Enum.TryParse<AnnotationKind>(
            (AnnotationKindPicker.SelectedItem as ComboBoxItem)?.Tag?.ToString(),
            out var kind)
            ? kind
            : AnnotationKind.Arrow;
    }

    /// <summary>
    /// Enables each field only when the picker is enabled and the current kind uses that field. A
    /// pointer relabels the size editor and disables colour, line width, fill, text and the end
    /// point. A callout keeps only the end point and Add. Freehand keeps colour and opacity but
    /// disables Add.
    /// </summary>
    private void RefreshAnnotationKindFields()
    {
        var enabled = AnnotationKindPicker.IsEnabled;
        var kind = SelectedAnnotationKind();
        var pointer = kind == AnnotationKind.MousePointer;
        var callout = kind == AnnotationKind.Callout;
        var freehand = kind == AnnotationKind.Freehand;
        AnnotationFontSizeEditor.Header = LicenseText(pointer ? "ScreenshotMousePointerSize" : "ScreenshotInspectorSize");
        AnnotationFontSizeEditor.IsEnabled = enabled && !callout && !freehand;
        AnnotationColorPicker.IsEnabled = enabled && !pointer && !callout;
        AnnotationLineWidthEditor.IsEnabled = enabled && !pointer && !callout && !freehand;
        AnnotationFilledCheckBox.IsEnabled = enabled && !pointer && !callout && !freehand;
        AnnotationOpacityEditor.IsEnabled = enabled && !callout;
        AnnotationTextEditor.IsEnabled = enabled && !pointer && !callout && !freehand;
        AddAnnotationButton.IsEnabled = enabled && !freehand;
        AnnotationEndXEditor.IsEnabled = enabled && !pointer;
        AnnotationEndYEditor.IsEnabled = enabled && !pointer;
    }

    /// <summary>
    /// Turns the whole editor on or off and then recomputes every control that depends on the
    /// selection and on the kind.
    /// </summary>
    private void SetAnnotationControlsEnabled(bool enabled)
    {
        UpdatePrivacyReviewPresentation((AnnotationList.SelectedItem as AnnotationEditorItem)?.Annotation);
        AnnotationKindPicker.IsEnabled = enabled;
        AnnotationStartXEditor.IsEnabled = enabled;
        AnnotationStartYEditor.IsEnabled = enabled;
        // This depends on the picker's IsEnabled, so it must run after the picker is set above.
        RefreshAnnotationKindFields();
        UpdateAnnotationButton.IsEnabled = enabled && AnnotationList.SelectedItem is not null;
        DeleteAnnotationButton.IsEnabled = enabled && AnnotationList.SelectedItem is not null;
        if (enabled)
        {
            UpdateAnnotationLayerButtons();
        }
        else
        {
            SetAnnotationLayerButtonsEnabled(false);
        }
    }

    /// <summary>
    /// List order is layer order, with index 0 at the back. With three annotations and index 2
    /// selected, only back moves are enabled. An Id that is not found (-1) disables both
    /// directions.
    /// </summary>
    private void UpdateAnnotationLayerButtons()
    {
        if (!TryGetSelectedProjectStep(out _, out var step)
            || AnnotationList.SelectedItem is not AnnotationEditorItem editor)
        {
            SetAnnotationLayerButtonsEnabled(false);
            return;
        }

        var index = step.Annotations.FindIndex(
            annotation => annotation.Id == editor.Annotation.Id);
        var canMoveBackward = index > 0;
        var canMoveForward = index >= 0 && index < step.Annotations.Count - 1;
        MoveAnnotationToBackButton.IsEnabled = canMoveBackward;
        MoveAnnotationBackwardButton.IsEnabled = canMoveBackward;
        MoveAnnotationForwardButton.IsEnabled = canMoveForward;
        MoveAnnotationToFrontButton.IsEnabled = canMoveForward;
    }
}
