/*
 * Binds a style bar (size slider, colour swatches, custom colour flyout) and an inline text editor
 * to the text or mouse-pointer mark being styled on the selected project step's screenshot, and
 * handles zooming that screenshot canvas. CurrentCanvasStyleTarget decides what is being styled,
 * CurrentCanvasStyle reads its size and colour, and RefreshProjectCanvasTextStyle pushes them into
 * the controls. Slider drags and flyout colour picks are held in fields and passed to
 * ApplyCanvasStyleAsync only when the drag or flyout ends. Inline text is committed either as a
 * new annotation or as an update to its original mark through ProjectManifestStore, with
 * _annotationCanvasSaving disabling the style controls meanwhile. Zoom changes cancel any
 * annotation drag, re-arrange the viewport and reposition the inline editor.
 */
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Win32;
using g = global::Windows;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Windows.System;
using WinRT;
using WinRT.Interop;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Sets localized labels and wires the colour flyout and the size slider to the current style
    /// target.
    /// </summary>
    void InitializeProjectCanvasTextStyle()
    {
        ProjectCanvasTextDone.Content = LicenseText("LibraryEditDone");
        ProjectCanvasTextEditor.PlaceholderText = LicenseText("ProjectAnnotationTextPlaceholder");
        AutomationProperties.SetName(ProjectCanvasTextEditor, LicenseText("ScreenshotToolText"));
        ProjectCanvasStyleColorLabel.Text = LicenseText("ScreenshotInspectorColor");
        SetAccessibleLabel(ProjectCanvasCustomColor, "ScreenshotInspectorColor");
        ProjectCanvasColorFlyout.Opening += (_, _) =>
        {
            // The target is captured when the flyout opens, so the colour chosen is applied to
            // that target even if the selection changes before it closes. With no target, the
            // picker keeps whatever colour it last showed.
            _canvasColorTarget = CurrentCanvasStyleTarget();
            if (_canvasColorTarget is { } target)
            {
                ProjectCanvasColorPicker.Color = ColorFromHex(CurrentCanvasStyle(target).Color);
            }
        };
        // The picked colour is applied once, when the flyout closes.
        ProjectCanvasColorFlyout.Closed += async (_, _) =>
        {
            // The field is cleared before the await, so the next opening starts fresh. A null
            // target, meaning nothing was stylable at opening, saves nothing.
            var target = _canvasColorTarget;
            _canvasColorTarget = null;
            if (target is not null)
            {
                await ApplyCanvasStyleAsync(target, color: ColorToHex(ProjectCanvasColorPicker.Color));
            }
        };
        // The callbacks record the dragged value, save it, discard it and refresh, report whether
        // the slider is live (never while the bar is being bound), and supply the current size,
        // which is 34 when nothing is targeted.
        ScreenshotBackgroundControls.TrackSlider(
            ProjectCanvasStyleControls,
            ProjectCanvasStyleSize,
            () =>
            {
                if (CurrentCanvasStyleTarget() is not { } target)
                {
                    return;
                }
                // Only the target and value are stored here; nothing is saved until the save
                // callback reads _pendingCanvasSize.
                _pendingCanvasSize = (target, ProjectCanvasStyleSize.Value);
                ProjectCanvasStyleSizeValue.Text =
                    ProjectCanvasStyleSize.Value.ToString("0", CultureInfo.CurrentCulture);
            },
            async () =>
            {
                // The pending edit is read and cleared before awaiting, so the same edit cannot be
                // applied twice.
                var pending = _pendingCanvasSize;
                _pendingCanvasSize = null;
                if (pending is { } edit)
                {
                    await ApplyCanvasStyleAsync(edit.Item1, edit.Item2);
                }
            },
            () =>
            {
                _pendingCanvasSize = null;
                RefreshProjectCanvasTextStyle();
            },
            () => !_bindingCanvasTextStyle && CurrentCanvasStyleTarget() is not null,
            () => CurrentCanvasStyleTarget() is { } target ? CurrentCanvasStyle(target).FontSize : 34d,
            false);
    }

    /// <summary>
    /// Returns null unless the project panel shows a screenshot step with known bounds and
    /// fingerprint. Otherwise it checks in order: an open inline edit (IsInline true), the Text
    /// tool for a new mark (Mark null), then a selected text or pointer mark when no tool and no
    /// crop is active.
    /// </summary>
    CanvasStyleTarget? CurrentCanvasStyleTarget()
    {
        if (_windowClosed || ShowingProjectVideo || ProjectPanel.Visibility != Visibility.Visible ||
            _selectedStepSourceBounds is null || _selectedStepFingerprint is not { } fingerprint ||
            !TryGetSelectedProjectStep(out var project, out var step))
        {
            return null;
        }
        // The inline edit takes priority over tool and selection, and carries the fingerprint
        // stored on its placement rather than the step's current one.
        if (_projectAnnotationText is { } edit)
        {
            return new CanvasStyleTarget(project, step, edit.Original, edit.Placement.Fingerprint, true);
        }
        if (_projectAnnotationTool == AnnotationKind.Text)
        {
            return new CanvasStyleTarget(project, step, null, fingerprint, false);
        }
        // With no tool active, a selected text or pointer mark is styled in place.
        if (_projectAnnotationTool is null && CropStepButton.IsChecked != true &&
            AnnotationList.SelectedItem is AnnotationEditorItem
            {
                Annotation.Kind: AnnotationKind.Text or AnnotationKind.MousePointer
            } item)
        {
            return new CanvasStyleTarget(project, step, item.Annotation, fingerprint, false);
        }
        return null;
    }

    /// <summary>
    /// An inline target reports the style held on the edit, which can differ from the original mark
    /// until it is committed. A new mark gets defaults for the screenshot width, or for width 0 if
    /// the bounds are gone.
    /// </summary>
    CanvasTextStyle CurrentCanvasStyle(CanvasStyleTarget target)
    {
        if (target.IsInline && _projectAnnotationText is { } edit)
        {
            return edit.Style;
        }
        if (target.Mark is not { } mark)
        {
            return NewCanvasTextStyle(_selectedStepSourceBounds?.Width ?? 0);
        }
        return new CanvasTextStyle(mark.FontSize, mark.ColorHex);
    }

    /// <summary>
    /// The remembered new-text size, or the width-based default when none is remembered, is clamped
    /// into the width's range; for example, if SizeRange gave 10 to 100, a remembered 150 would
    /// become 100. The remembered colour is used unchanged.
    /// </summary>
    CanvasTextStyle NewCanvasTextStyle(double width)
    {
        var (minimum, maximum) = CanvasTextStyle.SizeRange(width);
        return new CanvasTextStyle(
            Math.Clamp(_newCanvasTextSize ?? CanvasTextStyle.DefaultSize(width), minimum, maximum),
            _newCanvasTextColor);
    }

    /// <summary>
    /// Hides the bar when nothing is stylable. Otherwise it loads range, value, label and colours
    /// for the target, with _bindingCanvasTextStyle set so the slider reports itself not live while
    /// values are set in code.
    /// </summary>
    void RefreshProjectCanvasTextStyle()
    {
        var target = CurrentCanvasStyleTarget();
        ProjectCanvasStyleBar.Visibility = target is null ? Visibility.Collapsed : Visibility.Visible;
        if (target is null)
        {
            return;
        }
        var style = CurrentCanvasStyle(target);
        var width = _selectedStepSourceBounds?.Width ?? 0;
        var pointer = target.Mark?.Kind == AnnotationKind.MousePointer;
        // Pointer marks use 12 up to MousePointerAnnotation.MaximumSize(width) and hide the colour
        // controls; text marks use CanvasTextStyle.SizeRange(width).
        var (minimum, maximum) = pointer
                                     ? (12d, MousePointerAnnotation.MaximumSize(width))
                                     : CanvasTextStyle.SizeRange(width);
        var label = LicenseText(pointer ? "ScreenshotMousePointerSize" : "ScreenshotInspectorFontSize");
        // A slider drag still in progress for this target keeps its value.
        double? pending = _pendingCanvasSize is { } edit && edit.Item1 == target ? edit.Item2 : null;
        _bindingCanvasTextStyle = true;
        try
        {
            ProjectCanvasStyleSizeLabel.Text = label;
            AutomationProperties.SetName(ProjectCanvasStyleSize, label);
            ProjectCanvasStyleSize.Minimum = minimum;
            ProjectCanvasStyleSize.Maximum = maximum;
            // The slider value is clamped but the label is not: a stored size of 8 against a
            // minimum of 12 puts the thumb at 12 while the label reads 8.
            ProjectCanvasStyleSize.Value = Math.Clamp(pending ?? style.FontSize, minimum, maximum);
            ProjectCanvasStyleSizeValue.Text =
                (pending ?? style.FontSize).ToString("0", CultureInfo.CurrentCulture);
            // These stay disabled while a canvas save runs, because
            // SaveExistingProjectCanvasAnnotationAsync holds _annotationCanvasSaving true until it
            // finishes.
            ProjectCanvasStyleSize.IsEnabled = !_annotationCanvasSaving;
            ProjectCanvasCustomColor.IsEnabled = !_annotationCanvasSaving;
            ProjectCanvasStyleSwatches.IsEnabled = !_annotationCanvasSaving;
            ProjectCanvasStyleColors.Visibility = pointer ? Visibility.Collapsed : Visibility.Visible;
            // Swatches are rebuilt only when the shown colour changes. A swatch click styles
            // whatever target is current at click time, unlike the flyout, which uses the target
            // from its opening.
            if (!pointer && _shownCanvasTextColor != style.Color)
            {
                _shownCanvasTextColor = style.Color;
                ProjectCanvasStyleSwatches.Content = ScreenshotBackgroundControls.ColorSwatches(
                    style.Color,
                    async color =>
                    {
                        if (CurrentCanvasStyleTarget() is { } current)
                        {
                            await ApplyCanvasStyleAsync(current, color: color);
                        }
                    });
                ProjectCanvasCustomColorSample.Background = new SolidColorBrush(ColorFromHex(style.Color));
            }
        }
        finally
        {
            _bindingCanvasTextStyle = false;
        }
    }

    /// <summary>
    /// Non-text marks go to AnnotationCanvasEditing.HitTest with 10 and 8. Text marks can only be
    /// moved from here: a point within 8 of the rendered bounds gives Move, so bounds at X 100 with
    /// width 50 accept X from 92 to 158.
    /// </summary>
    static AnnotationCanvasOperation HitTestProjectCanvasAnnotation(
        StepAnnotation mark, LogicalPoint point, LogicalRect projection, double width, double height)
    {
        if (mark.Kind != AnnotationKind.Text)
        {
            return AnnotationCanvasEditing.HitTest(mark, point, projection, width, height, 10, 8);
        }
        // Text is hit anywhere inside its rendered bounds, with a small margin.
        var bounds = AnnotationCanvasEditing.SourceRectToView(
            StepPreviewRenderer.TextAnnotationBounds(mark), projection, width, height);
        return point.X >= bounds.X - 8 && point.X <= bounds.X + bounds.Width + 8 &&
               point.Y >= bounds.Y - 8 && point.Y <= bounds.Y + bounds.Height + 8
                   ? AnnotationCanvasOperation.Move
                   : AnnotationCanvasOperation.None;
    }

    /// <summary>
    /// An existing mark keeps its own size and colour, and a new one gets NewCanvasTextStyle for
    /// the placement width. _projectAnnotationText must be set first, because positioning and the
    /// style refresh both read it. The caret is then placed after any existing text.
    /// </summary>
    void ShowProjectCanvasTextEditor(ProjectAnnotationPlacement placement, StepAnnotation? original = null)
    {
        var style = original is null
                        ? NewCanvasTextStyle(placement.SourceBounds.Width)
                        : new CanvasTextStyle(original.FontSize, original.ColorHex);
        _projectAnnotationText = new CanvasTextEdit(placement, original, style);
        ProjectCanvasTextEditor.Text = original?.Text ?? string.Empty;
        ProjectCanvasInlineText.Visibility = Visibility.Visible;
        PositionProjectAnnotationText();
        RefreshProjectCanvasTextStyle();
        ProjectCanvasTextEditor.Focus(FocusState.Programmatic);
        ProjectCanvasTextEditor.SelectionStart = ProjectCanvasTextEditor.Text.Length;
    }

    /// <summary>
    /// Waits until the canvas has a size. The box is computed from the placement's start point
    /// within the visible image area, or the whole canvas when there is no viewport, with 36 passed
    /// to InlineEditorBounds.
    /// </summary>
    void PositionProjectAnnotationText()
    {
        var placement = _projectAnnotationText?.Placement;
        if (placement is null || AnnotationCanvas.ActualWidth <= 0 || AnnotationCanvas.ActualHeight <= 0)
        {
            return;
        }
        var visible = _projectCanvasViewport?.VisibleImageArea() ??
                      new LogicalRect(0, 0, AnnotationCanvas.ActualWidth, AnnotationCanvas.ActualHeight);
        var bounds = AnnotationCanvasEditing.InlineEditorBounds(
            ProjectAnnotationViewPoint(placement.Start, placement.VisibleBounds), visible, 36);
        ProjectCanvasInlineText.Width = bounds.Width;
        ProjectCanvasInlineText.Height = bounds.Height;
        Canvas.SetLeft(ProjectCanvasInlineText, bounds.X);
        Canvas.SetTop(ProjectCanvasInlineText, bounds.Y);
    }

    /// <summary>
    /// Escape is marked handled and the active tool is cleared through
    /// SelectProjectAnnotationTool(null).
    /// </summary>
    void ProjectCanvasTextEditor_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == VirtualKey.Escape)
        {
            e.Handled = true;
            SelectProjectAnnotationTool(null);
        }
    }

    /// <summary>
    /// Acts only when an inline edit exists and the editor has focus; otherwise e.Handled stays
    /// false and the key passes on.
    /// </summary>
    async void ProjectCanvasTextDone_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs e)
    {
        if (_projectAnnotationText is null || ProjectCanvasTextEditor.FocusState == FocusState.Unfocused)
        {
            return;
        }
        e.Handled = true;
        await CommitProjectAnnotationTextAsync();
    }

    async void ProjectCanvasTextDone_Click(object sender, RoutedEventArgs e)
        => await CommitProjectAnnotationTextAsync();

    /// <summary>
    /// Discards the inline edit without saving; with no edit it does nothing.
    /// </summary>
    void CancelProjectAnnotationText()
    {
        if (_projectAnnotationText is null)
        {
            return;
        }
        _projectAnnotationText = null;
        ProjectCanvasInlineText.Visibility = Visibility.Collapsed;
        ProjectCanvasTextEditor.Text = string.Empty;
    }

    /// <summary>
    /// When editing is not allowed, the editor stays open untouched. Otherwise the trimmed text is
    /// read and the editor closed before the save awaits. An existing mark is updated with the
    /// edit's text, size and colour; a new one is saved at the placement's start point.
    /// </summary>
    async Task CommitProjectAnnotationTextAsync()
    {
        var edit = _projectAnnotationText;
        if (edit is null || !CanEditProjectSteps())
        {
            return;
        }
        var text = ProjectCanvasTextEditor.Text.Trim();
        CancelProjectAnnotationText();
        if (edit.Original is { } original)
        {
            await SaveExistingProjectCanvasAnnotationAsync(
                edit.Placement.Project, edit.Placement.Step, original,
                original with { Text = text, FontSize = edit.Style.FontSize, ColorHex = edit.Style.Color },
                edit.Placement.Fingerprint);
        }
        else
        {
            await SaveProjectCanvasAnnotationAsync(edit.Placement, edit.Placement.Start, text, edit.Style);
        }
        RefreshProjectCanvasTextStyle();
    }

    /// <summary>
    /// Returns without saving when the updated record equals the original, editing is blocked, the
    /// project is no longer current, a video is showing, the panel is hidden, or the primary step
    /// row is no longer this step.
    /// </summary>
    async Task SaveExistingProjectCanvasAnnotationAsync(
        OpenedProject project, CaptureStep step, StepAnnotation original, StepAnnotation updated,
        ProjectFileFingerprint fingerprint, string successKey = "ProjectStepSaved")
    {
        if (updated == original || !CanEditProjectSteps() ||
            !TryGetCurrentProject(project, out var current) || ShowingProjectVideo ||
            ProjectPanel.Visibility != Visibility.Visible ||
            PrimaryProjectStepRow()?.Id != step.Id)
        {
            return;
        }
        // The window's lifetime token is passed to the store, so closing the window cancels the
        // update.
        var token = _lifetimeCancellation.Token;
        try
        {
            _annotationCanvasSaving = true;
            RefreshProjectAnnotationTools();
            var result = await ProjectManifestStore.UpdateProjectCanvasAnnotationAsync(
                current, step, original, updated, token, fingerprint);
            // A null result is reported as a changed step screenshot, and nothing is presented.
            // The status is only set while the window is open and the project is still current.
            if (result is null)
            {
                if (!_windowClosed && TryGetCurrentProject(current, out _))
                {
                    StatusText.Text = LicenseText("ProjectStepScreenshotChanged");
                }
                return;
            }
            // Another step may have been selected while this save ran.
            if (PresentProjectDocumentEdit(current, result, null) &&
                PrimaryProjectStepRow()?.Id == step.Id)
            {
                SelectAnnotation(original.Id);
                StatusText.Text = LicenseText(successKey);
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            return; // The window closed.
        }
        catch (Exception error)
        {
            // Other failures, including cancellations not raised by the lifetime token, are shown
            // in the status bar unless the window has closed.
            if (!_windowClosed)
            {
                StatusText.Text = LicenseText("ProjectStepSaveFailed", error.Message);
            }
        }
        finally
        {
            // The saving flag is cleared on every path; tools are refreshed only while the window
            // is still open.
            _annotationCanvasSaving = false;
            if (!_windowClosed)
            {
                RefreshProjectAnnotationTools();
            }
        }
    }

    /// <summary>
    /// Reads the low 24 bits as RGB with full opacity: 0x3366CC gives R 0x33, G 0x66, B 0xCC. The
    /// byte casts drop anything above bit 23.
    /// </summary>
    static g.UI.Color ColorFromHex(uint hex)
        => g.UI.Color.FromArgb(255, (byte)(hex >> 16), (byte)(hex >> 8), (byte)hex);

    /// <summary>
    /// Packs RGB into the low 24 bits and drops alpha, so a round trip through ColorFromHex always
    /// comes back opaque.
    /// </summary>
    static uint ColorToHex(g.UI.Color color)
        => (uint)color.R << 16 | (uint)color.G << 8 | color.B;

    /// <summary>
    /// The wheel handler is registered with handledEventsToo true, so it still receives wheel
    /// events that inner elements already handled.
    /// </summary>
    void InitializeProjectCanvasZoom()
    {
        _projectCanvasViewport = new ScreenshotCanvasScrollLayout(
            ProjectCanvasScroll, ProjectCanvasSurface, SelectedStepCanvasContainer);
        ProjectCanvasSurface.AddHandler(UIElement.PointerWheelChangedEvent,
                                        new PointerEventHandler(ProjectCanvasZoomWheelChanged), true);
        ProjectCanvasScroll.SizeChanged += (_, _) => LayoutProjectCanvas();
        ProjectCanvasScroll.ViewChanged += (_, _) =>
        {
            // Scrolling moves the canvas under an active drag, so the drag ends.
            if (_annotationPointerID is not null)
            {
                CancelAnnotationCanvasDrag();
            }
            PositionProjectAnnotationText();
        };
        SetAccessibleLabel(ProjectCanvasZoomOut, "ScreenshotZoomOut");
        ToolTipService.SetToolTip(ProjectCanvasZoomOut, LicenseText("ScreenshotZoomOutHelp"));
        SetAccessibleLabel(ProjectCanvasZoomFit, "ScreenshotZoomFit");
        SetAccessibleLabel(ProjectCanvasZoomIn, "ScreenshotZoomIn");
        ToolTipService.SetToolTip(ProjectCanvasZoomIn, LicenseText("ScreenshotZoomInHelp"));
    }

    /// <summary>
    /// The target is identified by project id, directory, step id and image path. If that tuple is
    /// unchanged, zoom and raster are kept. Otherwise the raster bounds are dropped so layout waits
    /// for the new image, and zoom returns to 3, the level the Fit button sets.
    /// </summary>
    void SetProjectCanvasTarget(ProjectStepItem? row)
    {
        (Guid ProjectID, string ManifestDirectory, Guid StepID, string ImagePath)? target = null;
        if (_openedProject is { } project && row?.ScreenshotPath is { } image)
        {
            target = (project.Manifest.Id, project.ProjectDirectory, row.Id, image);
        }
        if (Equals(_projectCanvasTarget, target))
        {
            return;
        }
        _projectCanvasTarget = target;
        _projectCanvasRaster = null;
        // A newly selected screenshot starts fitted to the view.
        _projectCanvasZoom = 3;
        _projectCanvasViewport?.Reset();
        RefreshProjectCanvasZoomControls();
    }

    void SetProjectCanvasVisibility(bool visible)
    {
        var visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        ProjectCanvasScroll.Visibility = visibility;
        SelectedStepCanvasContainer.Visibility = visibility;
        RefreshProjectCanvasZoomControls();
    }

    void UseProjectCanvasRaster(LogicalRect bounds)
    {
        _projectCanvasRaster = bounds;
        LayoutProjectCanvas();
        RefreshProjectCanvasZoomControls();
    }

    /// <summary>
    /// Raster bounds are taken from the loaded bitmap's pixel size only when none are known yet;
    /// after that, calls just re-lay out.
    /// </summary>
    void LayoutRawProjectCanvas()
    {
        if (_projectCanvasRaster is null &&
            SelectedStepImage.Source is BitmapImage { PixelWidth: > 0, PixelHeight: > 0 } image)
        {
            UseProjectCanvasRaster(new LogicalRect(0, 0, image.PixelWidth, image.PixelHeight));
            return;
        }
        LayoutProjectCanvas();
    }

    /// <summary>
    /// Does nothing until raster bounds are known, or when Arrange reports false. After a
    /// successful arrange, the inline editor and the selection overlay are moved to match.
    /// </summary>
    void LayoutProjectCanvas(LogicalPoint? anchor = null)
    {
        if (_windowClosed || _projectCanvasRaster is not { } bounds ||
            _projectCanvasViewport?.Arrange(bounds, _projectCanvasZoom, anchor) != true)
        {
            return;
        }
        PositionProjectAnnotationText();
        UpdateCanvasSelection(
            (AnnotationList.SelectedItem as AnnotationEditorItem)?.Annotation);
    }

    /// <summary>
    /// Out and In are enabled only when AdjustZoom would change the level, so they turn off at its
    /// limits. Fit is enabled whenever the level differs from 3.
    /// </summary>
    void RefreshProjectCanvasZoomControls()
    {
        var enabled = CanZoomProjectCanvas();
        ProjectCanvasZoomOut.IsEnabled =
            enabled && ScreenshotCanvasViewport.AdjustZoom(_projectCanvasZoom, -1) != _projectCanvasZoom;
        ProjectCanvasZoomFit.IsEnabled = enabled && _projectCanvasZoom != 3;
        ProjectCanvasZoomIn.IsEnabled =
            enabled && ScreenshotCanvasViewport.AdjustZoom(_projectCanvasZoom, 1) != _projectCanvasZoom;
    }

    void ProjectCanvasZoomOut_Click(object sender, RoutedEventArgs e)
        => SetProjectCanvasZoom(ScreenshotCanvasViewport.AdjustZoom(_projectCanvasZoom, -1));

    void ProjectCanvasZoomFit_Click(object sender, RoutedEventArgs e)
        => SetProjectCanvasZoom(3);

    void ProjectCanvasZoomIn_Click(object sender, RoutedEventArgs e)
        => SetProjectCanvasZoom(ScreenshotCanvasViewport.AdjustZoom(_projectCanvasZoom, 1));

    /// <summary>
    /// ReadZoomWheel yields a step and an anchor point; the step goes to AdjustZoom and the anchor
    /// to layout.
    /// </summary>
    void ProjectCanvasZoomWheelChanged(object sender, PointerRoutedEventArgs e)
    {
        if (_projectCanvasViewport?.ReadZoomWheel(e, CanZoomProjectCanvas()) is { } wheel)
        {
            SetProjectCanvasZoom(ScreenshotCanvasViewport.AdjustZoom(_projectCanvasZoom, wheel.Item1), wheel.Item2);
        }
    }

    /// <summary>
    /// Ignores disallowed or unchanged levels. Any annotation drag is cancelled first, so it does
    /// not carry on across the layout change.
    /// </summary>
    void SetProjectCanvasZoom(int zoom, LogicalPoint? anchor = null)
    {
        if (!CanZoomProjectCanvas() || zoom == _projectCanvasZoom)
        {
            return;
        }
        CancelAnnotationCanvasDrag();
        _projectCanvasZoom = zoom;
        LayoutProjectCanvas(anchor);
        RefreshProjectCanvasZoomControls();
    }
}
