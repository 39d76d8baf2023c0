/*
 * Keeps the reply window's caption editor in step with per-step drafts and writes changed drafts
 * to the project library, one write at a time. Text edits go through AcceptCaptionInput into the
 * draft store and re-arm a timer. SaveCaptionAsync funnels into StartCaptionWrite, which snapshots
 * the drafts and reuses any write already in flight. When a write finishes, the saved drafts are
 * accepted, undo/redo history is adjusted, and the returned project is applied, either by
 * rebuilding the view or by refreshing caption rows and the editor. A failed write records the
 * error and shows it in the status line, and no further saves are scheduled until the error is
 * cleared.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.UI;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.Win32;
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Storage;

namespace ValteVik.Windows;

internal sealed partial class ScreenshotReplyWindow : Window
{
    internal bool ShowingCaptureSaveRetry { get; private set; }
    private void AcceptCaptionInput(CaptureStep composedStep = null)
    {
        // Returns at once while the box is being set from code, after close, or mid-composition,
        // so those changes are never taken as user edits.
        if (_binding || _closed || _captionComposing ||
            (composedStep ?? Selected) is not { } step) return;
        var caption = ScreenshotReplyCaptionDraft.Normalize(_caption.Text);
        // Nothing new is recorded here; the timer is only re-armed, which restarts it if other
        // drafts are still unsaved.
        if (caption == ScreenshotReplyCaptionDraft.Normalize(CaptionFor(step)))
        {
            ScheduleCaptionSave();
            return;
        }
        // Over-long text is written back truncated under _binding, so the reentrant call returns
        // early. The caret is clamped, e.g. a caret at 120 in text cut to 100 lands at 100.
        var limited = ScreenshotReplyCaptionDraft.Limit(caption);
        if (limited != caption)
        {
            var caret = _caption.SelectionStart;
            _binding = true;
            try
            {
                _caption.Text = limited;
                _caption.Select(Math.Min(caret, _caption.Text.Length), 0);
            }
            finally
            {
                _binding = false;
            }
            caption = limited;
        }
        // The draft keeps the step's stored caption, the new text, and the caption currently being
        // written for that step, if a write is in flight.
        _captionDrafts.Set(step.Id, step.Caption, caption, _writingCaptions?.GetValueOrDefault(step.Id));
        // The error must be cleared before ScheduleCaptionSave, which refuses to start the timer
        // while one is set; the old error is kept so its message can be removed.
        var previousError = _captionSaveError;
        _captionSaveError = null;
        ScheduleCaptionSave();
        DispatcherQueue.TryEnqueue(new(() =>
        {
            if (_closed) return;
            // The status is cleared only if it still shows the old error's text and no new error
            // has arrived since.
            if (previousError is not null && _captionSaveError is null &&
                _status.Text == CaptionSaveErrorText(previousError))
                _status.Text = string.Empty;
            if (_project.Manifest.Steps.FirstOrDefault(value => value.Id == step.Id) is { } current)
                UpdateCaptionRow(current);
            RefreshControls();
        }));
    }
    private void ScheduleCaptionSave()
    {
        _captionTimer.Stop();
        // The timer runs only with unsaved drafts and nothing blocking: no composition, no
        // resolution in progress, no recorded error.
        if (CaptionChanged && !_closed && !_captionComposing && !_resolvingCaptionSave &&
            _captionSaveError is null) _captionTimer.Start();
    }
    private void UpdateCaptionRow(CaptureStep step)
    {
        if (!_captionRows.TryGetValue(step.Id, out var row)) return;
        var text = CaptionFor(step);
        var has = !string.IsNullOrWhiteSpace(text);
        row.Text.Text = text;
        row.Text.Visibility = has ? Visibility.Visible : Visibility.Collapsed;
        AutomationProperties.SetName(row.Item,
            has ? $"{row.AccessibleName}. {text}" : row.AccessibleName);
    }
    private async Task<bool> SaveCaptionAsync(bool resolving = false)
    {
        // While a resolution is running, only the resolving caller may save.
        if (_captionComposing || _busy || _closed || (_resolvingCaptionSave && !resolving)) return false;
        // Edits made during a write leave CaptionChanged true, so this loops until no write is
        // pending and nothing is unsaved; any failed pass returns false.
        while (_captionWrite is not null || CaptionChanged)
        {
            if (!await StartCaptionWrite()) return false;
            if (_closed || _captionComposing) return false;
        }
        return true;
    }
    private Task<bool> StartCaptionWrite()
    {
        // Reusing the in-flight task keeps writes to one at a time.
        if (_captionWrite is not null) return _captionWrite;
        _captionTimer.Stop();
        _writingCaptions = _captionDrafts.Snapshot();
        return _captionWrite = WriteCaptionsAsync(_writingCaptions);
    }
    private async Task<bool> WriteCaptionsAsync(
        Dictionary<Guid, ScreenshotReplyCaptionDraft> writing)
    {
        // Yielding makes sure StartCaptionWrite has stored the task before the finally block nulls
        // it; otherwise a synchronous finish would leave a completed task stored and the save loop
        // would never end.
        await Task.Yield();
        try
        {
            if (_closed) return false;
            var result = await _library.SaveScreenshotReplyCaptionsAsync(
                _item, writing, _lifetime.Token);
            if (_closed) return false;
            _captionDrafts.AcceptSaved(result.Project.Manifest.Steps.Where(step =>
                writing.ContainsKey(step.Id)));
            // If the window's steps or styles differ from what the library treated as previous,
            // the existing undo/redo entries no longer fit and are dropped.
            if (!ProjectLibrary.ScreenshotReplyStepsMatch(_project.Manifest.Steps, result.PreviousSteps) ||
                !SameReplyStyles(_project, result.Project))
            {
                _replyUndo.Clear(); _replyRedo.Clear();
            }
            // Only a save that really changed steps adds an undo entry, focused on the lone edited
            // step or else the selection.
            if (!ProjectLibrary.ScreenshotReplyStepsMatch(result.PreviousSteps, result.Project.Manifest.Steps))
            {
                var focus = writing.Count == 1 ? writing.Keys.Single() : _selectedId;
                PushReplyHistory(_replyUndo, new ReplyRevision(result.PreviousSteps, focus, _markId));
                _replyRedo.Clear();
            }
            ClearCaptionSaveError();
            ApplyCaptionProject(result.Project);
            await _refreshLibrary();
            return true;
        }
        catch (OperationCanceledException) when (_closed || _lifetime.IsCancellationRequested)
        {
            return false;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException
                                         or InvalidDataException or InvalidOperationException
                                         or JsonException)
        {
            if (!_closed)
            {
                _captionSaveError = error;
                _status.Text = CaptionSaveErrorText(error);
            }
            return false;
        }
        finally
        {
            // Re-arming here picks up edits typed during the write, unless an error was just
            // recorded.
            _captionWrite = null;
            _writingCaptions = null;
            if (!_closed)
            {
                ScheduleCaptionSave();
                RefreshControls();
            }
        }
    }
    private void ApplyCaptionProject(OpenedProject updated)
    {
        var previous = _project;
        _project = updated;
        var before = previous.Manifest.Steps;
        var after = updated.Manifest.Steps;
        // The new steps get the old captions copied in, so a change to captions alone counts as
        // unchanged structure.
        var structureUnchanged = before.Count == after.Count &&
            ProjectLibrary.ScreenshotReplyStepsMatch(before, after.Select(
                (step, index) => step with { Caption = before[index].Caption }).ToArray()) &&
            SameReplyStyles(previous, updated);
        if (!structureUnchanged && !_captionComposing)
        {
            ShowProject(_selectedId);
            return;
        }
        // During composition a full rebuild would disrupt the editor, so it is marked for later
        // and rows are updated in place.
        _captionNeedsLayoutRefresh |= !structureUnchanged;
        foreach (var step in after) UpdateCaptionRow(step);
        if (!_captionComposing) BindCaptionEditor();
    }
    /// <summary>
    /// True when both have the same number of styles and every key maps to an equal value.
    /// </summary>
    private static bool SameReplyStyles(OpenedProject previous, OpenedProject updated) =>
        previous.ScreenshotStyles.Count == updated.ScreenshotStyles.Count &&
        previous.ScreenshotStyles.All(pair =>
            updated.ScreenshotStyles.GetValueOrDefault(pair.Key) == pair.Value);
    private void BindCaptionEditor()
    {
        var caption = Selected is { } selected ? CaptionFor(selected) : string.Empty;
        // Skipping equal text avoids resetting the caret and the box's undo history.
        if (ScreenshotReplyCaptionDraft.Normalize(_caption.Text) ==
            ScreenshotReplyCaptionDraft.Normalize(caption)) return;
        // The prior flag is restored rather than false, because this can run while a binding is
        // already in progress.
        var wasBinding = _binding;
        _binding = true;
        try
        {
            _caption.Text = caption;
            // Clearing undo stops the box's own undo from restoring another step's caption.
            if (_caption.IsLoaded) _caption.ClearUndoRedoHistory();
        }
        finally
        {
            _binding = wasBinding;
        }
    }
    /// <summary>
    /// Conflict exceptions get their own message key; all other failures share the archive message.
    /// </summary>
    private string CaptionSaveErrorText(Exception error) => Text(
        error is ScreenshotReplyCaptionConflictException
            ? "ScreenshotCaptionConflict"
            : "ScreenshotArchiveFailed");
    private void ClearCaptionSaveError()
    {
        var error = _captionSaveError;
        if (error is null)
            return;
        if (_status.Text == CaptionSaveErrorText(error)) _status.Text = string.Empty;
        _captionSaveError = null;
    }
}
