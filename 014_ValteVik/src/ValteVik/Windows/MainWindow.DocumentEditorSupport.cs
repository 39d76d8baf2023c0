using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using ValteVik.Windows.Services;
using ValteVik.Windows.Storage;
using Windows.Media.Editing;
using Windows.Media.Playback;
using Windows.Storage;

namespace ValteVik.Windows;

// Document, library and settings members the window's parts call and no part declared.
public sealed partial class MainWindow
{
    /// <summary>Fills the click highlight inspector from the stored step; a step without a screenshot disables it.</summary>
    private void PopulateClickHighlightEditor(Guid stepId)
    {
        var step = _openedProject?.Manifest.Steps.FirstOrDefault(item => item.Id == stepId);
        var editable = step?.ScreenshotFile is not null && ProjectClickHighlight.CanShow(step);
        ClickHighlightVisibilityToggle.Visibility = editable ? Visibility.Visible : Visibility.Collapsed;
        SetClickHighlightControlsEnabled(editable && CanEditProjectSteps());
        if (!editable)
        {
            ClickHighlightSummaryText.Text = string.Empty;
            return;
        }
        ClickHighlightVisibilityToggle.IsChecked = step!.ShowsClickHighlight;
        // The limits are the ones ProjectClickHighlight.Update accepts; unset sizes show the renderer's defaults.
        var scale = Math.Max(step.ScaleFactor, 0.01);
        ClickHighlightRadiusEditor.Minimum = 6 * scale;
        ClickHighlightRadiusEditor.Maximum = 60 * scale;
        ClickHighlightLineWidthEditor.Minimum = scale;
        ClickHighlightLineWidthEditor.Maximum = 12 * scale;
        var point = ProjectClickHighlight.EffectivePoint(step)!.Value;
        ClickHighlightXEditor.Value = point.X;
        ClickHighlightYEditor.Value = point.Y;
        ClickHighlightRadiusEditor.Value = step.ClickHighlightRadius ?? 12 * scale;
        ClickHighlightLineWidthEditor.Value = step.ClickHighlightLineWidth ?? 2.25 * scale;
        var rgb = step.ClickHighlightColorHex;
        ClickHighlightColorPicker.Color = global::Windows.UI.Color.FromArgb(255, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
        ClickHighlightSummaryText.Text = LicenseText("ProjectClickHighlightMoveHelp");
    }

    /// <summary>
    /// Saves pending step text (and tags when asked) before the editor is left. A failed save asks
    /// to retry, discard or stay; true means the caller may leave.
    /// </summary>
    private async Task<bool> ResolveDocumentTextExitAsync(bool includeTags)
    {
        if (!HasProjectEditsForNavigation(includeTags)) return true;
        if (_resolvingDocumentTextExit || _windowClosed || _openedProject is not { } project) return false;
        _resolvingDocumentTextExit = true;
        _documentTextTimer.Stop();
        try
        {
            while (true)
            {
                // An unreadable tags field is reported in the dialog like a failed save.
                try
                {
                    if (includeTags) await SavePendingProjectEditsAsync(project);
                    else await SaveSelectedStepAsync();
                }
                catch (InvalidDataException error)
                {
                    _documentTextSaveError = error.Message;
                }
                if (_windowClosed) return false;
                if (!HasProjectEditsForNavigation(includeTags)) return true;
                if (RootLayout.XamlRoot is not { } xamlRoot) return false;
                var dialog = new ContentDialog
                {
                    XamlRoot = xamlRoot,
                    RequestedTheme = ElementTheme.Dark,
                    Title = LicenseText("ProjectDocumentTextFailedTitle"),
                    Content = new TextBlock
                    {
                        Text = LicenseText("ProjectDocumentTextFailedDetail", project.Manifest.Name, _documentTextSaveError ?? string.Empty),
                        TextWrapping = TextWrapping.Wrap
                    },
                    PrimaryButtonText = LicenseText("ProjectDocumentTextRetry"),
                    SecondaryButtonText = LicenseText("ProjectDocumentTextDiscard"),
                    CloseButtonText = LicenseText("LibraryCancel"),
                    DefaultButton = ContentDialogButton.Primary
                };
                var choice = await dialog.ShowAsync();
                if (_windowClosed || choice == ContentDialogResult.None) return false;
                if (choice == ContentDialogResult.Secondary)
                {
                    // Discard drops the typed text and puts the saved text and tags back in the editors.
                    _documentTextDrafts.Clear();
                    _documentTextSaveError = null;
                    if (_openedProject is { } current)
                        ProjectTagsEditor.Text = string.Join(", ", current.Manifest.Tags);
                    ShowDocumentStepText(UsingProjectStepBatchActions ? null : PrimaryProjectStepRow());
                    UpdateDocumentTextStatus();
                    return true;
                }
                if (!TryGetCurrentProject(project, out var latest)) return false;
                project = latest;
            }
        }
        finally
        {
            _resolvingDocumentTextExit = false;
            if (!_windowClosed && _documentTextDrafts.Count > 0) _documentTextTimer.Start();
        }
    }

    /// <summary>
    /// Reads the licence again without any dialog (the export dialog is open over the window) and
    /// applies it; true when the stored state was read and the window is open. The notice and the
    /// grant are the licence centre's, which the export dialog's own upgrade prompt opens.
    /// </summary>
    private async Task<bool> ReconcileLicenseAsync(string? notice, Func<ExportEntitlement, bool> grants)
    {
        try
        {
            await _licenseManager.InitializeAsync(_lifetimeCancellation.Token);
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
        }
        if (!_windowClosed) ApplyLicensePresentation();
        return !_windowClosed && !_licenseManager.Current.StorageUnavailable;
    }

    /// <summary>A passive open stays valid only while no navigation happened since it started.</summary>
    private bool EnsurePassiveProjectRevision(long revision) =>
        !_windowClosed && revision == _projectNavigationRevision;

    /// <summary>
    /// Rebuilds the visible library rows from the last snapshot, the search text and the chosen
    /// scope, keeping the given selection and, when asked, the scroll position.
    /// </summary>
    private void ApplyLibraryFilter(IReadOnlySet<string>? selectedPaths = null, bool preservePosition = false, LibraryPosition? position = null)
    {
        if (ShowingScreenshotLibrary)
        {
            ApplyScreenshotLibraryFilter(selectedPaths);
            return;
        }
        var view = LibraryResultsView;
        var restore = position ?? (preservePosition ? ReadLibraryPosition(view) : default);
        var all = _librarySnapshot.Projects;
        var history = (LibraryScopeList.SelectedItem as ListViewItem)?.Tag is LibraryFixedScope.History;
        IEnumerable<ProjectLibraryItem> matches = ProjectLibraryQuery.Filter(all, ProjectSearchBox.Text,
            _libraryModeFilter, _libraryTagFilter, ShowingVideoEditorLibrary, _activeSessionID);
        // History lists by last change only; the other scopes keep the snapshot's pinned-first order.
        if (history) matches = matches.OrderByDescending(project => project.UpdatedAt);
        var newest = all.MaxBy(project => project.CreatedAt);
        var rows = matches.Select(project => CreateLibraryRow(project, ReferenceEquals(project, newest))).ToArray();
        if (all.Count == 0) ExitLibraryEditing();
        ReplaceLibraryRows(view, rows, selectedPaths ?? ReadLibrarySelection(view));
        EmptyLibraryView.Visibility = rows.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        EmptyLibraryTitle.Text = LicenseText(all.Count == 0 ? "LibraryNewCapture" : "LibraryNoMatchTitle");
        EmptyLibraryDetail.Text = all.Count == 0 ? string.Empty : LicenseText("LibraryNoMatchMessage");
        EmptyLibraryGlyph.Glyph = all.Count == 0 ? "\uE8F1" : "\uE721";
        EmptyNewCaptureButton.Visibility = all.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        OpenExampleProjectButton.Visibility = all.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        LibraryEditButton.Visibility = all.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        LibrarySummaryText.Text = _librarySnapshot.UnreadableProjectCount > 0
            ? LicenseText("LibraryUnreadable", _librarySnapshot.UnreadableProjectCount)
            : string.Empty;
        UpdateInterruptedDraftNotice();
        RestoreLibraryPosition(view, restore);
    }

    /// <summary>The screenshot of the step the editor shows now.</summary>
    private string? _selectedScreenshotPath => PrimaryProjectStepRow()?.ScreenshotPath;

    /// <summary>Stores an annotation moved or resized on the canvas, if the same screenshot is still shown.</summary>
    private async Task SaveAnnotationEditAsync(OpenedProject? project, string? screenshotPath, StepAnnotation updated, Guid annotationId, string message)
    {
        if (project is null || screenshotPath is null || !TryGetSelectedProjectStep(out var current, out var step) ||
            !TryGetCurrentProject(project, out _) || _selectedScreenshotPath != screenshotPath ||
            step.Annotations.All(mark => mark.Id != annotationId))
        {
            UpdateCanvasSelection(null);
            return;
        }
        try
        {
            await SaveStepEditAsync(current, ProjectAnnotations.Update(step, updated with { Id = annotationId }), annotationId, message);
        }
        catch (Exception exception)
        {
            if (!_windowClosed) StatusText.Text = LicenseText("ProjectAnnotationUpdateFailed", exception.Message);
        }
    }

    /// <summary>Stops a running text search; its finding message goes with it.</summary>
    private void CancelProjectTextHighlight()
    {
        if (_projectTextHighlightScan is not { } scan) return;
        _projectTextHighlightScan = null;
        scan.Cancel();
        if (!_windowClosed && StatusText.Text == LicenseText("ScreenshotTextHighlightFinding")) StatusText.Text = string.Empty;
    }

    /// <summary>Finds the text lines inside the dragged area and stores one text highlight per line.</summary>
    private async Task HighlightProjectTextAsync(ProjectAnnotationPlacement placement, LogicalPoint end)
    {
        if (!CanEditProjectSteps() || !TryGetCurrentProject(placement.Project, out var project) ||
            !project.ScreenshotPaths.TryGetValue(placement.Step.Id, out var path)) return;
        CancelProjectTextHighlight();
        var scan = CancellationTokenSource.CreateLinkedTokenSource(_lifetimeCancellation.Token);
        _projectTextHighlightScan = scan;
        StatusText.Text = LicenseText("ScreenshotTextHighlightFinding");
        RefreshProjectAnnotationTools();
        try
        {
            var start = placement.Start;
            LogicalRect selection = new(Math.Min(start.X, end.X), Math.Min(start.Y, end.Y),
                Math.Abs(end.X - start.X), Math.Abs(end.Y - start.Y));
            var marks = await ScreenshotTextHighlight.RecognizeAsync(project.Manifest.SourceLanguage, path, selection,
                placement.VisibleBounds, scan.Token);
            if (!ShouldApplyProjectHighlightResult(scan.Token, scan, project, placement.Step.Id)) return;
            CancelProjectTextHighlight();
            if (marks is not { Count: > 0 })
            {
                StatusText.Text = LicenseText("ProjectToolTextHighlightHelp");
                return;
            }
            _annotationCanvasSaving = true;
            RefreshProjectAnnotationTools();
            var saved = await ProjectManifestStore.AddProjectAnnotationsAsync(project, placement.Step, marks.ToList(),
                placement.Fingerprint, _lifetimeCancellation.Token);
            if (saved is null)
            {
                if (!_windowClosed && TryGetCurrentProject(project, out _)) StatusText.Text = LicenseText("ProjectStepScreenshotChanged");
                return;
            }
            if (!PresentProjectDocumentEdit(project, saved)) return;
            if (PrimaryProjectStepRow()?.Id == saved.StepId) SelectAnnotation(marks[^1].Id);
            StatusText.Text = LicenseText("ProjectStepSaved");
        }
        catch (OperationCanceledException) { }
        catch (Exception exception)
        {
            if (ReferenceEquals(_projectTextHighlightScan, scan)) CancelProjectTextHighlight();
            if (!_windowClosed) StatusText.Text = LicenseText("ProjectStepSaveFailed", exception.Message);
        }
        finally
        {
            scan.Dispose();
            _annotationCanvasSaving = false;
            if (!_windowClosed) RefreshProjectAnnotationTools();
        }
    }

    /// <summary>Shows the cloud usage counts and the request log kept by the diagnostics store.</summary>
    private void RefreshCloudDiagnostics()
    {
        var snapshot = _cloudDiagnostics.Snapshot();
        CloudUsageRows.Children.Clear();
        AddCloudUsageRow("CloudSettingsPlanning", snapshot.Planning.Total.ToString(CultureInfo.CurrentCulture), snapshot.Planning);
        AddCloudUsageRow("CloudConnectionTest", snapshot.Connection.Total.ToString(CultureInfo.CurrentCulture), snapshot.Connection);
        AddCloudUsageRow("CloudVisualConsent", snapshot.VisualSamples.ToString(CultureInfo.CurrentCulture));
        CloudLogRows.Children.Clear();
        foreach (var entry in snapshot.Entries.OrderByDescending(item => item.CompletedAt))
        {
            var outcome = entry.Outcome == CloudRequestOutcome.Succeeded
                ? LicenseText("CloudConnectionSuccess", entry.Milliseconds)
                : LicenseText("CloudConnectionFailed", CloudFailureText(entry));
            var operation = LicenseText(entry.Operation == CloudOperation.Planning ? "CloudSettingsPlanning" : "CloudConnectionTest");
            CloudLogRows.Children.Add(new TextBlock
            {
                Text = $"{entry.CompletedAt.ToLocalTime().ToString("g", CultureInfo.CurrentCulture)} · {operation} · {outcome}",
                TextWrapping = TextWrapping.Wrap,
                IsTextSelectionEnabled = true
            });
        }
        ResetCloudUsageButton.IsEnabled = snapshot.Planning.Total + snapshot.Connection.Total > 0;
        ClearCloudLogButton.IsEnabled = snapshot.Entries.Length > 0;
    }

    /// <summary>
    /// Applies a size or colour from the style bar: to the open inline editor, to the style of the
    /// next new text mark, or to the selected mark, which is saved.
    /// </summary>
    private async Task ApplyCanvasStyleAsync(CanvasStyleTarget target, double? size = null, uint? color = null)
    {
        var style = CurrentCanvasStyle(target);
        var updated = new CanvasTextStyle(size ?? style.FontSize, color ?? style.Color);
        if (updated == style) return;
        if (target.IsInline)
        {
            if (_projectAnnotationText is { } edit) _projectAnnotationText = edit with { Style = updated };
            PositionProjectAnnotationText();
        }
        else if (target.Mark is not { } mark)
        {
            if (size is not null) _newCanvasTextSize = updated.FontSize;
            _newCanvasTextColor = updated.Color;
        }
        else if (CanEditProjectSteps())
        {
            await SaveExistingProjectCanvasAnnotationAsync(target.Project, target.Step, mark,
                mark with { FontSize = updated.FontSize, ColorHex = updated.Color }, target.Fingerprint);
        }
        if (!_windowClosed) RefreshProjectCanvasTextStyle();
    }

    private bool CanZoomProjectCanvas() =>
        !_windowClosed && _projectCanvasViewport is not null && !ShowingProjectVideo &&
        ProjectPanel.Visibility == Visibility.Visible && _selectedStepSourceBounds is not null;

    /// <summary>Adds a labelled choice to the documentation options; labels come from the DocumentAI{name}{item} strings.</summary>
    private ComboBox AddIntelligenceChoice(StackPanel panel, string name, string[] items, int selected)
    {
        var choice = new ComboBox { Header = LicenseText("DocumentAIOptions" + name), HorizontalAlignment = HorizontalAlignment.Stretch };
        foreach (var item in items) choice.Items.Add(new ComboBoxItem { Content = LicenseText("DocumentAI" + name + item) });
        choice.SelectedIndex = Math.Clamp(selected, 0, items.Length - 1);
        panel.Children.Add(choice);
        return choice;
    }

    /// <summary>Opens the capture folder in File Explorer; false when it is missing or could not be shown.</summary>
    private static async Task<bool> TryRevealCaptureFolderAsync(CaptureProjectLocation location)
    {
        try
        {
            var folder = location.PrepareCaptureFolder(WindowsVideoRecorder.DefaultStorageRoot);
            return await global::Windows.System.Launcher.LaunchFolderPathAsync(folder);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or ArgumentException or COMException)
        {
            return false;
        }
    }

    /// <summary>Identity of a library item for matching a right-clicked card against the selection.</summary>
    private static (Guid Id, DateTimeOffset CreatedAt, string Path) ReadContextSelectionKey(ProjectLibraryItem item) =>
        (item.Id, item.CreatedAt, item.ManifestPath.ToUpperInvariant());

    /// <summary>
    /// A placed video finished opening: it counts as ready and the overlay is drawn again. The
    /// player raises this off the UI thread, so the work is queued to the window's dispatcher.
    /// </summary>
    private void RefreshPlacementPreview(Guid id) => DispatcherQueue.TryEnqueue(() =>
    {
        if (_windowClosed || !_videoPlacementPreviews.TryGetValue(id, out var preview)) return;
        preview.Ready = true;
        if (_playbackSession is { } session) DrawVideoPlacementPreview(session);
    });

    /// <summary>A placed item could not be shown: the preview is marked for a retry and the reason shown (on the UI thread).</summary>
    private void SetPlacementPreviewError(Guid id, string message) => DispatcherQueue.TryEnqueue(() =>
    {
        if (_windowClosed) return;
        if (_videoPlacementPreviews.TryGetValue(id, out var preview)) preview.Ready = false;
        _videoPlacementPreviewNeedsRetry = true;
        StatusText.Text = message;
        UpdateVideoMediaInspector();
    });

    /// <summary>The export canvas: the edited canvas resolved against the recording's own frame size.</summary>
    private async Task<RecordingCanvasSize> ReadRecordingCanvasSizeAsync(string recording, CancellationToken token)
    {
        var canvas = _videoTrimState?.Canvas ?? default;
        var file = await StorageFile.GetFileFromPathAsync(recording).AsTask(token).ConfigureAwait(false);
        var clip = await MediaClip.CreateFromFileAsync(file).AsTask(token).ConfigureAwait(false);
        var video = clip.GetVideoEncodingProperties();
        return canvas.Resolve(video.Width, video.Height);
    }

    private (bool Pdf, bool Branding) _pendingOutputChange;

    /// <summary>
    /// Runs just before changed PDF, brand or folder preferences replace the stored ones: the
    /// licence is read again, and a plan that no longer covers them stops the write.
    /// </summary>
    private void RecordingOutputSettingsChanged()
    {
        var entitlement = CurrentExportEntitlement();
        if (_pendingOutputChange.Pdf && !entitlement.Allows(ProjectExportFormat.Pdf))
            throw new ExportLicenseRequiredException(ProjectExportFormat.Pdf);
        if (_pendingOutputChange.Branding && !entitlement.AllowsBranding())
            throw new ExportEntitlementChangedException();
    }

    /// <summary>A preview load may publish only while the project video is still shown and editable.</summary>
    private bool IsCurrentRecordingPreview() =>
        !_windowClosed && ShowingProjectVideo && ProjectPanel.Visibility == Visibility.Visible && !_savingVideoEdit;

    /// <summary>
    /// The player could not play a prepared preview: a changed source invalidates it, anything else
    /// returns to the original recording with the player's message. Late failures of older loads are ignored.
    /// </summary>
    private void OnRecordingPreviewFailed(MediaPlayer sender, MediaPlayerFailedEventArgs failure,
        Func<RecordingMediaFile, CancellationToken, Task<RecordingCompositionPlayback>> prepare, OpenedProject project,
        long navigation, CancellationToken token, RecordingMediaFile input, RecordingCompositionPlayback preview)
    {
        var message = failure.ErrorMessage;
        DispatcherQueue.TryEnqueue(() =>
        {
            if (_windowClosed || token.IsCancellationRequested || navigation != _projectNavigationRevision ||
                !ReferenceEquals(_activeRecordingPreview, preview) || !IsCurrentRecordingExportProject(project)) return;
            if (!input.IsCurrent) InvalidateChangedRecordingPreview();
            else RestoreOriginalRecording(preview, false, message);
        });
    }

    // The camera layout examples dialog: one animated sample scene for the chosen layout.
    private sealed partial class CameraExamplesDialogState
    {
        public Task SelectLayoutAsync(RecordingCameraLayout layout)
        {
            Selected = layout;
            foreach (var card in Cards) card.Select(card.Layout == layout);
            if (Image is not null) AutomationProperties.SetName(Image, Owner.CameraSceneTitle(layout));
            if (Text is not null)
                Text.Text = Owner.LicenseText(layout switch
                {
                    RecordingCameraLayout.Fullscreen => "VideoCameraExampleFullscreen",
                    RecordingCameraLayout.Split => "VideoCameraExampleSplit",
                    RecordingCameraLayout.Overlay => "VideoCameraExampleOverlay",
                    RecordingCameraLayout.Screen => "VideoCameraExampleScreen",
                    _ => "VideoCameraExampleCutout"
                });
            Render();
            return Task.CompletedTask;
        }

        public void OnTick(Microsoft.UI.Dispatching.DispatcherQueueTimer sender, object args) => Render();

        /// <summary>The setting can change off the UI thread; the timer follows it on the dispatcher.</summary>
        public void OnAnimationsEnabledChanged(global::Windows.UI.ViewManagement.UISettings sender,
            global::Windows.UI.ViewManagement.UISettingsAnimationsEnabledChangedEventArgs args) =>
            Owner.DispatcherQueue.TryEnqueue(() =>
            {
                if (!DialogActive || Owner._windowClosed) return;
                Animate = sender.AnimationsEnabled;
                if (Animate) Timer.Start(); else Timer.Stop();
                Render();
            });

        /// <summary>Draws one frame (a still one when animations are off) and copies it to the shown bitmap.</summary>
        public void Render()
        {
            if (!DialogActive || Owner._windowClosed || Art is null || Bitmap is null || PixelStream is null || Surface is null) return;
            RecordingCameraExample.Draw(Art, Pixels, Rows, Selected, Animate ? Stopwatch.Elapsed.TotalSeconds : 0d);
            PixelStream.Position = 0;
            PixelStream.Write(Bitmap.GetPixelSpan());
            Surface.Invalidate();
        }
    }

    private readonly ProjectActivationExit _projectNavigation = new();

    /// <summary>Shows a dialog the caller built, unless the window is closing or another modal owns it.</summary>
    private async Task<ContentDialogResult> ShowDialogAsync(ContentDialog dialog)
    {
        if (_windowClosed || _licenseDialogOpen || _applicationExitInProgress || dialog.XamlRoot is null)
            return ContentDialogResult.None;
        dialog.RequestedTheme = ElementTheme.Dark;
        return await dialog.ShowAsync();
    }

    /// <summary>Loads a small picture of a media asset into its card; the placeholder icon stays when it can't be read.</summary>
    private async Task LoadVideoMediaThumbnailAsync(OpenedProject project, Image image, string path)
    {
        if (image.Source is not null) return;
        var token = _lifetimeCancellation.Token;
        try
        {
            await _videoMediaThumbnails.WaitAsync(token);
            try
            {
                if (!IsCurrentRecordingExportProject(project)) return;
                var file = await StorageFile.GetFileFromPathAsync(path).AsTask(token);
                Microsoft.UI.Xaml.Media.ImageSource source;
                if (LocalImageFile.FileExtensions().Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase))
                {
                    using var bitmap = await LocalImageFile.ReadBitmapAsync(file, 256, global::Windows.Graphics.Imaging.BitmapAlphaMode.Premultiplied, token);
                    var picture = new Microsoft.UI.Xaml.Media.Imaging.SoftwareBitmapSource();
                    await picture.SetBitmapAsync(bitmap);
                    source = picture;
                }
                else
                {
                    using var thumbnail = await file.GetThumbnailAsync(global::Windows.Storage.FileProperties.ThumbnailMode.VideosView, 256).AsTask(token);
                    var picture = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage();
                    await picture.SetSourceAsync(thumbnail);
                    source = picture;
                }
                if (!_windowClosed && IsCurrentRecordingExportProject(project)) image.Source = source;
            }
            finally
            {
                _videoMediaThumbnails.Release();
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception error) when (IsVideoEditError(error) || error is NotSupportedException) { }
    }
}
