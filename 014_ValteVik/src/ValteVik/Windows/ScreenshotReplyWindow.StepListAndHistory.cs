/*
 * Rebuilds the reply's step list from the opened project, keeps one step selected, and enables or
 * disables the editor's controls from a set of shared busy and pending-edit flags. Most actions
 * that change steps first flush pending caption or reply text through SaveReplyEditsAsync,
 * FinishReplyTextAsync or ResolveCaptionSaveAsync, then call MutateAsync with a selector that
 * picks the step to show afterwards. The flags _busy, _binding, _closed and _closeRequested guard
 * against re-entry across awaits, and a close asked for while busy is retried once the busy work
 * ends. Undo and redo keep bounded lists of ReplyRevision snapshots, and applying one pushes a
 * snapshot of the current state onto the opposite list.
 */
using System.Runtime.InteropServices;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Windows.ApplicationModel.DynamicDependency;
using Microsoft.Windows.Storage.Pickers;
using Windows.ApplicationModel.DataTransfer;
using Windows.Globalization;
using Windows.System;
using ValteVik.Windows.RegionPicker;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System.Text.Json;

namespace ValteVik.Windows;

sealed partial class ScreenshotReplyWindow : Window
{
    /// <summary>
    /// Rebuilds every row, so each caption row, thumbnail and context menu is recreated from the
    /// current project.
    /// </summary>
    void ShowProject(Guid? selected)
    {
        ClearStepDrag();
        // Setting SelectedItem below raises SelectionChanged, and ChangeStep returns early while
        // _binding is true, so the rebuild cannot start a step switch.
        _binding = true;
        // If the requested id is gone, the first step is selected instead, and an empty manifest
        // leaves the selection null.
        SetSelectedReplyStep(_project.Manifest.Steps.Any(step => step.Id == selected)
            ? selected
            : _project.Manifest.Steps.FirstOrDefault()?.Id);
        _steps.Items.Clear();
        _captionRows.Clear();
        // The thumbnail handlers capture this local, so they keep loading from this project even
        // if _project is later replaced.
        var project = _project;
        foreach (var (step, index) in project.Manifest.Steps.Select((step, index) => (step, index)))
        {
            var item = new ListViewItem { Tag = step.Id, HorizontalContentAlignment = HorizontalAlignment.Stretch };
            var content = new StackPanel { Spacing = 4 };
            if (project.ScreenshotPaths.TryGetValue(step.Id, out var thumbnailPath))
            {
                var thumbnail = new Image { Height = 70, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
                // The thumbnail only loads once the Image enters the visual tree, which keeps the
                // rebuild itself from waiting on image files.
                thumbnail.Loaded += async (_, _) =>
                    await ScreenshotPreviewImages.LoadThumbnailAsync(thumbnail, thumbnailPath, step,
                        project.ScreenshotStyle(step.Id), project.ProjectDirectory);
                content.Children.Add(thumbnail);
            }
            // Captions are numbered from one, so the step at index 0 is shown as step 1.
            var caption = Text("ScreenshotStep", index + 1);
            var captionText = new TextBlock { MaxLines = 1, TextTrimming = TextTrimming.CharacterEllipsis };
            content.Children.Add(new TextBlock { Text = caption });
            content.Children.Add(captionText);
            _captionRows.Add(step.Id, (item, captionText, caption));
            UpdateCaptionRow(step);
            // The last argument is true only when the project has more than one step.
            item.Content = StepRowContent(item, content, step.Id, project.Manifest.Steps.Count > 1);
            // The menu is built with the step's current index, which decides whether move up and
            // move down start enabled.
            item.ContextFlyout = BuildStepMenu(step.Id, index);
            _steps.Items.Add(item);
            if (step.Id == _selectedId) _steps.SelectedItem = item;
        }
        // Artwork loads without being awaited, and RefreshControls runs last so that enablement
        // reflects the new selection.
        _ = ShowArtworkAsync();
        BindCaptionEditor();
        _binding = false;
        RefreshControls();
    }

    /// <summary>
    /// Does nothing when the step is already selected, so reselecting the same step keeps its zoom
    /// and the caption box's undo history.
    /// </summary>
    void SetSelectedReplyStep(Guid? step)
    {
        if (_selectedId == step) return;
        _selectedId = step;
        ResetArtworkZoom();
        if (_caption.IsLoaded) _caption.ClearUndoRedoHistory();
    }

    /// <summary>
    /// Ignores ids without a row. The try/finally makes sure _binding is cleared even if
    /// BindCaptionEditor throws, otherwise later list selections would be ignored.
    /// </summary>
    void SelectReplyStep(Guid step)
    {
        if (!_captionRows.TryGetValue(step, out var row)) return;
        SetSelectedReplyStep(step);
        _binding = true;
        try
        {
            _steps.SelectedItem = row.Item;
            BindCaptionEditor();
        }
        finally { _binding = false; }
        _ = ShowArtworkAsync();
        RefreshControls();
    }

    void RefreshControls()
    {
        var selected = Selected is not null;
        // ready is false while busy, while a caption save is being resolved, or while reply text
        // is being committed.
        var ready = !_busy && !_resolvingCaptionSave && !_committingReplyText;
        (_steps.IsEnabled, _add.IsEnabled) = (ready, ready);
        // The caption box stays enabled without a selected step while a caption is being composed.
        _caption.IsEnabled = ready && (selected || _captionComposing);
        (_copy.IsEnabled, _share.IsEnabled, _export.IsEnabled) =
            (ready && selected, ready && selected, ready && selected);
        _save.IsEnabled = ready && !_captionComposing &&
            (CaptionChanged || _captionWrite is not null || _replyTextEdit is not null ||
                InspectorTextChanged);
        // The status line reports unsaved only for caption changes or a pending caption write, not
        // for reply text or inspector edits, even though those still enable Save.
        _captionStatus.Text = Text(CaptionChanged || _captionWrite is not null
            ? "ProjectDocumentTextUnsaved"
            : "ProjectDocumentTextSaved");
        RefreshArtworkControls();
        RefreshReplyHistoryControls();
        RefreshBackgroundEditor();
        RefreshScreenshotShareControls();
    }
    async void ChangeStep(object sender, SelectionChangedEventArgs args)
    {
        // Ignores events raised while binding, busy, resolving a save or dragging, as well as rows
        // without a Guid tag and reselecting the current step.
        if (_binding || _busy || _resolvingCaptionSave || _stepDrag is not null ||
            _steps.SelectedItem is not ListViewItem { Tag: Guid next } ||
            next == _selectedId) return;
        if (!_captionComposing && _replyTextEdit is null && !InspectorTextChanged &&
            _inspectorTextWrite is null)
            SelectReplyStep(next);
        else
        {
            // While edits are pending, the list is first put back on the current step, under
            // _binding, so it does not show the new step before those edits are finished.
            _binding = true;
            // With no selection this looks up Guid.Empty, finds no row, and gets a default tuple
            // whose Item is null, which clears the list selection.
            _steps.SelectedItem = _captionRows.GetValueOrDefault(_selectedId.GetValueOrDefault()).Item;
            _binding = false;
            // The await can let the window close or another operation start, so both are checked
            // again before moving to the new step.
            if (_captionComposing || !await FinishReplyTextAsync() ||
                _closed || _busy) return;
            SelectReplyStep(next);
        }
    }

    async void OnClosing(AppWindow sender, AppWindowClosingEventArgs args)
    {
        if (_closingAfterSave) return;
        args.Cancel = true;
        if (_busy || !await FinishReplyTextAsync() ||
            !await ResolveCaptionSaveAsync(true) || _closed) return;
        // After edits are resolved, a reply with no steps closes with saving, and otherwise the
        // window is handed to _showFloatingPreview instead of closing.
        if (_project.Manifest.Steps.Count == 0) await CloseSavingAsync();
        else _showFloatingPreview(this);
    }

    internal OpenedProject PreviewProject => _project;

    internal async Task<(bool Changed, string Status)> RotatePreviewLeftAsync(
        ScreenshotReplyPreviewSource source)
    {
        // The state is checked again after saving because the save awaits. The current status text
        // is returned so the caller can show it.
        if (_busy || _closed || !await SaveReplyEditsAsync() ||
            _closed || _busy)
            return (false, _status.Text);
        try
        {
            // Checks that the preview source still belongs to this project, then confirms its
            // contents to get the fingerprint passed to the rotation.
            source.RequireCurrent(_project);
            var fingerprint = await source.ConfirmContentsAsync(_lifetime.Token);
            var saved = await MutateReplyImageAsync(async token =>
                await _library.RotateScreenshotReplyStepImageLeftAsync(
                    _item, source.StepId, source.Step.ScreenshotFile, fingerprint, token),
                project => project.Manifest.Steps.Any(step => step.Id == source.StepId) ||
                        _captionComposing
                    ? source.StepId
                    : null);
            var changed = saved;
            // A failed save is recognised as a changed delivery only by comparing the status text
            // with the localized message, which then triggers a reopen.
            if (!changed && !_closed &&
                _status.Text == Text("ScreenshotDeliveryChanged"))
                await ReopenAfterPreviewSourceChangedAsync(source.StepId);
            return (changed, _status.Text);
        }
        catch (ScreenshotReplyDeliveryChangedException)
        {
            await ReopenAfterPreviewSourceChangedAsync(source.StepId);
            return (false, _status.Text);
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested)
        {
            return (false, _status.Text);
        }
    }

    /// <summary>
    /// A null target means the editor itself was asked for, and a step id means a specific step was
    /// requested. Returns true only after a successful reload and show.
    /// </summary>
    internal async Task<bool> ReopenReplyEditorAsync(Guid? target = null)
    {
        if (_closed) return false;
        if (_busy || _captionComposing || _resolvingCaptionSave)
        {
            // A hidden reply must not expose itself merely to explain that it is busy.
            if (target is null) ShowEditor();
            return false;
        }
        if (!await SaveReplyEditsAsync())
        {
            if (!_closed) ShowEditor();
            return false;
        }
        if (_closed || _busy) return false;
        _busy = true;
        RefreshControls();
        try
        {
            var opened = await _library.OpenScreenshotReplyAsync(_item, _lifetime.Token);
            if (_closed) return false;
            // Undo and redo snapshots describe the old steps and styles, so both lists are dropped
            // when the reloaded reply no longer matches.
            if (!ProjectLibrary.ScreenshotReplyStepsMatch(
                    _project.Manifest.Steps, opened.Manifest.Steps) ||
                    !SameReplyStyles(_project, opened))
            {
                _replyUndo.Clear();
                _replyRedo.Clear();
            }
            _project = opened;
            // If the requested step has been removed, for example by another edit of the same
            // reply, the previous selection is shown with a changed-delivery status and false is
            // returned.
            if (target is { } selected && !opened.Manifest.Steps.Any(step => step.Id == selected))
            {
                ShowProject(_selectedId);
                _status.Text = Text("ScreenshotDeliveryChanged");
                return false;
            }

            ShowProject(target ?? _selectedId);
            ShowEditor();
            return true;
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested)
        {
            return false;
        }
        catch (Exception error) when (
            error is IOException or InvalidDataException or UnauthorizedAccessException or
                InvalidOperationException or COMException
        )
        {
            if (!_closed)
            {
                _status.Text = Text("ScreenshotDeliveryChanged");
                if (target is null) ShowEditor();
            }
            return false;
        }
        finally
        {
            _busy = false;
            if (!_closed)
            {
                RefreshControls();
                // A CloseSavingAsync call that came in while busy only set _closeRequested, so the
                // close is retried here.
                if (_closeRequested) _ = CloseSavingAsync();
            }
        }
    }

    /// <summary>
    /// Returns whether the window ended up closed. While busy it only records the request and
    /// returns false.
    /// </summary>
    public async Task<bool> CloseSavingAsync()
    {
        if (_closed) return true;
        if (_busy)
        {
            _closeRequested = true;
            return false;
        }
        _closeRequested = false;
        if (await FinishReplyTextAsync() &&
            await ResolveCaptionSaveAsync(true) && !_closed)
        {
            // Set before Close so OnClosing lets this close through instead of cancelling it.
            _closingAfterSave = true;
            Close();
        }
        return _closed;
    }

    internal bool MatchesReply(ProjectLibraryItem item) =>
        ScreenshotLibraryQuery.IsSameReply(_item, item);

    internal void ShowEditor()
    {
        // Shows a hidden window, restores a minimized one, then brings it to the front.
        if (!AppWindow.IsVisible) AppWindow.Show(true);
        if (AppWindow.Presenter is OverlappedPresenter presenter
            && presenter.State == OverlappedPresenterState.Minimized)
            presenter.Restore();
        Activate();
    }

    /// <summary>
    /// On success _busy stays set and _trashInProgress is raised, so the caller must call
    /// CompleteTrash to release them. An already closed window counts as ready.
    /// </summary>
    internal async Task<bool> PrepareForTrashAsync()
    {
        if (_closed) return true;
        if (_busy || _stepDrag is not null || !await SaveReplyEditsAsync()) return false;
        if (_closed) return true;
        // Checked again because the save awaited, and a pending close request also refuses the
        // trash.
        if (_busy || _stepDrag is not null || _closeRequested) return false;
        _trashInProgress = true;
        _busy = true;
        RefreshControls();
        return true;
    }

    internal void CompleteTrash(bool moved)
    {
        // Does nothing unless PrepareForTrashAsync succeeded, so a stray call cannot clear someone
        // else's _busy.
        if (!_trashInProgress) return;
        _trashInProgress = false;
        _busy = false;
        if (_closed) return;
        if (moved)
        {
            // These edits targeted the removed step; do not attempt to resave it.
            _closingAfterSave = true;
            Close();
        }
        else
        {
            RefreshControls();
            if (_closeRequested) _ = CloseSavingAsync();
        }
    }

    /// <summary>
    /// The synchronous check that no edit, write, drag or operation is pending. Any one of these
    /// makes it false unless the window is already closed.
    /// </summary>
    internal bool CanCloseAfterSaving =>
        _closed || (!_busy && !_resolvingCaptionSave && !_captionComposing &&
            _captionWrite is null && _stepDrag is null && _replyTextEdit is null &&
            !_committingReplyText && _inspectorTextWrite is null && !InspectorTextChanged &&
            !CaptionChanged);

    /// <summary>
    /// Flushes pending text and caption edits without closing, and fails while busy or dragging.
    /// </summary>
    internal async Task<bool> SaveBeforeClosingAsync() =>
        _closed ||
        (!_busy && _stepDrag is null && await FinishReplyTextAsync() &&
            await ResolveCaptionSaveAsync(true));

    MenuFlyout BuildStepMenu(Guid id, int index)
    {
        var menu = new MenuFlyout();
        // Move up is disabled for the first step and move down for the last, based on the step
        // count when the menu is built.
        var moveUp = new MenuFlyoutItem { Text = Text("ScreenshotMoveUp"), IsEnabled = index > 0 };
        moveUp.Click += async (_, _) => await EditStepAsync(
            id, token => _library.MoveScreenshotStepUpAsync(_item, id, token));
        var moveDown = new MenuFlyoutItem
        {
            Text = Text("ScreenshotMoveDown"), IsEnabled = index + 1 < _project.Manifest.Steps.Count
        };
        moveDown.Click += async (_, _) => await EditStepAsync(
            id, token => _library.MoveScreenshotStepDownAsync(_item, id, token));
        var remove = new MenuFlyoutItem { Text = Text("ScreenshotRemoveStep") };
        remove.Click += async (_, _) => await EditStepAsync(
            id, token => _library.RemoveScreenshotStepAsync(_item, id, token));
        menu.Items.Add(moveUp);
        menu.Items.Add(moveDown);
        menu.Items.Add(remove);
        AddScreenshotStepShareOptions(menu, id);
        return menu;
    }

    /// <summary>
    /// The selector always returns the edited id, whether or not the edit kept that step.
    /// </summary>
    async Task EditStepAsync(Guid id, Func<CancellationToken, Task<OpenedProject>> edit)
    {
        if (!await SaveReplyEditsAsync() || _closed) return;
        await MutateAsync(edit, _ => id);
    }

    internal Task AddAsync() => AddAsync(null);

    internal async Task AddAsync(Func<Task<ScreenshotSelection>>? pickRegion)
    {
        if (!await SaveReplyEditsAsync() || _closed || _busy) return;
        // Visibility is recorded before the append, and decides afterwards whether to activate the
        // editor or show the floating preview.
        var editorVisible = AppWindow.IsVisible &&
            AppWindow.Presenter is not OverlappedPresenter
            {
                State: OverlappedPresenterState.Minimized
            };
        Guid? appendedId = null;
        if (await MutateAsync(
                token => new ScreenshotAppend(this, pickRegion).AppendAsync(token), project =>
        {
            // Finds the new step only while _project still holds the project from before the
            // append. Example: old steps A and B with new A, B, C picks C. With no new step
            // appendedId stays null, the old selection is kept, and nothing is activated.
            appendedId = project.Manifest.Steps
                .LastOrDefault(step => _project.Manifest.Steps.All(existing =>
                    existing.Id != step.Id))?.Id;
            return appendedId ?? _selectedId;
        }) && appendedId is { } selected && !_closed)
        {
            if (editorVisible) Activate();
            else _showFloatingPreview(this);
        }
    }

    async Task<bool> ShowScreenshotSaveRetryAsync()
    {
        // Records whether the window was hidden or minimized so that the same state can be put
        // back after the retry prompt.
        var wasHidden = !AppWindow.IsVisible;
        var minimized = AppWindow.Presenter is OverlappedPresenter
        {
            State: OverlappedPresenterState.Minimized
        } presenter ? presenter : null;
        ShowingCaptureSaveRetry = true;
        try
        {
            if (wasHidden) AppWindow.Show(true);
            minimized?.Restore();
            Activate();
            return await ScreenshotCaptureSave.ConfirmRetryAsync(
                Content?.XamlRoot, key => Text(key));
        }
        finally
        {
            ShowingCaptureSaveRetry = false;
            // Unless the window closed meanwhile, it is minimized or hidden again as it was before
            // the prompt.
            if (!_closed)
            {
                minimized?.Minimize();
                if (wasHidden) AppWindow.Hide();
            }
        }
    }

    void RequireScrollingCaptureAccess()
    {
        // Throws when the screenshot pro access is no longer available.
        if (!HasScreenshotProAccess())
            throw new ExportEntitlementChangedException();
    }

    Task<bool> MutateReplyImageAsync(
        Func<CancellationToken, Task<SavedScreenshotReplySteps>> edit,
        Func<OpenedProject, Guid?> select)
    {
        // The closure keeps the saved steps so MutateAsync can read them through
        // readCommittedSteps. This value is null until the edit returns.
        SavedScreenshotReplySteps? committed = null;
        return MutateAsync(async token =>
        {
            committed = await edit(token);
            return committed.Project;
        }, select, readCommittedSteps: () => committed);
    }

    void InitializeReplyHistory(Panel toolbar, UIElement root)
    {
        _undoReply = ReplyIconButton("ScreenshotUndo", "\uE7A7",
            () => RestoreReplyHistoryAsync(redo: false));
        _redoReply = ReplyIconButton("ScreenshotRedo", "\uE7A6",
            () => RestoreReplyHistoryAsync(redo: true));
        toolbar.Children.Add(_undoReply);
        toolbar.Children.Add(_redoReply);
        // Ctrl+Z undoes, and both Ctrl+Shift+Z and Ctrl+Y redo.
        AddHistoryAccelerator(root, VirtualKey.Z, VirtualKeyModifiers.Control, redo: false);
        AddHistoryAccelerator(root, VirtualKey.Z,
            VirtualKeyModifiers.Control | VirtualKeyModifiers.Shift, redo: true);
        AddHistoryAccelerator(root, VirtualKey.Y, VirtualKeyModifiers.Control, redo: true);
    }

    void RefreshReplyHistoryControls()
    {
        // History buttons are unavailable during busy work, save resolution, text commits or a
        // background preview.
        var available = !_busy && !_resolvingCaptionSave && !_committingReplyText &&
            _backgroundPreview is null;
        // Undo is also offered for unsaved caption, reply text or inspector edits, while redo is
        // blocked whenever any of these are pending.
        _undoReply.IsEnabled = available &&
            (_replyUndo.Count > 0 || CaptionChanged || _replyTextEdit is not null ||
                InspectorTextChanged);
        _redoReply.IsEnabled = available &&
            !CaptionChanged && _replyTextEdit is null && !InspectorTextChanged &&
            _replyRedo.Count > 0;
    }

    ReplyRevision CurrentReplyRevision(Guid? styleStep = null)
    {
        // ToArray copies the step list, so later manifest changes do not alter the snapshot.
        var steps = _project.Manifest.Steps.ToArray();
        var selected = _selectedId;
        var mark = _markId;
        StyleRevision? styling = null;
        if (styleStep is { } id)
        {
            var style = _project.ScreenshotStyle(id);
            var file = _project.Manifest.Steps.FirstOrDefault(step => step.Id == id)?.ScreenshotFile;
            // Styling is recorded only for the given step, and the artwork fingerprint only when
            // that step is the selected one.
            styling = new StyleRevision(id, style, file, id == _selectedId ? _artworkFingerprint : null);
        }
        return new ReplyRevision(steps, selected, mark, styling, null);
    }

    static void PushReplyHistory(List<ReplyRevision> history, ReplyRevision revision)
    {
        // The history is bounded: once it holds MaximumReplyHistory entries, the oldest at index 0
        // is dropped before the new one is added.
        if (history.Count == MaximumReplyHistory) history.RemoveAt(0);
        history.Add(revision);
    }

    async Task RestoreReplyHistoryAsync(bool redo)
    {
        if (!await SaveReplyEditsAsync() || _closed || _busy) return;
        var history = redo ? _replyRedo : _replyUndo;
        if (history.Count == 0) return;
        var target = history[^1];
        if (target.Styling is not null && !await RequireBackgroundAccessAsync()) return;
        // The awaits above allow another restore to run, so the same target must still be on top
        // of the same list.
        if (_closed || _busy || history.Count == 0 || !ReferenceEquals(history[^1], target))
            return;
        // The reverse snapshot takes the target's artwork and, when both have styling, its
        // fingerprint, so it describes the state that the restore writes over.
        var before = CurrentReplyRevision(target.Styling?.Step) with { Artwork = target.Artwork };
        if (before.Styling is not null && target.Styling is not null)
            before = before with
            {
                Styling = before.Styling with { Fingerprint = target.Styling.Fingerprint }
            };
        // Plain snapshots restore the step list, and styled snapshots save the step style back
        // from the current style to the target style.
        if (await MutateAsync(token => target.Styling is not { } styling
                ? _library.RestoreScreenshotReplyStepsAsync(
                    _item, before.Steps, target.Steps, token, target.Artwork)
                : _library.SaveScreenshotReplyStyleAsync(
                    _item, styling.Step, before.Styling!.Style, styling.Style,
                    CanEditBackground, token, default(ReadOnlyMemory<byte>),
                    styling.ScreenshotFile, styling.Fingerprint),
            _ =>
            {
                _markId = target.Mark;
                return target.Step;
            }, false, target.Styling?.Step, null))
        {
            // The entry is popped and its reverse pushed only after the restore succeeds, so a
            // failed restore leaves both lists unchanged.
            history.RemoveAt(history.Count - 1);
            PushReplyHistory(redo ? _replyUndo : _replyRedo, before);
            if (!_closed) RefreshControls();
        }
    }

    /// <summary>
    /// True when the inspector's input text differs from the text recorded in its mark.
    /// </summary>
    bool InspectorTextChanged =>
        _inspectorTextEdit is { } edit && edit.Input.Text != edit.Mark.Text;
}
