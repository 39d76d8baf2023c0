/*
 * Handles three reply-window interactions: restyling reply text on the canvas, confirming a
 * multi-shot copy, and resolving a failed caption save. ApplyReplyCanvasStyleAsync either restyles
 * the open inline edit or writes the changed mark through UpdateReplyMarkAsync, then keeps the
 * style as the default for new text. ResolveCaptionSaveAsync loops while the window is open: it
 * shows a conflict or failure dialog, applies the choice, and retries SaveCaptionAsync until a
 * save succeeds, the user cancels, or no error is left. The _resolvingCaptionSave flag blocks
 * reentry for the whole loop and is reset in finally.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Contracts;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

internal sealed partial class ScreenshotReplyWindow
{
    private async Task ApplyReplyCanvasStyleAsync(ReplyStyleTarget target, double? size = null, uint? color = null)
    {
        // A call is ignored while busy, while reply text is being committed, or when its target is
        // no longer the current one, so a late picker event can't restyle a different mark.
        if (_busy || _committingReplyText || CurrentReplyStyleTarget() != target) return;
        CanvasTextStyle current = ReplyStyle(target);
        // Only the given parts change; passing size 24 with no color keeps the current color.
        var style = new CanvasTextStyle(size ?? current.FontSize, color ?? current.Color);
        if (style != current)
        {
            // An inline edit only takes the new style in its record copy, and no mark is written
            // here.
            if (target.Inline && _replyTextEdit is { } edit)
            {
                _replyTextEdit = edit with { Style = style };
            }
            else if (target.Mark is { } mark && Selected is { } selected &&
                !await UpdateReplyMarkAsync(selected, mark, mark with { FontSize = style.FontSize, ColorHex = style.Color }, target.Fingerprint))
            {
                // When the mark update fails, the canvas is redrawn from the stored style and the
                // defaults for new text stay unchanged.
                RefreshReplyCanvasStyle();
                return;
            }

            // Step-number marks never change the size and color used for new text.
            if (target.Mark?.Kind != AnnotationKind.StepNumber)
            {
                _newTextSize = style.FontSize;
                _newTextColor = style.Color;
            }
        }
        RefreshReplyCanvasStyle();
    }

    private async Task<bool> ConfirmCopyReplyAsync(Window owner, int count)
    {
        // Without a XamlRoot no dialog can be shown, so the copy counts as declined.
        XamlRoot? root = owner.Content?.XamlRoot;
        if (root is null) return false;
        string title = Text("ScreenshotCopyReply");
        var dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = title,
            Content = Text(count == 1 ? "ScreenshotShotCountOne" : "ScreenshotShotCount", count),
            PrimaryButtonText = title,
            CloseButtonText = Text("LibraryCancel"),
            DefaultButton = ContentDialogButton.Close
        };
        // Only the primary button confirms; Close, which is the default, or dismissing returns
        // false.
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    private async Task<bool> ResolveCaptionSaveAsync(bool closing = false)
    {
        // Returns false without any dialog when a resolution is already running, the window is
        // busy, or a caption is being composed.
        if (_resolvingCaptionSave || _busy || _captionComposing) return false;
        _resolvingCaptionSave = true;
        RefreshControls();
        try
        {
            while (!_closed)
            {
                if (_captionSaveError is null) return false;
                // Unless the window is closing, only conflicts prompt; other save errors stay
                // pending.
                if (!closing && _captionSaveError is not ScreenshotReplyCaptionConflictException) return false;
                ShowEditor();
                // If the window isn't visible after ShowEditor, no dialog can be shown.
                if (Content?.XamlRoot is not { IsHostVisible: true }) return false;

                if (_captionSaveError is ScreenshotReplyCaptionConflictException conflict)
                {
                    // A null saved caption means the step is gone from the current project; the
                    // primary button text is then empty, so only discard and cancel are offered.
                    string? savedCaption = conflict.Current.Manifest.Steps.FirstOrDefault(step => step.Id == conflict.StepId)?.Caption;
                    string mine = _captionDrafts.TextFor(conflict.StepId) ?? "";
                    var dialog = new ContentDialog
                    {
                        XamlRoot = Content.XamlRoot,
                        Title = Text("ScreenshotCaptionConflict"),
                        Content = new ScrollViewer
                        {
                            MaxHeight = 260,
                            Content = new TextBlock
                            {
                                Text = savedCaption is null ? Text("ScreenshotCaptionRemoved", mine) : Text("ScreenshotCaptionCompare", savedCaption, mine),
                                TextWrapping = TextWrapping.Wrap,
                                MaxWidth = 440,
                                IsTextSelectionEnabled = true
                            }
                        },
                        PrimaryButtonText = savedCaption is null ? "" : Text("ScreenshotCaptionKeepMine"),
                        SecondaryButtonText = Text(savedCaption is null ? "ScreenshotCaptionDiscardOne" : "ScreenshotCaptionUseSaved"),
                        CloseButtonText = Text("LibraryCancel"),
                        DefaultButton = ContentDialogButton.Close
                    };
                    ContentDialogResult choice = await dialog.ShowAsync();
                    if (choice == ContentDialogResult.None) return false;
                    // Passes whether the user chose to keep their draft, with the normalized saved
                    // caption or null when the step was removed.
                    _captionDrafts.Resolve(conflict.StepId, savedCaption is null ? null : ScreenshotReplyCaptionDraft.Normalize(savedCaption), choice == ContentDialogResult.Primary);
                    ClearCaptionSaveError();
                    ApplyCaptionProject(conflict.Current);
                    // Undo and redo are cleared after the current project is applied, so they
                    // don't replay edits against replaced state.
                    _replyUndo.Clear();
                    _replyRedo.Clear();
                }
                else
                {
                    // Any other save error offers Retry, the default, or discarding all unsaved
                    // captions.
                    var dialog = new ContentDialog
                    {
                        XamlRoot = Content.XamlRoot,
                        Title = Text("ProjectDocumentTextFailedTitle"),
                        Content = new TextBlock
                        {
                            Text = Text("ProjectDocumentTextFailedDetail", _project.Manifest.Name, _captionSaveError.Message),
                            TextWrapping = TextWrapping.Wrap,
                            MaxWidth = 440
                        },
                        PrimaryButtonText = Text("ProjectDocumentTextRetry"),
                        SecondaryButtonText = Text("ProjectDocumentTextDiscard"),
                        CloseButtonText = Text("LibraryCancel"),
                        DefaultButton = ContentDialogButton.Primary
                    };
                    ContentDialogResult choice = await dialog.ShowAsync();
                    if (choice == ContentDialogResult.None) return false;
                    if (choice == ContentDialogResult.Secondary)
                    {
                        // Discarding drops every draft, redraws each caption row from the
                        // manifest, and reports success without saving.
                        _captionDrafts.Clear();
                        ClearCaptionSaveError();
                        foreach (CaptureStep step in _project.Manifest.Steps) UpdateCaptionRow(step);
                        BindCaptionEditor();
                        return true;
                    }
                }

                // If this save doesn't succeed, the loop checks _captionSaveError again and
                // prompts for it.
                if (await SaveCaptionAsync(resolving: true)) return true;
            }
            return false;
        }
        catch (Exception exception) when (exception is InvalidOperationException or COMException)
        {
            // These two exception kinds from dialogs or XAML end resolution as unresolved.
            return false;
        }
        finally
        {
            _resolvingCaptionSave = false;
            // Controls are refreshed only while the window is still open.
            if (!_closed) RefreshControls();
        }
    }
}
