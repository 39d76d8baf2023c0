/*
 * Manages a screenshot reply window's background changes, the inline text editor on the artwork
 * canvas, the reply style bar and the autosaving caption editor. A background change saves pending
 * caption text, then writes the new style through the library, and rolls the preview back whenever
 * that write does not commit. Inline text opens in ShowReplyCanvasText, follows scrolling and
 * resizing through PositionReplyCanvasText, and ends in FinishReplyTextAsync, which adds or
 * updates a mark. The style bar finds its target through CurrentReplyStyleTarget and writes
 * through ApplyReplyCanvasStyleAsync. Shared flags such as _busy, _committingReplyText,
 * _resolvingCaptionSave and _closed gate every path, and a one-shot timer debounces caption saves.
 */
using System.Buffers;
using System.Security.Cryptography;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using WindowsText = global::Windows.Globalization.Language;

namespace ValteVik.Windows;

internal sealed partial class ScreenshotReplyWindow
{
    /// <summary>
    /// Returns without doing anything while another operation runs or when the step, file and
    /// expected style no longer match the background being edited.
    /// </summary>
    private async Task ApplyBackgroundAsync(Guid step, string screenshotFile, ScreenshotReplyStyle expected,
        ScreenshotReplyStyle updated, ReadOnlyMemory<byte> wallpaper = default)
    {
        if (_busy || _resolvingCaptionSave || !IsBackgroundTarget(step, screenshotFile, expected)) return;
        // The fingerprint is read before any await, so the save uses the media that was shown when
        // the change began.
        var media = _artworkFingerprint;
        var committed = false;
        try
        {
            // Returning here still runs the finally block, so a preview for an unchanged style or
            // a refused access request is rolled back too.
            if (media is null || updated == expected ||
                !await RequireBackgroundAccessAsync().ConfigureAwait(true)) return;
            // The caption is saved first, and the target is checked again because the user can
            // change the selection during these awaits.
            if (!await SaveCaptionAsync(false).ConfigureAwait(true) ||
                !IsBackgroundTarget(step, screenshotFile, expected)) return;
            committed = await MutateAsync(
                token => _library.SaveScreenshotReplyStyleAsync(
                    _item, step, expected, updated, CanEditBackground, token, wallpaper, screenshotFile, media),
                _ => step,
                true,
                step,
                null);
        }
        finally
        {
            // Any exit without a commit, including an exception, drops the preview and clears
            // _shownBackground before the editor redraws, but only if the window is open and still
            // on the same target.
            if (!_closed && !committed && IsBackgroundTarget(step, screenshotFile, expected))
            {
                CancelBackgroundPreview(true);
                _shownBackground = null;
                RefreshBackgroundEditor();
            }
        }
    }

