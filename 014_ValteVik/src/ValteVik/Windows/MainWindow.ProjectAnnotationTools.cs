/*
 * Backs two settings and editing features of the main window: a cloud connection test and the
 * project annotation toolbar with its pointer gestures on the step canvas. For the test, the
 * settings editors feed ReadCloudTestEndpoint and RefreshCloudTestButton, and a click runs
 * TestCloudConnectionButton_Click. In that flow the _cloudConnectionTest field serves three roles:
 * a running flag, the cancellation handle, and an identity check that drops stale results. For
 * annotations, a tool is chosen with SelectProjectAnnotationTool, BeginProjectAnnotationGesture
 * records a placement snapshot, PreviewProjectAnnotationGesture draws draft shapes, and
 * FinishProjectAnnotationGestureAsync maps the end point to source coordinates before saving.
 * Tools stay enabled only while the cached _selectedStep* geometry fields are filled;
 * InvalidateProjectCanvasGeometry clears those fields.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Settings;
using System.ComponentModel;
using System.Text.Json;
using Windows.ApplicationModel;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Graphics.Capture;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System;
using Windows.UI;
using Windows.UI.Text;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using ValteVik.Windows.Export;
using ValteVik.Intelligence;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using Point = Windows.Foundation.Point;
using AppWindow = Microsoft.UI.Windowing.AppWindow;

namespace ValteVik.Windows;
public sealed partial class MainWindow
{
    private Uri? ReadCloudTestEndpoint()
    {
        if (!Uri.TryCreate(CloudEndpointEditor.Text.Trim(), UriKind.Absolute, out var endpoint) ||
            endpoint.Scheme is not ("http" or "https") ||
            endpoint.UserInfo.Length != 0 || endpoint.Query.Length != 0 || endpoint.Fragment.Length != 0)
            return null;
        return endpoint;
    }

    private void RefreshCloudTestButton()
    {
        // A non-null cancellation source means a test is in flight, so it drives the progress
        // ring, the button label and the disabled state.
        bool testing = _cloudConnectionTest is not null;
        CloudConnectionProgress.IsActive = testing;
        CloudConnectionProgress.Visibility = testing ? Visibility.Visible : Visibility.Collapsed;
        TestCloudConnectionButton.Content = testing
            ? LicenseText("CloudConnectionTesting")
            : LicenseText("CloudConnectionTest");
        // Because && binds tighter than ||, the key condition reads: a stored key that needs no
        // recovery, or a typed key in the editor. The model and a valid endpoint are also
        // required.
        TestCloudConnectionButton.IsEnabled = !testing && CloudPlanningEnabled &&
            !_deleteApiKeyRequested &&
            (_hasStoredApiKey && !CloudCredentialRecoveryRequired || !string.IsNullOrWhiteSpace(CloudApiKeyEditor.Password)) &&
            !string.IsNullOrWhiteSpace(CloudModelEditor.Text) && ReadCloudTestEndpoint() is not null;
    }

    /// <summary>
    /// Any edit to the draft settings cancels a running test and clears the old status, so a result
    /// never describes settings that have since changed.
    /// </summary>
    private void CloudConnectionDraftChanged()
    {
        CancelCloudConnectionTest();
        CloudConnectionStatus.Text = string.Empty;
        RefreshCloudTestButton();
    }

    private void CancelCloudConnectionTest()
    {
        // The field is cleared before cancelling, so the in-flight handler's ReferenceEquals
        // checks fail and it neither writes status nor resets the button.
        CancellationTokenSource? test = _cloudConnectionTest;
        _cloudConnectionTest = null;
        test?.Cancel();
    }

    private async void TestCloudConnectionButton_Click(object sender, RoutedEventArgs args)
    {
        // Repeats the button gating and reads the endpoint again, so the request uses the current
        // editor text.
        if (!TestCloudConnectionButton.IsEnabled || ReadCloudTestEndpoint() is not { } endpoint) return;
        string apiKey = CloudApiKeyEditor.Password;
        // A key typed in the editor takes precedence; the secret store is read only when the
        // editor is blank.
        if (string.IsNullOrWhiteSpace(apiKey))
        {
            // When credential recovery is required, the stored key is not read; status and button
            // are refreshed instead.
            if (CloudCredentialRecoveryRequired)
            {
                RefreshCloudCredentialStatus();
                RefreshCloudTestButton();
                return;
            }
            // A Win32Exception from the secret store is treated the same as having no stored key.
            try { apiKey = _secretStore.Read() ?? string.Empty; }
            catch (Win32Exception) { apiKey = string.Empty; }
        }
        if (string.IsNullOrWhiteSpace(apiKey))
        {
            // With no usable key, the stored key is marked absent and the credential unavailable,
            // which keeps the test button disabled on refresh.
            _hasStoredApiKey = false;
            _cloudCredentialUnavailable = true;
            RefreshCloudCredentialStatus();
            RefreshCloudTestButton();
            return;
        }
        using CancellationTokenSource job = CancellationTokenSource.CreateLinkedTokenSource(_lifetimeCancellation.Token);
        // Publishing the job before the refresh shows progress and disables the button for the
        // duration of the test.
        _cloudConnectionTest = job;
        CloudConnectionStatus.Text = string.Empty;
        RefreshCloudTestButton();
        try
        {
            CloudDiagnosticEntry result = await _cloudPlanner.TestConnectionAsync(new CloudIntelligenceConfiguration
            {
                Endpoint = endpoint,
                Model = CloudModelEditor.Text.Trim(),
                ApiKey = apiKey
            }, job.Token);
            // Only the test that is still current writes its outcome; a test cancelled by a draft
            // change or replaced by another discards its result.
            if (ReferenceEquals(_cloudConnectionTest, job))
                CloudConnectionStatus.Text = result.Outcome == CloudRequestOutcome.Succeeded
                    ? LicenseText("CloudConnectionSuccess", result.Milliseconds)
                    : LicenseText("CloudConnectionFailed", CloudFailureText(result));
        }
        catch (OperationCanceledException) when (job.IsCancellationRequested) { }
        finally
        {
            // The field is reset only if this job still owns it, otherwise a newer test or a
            // cancellation has already taken over the button state.
            if (ReferenceEquals(_cloudConnectionTest, job)) { _cloudConnectionTest = null; RefreshCloudTestButton(); }
        }
    }

    /// <summary>
    /// Maps each failure outcome to localized text. Rejected shows the HTTP status, or 0 when none
    /// was recorded, and any outcome not listed falls back to the network message.
    /// </summary>
    private string CloudFailureText(CloudDiagnosticEntry entry) => entry.Outcome switch
    {
        CloudRequestOutcome.Rejected => LicenseText("CloudFailureHttp", entry.HttpStatus ?? 0),
        CloudRequestOutcome.EmptyResponse => LicenseText("CloudFailureEmpty"),
        CloudRequestOutcome.InvalidResponse => LicenseText("CloudFailureMalformed"),
        CloudRequestOutcome.TimedOut => LicenseText("CloudFailureTimeout"),
        CloudRequestOutcome.InvalidConfiguration => LicenseText("CloudFailureConfiguration"),
        CloudRequestOutcome.SourceChanged => LicenseText("CloudFailureSourceChanged"),
        _ => LicenseText("CloudFailureNetwork")
    };

    /// <summary>
    /// The change notification is marshalled onto the dispatcher, and diagnostics are redrawn only
    /// while the window is open and the settings panel is visible.
    /// </summary>
    private void CloudDiagnostics_Changed() => DispatcherQueue.TryEnqueue(() =>
    {
        if (!_windowClosed && SettingsPanel.Visibility == Visibility.Visible) RefreshCloudDiagnostics();
    });


    private void AddCloudUsageRow(string title, string value, CloudUsageCount? count = null)
    {
        // Each row has a star-width title column and a fixed 200-wide value column; the optional
        // count adds a dimmed succeeded/failed line under the value.
        Grid row = new() { ColumnSpacing = 12 };
        row.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new() { Width = new GridLength(200) });
        row.Children.Add(new TextBlock { Text = LicenseText(title), TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center });
        StackPanel amount = new() { Spacing = 2 };
        amount.Children.Add(new TextBlock { Text = value, TextAlignment = TextAlignment.Right, TextWrapping = TextWrapping.Wrap });
        if (count is not null)
            amount.Children.Add(new TextBlock
            {
                Text = LicenseText("CloudUsageResult", count.Succeeded, count.Failed),
                TextAlignment = TextAlignment.Right,
                TextWrapping = TextWrapping.Wrap,
                Opacity = 0.74
            });
        // Only the amount panel is moved to column 1; the title stays in the default column 0.
        Grid.SetColumn(amount, 1);
        row.Children.Add(amount);
        CloudUsageRows.Children.Add(row);
    }

    private void InitializeProjectAnnotationTools()
    {
        // A null kind registers the select tool and a null key means the tool has no keyboard
        // shortcut.
        AddProjectAnnotationTool(null, VirtualKey.V, "\uE7C9", "ScreenshotToolSelect", "ProjectToolSelectHelp");
        AddProjectAnnotationTool(AnnotationKind.MousePointer, null, "↖", "ScreenshotToolMousePointer", "ProjectToolMousePointerHelp");
        AddProjectAnnotationTool(AnnotationKind.Arrow, VirtualKey.A, "\uE724", "ScreenshotToolArrow", "ProjectToolArrowHelp");
        AddProjectAnnotationTool(AnnotationKind.Rectangle, VirtualKey.R, "\uE739", "ScreenshotToolRectangle", "ProjectToolRectangleHelp");
        AddProjectAnnotationTool(AnnotationKind.Ellipse, VirtualKey.O, "\uEA3A", "ScreenshotToolEllipse", "ProjectToolEllipseHelp");
        AddProjectAnnotationTool(AnnotationKind.Line, null, "╱", "ScreenshotToolLine", "ProjectToolLineHelp");
        AddProjectAnnotationTool(AnnotationKind.Text, VirtualKey.T, "\uE8D2", "ScreenshotToolText", "ProjectToolTextHelp");
        AddProjectAnnotationTool(AnnotationKind.Badge, VirtualKey.N, "①", "ScreenshotToolBadge", "ProjectToolBadgeHelp");
        AddProjectAnnotationTool(AnnotationKind.Highlight, VirtualKey.H, "\uE7E6", "ScreenshotToolHighlight", "ProjectToolHighlightHelp");
        AddProjectAnnotationTool(AnnotationKind.TextHighlight, null, "≡", "ScreenshotToolTextHighlight", "ProjectToolTextHighlightHelp");
        AddProjectAnnotationTool(AnnotationKind.Spotlight, null, "◎", "ScreenshotToolSpotlight", "ProjectToolSpotlightHelp");
        AddProjectAnnotationTool(AnnotationKind.Redaction, VirtualKey.B, "\uE72E", "ScreenshotToolRedaction", "ProjectToolRedactionHelp");
        // Picker items whose Tag parses as an AnnotationKind get the localized kind name; other
        // items keep their content.
        foreach (ComboBoxItem item in AnnotationKindPicker.Items.OfType<ComboBoxItem>())
            if (item.Tag is string tag && Enum.TryParse<AnnotationKind>(tag, out AnnotationKind kind))
                item.Content = AnnotationKindName(kind);
        AnnotationKindPicker.SelectionChanged += (_, _) => RefreshAnnotationKindFields();
        // The spotlight preview is attached to the canvas once, here, before any gesture can show
        // it.
        _projectSpotlightPreview.Attach(AnnotationCanvas);
        SetAccessibleLabel(RemoveProjectCanvasObjectButton, "ScreenshotRemoveMark");
        InitializeProjectCanvasTextStyle();
        RefreshProjectAnnotationTools();
    }

    /// <summary>
    /// Pending drag, text entry and text-highlight work are cancelled, and crop is unchecked, so
    /// the new tool starts clean and shows as checked.
    /// </summary>
    private void SelectProjectAnnotationTool(AnnotationKind? kind)
    {
        CancelAnnotationCanvasDrag();
        CancelProjectAnnotationText();
        CancelProjectTextHighlight();
        CropStepButton.IsChecked = false;
        _projectAnnotationTool = kind;
        RefreshProjectAnnotationTools();
    }

    /// <summary>
    /// Clearing the cached geometry disables every tool until the selected step's bounds and
    /// fingerprint are computed again.
    /// </summary>
    private void InvalidateProjectCanvasGeometry()
    {
        _selectedStepVisibleBounds = null;
        _selectedStepCompositionBounds = null;
        _selectedStepSourceBounds = null;
        _selectedStepFingerprint = null;
        _selectedStepBackground = null;
        RefreshProjectAnnotationTools();
    }

    private void RefreshProjectAnnotationTools()
    {
        // Composition bounds are not required here because the preview and mapping code fall back
        // to the visible bounds.
        bool enabled = ProjectPanel.Visibility == Visibility.Visible && !ShowingProjectVideo &&
            !UsingProjectStepBatchActions && !_annotationCanvasSaving && AnnotationCanvas.IsHitTestVisible &&
            _selectedStepVisibleBounds is not null && _selectedStepSourceBounds is not null && _selectedStepFingerprint is not null;
        foreach ((AnnotationKind? kind, ToggleButton button) in _projectAnnotationToolButtons)
        {
            button.IsEnabled = enabled;
            // While crop is checked no tool shows checked; otherwise the select button matches
            // when the current tool is null.
            button.IsChecked = !CropStepButton.IsChecked.GetValueOrDefault() && _projectAnnotationTool == kind;
        }
        // Removal needs either the click highlight or a list annotation to be selected.
        RemoveProjectCanvasObjectButton.IsEnabled = enabled && (_clickHighlightCanvasSelected || AnnotationList.SelectedItem is not null);
        RefreshProjectCanvasTextStyle();
    }

    private async void RemoveProjectCanvasObjectButton_Click(object sender, RoutedEventArgs e)
    {
        // The click highlight is hidden rather than deleted; other selections go through
        // annotation deletion.
        if (_clickHighlightCanvasSelected) await SetProjectClickHighlightVisibilityAsync(false);
        else await DeleteSelectedAnnotationAsync();
    }

    private bool CaptureProjectCanvasPointer(PointerRoutedEventArgs e)
    {
        // Cancel any manipulation WinUI started before this explicit capture.
        AnnotationCanvas.CancelDirectManipulations();
        // A false result makes the gesture start abort, so no placement is recorded without a
        // pointer capture.
        return AnnotationCanvas.CapturePointer(e.Pointer);
    }

    private void BeginProjectAnnotationGesture(PointerRoutedEventArgs e, OpenedProject project, CaptureStep step,
        AnnotationKind kind, LogicalPoint source, LogicalRect visibleBounds)
    {
        // Pointer capture is the last check, so the pointer is captured only when editing is
        // allowed, no text-highlight scan runs, and the source bounds and fingerprint are known.
        if (!CanEditProjectSteps() || _projectTextHighlightScan is not null || _selectedStepSourceBounds is not { } sourceBounds ||
            _selectedStepFingerprint is not { } fingerprint || !CaptureProjectCanvasPointer(e)) return;
        ClearProjectCanvasObjectSelection();
        _annotationPointerID = e.Pointer.PointerId;
        // The placement snapshots the source bounds and fingerprint taken at gesture start; the
        // save later passes that fingerprint to the store.
        _projectAnnotationGesture = new(project, step, kind, source, sourceBounds, visibleBounds, fingerprint);
        e.Handled = true;
    }

    private void PreviewProjectAnnotationGesture(ProjectAnnotationPlacement placement, LogicalPoint current)
    {
        // Kinds other than spotlight, arrow, line and ellipse that are not point placements reuse
        // the crop preview rectangle.
        LogicalRect bounds = placement.VisibleBounds;
        // Keeps the drag inside the visible bounds; with X=10 and Width=100, a pointer at X=150 is
        // clamped to 110.
        current = new(Math.Clamp(current.X, bounds.X, bounds.X + bounds.Width),
            Math.Clamp(current.Y, bounds.Y, bounds.Y + bounds.Height));
        if (placement.Kind == AnnotationKind.Spotlight)
        {
            // The spotlight preview is hidden first and shown again only when the drag forms a
            // region, so a degenerate drag shows nothing.
            _projectSpotlightPreview.Hide();
            if (AnnotationCanvasEditing.RectangularRegion(placement.Start, current) is { } region)
            {
                LogicalRect compositionBounds = _selectedStepCompositionBounds ?? bounds;
                LogicalRect viewBounds = AnnotationCanvasEditing.SourceRectToView(bounds, compositionBounds, AnnotationCanvas.ActualWidth, AnnotationCanvas.ActualHeight);
                LogicalRect viewRegion = AnnotationCanvasEditing.SourceRectToView(region, compositionBounds, AnnotationCanvas.ActualWidth, AnnotationCanvas.ActualHeight);
                // Converts 6 source units into view units by the region's scale: a region 200
                // source units wide shown 100 view units wide gives 6*100/200=3. The last argument
                // is true when the step has no spotlight yet.
                _projectSpotlightPreview.Show(viewBounds, viewRegion, 6 * viewRegion.Width / region.Width, !placement.Step.Annotations.Any(mark => mark.Kind == AnnotationKind.Spotlight));
            }
        }
        else if (placement.Kind is AnnotationKind.Arrow or AnnotationKind.Line)
        {
            // Arrows and lines share one draft line element.
            LogicalPoint start = ProjectAnnotationViewPoint(placement.Start, bounds), end = ProjectAnnotationViewPoint(current, bounds);
            ProjectAnnotationDraftLine.X1 = start.X; ProjectAnnotationDraftLine.Y1 = start.Y; ProjectAnnotationDraftLine.X2 = end.X; ProjectAnnotationDraftLine.Y2 = end.Y;
            ProjectAnnotationDraftLine.Visibility = Visibility.Visible;
        }
        else if (placement.Kind == AnnotationKind.Ellipse)
        {
            LogicalPoint start = ProjectAnnotationViewPoint(placement.Start, bounds), end = ProjectAnnotationViewPoint(current, bounds);
            // Using the minimum corner and absolute sizes keeps the draft ellipse's size
            // non-negative whichever way the pointer is dragged.
            Canvas.SetLeft(ProjectAnnotationDraftEllipse, Math.Min(start.X, end.X)); Canvas.SetTop(ProjectAnnotationDraftEllipse, Math.Min(start.Y, end.Y));
            ProjectAnnotationDraftEllipse.Width = Math.Abs(end.X - start.X); ProjectAnnotationDraftEllipse.Height = Math.Abs(end.Y - start.Y);
            ProjectAnnotationDraftEllipse.Visibility = Visibility.Visible;
        }
        else if (!AnnotationCanvasEditing.IsPointPlacement(placement.Kind)) UpdateStepCropPreview(placement.Start, current, bounds);
    }

    /// <summary>
    /// Prefers the composition bounds and falls back to the placement's visible bounds, the same
    /// choice the end-point mapping makes.
    /// </summary>
    private LogicalPoint ProjectAnnotationViewPoint(LogicalPoint point, LogicalRect bounds) =>
        AnnotationCanvasEditing.SourceToView(point, _selectedStepCompositionBounds ?? bounds, AnnotationCanvas.ActualWidth, AnnotationCanvas.ActualHeight);

    private async Task FinishProjectAnnotationGestureAsync(ProjectAnnotationPlacement placement, PointerRoutedEventArgs e)
    {
        // The position is read before the drag state is reset and the capture is released.
        Point position = e.GetCurrentPoint(AnnotationCanvas).Position;
        ResetAnnotationCanvasDrag();
        AnnotationCanvas.ReleasePointerCapture(e.Pointer);
        e.Handled = true;
        // A canvas with zero size cannot be mapped back to source coordinates, so the gesture is
        // dropped after cleanup.
        if (AnnotationCanvas.ActualWidth <= 0 || AnnotationCanvas.ActualHeight <= 0) return;
        // Text gestures open the editor instead; the annotation is saved later with the entered
        // text and style.
        if (placement.Kind == AnnotationKind.Text) { ShowProjectCanvasTextEditor(placement); return; }
        LogicalRect bounds = placement.VisibleBounds;
        LogicalPoint end = AnnotationCanvasEditing.ViewToSource(new LogicalPoint(position.X, position.Y), _selectedStepCompositionBounds ?? bounds,
            AnnotationCanvas.ActualWidth, AnnotationCanvas.ActualHeight);
        if (placement.Kind == AnnotationKind.TextHighlight) await HighlightProjectTextAsync(placement, end);
        else await SaveProjectCanvasAnnotationAsync(placement, end);
    }

    private async Task SaveProjectCanvasAnnotationAsync(ProjectAnnotationPlacement placement, LogicalPoint end, string text = "", CanvasTextStyle? textStyle = null)
    {
        // Checked again at save time: editing must be allowed, the panel visible, no video shown,
        // the placement's step still the primary row, and the project still current. Otherwise
        // nothing is saved.
        if (!CanEditProjectSteps() || ProjectPanel.Visibility != Visibility.Visible || ShowingProjectVideo ||
            PrimaryProjectStepRow()?.Id != placement.Step.Id || !TryGetCurrentProject(placement.Project, out OpenedProject project)) return;
        // Captured once so that the catch filter ignores only cancellations caused by the window
        // lifetime.
        CancellationToken cancellation = _lifetimeCancellation.Token;
        try
        {
            StepAnnotation? annotation = AnnotationCanvasEditing.CreateFromGesture(placement.Kind, placement.Start, end, placement.SourceBounds, placement.VisibleBounds, text);
            // A gesture that produces no annotation ends here without touching the store.
            if (annotation is null) return;
            // The with-expression gives the annotation the chosen text style's font size and
            // color.
            if (textStyle is { } style) annotation = annotation with { FontSize = style.FontSize, ColorHex = style.Color };
            // The saving flag disables the tools until the finally block clears it and refreshes
            // them.
            _annotationCanvasSaving = true;
            RefreshProjectAnnotationTools();
            // Passing the gesture-start fingerprint lets the store refuse the edit; that null
            // result is reported with the ProjectStepScreenshotChanged message.
            SavedProjectStepEdit? saved = await ProjectManifestStore.AddProjectAnnotationsAsync(project,
                placement.Step, [annotation], placement.Fingerprint, cancellation);
            if (saved is null)
            {
                if (!_windowClosed && TryGetCurrentProject(project, out _)) StatusText.Text = LicenseText("ProjectStepScreenshotChanged");
                return;
            }
            if (!PresentProjectDocumentEdit(project, saved)) return;
            // After a successful save the tool returns to select.
            SelectProjectAnnotationTool(null);
            // The new annotation is selected only if its step is still the primary row after
            // presentation.
            if (PrimaryProjectStepRow()?.Id == saved.StepId)
            {
                SelectAnnotation(annotation.Id);
                SelectProjectDocumentInspector(true);
            }
            StatusText.Text = LicenseText("ProjectStepSaved");
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested) { }
        catch (Exception exception) { if (!_windowClosed) StatusText.Text = LicenseText("ProjectStepSaveFailed", exception.Message); }
        finally { _annotationCanvasSaving = false; if (!_windowClosed) RefreshProjectAnnotationTools(); }
    }
}
