/*
 * Handles step-level edits of the opened project from the main window: skip, restore, duplicate,
 * delete, move, merge, note and section insertion, and screenshot style saves, plus the step
 * list's context menu and its share items. Menus and shortcuts all lead into EditProjectStepAsync
 * with a DocumentStepEdit value, or into the screenshot style save. Each edit sets a busy flag
 * that CanEditProjectSteps reads, so overlapping edits are refused. It then awaits a store or
 * editor call and adopts the result only if the window is still open and the same project is
 * current. Accepted results update the undo history, rebuild the step list and re-render the
 * selected preview. The busy flag is cleared in finally blocks, so a failed save never leaves
 * editing locked.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Update;
using ValteVik.Windows.VideoCompositing;
using Controls = Microsoft.UI.Xaml.Controls;
using UiMenuFlyoutItem = Microsoft.UI.Xaml.Controls.MenuFlyoutItem;
namespace ValteVik.Windows;
public sealed partial class MainWindow
{
    /// <summary>
    /// Replays the last entry of source, an undo or redo stack. It saves the style, then pops that
    /// entry and pushes the reversed style onto destination, so the opposite command can replay it
    /// back. If the save fails, both stacks stay unchanged. While the same project is still open,
    /// the selected step preview is then re-rendered from the stored state.
    /// </summary>
    private async Task RestoreProjectScreenshotStyleAsync(OpenedProject project, ProjectStyleEdit style,
        List<ProjectHistoryEntry> source, List<ProjectHistoryEntry> destination)
    {
        if (!await SaveProjectScreenshotStyleAsync(project, style))
        {
            if (!_windowClosed && TryGetCurrentProject(project, out _)
                && PrimaryProjectStepRow() is { } current)
            {
                // The incremented version marks this refresh as the newest request for the
                // preview.
                var version = ++_stepPreviewVersion;
                _ = RefreshSelectedStepPreviewAsync(current.Id, version);
            }
            return;
        }
        // The entry is popped only after a successful save, so a failed undo or redo can be tried
        // again.
        source.RemoveAt(source.Count - 1);
        // The entry carries only the reversed style in its second position; the other parts stay
        // null.
        PushProjectHistory(destination, new(null, style.Reverse(), null, null, null));
        UpdateProjectHistoryButtons();
    }
    /// <summary>
    /// Returns true only when the style was saved and adopted into the still-current project. The
    /// optional wallpaper bytes are passed to the store unchanged.
    /// </summary>
    private async Task<bool> SaveProjectScreenshotStyleAsync(OpenedProject project, ProjectStyleEdit style,
        ReadOnlyMemory<byte> wallpaper = default)
    {
        // Any live background preview ends without restoring its earlier look. The saved style, or
        // the failure refresh in the caller, redraws the step afterwards.
        EndProjectBackgroundPreview(restore: false);
        // When another step save is busy, this fails quietly. When the style itself is not
        // editable, the user is asked for background access first.
        if (!CanEditProjectSteps() || !CanEditProjectScreenshotStyle())
        {
            if (!CanEditProjectScreenshotStyle()) await RequireProjectBackgroundAccessAsync();
            return false;
        }
        // The token is taken from the window lifetime source; a cancellation raised through it
        // turns into a false result, not an error.
        var cancellation = _lifetimeCancellation.Token;
        // While this flag is set, CanEditProjectSteps returns false, which blocks other step edits
        // until the finally block clears it.
        _savingDocumentStep = true;
        try
        {
            // The store gets the step, the style it expects to find, the target style and the
            // permission check as a delegate. It returns the new screenshot style stamp.
            var stamp = await ProjectManifestStore.SaveProjectScreenshotStyleAsync(
                project, style.StepId, style.Expected, style.Target,
                CanEditProjectScreenshotStyle, cancellation, wallpaper);
            // The project may have been closed or replaced while the save was awaited; in that
            // case nothing is overwritten.
            if (_windowClosed || !TryGetCurrentProject(project, out var current)) return false;
            // Keeps the current project's other data and only swaps in the returned screenshot
            // style stamp.
            _openedProject = current with { ScreenshotStyles = stamp };
            if (PrimaryProjectStepRow() is { } row)
            {
                // Any annotation drag and cached canvas geometry are dropped before the preview is
                // re-rendered with the new style.
                CancelAnnotationCanvasDrag();
                InvalidateProjectCanvasGeometry();
                var version = ++_stepPreviewVersion;
                _ = RefreshSelectedStepPreviewAsync(row.Id, version);
            }
            RefreshProjectScreenshotBackground();
            StatusText.Text = LicenseText("ProjectStepSaved");
            return true;
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested) { return false; }
        catch (UnauthorizedAccessException) when (!CanEditProjectScreenshotStyle())
        {
            await RequireProjectBackgroundAccessAsync();
            return false;
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or
            UnauthorizedAccessException or System.Text.Json.JsonException)
        {
            // After the window closes, the status text is left alone.
            if (!_windowClosed)
                StatusText.Text = LicenseText("ProjectStepSaveFailed", ex.Message);
            return false;
        }
        finally { _savingDocumentStep = false; }
    }
    /// <summary>
    /// Appends a separator, a copy-image item (format null) and an export submenu with one item per
    /// ScreenshotReplyFormat value. The enabled state is read once, when the menu is built.
    /// </summary>
    private void AddProjectScreenshotShareItems(Controls.MenuFlyout menu, OpenedProject project, Guid stepId)
    {
        var enabled = CanEditProjectSteps() && !_sharingProjectScreenshot;
        var copy = new Controls.MenuFlyoutItem { Text = LicenseText("ScreenshotCopyImage"), IsEnabled = enabled };
        copy.Click += async (_, _) => await ShareProjectScreenshotAsync(project, stepId, null);
        var export = new Controls.MenuFlyoutSubItem { Text = LicenseText("ExportAction"), IsEnabled = enabled };
        foreach (var format in Enum.GetValues<ScreenshotReplyFormat>())
        {
            var item = new Controls.MenuFlyoutItem
            {
                Text = ScreenshotReplyFormats.Title(format)
            };
            item.Click += async (_, _) => await ShareProjectScreenshotAsync(project, stepId, format);
            export.Items.Add(item);
        }
        menu.Items.Add(new Controls.MenuFlyoutSeparator());
        menu.Items.Add(copy);
        menu.Items.Add(export);
    }
    /// <summary>
    /// Succeeds only when editing is allowed, the video view is hidden and the current project is
    /// the baseline project. The match uses the manifest creation time. The step must also exist
    /// and have a screenshot. Annotations still awaiting privacy review block sharing: the status
    /// shows how many there are, and focus moves to the first one.
    /// </summary>
    private bool TryReadShareableProjectScreenshot(OpenedProject baseline, Guid stepId,
        out OpenedProject project, out CaptureStep step)
    {
        project = null; step = null;
        if (_windowClosed || ShowingProjectVideo || !CanEditProjectSteps()
            || !TryGetCurrentProject(baseline, out project)
            || project.Manifest.CreatedAt != baseline.Manifest.CreatedAt
            || !project.ScreenshotPaths.ContainsKey(stepId)
            || project.Manifest.Steps.FirstOrDefault(item => item.Id == stepId) is not { } current) return false;
        if (current.Annotations.FirstOrDefault(mark => mark.RequiresPrivacyReview) is { } privacy)
        {
            // Focus jumps to the flagged annotation only when the pending step text has no
            // changes.
            if (ReadPendingStepText(project) is not { HasChanges: true })
                FocusPrivacyReview(project, new(stepId, privacy.Id));
            StatusText.Text = LicenseText("ExportPrivacyPending",
                current.Annotations.Count(mark => mark.RequiresPrivacyReview));
            return false;
        }
        step = current; return true;
    }
    /// <summary>
    /// Compares by reference, so any replacement of the opened project counts as a change, even one
    /// with equal contents. Volatile.Read makes sure the latest published instance is compared.
    /// </summary>
    private void RequireUnchangedProjectScreenshot(OpenedProject project)
    {
        if (!ReferenceEquals(Volatile.Read(in _openedProject), project))
            throw new ScreenshotReplyDeliveryChangedException();
    }
    /// <summary>
    /// False while the window is closed, while any step, text, framing, privacy or canvas save is
    /// running, or while a recording step is being edited. The tags save button must also be
    /// enabled.
    /// </summary>
    private bool CanEditProjectSteps()
        => !_windowClosed && !_savingDocumentStep && !_savingProjectStepText
        && SaveProjectTagsButton.IsEnabled && !EditingRecordingStep && !_savingStepFraming
        && !_confirmingPrivacyReview && !_annotationCanvasSaving;
    /// <summary>
    /// Sets the localized labels for the step editing controls. It also registers Ctrl+Alt+N to
    /// insert a note and Ctrl+Alt+T to insert a section below the primary step.
    /// </summary>
    private void InitializeDocumentStepEditing()
    {
        void RegisterInsertionShortcut(global::Windows.System.VirtualKey key, DocumentStepEdit edit)
        {
            var accelerator = new Microsoft.UI.Xaml.Input.KeyboardAccelerator
            {
                Key = key,
                Modifiers = global::Windows.System.VirtualKeyModifiers.Control | global::Windows.System.VirtualKeyModifiers.Menu
            };
            // The keystroke is marked handled only when the project panel is visible, not in video
            // view, not in batch mode and not saving. Otherwise it passes on to other handlers.
            accelerator.Invoked += async (_, args) =>
            {
                if (ProjectPanel.Visibility != Visibility.Visible || ShowingProjectVideo
                    || UsingProjectStepBatchActions || _savingDocumentStep) return;
                args.Handled = true;
                // With no primary row, the id is null and EditProjectStepAsync returns without
                // doing anything.
                await EditProjectStepAsync(PrimaryProjectStepRow()?.Id, edit);
            };
            RootLayout.KeyboardAccelerators.Add(accelerator);
        }
        SetAccessibleLabel(InsertProjectTextBlockButton, "ProjectStepInsertTextBlock");
        InsertNoteMenuItem.Text = LicenseText("ProjectStepInsertNote");
        InsertSectionMenuItem.Text = LicenseText("ProjectStepInsertSection");
        SetAccessibleLabel(UndoProjectEditButton, "ProjectStepUndo");
        SetAccessibleLabel(RedoProjectEditButton, "ProjectStepRedo");
        SaveProjectStepLabel.Text = LicenseText("ProjectStepSave");
        SelectedStepTitleEditor.Header = LicenseText("ProjectStepTitle");
        SelectedStepCaptionEditor.Header = LicenseText("ProjectStepCaption");
        InitializeProjectStepSelection();
        SetAccessibleLabel(ProjectScreenshotBackgroundButton, "ScreenshotBackground");
        RegisterInsertionShortcut(global::Windows.System.VirtualKey.N, DocumentStepEdit.InsertNote);
        RegisterInsertionShortcut(global::Windows.System.VirtualKey.T, DocumentStepEdit.InsertSection);
    }
    private async void InsertNoteMenuItem_Click(object sender, RoutedEventArgs e)
        => await EditProjectStepAsync(PrimaryProjectStepRow()?.Id, DocumentStepEdit.InsertNote);
    private async void InsertSectionMenuItem_Click(object sender, RoutedEventArgs e)
        => await EditProjectStepAsync(PrimaryProjectStepRow()?.Id, DocumentStepEdit.InsertSection);
    /// <summary>
    /// Note and section steps show their hint and hide the click highlight and annotation panels.
    /// Batch actions hide those panels as well. For example, a null kind outside batch mode
    /// collapses the hint and shows both panels.
    /// </summary>
    private void ShowProjectTextBlockHint(ActionKind? kind)
    {
        var key = kind switch
        {
            ActionKind.DocumentNote => "ProjectStepNoteHint",
            ActionKind.DocumentSection => "ProjectStepSectionHint",
            _ => null
        };
        var textBlock = key != null;
        SelectedStepTextBlockHint.Visibility = textBlock ? Visibility.Visible : Visibility.Collapsed;
        SelectedStepTextBlockHint.Text = key == null ? string.Empty : LicenseText(key);
        var visualMarkup = textBlock || UsingProjectStepBatchActions
            ? Visibility.Collapsed : Visibility.Visible;
        StepClickHighlightPanel.Visibility = visualMarkup;
        StepAnnotationPanel.Visibility = visualMarkup;
    }
    /// <summary>
    /// Splits the manifest steps into active and skipped entries. With no skipped steps, the list
    /// binds to a flat array and the grouped source is cleared. Otherwise it binds two groups:
    /// active steps under a collapsed header, and skipped steps under a header with their count.
    /// The skipped items are created only when they are shown. For example, 5 active and 2 hidden
    /// skipped steps return 5 items, and the header still reports 2.
    /// </summary>
    private ProjectStepItem[] ReplaceProjectStepItems(OpenedProject project)
    {
        var (active, skipped) = ProjectStepVisibility.ListEntries(project.Manifest.Steps);
        var source = active.Select(entry => CreateProjectStepItem(project, entry)).ToArray();
        if (skipped.Count == 0)
        {
            _visibleProjectStepItems = source;
            ProjectStepList.ItemsSource = source;
            _projectStepGroups.Source = null;
            return source;
        }
        var hidden = _showSkippedProjectSteps
            ? skipped.Select(entry => CreateProjectStepItem(project, entry)).ToArray() : [];
        _visibleProjectStepItems = [.. source, .. hidden];
        _projectStepGroups.Source = new[]
        {
            new ProjectStepGroup(source, string.Empty, string.Empty, Visibility.Collapsed),
            new ProjectStepGroup(hidden, LicenseText("ProjectStepSkippedCount", skipped.Count),
                _showSkippedProjectSteps ? "\uE70D" : "\uE76C", Visibility.Visible)
        };
        ProjectStepList.ItemsSource = _projectStepGroups.View;
        return _visibleProjectStepItems;
    }
    /// <summary>
    /// A context request that arrives during a row press or hold, with a pointer position in the
    /// list, is swallowed. Otherwise the visual tree is walked upward to the row whose DataContext
    /// is a ProjectStepItem.
    /// </summary>
    private void ProjectStepRow_ContextRequested(UIElement sender, Microsoft.UI.Xaml.Input.ContextRequestedEventArgs e)
    {
        if ((_projectStepPress != null || _releasedProjectStepHold != null)
            && e.TryGetPosition(ProjectStepList, out _))
        {
            e.Handled = true;
            return;
        }
        var element = e.OriginalSource as FrameworkElement;
        while (element != null && element != ProjectStepList && element.DataContext is not ProjectStepItem)
            element = VisualTreeHelper.GetParent(element) as FrameworkElement;
        var row = element?.DataContext as ProjectStepItem;
        // A request with no pointer position, as from the keyboard, falls back to the primary row.
        // The row must still exist in the manifest.
        if (row == null && !e.TryGetPosition(ProjectStepList, out _)) row = PrimaryProjectStepRow();
        if (row == null || _openedProject is not { } project
            || !project.Manifest.Steps.Any(item => item.Id == row.Id)) return;
        // A right-click inside a multi-step selection opens the selection menu instead of the
        // single-step menu.
        if (HasMultipleProjectSteps && ReadProjectStepSelection() is { } selection
            && selection.Contains(row.Id))
        {
            CreateProjectStepSelectionMenu(project, selection)
                .ShowAt(ProjectStepList.ContainerFromItem(row) as FrameworkElement ?? ProjectStepList);
            e.Handled = true;
            return;
        }
        // A step that is currently included offers Skip; a skipped step offers Include.
        var hide = !project.Manifest.Steps.First(item => item.Id == row.Id).IsSkipped;
        var change = new UiMenuFlyoutItem
        {
            Text = LicenseText(hide ? "ProjectStepSkip" : "ProjectStepInclude"),
            IsEnabled = CanEditProjectSteps()
        };
        change.Click += async (_, _) => await EditProjectStepAsync(row.Id,
            hide ? DocumentStepEdit.Skip : DocumentStepEdit.Restore);
        // All single-step items reuse the enabled state computed once for the skip or include
        // item.
        var duplicate = new UiMenuFlyoutItem { Text = LicenseText("ProjectStepDuplicate"), IsEnabled = change.IsEnabled };
        duplicate.Click += async (_, _) => await EditProjectStepAsync(row.Id, DocumentStepEdit.Duplicate);
        var remove = new UiMenuFlyoutItem
        {
            Text = LicenseText(project.Manifest.Steps.First(item => item.Id == row.Id).Kind is
                ActionKind.DocumentNote or ActionKind.DocumentSection
                ? "LibraryDelete" : "ProjectStepDelete"),
            IsEnabled = change.IsEnabled
        };
        remove.Click += async (_, _) => await EditProjectStepAsync(row.Id, DocumentStepEdit.Delete);
        var menu = new Controls.MenuFlyout();
        // The seek item appears only when the timeline has a position for the step. That position
        // is looked up again on click, since the timeline may have changed since the menu opened.
        if (_recordingTimeline.SeekPosition(row.Id) != null)
        {
            var seek = new UiMenuFlyoutItem
            {
                Text = LicenseText("ProjectStepPlayRecording"), IsEnabled = change.IsEnabled
            };
            seek.Click += async (_, _) =>
            {
                if (_recordingTimeline.SeekPosition(row.Id) is { } offset)
                    await SeekProjectAsync(offset);
            };
            menu.Items.Add(seek);
            menu.Items.Add(new Controls.MenuFlyoutSeparator());
        }
        menu.Items.Add(change);
        menu.Items.Add(duplicate);
        // Share, rotate and move items apply only to steps with a screenshot outside video view.
        // Move items also need the step to be included.
        if (!ShowingProjectVideo && project.ScreenshotPaths.ContainsKey(row.Id))
        {
            menu.Items.Add(new Controls.MenuFlyoutSeparator());
            AddProjectScreenshotShareItems(menu, project, row.Id);
            var rotateLeft = new UiMenuFlyoutItem
            {
                Text = LicenseText("ScreenshotRotateLeft"),
                IsEnabled = change.IsEnabled && !_sharingProjectScreenshot
            };
            rotateLeft.Click += async (_, _) => await RotateProjectScreenshotAsync(project, row.Id, true);
            menu.Items.Add(rotateLeft);
            if (!project.Manifest.Steps.First(item => item.Id == row.Id).IsSkipped)
                AddProjectStepMoveItems(menu, project, row.Id);
        }
        // Merging with the next step is offered only for a single selection, when this row is the
        // primary one and a next step exists.
        if (!ShowingProjectVideo && !HasMultipleProjectSteps && PrimaryProjectStepRow()?.Id == row.Id
            && ValteVik.Windows.Project.RecordingStepMerge.NextStepId(project.Manifest.Steps, row.Id)
                is { } next)
        {
            var mergeNext = new UiMenuFlyoutItem
            {
                Text = LicenseText("ProjectStepMergeNext"), IsEnabled = change.IsEnabled
            };
            mergeNext.Click += async (_, _) => await MergeProjectStepsAsync(next);
            menu.Items.Add(mergeNext);
        }
        if (!ShowingProjectVideo)
        {
            menu.Items.Add(new Controls.MenuFlyoutSeparator());
            AddInsert("ProjectStepInsertNoteBelow", DocumentStepEdit.InsertNote);
            AddInsert("ProjectStepInsertSectionBelow", DocumentStepEdit.InsertSection);
        }
        menu.Items.Add(new Controls.MenuFlyoutSeparator());
        menu.Items.Add(remove);
        menu.ShowAt(ProjectStepList.ContainerFromItem(row) as FrameworkElement ?? ProjectStepList);
        e.Handled = true;
        // This local function captures the menu, row and shared enabled state; it runs before the
        // menu is shown.
        void AddInsert(string key, DocumentStepEdit edit)
        {
            var insert = new UiMenuFlyoutItem { Text = LicenseText(key), IsEnabled = change.IsEnabled };
            insert.Click += async (_, _) => await EditProjectStepAsync(row.Id, edit);
            menu.Items.Add(insert);
        }
    }
    /// <summary>
    /// The shortcut is ignored while a text control has focus, so typing keeps the keystroke. It is
    /// also ignored during batch mode, a save, or recording step editing.
    /// </summary>
    private async void DuplicateProjectStepAccelerator_Invoked(Microsoft.UI.Xaml.Input.KeyboardAccelerator sender,
        Microsoft.UI.Xaml.Input.KeyboardAcceleratorInvokedEventArgs args)
    {
        if (UsingProjectStepBatchActions || ProjectPanel.Visibility != Visibility.Visible
            || FocusedControlAcceptsText() || PrimaryProjectStepRow() is not { } row
            || _savingDocumentStep || EditingRecordingStep) return;
        args.Handled = true;
        await EditProjectStepAsync(row.Id, DocumentStepEdit.Duplicate);
    }
    /// <summary>
    /// Sends each DocumentStepEdit to the matching DocumentStepEditor call. Selection edits need
    /// selection, and Move needs move; without them an InvalidOperationException is thrown.
    /// </summary>
    private async Task EditProjectStepAsync(Guid? stepId, DocumentStepEdit edit,
        ProjectStepMove move = null, IReadOnlySet<Guid> selection = null)
    {
        // The edit needs a step id that exists in the snapshot taken here. Later checks compare
        // against this same baseline. A batch edit or a drop names no step: its first selected or
        // dragged step in document order stands for it.
        if (!CanEditProjectSteps() || _openedProject is not { } baseline) return;
        // A batch edit or a drop names no step: the primary step of the selection in document
        // order stands for it.
        stepId ??= selection is null ? null
            : ProjectStepVisibility.PrimarySelection(baseline.Manifest.Steps, selection, true);
        if (stepId == null || !baseline.Manifest.Steps.Any(item => item.Id == stepId.Value)) return;
        var cancellation = _lifetimeCancellation.Token;
        _savingDocumentStep = true;
        try
        {
            DocumentStepSaveResult result;
            if (edit is DocumentStepEdit.SkipSelection or DocumentStepEdit.RestoreSelection
                or DocumentStepEdit.MergeSelection or DocumentStepEdit.DeleteSelection)
            {
                result = await DocumentStepEditor.SaveSelectionAsync(baseline, stepId.Value, edit,
                    selection ?? throw new InvalidOperationException(), cancellation);
            }
            else if (edit == DocumentStepEdit.Move)
            {
                result = await DocumentStepEditor.MoveStepsAsync(baseline,
                    move ?? throw new InvalidOperationException(),
                    CanEditProjectSteps, cancellation);
            }
            else if (edit == DocumentStepEdit.MergeNext)
            {
                var next = ValteVik.Windows.Project.RecordingStepMerge.NextStepId(
                    baseline.Manifest.Steps, stepId.Value) ?? throw new InvalidOperationException();
                result = await DocumentStepEditor.MergeRecordingStepAsync(
                    baseline, stepId.Value, next, CanEditProjectSteps, cancellation);
            }
            else if (edit == DocumentStepEdit.MoveUp || edit == DocumentStepEdit.MoveDown)
            {
                // Skipped steps move within the visible review order, which depends on whether
                // skipped steps are shown. Included steps use the regular move-up or move-down
                // action.
                var current = baseline.Manifest.Steps.FirstOrDefault(item => item.Id == stepId.Value);
                result = current?.IsSkipped == true
                    ? await DocumentStepEditor.MoveStepInVisibleReviewAsync(baseline, stepId.Value,
                        edit == DocumentStepEdit.MoveUp, _showSkippedProjectSteps,
                        CanEditProjectSteps, cancellation)
                    : await DocumentStepEditor.SaveAsync(baseline, stepId.Value,
                        edit == DocumentStepEdit.MoveUp ? ActionKind.StepMoveUp : ActionKind.StepMoveDown,
                        null, CanEditProjectSteps, cancellation);
            }
            else if (edit == DocumentStepEdit.Restore)
            {
                // A skipped status step is included through its dedicated path only if the
                // manifest, with that skip cleared, can still render a status preview. Otherwise
                // the generic save runs with no action kind.
                var statusOnly = baseline.Manifest.Steps.FirstOrDefault(item =>
                    item.Id == stepId.Value) is { IsSkipped: true, Kind: ActionKind.StepStatus };
                result = statusOnly && CanRenderStatusStepPreview(baseline.Manifest.Mode,
                    DocumentStepSaveResult.WithSkippedStatusCleared(
                        baseline.Manifest, stepId.Value))
                    ? await DocumentStepEditor.IncludeSkippedStatusStepAsync(baseline,
                        stepId.Value, CanEditProjectSteps, cancellation)
                    : await DocumentStepEditor.SaveAsync(baseline, stepId.Value, null, null,
                        CanEditProjectSteps, cancellation);
            }
            else if (edit == DocumentStepEdit.Skip)
            {
                // Mirrors the restore case: a status step is skipped through its dedicated path
                // only when the resulting manifest still renders. First cannot fail here, because
                // the id was checked against the baseline above.
                var current = baseline.Manifest.Steps.First(item => item.Id == stepId.Value);
                result = current.Kind == ActionKind.StepStatus
                        && CanRenderStatusStepPreview(baseline.Manifest.Mode,
                            DocumentStepSaveResult.WithSkippedStatusStep(
                                baseline.Manifest, stepId.Value))
                    ? await DocumentStepEditor.AnnotateSkippedStatusStepAsync(
                        baseline, stepId.Value, CanEditProjectSteps, cancellation)
                    : await DocumentStepEditor.SaveAsync(
                        baseline, stepId.Value, null, null, CanEditProjectSteps, cancellation);
            }
            else result = await DocumentStepEditor.SaveAsync(baseline, stepId.Value,
                edit == DocumentStepEdit.Duplicate ? ActionKind.StepDuplicate
                    : edit == DocumentStepEdit.Delete ? ActionKind.StepRemove
                    : edit == DocumentStepEdit.InsertNote ? ActionKind.DocumentNote
                    : edit == DocumentStepEdit.InsertSection ? ActionKind.DocumentSection
                    : null, null,
                CanEditProjectSteps, cancellation);
            // The result is published only if _openedProject is still the baseline. If another
            // change replaced it during the await, this result is dropped without touching the
            // history or the list.
            if (_windowClosed || !ReferenceEquals(Interlocked.CompareExchange(
                    ref _openedProject, result.Project, baseline), baseline))
                return;
            // A move is undone by restoring the visible order; every other step edit by the
            // manifest it replaced.
            if (!ReferenceEquals(result.Project.Manifest, baseline.Manifest))
                RecordProjectEdit(edit == DocumentStepEdit.Move
                    ? new ProjectHistoryEntry(Order: new(
                        ProjectStepVisibility.VisibleOrder(result.Project.Manifest),
                        ProjectStepVisibility.VisibleOrder(baseline.Manifest)))
                    : new ProjectHistoryEntry(baseline.Manifest));
            // Any recording intelligence state is handed the new manifest, so it stays in step
            // with the published project.
            RecordingIntelligenceState?.ReplaceManifest(result.Project.Manifest);
            CancelAnnotationCanvasDrag();
            // `ReplaceProjectStepItems` can preselect and invalidate the first row.
            // Ignore resulting selection events and adopt this explicit command's result.
            ++_suppressStepSelectionEvent;
            int selected;
            try
            {
                ReplaceProjectStepItems(result.Project);
                // Selects only the edited step. The index is -1 when it is not in the rebuilt
                // list, for example when a hidden skipped step is collapsed away.
                var selectedItem = SelectOnlyProjectStep(stepId.Value);
                selected = selectedItem == null
                    ? -1 : ProjectStepList.Items.IndexOf(selectedItem);
            }
            finally { --_suppressStepSelectionEvent; }
            // Runs after the suppression ends, so repositioning the list uses the final selection.
            AdjustPrimaryProjectStepListPosition(selected);
            // A re-render may fail after saving; the new manifest and review state remain visible.
            string rendered = null;
            try
            {
                // The render returns status text, or null when the default saved message should be
                // shown.
                rendered = await ApplyDocumentStepResultAsync(result);
            }
            catch (OperationCanceledException) when (cancellation.IsCancellationRequested) { return; }
            catch (Exception ex) when (ex.GetType().FullName is
                "Windows.Graphics.Imaging.IImageEncodingException"
                or "Windows.Graphics.Imaging.IImagingExceptionWrapper")
            {
                // Imaging failures are matched by type name. The list is reloaded in the
                // background for the saved project, and the saved status is still shown.
                TrackLifecycleTask(ReloadProjectStepListAfterRenderFailureAsync(
                    result.Project, result.StepId));
            }
            StatusText.Text = rendered ?? LicenseText("ProjectStepSaved");
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested) { }
        catch (UnauthorizedAccessException) when (!CanEditProjectSteps())
        {
            // A denied write is reported as a permission loss only when editing is no longer
            // allowed. Other denials fall to the generic failure message.
            if (!_windowClosed) StatusText.Text = LicenseText("ProjectStepWriteDenied");
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or
            UnauthorizedAccessException or System.Text.Json.JsonException)
        {
            if (!_windowClosed) StatusText.Text = LicenseText("ProjectStepSaveFailed", ex.Message);
        }
        finally
        {
            // Clearing the flag before refreshing the command states lets the buttons turn enabled
            // again.
            _savingDocumentStep = false;
            RefreshStepCommandStates();
        }
    }
    /// <summary>
    /// Builds move items against the order of included steps only. Move up anchors before the
    /// previous step, and move down anchors after the next one. For order [A, B, C], moving B up
    /// anchors before A, and moving it down anchors after C. At either edge the anchor falls back
    /// to the step itself.
    /// </summary>
    private void AddProjectStepMoveItems(Controls.MenuFlyout menu, OpenedProject project, Guid stepId)
    {
        var order = project.Manifest.Steps.Where(step => !step.IsSkipped).Select(step => step.Id).ToArray();
        // Array.IndexOf returns -1 when the step is not among the included steps; both items then
        // anchor to the step itself.
        int index = Array.IndexOf(order, stepId);
        void AddMove(string key, Guid? anchor, bool after)
        {
            var item = new Controls.MenuFlyoutItem
            {
                Text = LicenseText(key), IsEnabled = CanEditProjectSteps()
            };
            item.Click += async (_, _) => await EditProjectStepAsync(stepId,
                DocumentStepEdit.Move, new(new HashSet<Guid> { stepId }, order, anchor ?? stepId, after));
            menu.Items.Add(item);
        }
        AddMove("ScreenshotMoveUp", index <= 0 ? null : order[index - 1], false);
        AddMove("ScreenshotMoveDown", index < 0 || index + 1 >= order.Length ? null : order[index + 1], true);
    }
}