    private void AddReplyCanvasText()
    {
        _replyTextEditor.PlaceholderText = Text("ProjectAnnotationTextPlaceholder");
        AutomationProperties.SetName(_replyTextEditor, Text("ScreenshotToolText"));
        // The composition flag lets Escape and Ctrl+Enter be ignored while an IME is composing, so
        // confirming a candidate does not commit the text.
        _replyTextEditor.TextCompositionStarted += (_, _) => _replyTextComposing = true;
        _replyTextEditor.TextCompositionEnded += (_, _) => _replyTextComposing = false;
        _replyTextEditor.KeyDown += async (_, e) =>
        {
            // Escape commits the text rather than discarding it, and it is ignored while a commit
            // is running so one edit is not saved twice.
            if (e.Key != global::Windows.System.VirtualKey.Escape || _replyTextComposing || _committingReplyText) return;
            e.Handled = true;
            await FinishReplyTextAsync().ConfigureAwait(true);
        };
        var finishReplyText = new KeyboardAccelerator
        {
            Key = global::Windows.System.VirtualKey.Enter,
            Modifiers = global::Windows.System.VirtualKeyModifiers.Control
        };
        finishReplyText.Invoked += async (_, args) =>
        {
            // The accelerator acts only while the editor has focus.
            if (_replyTextEditor.FocusState == FocusState.Unfocused || _replyTextComposing) return;
            args.Handled = true;
            await FinishReplyTextAsync().ConfigureAwait(true);
        };
        _replyTextEditor.KeyboardAccelerators.Add(finishReplyText);
        var done = Button("LibraryEditDone", async () => await FinishReplyTextAsync().ConfigureAwait(true));
        // The Cancel button stays hidden until a commit fails or the screenshot changes under the
        // edit.
        _discardReplyText = Button("LibraryCancel", () =>
        {
            DismissReplyText();
            return Task.CompletedTask;
        });
        _discardReplyText.Visibility = Visibility.Collapsed;
        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Spacing = 6
        };
        actions.Children.Add(_discardReplyText);
        actions.Children.Add(done);
        // Row 0 takes the remaining height for the editor, and the auto-height row 1 holds the
        // buttons.
        var stack = new Grid { RowSpacing = 4 };
        stack.RowDefinitions.Add(new());
        stack.RowDefinitions.Add(new() { Height = GridLength.Auto });
        stack.Children.Add(_replyTextEditor);
        Grid.SetRow(actions, 1);
        stack.Children.Add(actions);
        _replyTextCard.Child = stack;
        _replyTextCard.Background = new SolidColorBrush(ScreenshotBackgroundControls.Color(0xF6F4F1u));
        _replyTextOverlay.Children.Add(_replyTextCard);
        _artworkSurface.Children.Add(_replyTextOverlay);
        // The card is repositioned on scroll and canvas resize so it stays anchored to its point
        // on the image.
        _artworkScroll.ViewChanged += (_, _) => PositionReplyCanvasText();
        _artworkCanvas.SizeChanged += (_, _) => PositionReplyCanvasText();
        _replyStyleBar.Children.Add(_replyStyleLabel);
        _replyStyleBar.Children.Add(_replyStyleSize);
        _replyStyleBar.Children.Add(_replyStyleValue);
        _replyStyleBar.Children.Add(_replyStyleSwatches);
        _replyStyleBar.Children.Add(_replyCustomColor);
        // The target is captured when the flyout opens, so the colour chosen on close goes to that
        // target even if the selection changed meanwhile.
        ReplyStyleTarget? colorTarget = null;
        var picker = new ColorPicker { IsAlphaEnabled = false };
        var flyout = new Flyout { Content = picker };
        var label = Text("ScreenshotInspectorColor");
        AutomationProperties.SetName(_replyCustomColor, label);
        ToolTipService.SetToolTip(_replyCustomColor, label);
        _replyCustomColor.Flyout = flyout;
        flyout.Opening += (_, _) =>
        {
            colorTarget = CurrentReplyStyleTarget();
            if (colorTarget is not null) picker.Color = ScreenshotBackgroundControls.Color(ReplyStyle(colorTarget).Color);
        };
        flyout.Closed += async (_, _) =>
        {
            var target = colorTarget;
            colorTarget = null;
            if (target is null) return;
            var color = picker.Color;
            // The colour is packed as 0xRRGGBB, so R=0x12, G=0x34 and B=0x56 give 0x123456. Alpha
            // is disabled in the picker and is not stored.
            await ApplyReplyCanvasStyleAsync(target, color: (uint)color.R << 16 | (uint)color.G << 8 | color.B)
                .ConfigureAwait(true);
        };
        // As with colour, the slider records its target when the value first moves, applies the
        // size to that target, and on the third callback clears it and rebinds the bar. Changes
        // made during rebinding are not counted as user input, and 34 is the fallback size when
        // there is no target.
        ReplyStyleTarget? sizeTarget = null;
        ScreenshotBackgroundControls.TrackSlider(
            _replyStyleBar,
            _replyStyleSize,
            () =>
            {
                sizeTarget = CurrentReplyStyleTarget();
                _replyStyleValue.Text = _replyStyleSize.Value.ToString("0", System.Globalization.CultureInfo.CurrentCulture);
            },
            async () =>
            {
                var target = sizeTarget;
                sizeTarget = null;
                if (target is not null) await ApplyReplyCanvasStyleAsync(target, size: _replyStyleSize.Value)
                    .ConfigureAwait(true);
            },
            () =>
            {
                sizeTarget = null;
                RefreshReplyCanvasStyle();
            },
            () => !_bindingReplyStyle && CurrentReplyStyleTarget() is not null,
            () => CurrentReplyStyleTarget() is { } target ? ReplyStyle(target).FontSize : 34,
            true);
    }

    /// <summary>
    /// Returns null while a background preview is active or when there is no selection or media. An
    /// open inline edit comes first, then the Text tool for new text with no mark, then a selected
    /// Text or MousePointer mark under the Select tool.
    /// </summary>
    private ReplyStyleTarget? CurrentReplyStyleTarget()
    {
        if (_closed || _backgroundPreview is not null || Selected is not { } step ||
            _artworkFingerprint is not { } media) return null;
        if (_replyTextEdit is { } edit) return new ReplyStyleTarget(step.Id, edit.Original, media, true);
        if (_tool == ScreenshotReplyWindow.ScreenshotTool.Text) return new ReplyStyleTarget(step.Id, null, media, false);
        var mark = SelectedReplyMark();
        return _tool == ScreenshotReplyWindow.ScreenshotTool.Select &&
               mark?.Kind is AnnotationKind.Text or AnnotationKind.MousePointer
            ? new ReplyStyleTarget(step.Id, mark, media, false)
            : null;
    }

    private CanvasTextStyle NewReplyTextStyle()
    {
        // With no artwork the width is 0, and the size range and default size are both taken for
        // that width.
        var width = _artwork?.SourceBounds.Width ?? 0;
        var (minimum, maximum) = CanvasTextStyle.SizeRange(width);
        // A remembered size is clamped into the range for the current image, so a size chosen on a
        // wide image may shrink on a narrow one.
        return new(Math.Clamp(_newTextSize ?? CanvasTextStyle.DefaultSize(width), minimum, maximum), _newTextColor);
    }

    /// <summary>
    /// An inline edit uses its working style, a selected mark uses its stored size and colour, and
    /// otherwise the new-text defaults apply.
    /// </summary>
    private CanvasTextStyle ReplyStyle(ReplyStyleTarget target) => target.Inline && _replyTextEdit is { } edit
        ? edit.Style
        : target.Mark is { } mark ? new(mark.FontSize, mark.ColorHex) : NewReplyTextStyle();

    private void RefreshReplyCanvasStyle()
    {
        var target = CurrentReplyStyleTarget();
        _replyStyleBar.Visibility = target is null ? Visibility.Collapsed : Visibility.Visible;
        // The controls are disabled, not hidden, while a save or commit is running.
        _replyStyleSwatches.IsEnabled = _replyCustomColor.IsEnabled = _replyStyleSize.IsEnabled =
            !_busy && !_committingReplyText && !_resolvingCaptionSave;
        if (target is null) return;
        var value = ReplyStyle(target);
        // Mouse pointer marks have a size range of 12 up to a width-based maximum and no colour
        // controls.
        var cut = target.Mark?.Kind == AnnotationKind.MousePointer;
        var width = _artwork?.SourceBounds.Width ?? 0;
        var range = cut ? (12.0, MousePointerAnnotation.MaximumSize(width)) : CanvasTextStyle.SizeRange(width);
        // While this flag is set, the slider's enabled check fails, so setting Minimum, Maximum
        // and Value here is not applied as a user change. The finally block always resets it.
        _bindingReplyStyle = true;
        try
        {
            var label = Text(cut ? "ScreenshotMousePointerSize" : "ScreenshotInspectorFontSize");
            _replyStyleLabel.Text = label;
            AutomationProperties.SetName(_replyStyleSize, label);
            _replyStyleSize.Minimum = range.Item1;
            _replyStyleSize.Maximum = range.Item2;
            // The slider is clamped but the label shows the stored size, so a size of 200 with a
            // maximum of 120 puts the slider at 120 and shows "200".
            _replyStyleSize.Value = Math.Clamp(value.FontSize, range.Item1, range.Item2);
            _replyStyleValue.Text = value.FontSize.ToString("0", System.Globalization.CultureInfo.CurrentCulture);
            _replyStyleSwatches.Visibility = _replyCustomColor.Visibility =
                cut ? Visibility.Collapsed : Visibility.Visible;
            // Swatches are rebuilt only when the colour or target differs from the last one shown,
            // and each swatch callback captures the target it was built for.
            if (!cut && (_shownReplyColor != value.Color || _shownReplyStyleTarget != target))
            {
                _shownReplyColor = value.Color;
                _shownReplyStyleTarget = target;
                _replyStyleSwatches.Content = ScreenshotBackgroundControls.ColorSwatches(
                    value.Color, async color => await ApplyReplyCanvasStyleAsync(target, color: color)
                        .ConfigureAwait(true));
                _replyCustomColor.Content = new Border
                {
                    Background = new SolidColorBrush(ScreenshotBackgroundControls.Color(value.Color)),
                    Width = 15, Height = 15, CornerRadius = new(3)
                };
            }
        }
        finally
        {
            _bindingReplyStyle = false;
        }
    }

    private void ShowReplyCanvasText(ArtworkGesture gesture, StepAnnotation? original = null)
    {
        // Editing an existing mark starts from that mark's size and colour, and new text starts
        // from the current defaults.
        var style = original is null ? NewReplyTextStyle() : new CanvasTextStyle(original.FontSize, original.ColorHex);
        _replyTextEdit = new(gesture, original, style);
        _replyTextEditor.Text = original?.Text ?? string.Empty;
        _discardReplyText.Visibility = Visibility.Collapsed;
        _replyTextCard.Visibility = Visibility.Visible;
        PositionReplyCanvasText();
        RefreshControls();
        _replyTextEditor.Focus(FocusState.Programmatic);
        // The caret goes to the end of the existing text.
        _replyTextEditor.SelectionStart = _replyTextEditor.Text.Length;
    }

    private void PositionReplyCanvasText()
    {
        // Does nothing until there is an edit, sized artwork and a visible image area with a
        // positive width and height.
        if (_replyTextEdit is not { } edit || _artwork is null || !ArtworkSized() ||
            _artworkViewport.VisibleImageArea() is not { Width: > 0, Height: > 0 } viewport) return;
        var start = edit.Gesture.Start;
        // An existing mark anchors the card at the top-left of its text bounds, and new text
        // anchors it at the gesture start.
        if (edit.Original is { } mark)
        {
            var bounds = StepPreviewRenderer.TextAnnotationBounds(mark);
            start = new(bounds.X, bounds.Y);
        }
        // The anchor is converted to view coordinates and fitted inside the viewport with a
        // 12-pixel margin. The result is relative to the canvas, so the canvas offset is added.
        var area = AnnotationCanvasEditing.InlineEditorBounds(
            ViewPoint(start, _artwork.VisibleBounds), viewport, 12);
        _replyTextCard.Width = area.Width;
        _replyTextCard.Height = area.Height;
        Canvas.SetLeft(_replyTextCard, Canvas.GetLeft(_artworkCanvas) + area.X);
        Canvas.SetTop(_replyTextCard, Canvas.GetTop(_artworkCanvas) + area.Y);
    }

    private void DismissReplyText()
    {
        _replyTextEdit = null;
        _replyTextComposing = false;
        _replyTextCard.Visibility = Visibility.Collapsed;
        _replyTextEditor.Text = string.Empty;
        // After the window closes, the state is still cleared, but the controls are no longer
        // refreshed.
        if (!_closed) RefreshControls();
    }

    /// <summary>
    /// The caption is saved only after the inline text commits, because the &amp;&amp; stops at the
    /// first failure.
    /// </summary>
    private async Task<bool> SaveReplyEditsAsync() =>
        await FinishReplyTextAsync().ConfigureAwait(true) && await SaveCaptionAsync(false).ConfigureAwait(true);

    private async Task<bool> FinishReplyTextAsync()
    {
        // When no inline edit is open, the inspector's text editor is finished instead.
        if (_replyTextEdit is not { } edit) return await FinishInspectorTextAsync().ConfigureAwait(true);
        if (_closed || _busy || _committingReplyText || _replyTextComposing) return false;
        var text = _replyTextEditor.Text.Trim();
        // Empty new text closes the editor and counts as success. Empty text on an existing mark
        // goes on to the update below.
        if (edit.Original is null && text.Length == 0)
        {
            DismissReplyText();
            return true;
        }
        var gesture = edit.Gesture;
        var step = gesture.Step;
        // If the selected step or the screenshot fingerprint changed since the gesture, the edit
        // is kept open with Cancel shown instead of being written to the wrong image.
        if (Selected?.Id != step.Id || _artworkFingerprint != gesture.Fingerprint ||
            _artwork is not { } artwork)
        {
            _status.Text = Text("ProjectStepScreenshotChanged");
            _discardReplyText.Visibility = Visibility.Visible;
            return false;
        }
        // The editor is read-only during the save so the text cannot change while it is being
        // written.
        _committingReplyText = true;
        _replyTextEditor.IsReadOnly = true;
        RefreshControls();
        try
        {
            // An existing mark is copied with the new text, colour and size. New text starts from
            // a default text mark whose start and end are both the gesture start.
            var saved = edit.Original is { } original
                ? await UpdateReplyMarkAsync(
                    step, original, original with
                    {
                        Text = text, ColorHex = edit.Style.Color, FontSize = edit.Style.FontSize
                    }, gesture.Fingerprint).ConfigureAwait(true)
                : await AddReplyMarkAsync(gesture, DefaultReplyMark(
                        AnnotationKind.Text, artwork.SourceBounds, text) with
                {
                    Start = gesture.Start, End = gesture.Start,
                    ColorHex = edit.Style.Color, FontSize = edit.Style.FontSize
                }).ConfigureAwait(true);
            // A failed save keeps the text and shows Cancel so the user can retry or discard it.
            if (!_closed)
            {
                if (saved) DismissReplyText();
                else _discardReplyText.Visibility = Visibility.Visible;
            }
            return saved;
        }
        finally
        {
            _committingReplyText = false;
            if (!_closed)
            {
                _replyTextEditor.IsReadOnly = false;
                RefreshControls();
            }
        }
    }

    /// <summary>
    /// Any stored draft counts as an unsaved caption change.
    /// </summary>
    private bool CaptionChanged => _captionDrafts.Count > 0;
    /// <summary>
    /// An unsaved draft takes precedence over the step's saved caption.
    /// </summary>
    private string CaptionFor(CaptureStep step) => _captionDrafts.TextFor(step.Id) ?? step.Caption;

    private void InitializeCaptionEditor(UIElement root)
    {
        // A one-shot 600 ms timer sets the autosave delay, and each new schedule starts the wait
        // again.
        _captionTimer = DispatcherQueue.CreateTimer();
        _captionTimer.Interval = TimeSpan.FromMilliseconds(600);
        _captionTimer.IsRepeating = false;
        _captionTimer.Tick += async (_, _) =>
        {
            // Stops when there is nothing to save, the window closed, or a write is already
            // running.
            if (!CaptionChanged || _closed || _captionWrite is not null) return;
            // Any other edit, drag, scan, preview or save in progress postpones the write by
            // scheduling the timer again.
            if (_busy || _resolvingCaptionSave || _captionComposing || _stepDrag is not null ||
                _artworkGesture is not null || _replyTextEdit is not null || InspectorTextChanged ||
                _replyTextHighlightScan is not null || _backgroundPreview is not null)
            {
                ScheduleCaptionSave();
                return;
            }
            await StartCaptionWrite().ConfigureAwait(true);
        };
        _caption.TextChanging += (_, _) => AcceptCaptionInput();
        // Starting a composition pauses autosave and records the step, so the composed text is
        // credited to the step where typing began.
        _caption.TextCompositionStarted += (_, _) =>
        {
            _captionComposing = true;
            _captionCompositionStep = Selected;
            _captionTimer.Stop();
        };
        _caption.TextCompositionEnded += (_, _) =>
        {
            _captionComposing = false;
            var step = _captionCompositionStep;
            _captionCompositionStep = null;
            AcceptCaptionInput(step);
            // A layout refresh that was deferred during composition runs once the composition
            // ends.
            if (!_captionNeedsLayoutRefresh || _closed) return;
            _captionNeedsLayoutRefresh = false;
            ShowProject(_selectedId);
        };
        // Caption status messages are announced politely to screen readers.
        AutomationProperties.SetLiveSetting(_captionStatus,
            Microsoft.UI.Xaml.Automation.Peers.AutomationLiveSetting.Polite);
        var save = new KeyboardAccelerator { Key = global::Windows.System.VirtualKey.S,
            Modifiers = global::Windows.System.VirtualKeyModifiers.Control };
        // Ctrl+S acts only while the Save button is enabled, and the caption save runs only after
        // the inline text commits.
        save.Invoked += async (_, args) =>
        {
            if (!_save.IsEnabled) return;
            args.Handled = true;
            if (await FinishReplyTextAsync().ConfigureAwait(true)) await ResolveCaptionSaveAsync(false).ConfigureAwait(true);
        };
        root.KeyboardAccelerators.Add(save);
    }
}
