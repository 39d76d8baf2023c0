/*
 * Shows and edits the automatic framing and manual crop of the selected capture step in the
 * project editor. PopulateStepFraming fills the controls from a step under the
 * _refreshingStepFraming guard, so the toggle and tightness handlers save only user changes. Each
 * change builds an updated step and writes it through SaveStepFramingAsync. A manual crop is
 * dragged on the annotation canvas: BeginStepCrop stores the start point in source coordinates,
 * UpdateStepCropPreview draws the rectangle in view coordinates, and FinishStepCropAsync converts
 * the end point and saves the crop ProjectFraming builds. Keyboard accelerators enter crop mode,
 * or split the video timeline when video is shown, and Escape leaves the innermost active mode
 * first.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using ValteVik.Contracts;
using ValteVik.Windows.Project;
using System;
using System.Threading.Tasks;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private void InitializeStepFraming()
    {
        StepFramingToggle.Header = LicenseText("EditorFraming");
        StepFramingTightness.Header = LicenseText("FramingTightness");
        StepFramingManualTitle.Text = LicenseText("EditorFramingManual");
        ResetStepFramingButton.Content = LicenseText("EditorFramingReset");
        SetAccessibleLabel(CropStepButton, "EditorCrop");
        CropStepHint.Text = LicenseText("EditorCropHint");
        // Both handlers check _refreshingStepFraming, so values set by PopulateStepFraming do not
        // trigger saves.
        StepFramingToggle.Toggled += StepFramingToggle_Toggled;
        StepFramingTightness.ValueChanged += StepFramingTightness_ValueChanged;
    }

    private void PopulateStepFraming(CaptureStep? step, bool hasScreenshot)
    {
        _refreshingStepFraming = true;
        try
        {
            StepFramingPanel.Visibility = hasScreenshot && step is { } ? Visibility.Visible : Visibility.Collapsed;
            // Crop mode is turned off and its button disabled on every refresh, including for
            // steps without a screenshot.
            CropStepButton.IsEnabled = false;
            CropStepButton.IsChecked = false;
            // With no step or no screenshot the panel is collapsed, and the remaining controls
            // keep their previous values.
            if (step is null || !hasScreenshot) return;
            StepFramingToggle.IsOn = step.IsFramed;
            StepFramingHint.Text = LicenseText(step.IsFramed ? "EditorFramingOn" : "EditorFramingOff");
            // The framing hint and tightness apply only without a custom crop. Once a crop exists,
            // the manual panel with its pixel size replaces them.
            StepFramingHint.Visibility = step.CustomCrop is null ? Visibility.Visible : Visibility.Collapsed;
            // Stored values outside 1 to 5 are shown clamped, so 0 shows as 1 and 9 as 5.
            StepFramingTightness.Value = Math.Clamp(step.FramingTightness, 1, 5);
            StepFramingTightness.Visibility = step.IsFramed && step.CustomCrop is null ? Visibility.Visible : Visibility.Collapsed;
            StepFramingManualPanel.Visibility = step.CustomCrop is { } ? Visibility.Visible : Visibility.Collapsed;
            if (step.CustomCrop is { } crop)
            {
                // Sizes are truncated for display, so a 640.7 by 480.2 crop shows as 640 by 480.
                StepFramingManualSize.Text = LicenseText("EditorFramingPixels", Math.Truncate(crop.Width), Math.Truncate(crop.Height));
            }
        }
        finally { _refreshingStepFraming = false; }
    }

    private async void StepFramingToggle_Toggled(object sender, RoutedEventArgs e)
    {
        // Changes are ignored during population, while a framing save runs, or when no project
        // step is selected.
        if (_refreshingStepFraming || _savingStepFraming ||
            !TryGetSelectedProjectStep(out var project, out var step)) return;
        await SaveStepFramingAsync(project, step, step with { IsFramed = StepFramingToggle.IsOn });
    }

    private async void StepFramingTightness_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
    {
        if (_refreshingStepFraming || _savingStepFraming ||
            !TryGetSelectedProjectStep(out var project, out var step)) return;
        // A cleared or invalid box gives a non-finite value, which falls back to the stored
        // tightness. Otherwise the value is clamped and rounded: 3.6 becomes 4, 7 becomes 5, and
        // 2.5 becomes 2 under banker's rounding.
        var value = double.IsFinite(args.NewValue)
            ? (int)Math.Round(Math.Clamp(args.NewValue, 1d, 5d))
            : Math.Clamp(step.FramingTightness, 1, 5);
        // The box is rewritten to the normalized value under the refresh flag, so the ValueChanged
        // this raises returns early instead of saving again.
        if (sender.Value != value)
        {
            _refreshingStepFraming = true;
            sender.Value = value;
            _refreshingStepFraming = false;
        }
        await SaveStepFramingAsync(project, step, step with { FramingTightness = value });
    }

    private async void ResetStepFramingButton_Click(object sender, RoutedEventArgs e)
    {
        if (TryGetSelectedProjectStep(out var project, out var step))
        {
            // Passing null to SetCustomCrop removes the manual crop from the step.
            await SaveStepFramingAsync(project, step, ProjectFraming.SetCustomCrop(step, null));
        }
    }

    private void CropStepButton_CheckChanged(object sender, RoutedEventArgs e)
    {
        CropStepHint.Visibility = CropStepButton.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        // A canvas drag in progress is cancelled whenever crop mode changes. Entering crop mode
        // also clears the active annotation tool and any pending text or highlight.
        if (_annotationPointerID is not null) CancelAnnotationCanvasDrag();
        if (CropStepButton.IsChecked == true)
        {
            _projectAnnotationTool = null;
            CancelProjectAnnotationText();
            CancelProjectTextHighlight();
        }
        RefreshProjectAnnotationTools();
    }

    private async void StepCropAccelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        // The shortcut is ignored while a framing save runs, camera examples are open, the project
        // panel is hidden, or a text control has focus, so the key can still be typed.
        if (_savingStepFraming || _cameraExamplesOpen || ProjectPanel.Visibility != Visibility.Visible || FocusedControlAcceptsText()) return;
        // In video view the same key splits the timeline at the selected clip or camera scene. It
        // is marked handled only when a split actually runs.
        if (ShowingProjectVideo)
        {
            if ((_selectedVideoClipId is not null || _selectedCameraSceneId is not null) &&
                VideoTimelineSplitButton.IsEnabled)
            {
                args.Handled = true;
                await SplitTimelineSelectionAsync();
            }
            return;
        }
        // Nothing happens when crop is disabled for the current step.
        if (!CropStepButton.IsEnabled) return;
        CropStepButton.IsChecked = true;
        args.Handled = true;
    }

    private void CancelStepCropAccelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        // Each press leaves one state, in this order: full-screen video, background preview, step
        // editing, annotation tool or text, then crop mode.
        if (VideoIsFullScreen)
        {
            args.Handled = true;
            ExitVideoFullScreen(true);
            return;
        }
        if (ProjectPanel.Visibility != Visibility.Visible) return;
        if (EndProjectBackgroundPreview(restore: true))
        {
            _shownProjectBackground = null;
            RefreshProjectScreenshotBackground();
            args.Handled = true;
            return;
        }
        if (_editingProjectSteps)
        {
            // Step editing finishes only when no document step save is running, but the key is
            // consumed either way.
            if (!_savingDocumentStep)
            {
                FinishProjectStepEditing();
            }
            args.Handled = true;
            return;
        }
        if (_projectAnnotationTool is not null || _projectAnnotationText is not null)
        {
            SelectProjectAnnotationTool(null);
            args.Handled = true;
        }
        else if (CropStepButton.IsChecked == true)
        {
            CropStepButton.IsChecked = false;
            args.Handled = true;
        }
    }

    private void BeginStepCrop(PointerRoutedEventArgs e, LogicalPoint viewPoint, LogicalRect visibleBounds)
    {
        var width = AnnotationCanvas.ActualWidth;
        var height = AnnotationCanvas.ActualHeight;
        // Composition bounds take precedence over visible bounds. UpdateStepCropPreview and
        // FinishStepCropAsync make the same choice, so start, preview and end share one mapping.
        var bounds = _selectedStepCompositionBounds ?? visibleBounds;
        // If pointer capture fails, no crop starts and the event stays unhandled.
        if (!CaptureProjectCanvasPointer(e)) return;
        _framingCropStart = AnnotationCanvasEditing.ViewToSource(viewPoint, bounds, width, height);
        _annotationPointerID = e.Pointer.PointerId;
        e.Handled = true;
    }

    private void UpdateStepCropPreview(LogicalPoint start, LogicalPoint current, LogicalRect visibleBounds)
    {
        var bounds = _selectedStepCompositionBounds ?? visibleBounds;
        var origin = AnnotationCanvasEditing.SourceToView(start, bounds, AnnotationCanvas.ActualWidth, AnnotationCanvas.ActualHeight);
        var location = AnnotationCanvasEditing.SourceToView(current, bounds, AnnotationCanvas.ActualWidth, AnnotationCanvas.ActualHeight);
        // Min and Abs normalize the box, so dragging up or left draws the same rectangle as
        // dragging down or right.
        Canvas.SetLeft(StepCropPreview, Math.Min(origin.X, location.X)); Canvas.SetTop(StepCropPreview, Math.Min(origin.Y, location.Y));
        StepCropPreview.Width = Math.Abs(location.X - origin.X); StepCropPreview.Height = Math.Abs(location.Y - origin.Y);
        StepCropPreview.Visibility = Visibility.Visible;
    }

    private async Task FinishStepCropAsync(LogicalPoint start, PointerRoutedEventArgs e)
    {
        // The end point is read and capture released before any check, so the drag always ends
        // even when nothing is saved.
        var endPoint = e.GetCurrentPoint(AnnotationCanvas).Position;
        ResetAnnotationCanvasDrag(); AnnotationCanvas.ReleasePointerCapture(e.Pointer);
        e.Handled = true;
        if (_selectedStepVisibleBounds is not { } visibleBounds ||
            !TryGetSelectedProjectStep(out var project, out var original)) return;
        var endSource = AnnotationCanvasEditing.ViewToSource(new LogicalPoint(endPoint.X, endPoint.Y), _selectedStepCompositionBounds ?? visibleBounds, AnnotationCanvas.ActualWidth, AnnotationCanvas.ActualHeight);
        // When CropFromDrag returns no crop, nothing is saved and crop mode stays on. Otherwise
        // crop mode is turned off before the save.
        if (ProjectFraming.CropFromDrag(start, endSource, visibleBounds) is not { } crop) return;
        CropStepButton.IsChecked = false;
        await SaveStepFramingAsync(project, original, ProjectFraming.SetCustomCrop(original, crop));
    }
}
