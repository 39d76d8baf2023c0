/*
 * Supports the project editor in the main window: annotation list helpers, rendering the selected
 * step's styled screenshot preview, bounded undo and redo of project edits, keyboard accelerators
 * for save, undo, redo, delete and export, keeping the step list in step with video playback, and
 * saving project tags. Edits go through RecordProjectEdit, which pushes a snapshot onto the undo
 * list and clears redo. RestoreProjectEditAsync takes the newest entry from one list, applies it
 * through ProjectManifestStore, and pushes its inverse onto the other list. The async paths share
 * _openedProject, _savingDocumentStep and the window's lifetime cancellation token. After each
 * await they recheck _windowClosed and TryGetCurrentProject before touching the UI.
 */
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.ApplicationModel.DataTransfer;
using Windows.ApplicationModel.Resources;
using Windows.System;
using Windows.UI;
using Windows.Graphics;
using Windows.Graphics.DirectX;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.Storage.Pickers;
using Microsoft.Windows.ApplicationModel.DynamicDependency;
using Microsoft.Windows.AppLifecycle;
using Windows.Globalization.NumberFormatting;
using Windows.Media.Playback;
using Windows.Media.Editing;
using Windows.Media.Core;
using Windows.Media.Transcoding;
using Windows.Media.MediaProperties;
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Update;
using ValteVik.Windows.VideoCompositing;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Microsoft.UI.Xaml.Window
{
    /// <summary>
    /// Switches all four layer-order buttons together, so they are never partly enabled.
    /// </summary>
    private void SetAnnotationLayerButtonsEnabled(bool enabled)
    {
        MoveAnnotationToBackButton.IsEnabled = enabled;
        MoveAnnotationBackwardButton.IsEnabled = enabled;
        MoveAnnotationForwardButton.IsEnabled = enabled;
        MoveAnnotationToFrontButton.IsEnabled = enabled;
    }

    /// <summary>
    /// An empty NumberBox reports NaN, so a cleared or infinite value throws InvalidDataException
    /// with a localized message that names the editor's header, and the caller's save stops.
    /// </summary>
    private double NumberValue(NumberBox editor)
    {
        if (!double.IsFinite(editor.Value)) throw new InvalidDataException(LicenseText("ProjectAnnotationNumberInvalid", editor.Header));
        return editor.Value;
    }

    /// <summary>
    /// Builds the bounds at the origin from the display frame times the scale factor, with each
    /// side floored at 1. For example, an 800x600 frame at scale 1.5 gives 1200x900, and a
    /// zero-width frame still gives width 1.
    /// </summary>
    private static LogicalRect ApproximateSourceBounds(CaptureStep step)
    {
        var width = Math.Max(1, step.DisplayFrame.Width * step.ScaleFactor);
        var height = Math.Max(1, step.DisplayFrame.Height * step.ScaleFactor);
        return new(0, 0, width, height);
    }

    /// <summary>
    /// Kinds not listed here fall back to the generic inspector object title instead of failing.
    /// </summary>
    private string AnnotationKindName(AnnotationKind kind) => kind switch
    {
        AnnotationKind.Arrow => LicenseText("ScreenshotToolArrow"), AnnotationKind.Rectangle => LicenseText("ScreenshotToolRectangle"),
        AnnotationKind.Ellipse => LicenseText("ScreenshotToolEllipse"), AnnotationKind.Text => LicenseText("ScreenshotToolText"),
        AnnotationKind.Badge => LicenseText("ScreenshotToolBadge"), AnnotationKind.Highlight => LicenseText("ScreenshotToolHighlight"),
        AnnotationKind.Redaction => LicenseText("ScreenshotToolRedaction"), AnnotationKind.Line => LicenseText("ScreenshotToolLine"),
        AnnotationKind.MousePointer => LicenseText("ScreenshotToolMousePointer"), AnnotationKind.Spotlight => LicenseText("ScreenshotToolSpotlight"),
        AnnotationKind.TextHighlight => LicenseText("ScreenshotToolTextHighlight"), _ => LicenseText("ProjectInspectorObjectTitle")
    };

    /// <summary>
    /// Whitespace-only text counts as no text. Otherwise the start and end points are shown rounded
    /// to whole units, so (10.4, 20.6) and (100, 200.2) display as "(10, 21) → (100, 200)".
    /// </summary>
    private static string AnnotationDetail(StepAnnotation annotation)
    {
        if (!string.IsNullOrWhiteSpace(annotation.Text)) return annotation.Text;
        return $"({annotation.Start.X:0}, {annotation.Start.Y:0}) → " +
            $"({annotation.End.X:0}, {annotation.End.Y:0})";
    }

    /// <summary>
    /// A null id or an unexpected ItemsSource leaves the selection alone. An id that is not in the
    /// list clears the selection, because FirstOrDefault yields null.
    /// </summary>
    private void SelectAnnotation(Guid? annotationID)
    {
        if (annotationID is null || AnnotationList.ItemsSource is not IEnumerable<AnnotationEditorItem> items) return;
        AnnotationList.SelectedItem = items.FirstOrDefault(item => item.Annotation.Id == annotationID);
    }

    /// <summary>
    /// Renders the step's screenshot with its style and shows it on the canvas. The version is
    /// checked with IsCurrentSelectedRender after every await, so a render started for an earlier
    /// selection is dropped. With a draft style, the preview uses the stored fingerprint instead of
    /// rehashing the file.
    /// </summary>
    private async Task RefreshSelectedStepPreviewAsync(
        Guid stepID, int version, ScreenshotReplyStyle? draft = null
    )
    {
        // Returns without error when no project is open or the step has no screenshot path.
        if (_openedProject is not { } project ||
            !project.ScreenshotPaths.TryGetValue(stepID, out var screenshotPath)) return;
        try
        {
            var step = project.Manifest.Steps.Single(step => step.Id == stepID);
            var style = draft ?? project.ScreenshotStyle(stepID);
            var token = _lifetimeCancellation.Token;
            var fingerprint = _selectedStepFingerprint;
            // Only committed renders fingerprint the file again. A missing media version throws
            // here and reaches the failure message in the catch block.
            if (draft is null)
            {
                var mediaVersion = ProjectMediaVersion.Read(screenshotPath) ??
                    throw new IOException("The screenshot source is unavailable.");
                fingerprint = await ProjectFileFingerprint.CaptureAsync(screenshotPath, mediaVersion, token);
            }
            // A draft rendered before any committed render has no fingerprint yet, so it is
            // skipped.
            if (fingerprint is null || !IsCurrentSelectedRender(stepID, version)) return;
            // The stream is checked against the fingerprint, and the heavy render runs on the
            // thread pool with the lifetime token.
            await using var verified = await fingerprint.OpenVerifiedAsync(screenshotPath, token);
            var rendered = await Task.Run(
                () => ScreenshotPngExporter.RenderEditorArtworkAsync(
                    verified, step, style, project.ProjectDirectory, token), token);
            // Because && binds tighter than ||, a draft result is also dropped when its background
            // fingerprint differs from the one recorded by the last committed render. This means
            // the source image changed after the committed render.
            if (!IsCurrentSelectedRender(stepID, version) || draft is not null &&
                rendered.Fingerprint != _selectedStepBackground) return;
            var preview = rendered.Artwork;
            var image = await ScreenshotPreviewImages.DecodeAsync(preview.Bytes);
            if (!IsCurrentSelectedRender(stepID, version)) return;
            // State is assigned only after every check passes, so the image and all three bounds
            // always come from the same render.
            _selectedStepFingerprint = fingerprint;
            // Only committed renders move the background fingerprint that later drafts are
            // compared against.
            if (draft is null) _selectedStepBackground = rendered.Fingerprint;
            _selectedStepVisibleBounds = preview.VisibleBounds;
            _selectedStepCompositionBounds = preview.CompositionBounds;
            _selectedStepSourceBounds = preview.SourceBounds;
            SelectedStepImage.Stretch = Stretch.Fill;
            SelectedStepImage.Source = image;
            SetProjectCanvasVisibility(true);
            UseProjectCanvasRaster(preview.CompositionBounds);
            HideProjectCanvasPlaceholder();
            UpdateCanvasSelection((AnnotationList.SelectedItem as AnnotationEditorItem)?.Annotation);
        }
        catch (Exception ex)
        {
            // Draft failures and failures of stale renders stay silent. For the current committed
            // render, batch mode marks the primary row's placeholder and single-step mode writes
            // the error to the status bar.
            if (draft is null && IsCurrentSelectedRender(stepID, version))
            {
                if (UsingProjectStepBatchActions)
                    UpdateProjectCanvasPlaceholder(PrimaryProjectStepRow(), false);
                else StatusText.Text = LicenseText("ProjectCompositedPreviewFailed", ex.Message);
            }
        }
    }

    /// <summary>
    /// A manifest-only entry. The other four slots are null, so a restore takes the plain SaveAsync
    /// path.
    /// </summary>
    private void RecordProjectEdit(SessionManifest previous)
        => RecordProjectEdit(new ProjectHistoryEntry(
            previous, null, null, null, null));

    /// <summary>
    /// Any new edit ends the redo chain.
    /// </summary>
    private void RecordProjectEdit(ProjectHistoryEntry entry)
    {
        PushProjectHistory(_projectUndoHistory, entry);
        _projectRedoHistory.Clear();
        UpdateProjectHistoryButtons();
    }

    /// <summary>
    /// Keeps at most 50 entries. At 50 entries, 50 - 50 + 1 = 1 oldest entry is removed before the
    /// add, so the count stays at 50.
    /// </summary>
    private static void PushProjectHistory(
        List<ProjectHistoryEntry> history, ProjectHistoryEntry entry
    )
    {
        if (history.Count >= 50)
            history.RemoveRange(0, history.Count - 50 + 1);
        history.Add(entry);
    }

    private void ResetProjectEditHistory()
    {
        _projectUndoHistory.Clear();
        _projectRedoHistory.Clear();
        UpdateProjectHistoryButtons();
    }

    private void UpdateProjectHistoryButtons()
    {
        // Undo stays available while document text is unsaved, even with an empty history, because
        // undo saves that text first. Redo is refused while text is pending.
        UndoProjectEditButton.IsEnabled = _openedProject is not null &&
            (_projectUndoHistory.Count is not 0 || HasPendingDocumentText);
        RedoProjectEditButton.IsEnabled = _openedProject is not null &&
            _projectRedoHistory.Count is not 0 && !HasPendingDocumentText;
    }

    private async void UndoProjectEditButton_Click(object sender, RoutedEventArgs e)
        => await UndoProjectEditAsync();

    private async void RedoProjectEditButton_Click(object sender, RoutedEventArgs e)
        => await RedoProjectEditAsync();

    /// <summary>
    /// Both directions share one routine. Only the list roles and message keys differ.
    /// </summary>
    private Task UndoProjectEditAsync() => RestoreProjectEditAsync(redo: false);
    private Task RedoProjectEditAsync() => RestoreProjectEditAsync(redo: true);

    /// <summary>
    /// Takes the last entry of the source list, applies it, and on success moves its inverse to the
    /// destination list. Cancellation and errors leave both lists unchanged.
    /// </summary>
    private async Task RestoreProjectEditAsync(bool redo)
    {
        if (!CanEditProjectSteps() || _openedProject is not { } openedProject) return;
        var hasPendingText = HasPendingDocumentText;
        // Pending text blocks redo. Undo first saves the text and stops if that save fails.
        if (hasPendingText && (redo || !await SaveSelectedStepAsync()))
            return;
        // Checked again after the save's await, because the window may have closed or another
        // project may have opened.
        if (_windowClosed || !CanEditProjectSteps() || !TryGetCurrentProject(openedProject, out openedProject))
            return;
        var source = redo ? _projectRedoHistory : _projectUndoHistory;
        var destination = redo ? _projectUndoHistory : _projectRedoHistory;
        if (source.Count is 0) return;
        var entry = source[^1];
        var completedMessage = redo ? "ProjectEditRedone" : "ProjectLastEditUndone";
        var failedPrefix = redo ? "ProjectRedoFailed" : "ProjectUndoFailed";
        var token = _lifetimeCancellation.Token;
        // Style and review entries are handed to their own restore methods, which receive both
        // lists and manage them themselves.
        if (entry.Style is { } styleEntry)
        {
            await RestoreProjectScreenshotStyleAsync(
                openedProject, styleEntry, source, destination
            );
            return;
        }
        if (entry.Review is { } reviewEntry)
        {
            await RestoreProjectReviewAsync(
                openedProject, reviewEntry, source, destination, completedMessage, token
            );
            return;
        }
        try
        {
            // Marks a save in progress so the Save button, the save accelerator and
            // playback-driven step selection hold off until the finally block clears it.
            _savingDocumentStep = true;
            // Unsaved tag text is captured so it can be put back after DisplayProject rebuilds the
            // panel.
            var tagsText = ProjectTagsEditor.Text;
            var tagsDirty = tagsText !=
                string.Join(", ", openedProject.Manifest.Tags);
            // Both buttons stay off during the awaits. The finally block recomputes them.
            UndoProjectEditButton.IsEnabled = RedoProjectEditButton.IsEnabled = false;
            SessionManifest saved;
            ProjectHistoryEntry inverse = new(null, null, null, null, null);
            if (entry.Order is { } orderEntry)
            {
                // The store restores the order only if the current order still matches Expected. A
                // null result means it changed meanwhile, so the entry stays in place and a
                // failure is shown.
                var orderResult = await ProjectManifestStore.RestoreVisibleProjectStepOrderAsync(
                    openedProject, orderEntry.Expected, orderEntry.Target, token
                );
                if (_windowClosed || !TryGetCurrentProject(
                    openedProject, out _
                )) return;
                if (orderResult is null)
                {
                    StatusText.Text = LicenseText(failedPrefix,
                        LicenseText("ProjectStepOrderChanged"));
                    return;
                }
                saved = orderResult.Saved;
                inverse = new(null, null, null, orderEntry.Reverse(), null);
            }
            else if (entry.RecordingSteps is { } recordingEntry)
            {
                // Same optimistic check for recording steps. A null result means the recorded
                // steps no longer match Expected.
                var recordingResult = await ProjectManifestStore
                    .RestoreRecordingStepHistoryAsync(
                        openedProject, recordingEntry.Expected,
                        recordingEntry.Target, recordingEntry.Screenshots, token
                    );
                if (_windowClosed || !TryGetCurrentProject(
                    openedProject, out _
                )) return;
                if (recordingResult is null)
                {
                    StatusText.Text = LicenseText(failedPrefix,
                        LicenseText("RecordingFrameStepChanged"));
                    return;
                }
                saved = recordingResult;
                inverse = new(null, null, null, null, recordingEntry.Reverse());
            }
            else
            {
                // The snapshot is written directly. Its inverse is the manifest that was current
                // before, so repeated undo and redo swap the two.
                saved = await ProjectManifestStore.SaveAsync(
                    openedProject, entry.Manifest, token
                );
                inverse = new(openedProject.Manifest, null, null, null, null);
            }
            // The result is applied to history only if the entry is still the last in the source
            // list, so an edit or restore that ran during the await is not overwritten.
            if (_windowClosed || !TryGetCurrentProject(
                openedProject, out var current
            ) || !ReferenceEquals(source.LastOrDefault(), entry)) return;
            // If the project was saved again after this write, the newer manifest is kept for
            // display.
            if (current.Manifest.UpdatedAt > saved.UpdatedAt)
                saved = current.Manifest;
            // Screenshot and evidence paths are resolved again from the saved manifest, because
            // the restore may add or remove steps.
            var project = current with
            {
                Manifest = saved,
                ScreenshotPaths = ProjectImporter.ResolveScreenshotPaths(
                    current.ProjectDirectory, saved
                ),
                EvidencePaths = ProjectImporter.ResolveEvidencePaths(
                    current.ProjectDirectory, saved,
                    saved.RecordingFile is not null,
                    current.VerifiedRecordingDuration
                )
            };
            // The entry moves between lists only here, after a successful save and all checks.
            source.RemoveAt(source.Count - 1);
            PushProjectHistory(destination, inverse);
            DisplayProject(project, PrimaryProjectStepRow()?.Id, true, false);
            if (ProjectStepListHasFocus())
            {
                if (PrimaryProjectStepRow() is { } row) ProjectStepList.ScrollIntoView(row);
            }
            if (tagsDirty)
                ProjectTagsEditor.Text = tagsText;
            StatusText.Text = LicenseText(completedMessage);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            // Cancellation caused by the window's lifetime token ends silently. Any other
            // cancellation falls through to the general error handler.
            return;
        }
        catch (Exception ex)
        {
            // Errors are shown only while the same project is still open.
            if (!_windowClosed && TryGetCurrentProject(openedProject, out _))
                StatusText.Text = LicenseText(failedPrefix, ex.Message);
        }
        finally
        {
            _savingDocumentStep = false;
            if (!_windowClosed) UpdateProjectHistoryButtons();
        }
    }

    private async void SaveProjectAccelerator_Invoked(
        KeyboardAccelerator sender,
        KeyboardAcceleratorInvokedEventArgs args
    )
    {
        // While the settings page takes input, the key is always marked handled, even when nothing
        // is saved, so it cannot also save a project step.
        if (SettingsInputAvailable)
        {
            args.Handled = true;
            if (!_resettingSettingsPage && !_resolvingSettingsExit &&
                SettingsActionBar.Visibility == Visibility.Visible)
                await SaveSettingsAndOfferLanguageRestartAsync();
            return;
        }
        // Left unhandled in video mode or during a save already in progress.
        if (ProjectPanel.Visibility != Visibility.Visible || ShowingProjectVideo ||
            _savingDocumentStep) return;
        args.Handled = true;
        await SaveSelectedStepAsync();
    }
    private async void UndoProjectAccelerator_Invoked(
        KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args
    )
    {
        // In video mode, a focused step panel routes to project history. Otherwise the timeline
        // history is used, unless a text box has focus and should keep its own undo. Outside video
        // mode, the key is handled only when the undo list has entries, so pending text alone is
        // left to the focused control.
        if (ProjectPanel.Visibility != Visibility.Visible) return;
        if (ShowingProjectVideo)
        {
            if (VideoStepPanelHasFocus() && UndoProjectEditButton.IsEnabled && !EditingRecordingStep)
            {
                args.Handled = true;
                await UndoProjectEditAsync();
            }
            else if (VideoTimelineUndoButton.IsEnabled && !FocusedControlAcceptsText())
            {
                args.Handled = true;
                await RestoreVideoHistoryAsync(redo: false);
            }
            return;
        }
        if (_projectUndoHistory.Count is 0) return;
        args.Handled = true;
        await UndoProjectEditAsync();
    }
    private async void RedoProjectAccelerator_Invoked(
        KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args
    )
    {
        // Mirrors the undo accelerator, using the redo buttons and the redo list.
        if (ProjectPanel.Visibility != Visibility.Visible) return;
        if (ShowingProjectVideo)
        {
            if (VideoStepPanelHasFocus() && RedoProjectEditButton.IsEnabled && !EditingRecordingStep)
            {
                args.Handled = true;
                await RedoProjectEditAsync();
            }
            else if (VideoTimelineRedoButton.IsEnabled && !FocusedControlAcceptsText())
            {
                args.Handled = true;
                await RestoreVideoHistoryAsync(redo: true);
            }
            return;
        }
        if (_projectRedoHistory.Count is 0) return;
        args.Handled = true;
        await RedoProjectEditAsync();
    }
    private async void DeleteAnnotationAccelerator_Invoked(
        KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args
    )
    {
        // Ignored while a text control has focus, so Delete still edits text. The checks run in
        // this order: timeline selection, batch step deletion, hiding the click highlight, then
        // deleting the selected annotation.
        if (_savingStepFraming || ProjectPanel.Visibility != Visibility.Visible ||
            FocusedControlAcceptsText()) return;
        if (ShowingProjectVideo)
        {
            if (VideoTimelineDeleteButton.IsEnabled)
            {
                args.Handled = true;
                await DeleteTimelineSelectionAsync();
            }
            return;
        }
        if (UsingProjectStepBatchActions)
        {
            args.Handled = true;
            await DeleteProjectStepSelectionAsync();
            return;
        }
        if (_clickHighlightCanvasSelected)
        {
            args.Handled = true;
            await SetProjectClickHighlightVisibilityAsync(false);
            return;
        }
        if (AnnotationList.SelectedItem is null) return;
        args.Handled = true;
        await DeleteSelectedAnnotationAsync();
    }
    private async void ExportProjectAccelerator_Invoked(
        KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args
    )
    {
        // Export is ignored while any dialog, picker, export, preview or shutdown is in progress.
        if (_windowClosed || _applicationExitInProgress || _savingStepFraming ||
            _openingProjectFromPicker || _projectPackagePickerOpen ||
            _licenseDialogOpen || _tutorialExportInProgress || _tutorialPreviewOpen ||
            _tutorialUpdateOpen || _documentReviewOpen ||
            _localExportProgress is not null ||
            ProjectPanel.Visibility != Visibility.Visible) return;
        // Video export runs without subtitles. Both paths use their button's enabled state as the
        // gate.
        if (ShowingProjectVideo)
        {
            if (!ExportVideoButton.IsEnabled) return;
            args.Handled = true;
            await ExportEditedVideoAsync(subtitles: false);
            return;
        }
        if (!ExportProjectButton.IsEnabled) return;
        args.Handled = true;
        await ExportTutorialAsync();
    }

    /// <summary>
    /// Only TextBox and PasswordBox count as text-accepting, so other focused controls still
    /// receive the shortcuts.
    /// </summary>
    private bool FocusedControlAcceptsText()
        => FocusManager.GetFocusedElement(RootLayout.XamlRoot) is
            TextBox or PasswordBox;

    private void PlaybackSession_PositionChanged(
        MediaPlaybackSession sender, object args
    )
    {
        // MediaPlaybackSession raises this event off the UI thread, so the work is queued to the
        // dispatcher. The checks run inside the callback because state can change before it
        // executes. Comparing sender drops events from a session that has since been replaced.
        DispatcherQueue.TryEnqueue(() =>
        {
            if (_windowClosed || _savingStepFraming || !ShowingProjectVideo ||
                ProjectPanel.Visibility != Visibility.Visible ||
                sender != _playbackSession || VideoPlaybackTransitionPending) return;
            var playback = sender.Position;
            UpdateVideoTimelinePosition(playback);
            var source = SourcePositionForPlayback(playback);
            // Positions reported while the session is in None or Opening do not overwrite the last
            // known source position.
            if (sender.PlaybackState is not
                (MediaPlaybackState.None or MediaPlaybackState.Opening))
                _lastVideoSourcePosition = source.TotalSeconds;
            // Only active playback moves the timeline view and the step selection. Paused seeking
            // just updates the position marker.
            if (sender.PlaybackState is MediaPlaybackState.Playing)
            {
                FollowVideoTimeline(playback, false);
                FollowVideoStepAt(source);
            }
        });
    }

    private void FollowVideoStepAt(TimeSpan source)
    {
        // Playback does not change the selected step while a recording step is being edited or
        // saved.
        if (EditingRecordingStep || _savingDocumentStep) return;
        if (_recordingTimeline.StepAt(source) is { } id)
            SelectVideoStepFromPlayback(id);
    }

    private void SelectVideoStepFromPlayback(Guid id)
    {
        // Does nothing if the step is already selected or is not among the visible steps.
        if ((ProjectStepList.SelectedItem as ProjectStepItem)?.Id == id) return;
        if (_visibleProjectStepItems.FirstOrDefault(item => item.Id == id) is not { } step) return;
        // The previous flag value is restored rather than cleared, so a nested call cannot end an
        // outer sync early.
        var syncing = _syncingStepFromPlayback;
        _syncingStepFromPlayback = true;
        try
        {
            SelectProjectStep(step);
            ProjectStepList.ScrollIntoView(step);
        }
        finally
        {
            _syncingStepFromPlayback = syncing;
        }
    }

    private async void SaveStepButton_Click(object sender, RoutedEventArgs e)
    {
        if (!_savingDocumentStep) await SaveSelectedStepAsync();
    }

    private async void SaveProjectTagsButton_Click(object sender, RoutedEventArgs e)
        => await SaveProjectTagsAsync();

    /// <summary>
    /// Returns true when the tags are unchanged or saved. Returns false when busy, on conflict, on
    /// cancellation or on error. The navigation revision is captured to detect whether the user
    /// moved away during the save.
    /// </summary>
    private async Task<bool> SaveProjectTagsAsync()
    {
        if (EditingRecordingStep || _savingDocumentStep || _savingProjectTags ||
            _openedProject is not { } openedProject) return false;
        var navigation = _projectNavigationRevision;
        var tagsText = ProjectTagsEditor.Text;
        var token = _lifetimeCancellation.Token;
        _savingProjectTags = true;
        SaveProjectTagsButton.IsEnabled = false;
        try
        {
            var selectedStepID = PrimaryProjectStepRow()?.Id;
            var tags = ReadProjectTagsEditor(openedProject);
            // Compared ordinally with the stored tags. An identical list skips the write but still
            // counts as success.
            if (openedProject.Manifest.Tags.SequenceEqual(
                tags, StringComparer.Ordinal))
            {
                StatusText.Text = LicenseText("ProjectTagsUnchanged");
                return true;
            }
            var saved = await ProjectManifestStore.SaveProjectTagsAsync(
                openedProject, tags, token
            );
            // If the window closed or another project opened, only the store's outcome is reported
            // and the UI is left untouched.
            if (_windowClosed || !TryGetCurrentProject(
                openedProject, out var current
            )) return saved is not null;
            // A null result from the store is shown as a conflict with other document changes.
            if (saved is not { } savedProject)
            {
                StatusText.Text = LicenseText(
                    "ProjectDocumentTextConflict"
                );
                return false;
            }
            var displayed = savedProject.Saved;
            if (current.Manifest.UpdatedAt > displayed.UpdatedAt)
                displayed = current.Manifest;
            var project = current with { Manifest = displayed };
            // The user is still in place, so the undo entry is recorded only when the store
            // returned a different manifest object. The panel is redisplayed unless more tags were
            // typed during the save, in which case only state is updated to keep that typing.
            if (navigation == _projectNavigationRevision &&
                ProjectPanel.Visibility == Visibility.Visible)
            {
                if (!ReferenceEquals(savedProject.Previous, savedProject.Saved))
                    RecordProjectEdit(savedProject.Previous);
                if (tagsText == ProjectTagsEditor.Text)
                {
                    DisplayProject(
                        project, selectedStepID, HasMultipleProjectSteps, false
                    );
                }
                else _openedProject = project;
                StatusText.Text = tags.Count is 0
                    ? LicenseText("ProjectTagsCleared")
                    : LicenseText("ProjectTagsSaved", tags.Count);
            }
            else
            {
                // The user navigated away, so state is updated quietly. The editor shows the
                // stored tags only if its text was not changed in the meantime.
                _openedProject = project;
                if (tagsText == ProjectTagsEditor.Text)
                    ProjectTagsEditor.Text = string.Join(", ", displayed.Tags);
            }
            return true;
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            return false;
        }
        catch (Exception ex)
        {
            if (!_windowClosed && TryGetCurrentProject(
                openedProject, out _))
                StatusText.Text = LicenseText("ProjectTagsSaveFailed", ex.Message);
            return false;
        }
        finally
        {
            _savingProjectTags = false;
            if (!_windowClosed) SaveProjectTagsButton.IsEnabled = true;
        }
    }

    private async void ExportProjectMenuItem_Click(object sender, RoutedEventArgs e)
    {
        // The tag "Default" exports with the default format. Other tags are parsed as
        // ProjectExportFormat names, and tags that cannot be parsed are ignored.
        if (sender is not MenuFlyoutItem { Tag: string tag }) return;
        if (tag == "Default") await ExportTutorialAsync();
        else if (Enum.TryParse(tag, out ProjectExportFormat format)) await ExportTutorialAsync(format);
    }
}
