/*
 * Gathers small window handlers: the `ArtworkGesture` record, text-then-caption finishing, copy
 * and share shortcuts, close teardown, and committing text typed in the inspector.
 */
using Microsoft.UI.Xaml;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

internal sealed partial class ScreenshotReplyWindow
{
    private sealed record ArtworkGesture(
        uint Pointer, CaptureStep Step, ScreenshotTool Tool, LogicalPoint Start,
        LogicalPoint Current, StepAnnotation Mark, AnnotationCanvasOperation Operation,
        ProjectFileFingerprint Fingerprint);

    /// <summary>
    /// The caption is resolved only when finishing the reply text returns true.
    /// </summary>
    private async Task FinishReplyTextAndCaptionAsync()
    {
        if (await FinishReplyTextAsync())
        {
            await ResolveCaptionSaveAsync();
        }
    }

    private Task CopyFromEditorAsync() => ShareFromEditorAsync(ScreenshotShareAction.Copy);
    private Task ShareToSystemFromEditorAsync() => ShareFromEditorAsync(ScreenshotShareAction.System);

    private void HandleWindowClosed(object _, WindowEventArgs __)
    {
        // `_closed` is set before teardown, so async continuations still running see the window as
        // closed. `_lifetime` is cancelled before it is disposed.
        _closed = true;
        ClearStepDrag();
        CancelBackgroundPreview();
        _captionTimer.Stop();
        _lifetime.Cancel();
        _lifetime.Dispose();
    }

    private bool IsSelectedAnnotation(StepAnnotation item) => _markId is { } id && item.Id == id;
    private bool IsSelectedMark(StepAnnotation mark) => _markId is { } id && mark.Id == id;

    private async Task<bool> WriteInspectorTextAsync(InspectorTextEdit draft, string text)
    {
        // Yielding lets the caller continue before the update starts.
        await Task.Yield();
        try
        {
            return await UpdateReplyMarkAsync(
                draft.Step, draft.Mark, draft.Mark with { Text = text }, draft.Fingerprint);
        }
        finally
        {
            _inspectorTextWrite = null;
            if (!_closed)
            {
                RefreshControls();
            }
        }
    }
}
