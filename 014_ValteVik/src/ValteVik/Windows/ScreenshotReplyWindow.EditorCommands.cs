/*
 * Wires the screenshot reply editor's commands: tool buttons and keyboard shortcuts, undo and
 * redo, mark removal, and per-row move and remove actions. Several handlers first commit any
 * pending reply text, or skip when a reply text field has focus, so that shortcuts don't take keys
 * meant for typing. ScreenshotAppend picks a region, saves it as a new step and remembers that
 * step's id for selection. ReplyMarkStyle applies style edits to one mark against a captured file
 * version and updates the window's defaults for new marks.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using global::Windows.System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using ValteVik.Contracts;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;

namespace ValteVik.Windows;

internal sealed partial class ScreenshotReplyWindow : Window
{
    /// <summary>
    /// Saves only after pending reply text is committed and the selected step has a custom crop,
    /// and switches back to the Select tool only when the save reports success.
    /// </summary>
    private async void FinishCropEdit()
    {
        if (await FinishReplyTextAsync() &&
            Selected is { CustomCrop: not null } step &&
            await SaveArtworkAsync(step, null, step.Annotations, null, null))
        {
            SelectArtworkTool(ScreenshotTool.Select);
        }
    }

    private async void OnRemoveMarkInvoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        // Leaving args.Handled false while a text field has focus lets the key reach the text
        // editor.
        if (!_removeMark.IsEnabled || ReplyTextFieldFocused())
            return;
        args.Handled = true;
        await RemoveReplyMarkAsync();
    }

    private void AddArtworkToolButton(ToggleButton button, ScreenshotTool tool, KeyboardAccelerator accelerator)
    {
        button.Click += async (_, _) =>
        {
            // Sets the toggle to match the current tool, so the button stays correct if committing
            // the text fails and the tool doesn't change.
            button.IsChecked = _tool == tool;
            if (await FinishReplyTextAsync())
                SelectArtworkTool(tool);
        };
        accelerator.Invoked += (_, args) =>
        {
            // Unlike a click, the shortcut does nothing while a reply text edit is open instead of
            // trying to commit it.
            if (!button.IsEnabled || ReplyTextFieldFocused() || _replyTextEdit is not null)
                return;
            args.Handled = true;
            SelectArtworkTool(tool);
        };
    }

    private void AddScreenshotRowCommands(Guid id, ButtonBase moveUp, ButtonBase moveDown, ButtonBase remove)
    {
        // Each button captures its step id, and the boolean selects the direction: true moves the
        // step up, false moves it down.
        moveUp.Click += async (_, _) =>
            await EditStepAsync(id, token => _library.MoveScreenshotReplyStepAsync(_item, id, true, token));
        moveDown.Click += async (_, _) =>
            await EditStepAsync(id, token => _library.MoveScreenshotReplyStepAsync(_item, id, false, token));
        remove.Click += async (_, _) =>
            await EditStepAsync(id, token => _library.RemoveScreenshotReplyStepAsync(_item, id, token));
    }

    private async Task UndoReply()
        => await RestoreReplyHistoryAsync(false);

    private async Task RedoReply()
        => await RestoreReplyHistoryAsync(true);

    private void AddHistoryAccelerator(UIElement root, VirtualKey key, VirtualKeyModifiers modifiers, bool redo)
    {
        KeyboardAccelerator accelerator = new() { Key = key, Modifiers = modifiers };
        accelerator.Invoked += async (_, args) =>
        {
            // Ignored while busy, after close, while the matching undo or redo button is disabled,
            // or while typing.
            if (_busy || _closed || !(redo ? _redoReply : _undoReply).IsEnabled || ReplyTextFieldFocused())
                return;
            args.Handled = true;
            await RestoreReplyHistoryAsync(redo);
        };
        root.KeyboardAccelerators.Add(accelerator);
    }

    private sealed class ScreenshotAppend(ScreenshotReplyWindow window, Func<Task<ScreenshotSelection>>? pickRegion)
    {
        /// <summary>
        /// Set only after a save succeeds, so SelectedIdAfter falls back to the window's selection
        /// when the pick is cancelled or the save returns null.
        /// </summary>
        private Guid? _appendedId;

        public async Task<OpenedProject> AppendAsync(CancellationToken token)
        {
            // A picker given to this instance takes precedence over the window's default, and a
            // null selection leaves the project unchanged.
            ScreenshotSelection selection = await (pickRegion ?? window._pickRegion)();
            if (selection is null)
                return window._project;
            // The id is created before the save and passed to the library, so the new step can be
            // selected afterwards.
            Guid stepId = Guid.NewGuid();
            DateTimeOffset capturedAt = DateTimeOffset.UtcNow;
            // A save can be retried through the retry prompt, but only while the window is open
            // and not closing. Scrolling captures also pass the access-check callback.
            OpenedProject project = await ScreenshotCaptureSave.RunAsync(
                selection.IsScrolling,
                () => window._library.AppendScreenshotReplyAsync(
                    window._item,
                    selection.Png,
                    selection.Region,
                    capturedAt,
                    token,
                    selection.IsScrolling ? new Action(window.RequireScrollingCaptureAccess) : null,
                    stepId),
                window.ShowScreenshotSaveRetryAsync,
                token,
                () => !window._closed && !window._closeRequested);
            if (project is null)
                return window._project;
            _appendedId = stepId;
            return project;
        }

        public Guid? SelectedIdAfter(OpenedProject project) => _appendedId ?? window._selectedId;
    }

    private sealed class ReplyMarkStyle(ScreenshotReplyWindow window, CaptureStep step, StepAnnotation mark, ProjectFileFingerprint version)
    {
        /// <summary>
        /// Only the default for new marks changes, and the width setter returns an already
        /// completed task.
        /// </summary>
        public void SetNewMarkColor(uint color) => window._newMarkColor = color;

        public Task SetNewMarkWidth(double value)
        {
            window._newMarkWidth = value;
            return Task.CompletedTask;
        }

        public Task SetFontSize(double size)
            => window.UpdateReplyMarkAsync(step, mark, mark with { FontSize = size }, version);

        public Task SetTextSize(double size)
            => window.UpdateReplyMarkAsync(step, mark, mark with { FontSize = size }, version);

        public Task ConfirmRedaction() => window.ConfirmRedactionAsync(step, mark);

        public async void SetColor(uint color)
        {
            // The default colour follows the mark only when the update succeeds against the
            // captured version.
            if (await window.UpdateReplyMarkAsync(step, mark, mark with { ColorHex = color }, version))
                window._newMarkColor = color;
        }

        public async Task SetWidth(double value)
        {
            if (await window.UpdateReplyMarkAsync(step, mark, mark with { LineWidth = value }, version))
                window._newMarkWidth = value;
        }
    }
}
