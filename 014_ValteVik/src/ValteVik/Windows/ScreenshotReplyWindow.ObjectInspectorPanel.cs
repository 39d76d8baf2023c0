/*
 * Builds and keeps up the side inspector of the screenshot reply window. A toolbar toggle opens or
 * closes a fixed-width grid column, and RefreshObjectInspector rebuilds that column's controls for
 * the selected step's selected mark, or shows the defaults for new marks when no mark is selected.
 * Edits from the sliders, swatches, checkbox and order buttons are saved with the artwork
 * fingerprint captured when the panel was built, and UpdateReplyMarkAsync refuses the change if
 * the step, mark or fingerprint has since moved on. A text edit is committed through one shared
 * pending task. The file also confirms redactions, jumps to the next mark still awaiting privacy
 * review, and sets the titles of the Notion and Google publish actions.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.Json;
using Microsoft.UI;
using Microsoft.UI.System;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Windowing;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Contracts;
using SkiaSharp;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Storage.Pickers;
using Windows.System;
using WinRT.Interop;

namespace ValteVik.Windows;

internal sealed partial class ScreenshotReplyWindow : Window
{
    private void InitializeObjectInspector(Panel toolbar, Grid layout)
    {
        var inspectorLabel = Text("ScreenshotInspector");
        _objectToggle = new ToggleButton { Width = 34, MinHeight = 34, Padding = new Thickness(0), Content = new FontIcon { Glyph = "\uE73F", FontSize = 14 } };
        AutomationProperties.SetName(_objectToggle, inspectorLabel);
        ToolTipService.SetToolTip(_objectToggle, inspectorLabel);
        // The click has already flipped IsChecked, so open is the requested state. The flip is
        // undone at once and applied only after any pending inspector text has been written; a
        // failed write leaves the inspector as it was.
        _objectToggle.Click += async (_, _) => { var open = _objectToggle.IsChecked == true; _objectToggle.IsChecked = !open; if (await FinishInspectorTextAsync()) { SetObjectInspectorVisible(open); } };
        toolbar.Children.Add(_objectToggle);
        layout.ColumnDefinitions.Add(_objectColumn);
        _objectScroll.Content = _objectPanel;
        _objectScroll.Background = new SolidColorBrush(ScreenshotBackgroundControls.Color(0xF6F4F1));
        Grid.SetRow(_objectScroll, 1);
        Grid.SetColumn(_objectScroll, 2);
        layout.Children.Add(_objectScroll);
    }
    private void SetObjectInspectorVisible(bool open)
    {
        if (_objectToggle is null) return;
        _objectToggle.IsChecked = open;
        // 235 is the open column width, and a zero width collapses the column together with the
        // scroll viewer.
        _objectColumn.Width = new GridLength(open ? 235 : 0);
        _objectScroll.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
        // Clearing the flag forces RefreshObjectInspector to rebuild even when the step, mark and
        // fingerprint are unchanged.
        _inspectorInitialized = false;
        RefreshObjectInspector();
    }
    private StepAnnotation? SelectedReplyMark() => Selected?.Annotations.FirstOrDefault(mark => mark.Id == _markId);
    private void RefreshObjectInspector()
    {
        if (_objectToggle is null) return;
        _objectToggle.IsEnabled = !_busy && Selected is not null;
        if (_objectToggle.IsChecked != true) return;
        // The panel stays visible but is disabled while a reply text edit, a text commit, a
        // caption save decision or a background preview is active, or before any artwork
        // fingerprint exists.
        _objectScroll.IsEnabled = !_busy && !_committingReplyText && _replyTextEdit is null && !_resolvingCaptionSave && _backgroundPreview is null && _artworkFingerprint is not null;
        if (_artworkFingerprint is not { } version) return;
        var step = Selected; var mark = SelectedReplyMark();
        // Skips the rebuild when the same step, the same mark value, the same fingerprint, crop
        // and annotations are already shown. A rebuild would replace the text box and discard
        // unfinished typing.
        if (_inspectorInitialized && _inspectedStep?.Id == step?.Id && _inspectedMark == mark && _inspectedFingerprint == version
            && _inspectedStep?.CustomCrop == step?.CustomCrop && _inspectedStep?.Annotations == step?.Annotations) return;
        // Clearing _inspectorTextEdit disconnects the handlers of the old text box, because each
        // handler first checks that its box is still the tracked input.
        _inspectorInitialized = true; _inspectedStep = step; _inspectedMark = mark; _inspectedFingerprint = version; _inspectorTextEdit = null; _objectPanel.Children.Clear();
        // Without a selected mark, the panel only edits the colour and weight kept for new marks.
        // Nothing is saved to the project.
        if (step is null || mark is null)
        {
            AddInspectorLabel("ScreenshotInspector", true);
            AddInspectorLabel("ScreenshotInspectorEmpty");
            AddInspectorLabel("ScreenshotNewMarkStyle", true);
            _objectPanel.Children.Add(ScreenshotBackgroundControls.ColorSwatches(_newMarkColor, color => _newMarkColor = color));
            AddInspectorSlider("ScreenshotInspectorWeight", _newMarkWidth, (2, 24), value => { _newMarkWidth = value; return Task.CompletedTask; });
            return;
        }
        var header = new Grid();
        header.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        header.Children.Add(new TextBlock { Text = Text($"ScreenshotTool{mark.Kind}"), TextWrapping = TextWrapping.Wrap, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center });
        var remove = ReplyIconButton("ScreenshotRemoveMark", "\uE74D", RemoveReplyMarkAsync);
        Grid.SetColumn(remove, 1); header.Children.Add(remove); _objectPanel.Children.Add(header);
        // Before the artwork is loaded, the width falls back to display width times scale, for
        // example 800 × 1.5 = 1200. It sets the upper limits of the size sliders.
        var sourceWidth = _artwork?.SourceBounds.Width ?? step.DisplayFrame.Width * step.ScaleFactor;
        if (mark.Kind is AnnotationKind.Text or AnnotationKind.NumberedBadge)
        {
            var badge = mark.Kind == AnnotationKind.NumberedBadge;
            // For a badge, the placeholder shows the number the badge would display by its
            // position.
            var input = new TextBox { Header = Text(badge ? "ScreenshotInspectorNumber" : "ScreenshotInspectorText"), PlaceholderText = badge ? BadgeNumber(step, mark) : Text("ProjectAnnotationTextPlaceholder"), Text = mark.Text, MaxLength = 4096 };
            _inspectorTextEdit = new(step, mark, version, input);
            input.TextChanged += (_, _) => { if (_inspectorTextEdit?.Input == input) RefreshControls(); };
            input.KeyDown += async (_, args) =>
            {
                if (_inspectorTextEdit?.Input != input) return;
                // Escape restores the mark's stored text without saving, and Enter commits through
                // the same path as losing focus.
                if (args.Key == VirtualKey.Escape) { args.Handled = true; input.Text = mark.Text; }
                else if (args.Key == VirtualKey.Enter) { args.Handled = true; await FinishInspectorTextAsync(); }
            };
            input.LostFocus += async (_, _) => { if (_inspectorTextEdit?.Input == input) await FinishInspectorTextAsync(); };
            _objectPanel.Children.Add(input);
            if (badge) AddInspectorLabel("ScreenshotInspectorBadgeHint");
            AddInspectorSlider("ScreenshotInspectorFontSize", mark.FontSize, CanvasTextStyle.SizeRange(sourceWidth), size => UpdateReplyMarkAsync(step, mark, mark with { FontSize = size }, version));
        }
        if (mark.Kind == AnnotationKind.MousePointer)
            AddInspectorSlider("ScreenshotMousePointerSize", mark.FontSize, (12, MousePointerAnnotation.MaximumSize(sourceWidth)), size => UpdateReplyMarkAsync(step, mark, mark with { FontSize = size }, version));
        if (mark.RequiresPrivacyReview) { AddInspectorLabel("ScreenshotRedactionReviewTitle", true); AddInspectorLabel("ScreenshotRedactionReviewDetail"); _objectPanel.Children.Add(Button("ScreenshotRedactionConfirm", () => ConfirmRedactionAsync(step, mark))); }
        AddInspectorLabel("ScreenshotInspectorColor", true);
        // A colour saved successfully also becomes the colour for the next new mark. The weight
        // slider below does the same for width.
        _objectPanel.Children.Add(ScreenshotBackgroundControls.ColorSwatches(mark.ColorHex, async color => { if (await UpdateReplyMarkAsync(step, mark, mark with { ColorHex = color }, version)) _newMarkColor = color; }));
        if (mark.Kind is AnnotationKind.Arrow or AnnotationKind.Rectangle or AnnotationKind.Redaction or AnnotationKind.Line)
            AddInspectorSlider("ScreenshotInspectorWeight", mark.LineWidth, (2, 24), async value => { if (await UpdateReplyMarkAsync(step, mark, mark with { LineWidth = value }, version)) _newMarkWidth = value; });
        if (mark.Kind is AnnotationKind.Rectangle or AnnotationKind.Redaction)
        {
            var fill = new CheckBox { Content = Text("ScreenshotInspectorFill"), IsChecked = mark.IsFilled };
            // When the update is refused or fails, the checkbox is reset to the mark's stored fill
            // state.
            fill.Click += async (_, _) => { if (!await UpdateReplyMarkAsync(step, mark, mark with { IsFilled = fill.IsChecked == true }, version)) fill.IsChecked = mark.IsFilled; };
            _objectPanel.Children.Add(fill);
        }
        AddInspectorLabel("ScreenshotInspectorOrder", true);
        var front = Button("ScreenshotInspectorFront", async () => await SaveArtworkAsync(step, step.CustomCrop, ProjectAnnotations.MoveLayerToFront(step, mark.Id).Annotations, version));
        // The mark was found in step.Annotations, so the list is not empty. Front is disabled when
        // the mark is already last in the list, and back when it is already first.
        front.IsEnabled = step.Annotations[^1].Id != mark.Id;
        var back = Button("ScreenshotInspectorBack", async () => await SaveArtworkAsync(step, step.CustomCrop, ProjectAnnotations.MoveLayerToBack(step, mark.Id).Annotations, version)); back.IsEnabled = step.Annotations[0].Id != mark.Id;
        _objectPanel.Children.Add(front); _objectPanel.Children.Add(back); AddInspectorLabel("ScreenshotInspectorLayerHint");
    }
    /// <summary>
    /// Counts the badges before the mark and adds one. With [badge, arrow, badge, mark], two badges
    /// come first, so the result is "3".
    /// </summary>
    private static string BadgeNumber(CaptureStep step, StepAnnotation mark) => (step.Annotations.TakeWhile(annotation => annotation.Id != mark.Id).Count(annotation => annotation.Kind == AnnotationKind.NumberedBadge) + 1).ToString(CultureInfo.CurrentCulture);
    private void AddInspectorLabel(string key, bool heading = false) => _objectPanel.Children.Add(new TextBlock { Text = Text(key), TextWrapping = TextWrapping.Wrap, FontWeight = heading ? FontWeights.SemiBold : FontWeights.Normal });
    private void AddInspectorSlider(string key, double value, (double Minimum, double Maximum) range, Func<double, Task> apply)
    {
        AddInspectorLabel(key, true);
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var slider = new Slider { Minimum = range.Minimum, Maximum = range.Maximum, Value = Math.Clamp(value, range.Minimum, range.Maximum), Width = 152, StepFrequency = 1, SmallChange = 1, VerticalAlignment = VerticalAlignment.Center };
        var readout = new TextBlock { Text = value.ToString("0", CultureInfo.CurrentCulture), VerticalAlignment = VerticalAlignment.Center };
        AutomationProperties.SetName(slider, Text(key));
        row.Children.Add(slider); row.Children.Add(readout); _objectPanel.Children.Add(row);
        // A value is applied only while this row is still in the panel and the panel is enabled.
        // Afterwards, the panel is rebuilt so every control shows the saved mark. In new-mark mode
        // _inspectedMark is null, so no rebuild follows. One callback resets the readout to the
        // value the slider was built with.
        ScreenshotBackgroundControls.TrackSlider(row, slider, () => readout.Text = slider.Value.ToString("0", CultureInfo.CurrentCulture), async () => { if (_objectPanel.Children.Contains(row) && _objectScroll.IsEnabled) { await apply(slider.Value); if (_objectPanel.Children.Contains(row) && _inspectedMark is not null) { _inspectorInitialized = false; RefreshObjectInspector(); } } }, () => readout.Text = value.ToString("0", CultureInfo.CurrentCulture), () => _objectPanel.Children.Contains(row) && _objectScroll.IsEnabled, null, true);
    }
    private Task<bool> FinishInspectorTextAsync()
    {
        // Enter followed by LostFocus, or a toolbar click, all receive the same write task, so the
        // text is written once.
        if (_inspectorTextWrite is not null) return _inspectorTextWrite;
        // When there is no text edit or the text is unchanged, true is returned so callers such as
        // the toggle can go on.
        if (!InspectorTextChanged || _inspectorTextEdit is not { } edit) return Task.FromResult(true);
        return _inspectorTextWrite = WriteInspectorTextAsync(edit, edit.Input.Text);
    }
    private Task<bool> UpdateReplyMarkAsync(CaptureStep step, StepAnnotation expected, StepAnnotation updated, ProjectFileFingerprint version)
    {
        // Returns false when the window is busy, closed or previewing a background, or when the
        // selected step, the fingerprint or the current mark no longer match what the control was
        // built from.
        if (_busy || _closed || _backgroundPreview is not null || Selected?.Id != step.Id || _artworkFingerprint != version || SelectedReplyMark() != expected) return Task.FromResult(false);
        // An update that equals the current mark succeeds without saving.
        return expected == updated ? Task.FromResult(true) : SaveArtworkAsync(step, step.CustomCrop, ProjectAnnotations.Update(step, updated).Annotations, version);
    }
    private static double DefaultReplyFontSize(double sourceWidth) => CanvasTextStyle.DefaultSize(sourceWidth);
    private StepAnnotation DefaultReplyMark(AnnotationKind kind, LogicalRect bounds, string label)
    {
        var mark = StepAnnotation.CreateDefault(kind, bounds, label);
        // Text marks use their own stored colour and size, highlights use a fixed colour, and
        // other marks use the new-mark colour. A mouse pointer keeps the size set by
        // CreateDefault, and any other font size is derived from the width of the bounds.
        return mark with { ColorHex = kind == AnnotationKind.Text ? _newTextColor : kind == AnnotationKind.Highlight ? 0xFFE24A : _newMarkColor, LineWidth = _newMarkWidth, FontSize = kind == AnnotationKind.Text && _newTextSize is { } size ? size : kind == AnnotationKind.MousePointer ? mark.FontSize : DefaultReplyFontSize(bounds.Width) };
    }
    private async Task ConfirmRedactionAsync(CaptureStep step, StepAnnotation mark)
    {
        // Unlike the other saves, this one passes no fingerprint. It stops when the mark is
        // already reviewed or the save fails.
        if (!mark.RequiresPrivacyReview || !await SaveArtworkAsync(step, step.CustomCrop, ProjectAnnotations.Update(step, mark with { RequiresPrivacyReview = false }).Annotations, null)) return;
        if (_closed) return;
        // Flattens every mark of every step in manifest order, so the search can cross step
        // boundaries.
        var marks = _project.Manifest.Steps.SelectMany(shot => shot.Annotations.Select(annotation => (Step: shot.Id, Mark: annotation))).ToList();
        var index = marks.FindIndex(entry => entry.Step == step.Id && entry.Mark.Id == mark.Id);
        // Searches after the current entry and wraps around. With five marks and index 2, the
        // order is 3, 4, 0, 1. If the mark is not found, index is -1 and the whole list is
        // searched once.
        var next = marks.Skip(index + 1).Concat(marks.Take(Math.Max(0, index))).FirstOrDefault(entry => entry.Mark.RequiresPrivacyReview);
        // The default tuple has a null Mark, so null means no other mark needs review. Otherwise
        // that mark is selected in its step with the select tool and the inspector open.
        if (next.Mark is not null) { _markId = next.Mark.Id; _tool = ScreenshotTool.Select; ShowProject(next.Step); SetObjectInspectorVisible(true); }
    }
    internal void PresentNotionReplyAction(MenuFlyoutItem item)
    {
        PresentPaidPublishAction(item, NotionReplyActionTitle());
    }
    private void PresentPaidPublishAction(MenuFlyoutItem item, string title)
    {
        // Without Pro access, the title is wrapped in the Pro-feature text and an icon is added.
        var access = HasScreenshotProAccess();
        item.Text = access ? title : Text("ScreenshotProFeature", title);
        item.Icon = access ? null : new FontIcon { Glyph = "\uE72E" };
    }
    private string NotionReplyActionTitle()
    {
        try
        {
            // A stored link with a page id means the reply is published already, so the update
            // title is shown. An I/O, access or invalid-data error while reading falls back to the
            // plain menu title.
            return NotionScreenshotReplyLink.Read(_project)?.PageId is null ? Text("NotionReplyMenu") : Text("NotionReplyUpdate");
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or InvalidDataException) { return Text("NotionReplyMenu"); }
    }
    /// <summary>
    /// Both publish actions share ShowReplyPublishAsync. Notion opens its dialog with the captured
    /// delivery and passes a connection refresh callback.
    /// </summary>
    internal Task ShowNotionPublishAsync(ScreenshotReplyPreviewSource? preview = null, Window? owner = null) => ShowReplyPublishAsync(NotionReplyActionTitle(), preview, owner, CaptureNotionDestination, (root, delivery, _, lifetime) => new NotionPublishDialog(root, _notion, delivery, _entitlement, _text, lifetime).ShowAsync(), "NotionErrorResponse", _refreshNotionConnection);
    /// <summary>
    /// Google passes no preview, no owner and no refresh callback.
    /// </summary>
    private Task ShowGoogleDocumentAsync() => ShowReplyPublishAsync(Text("DriveDocumentMenu"), null, null, _ => _captureGoogleConnection(), _openGoogleDocument, "DriveErrorResponse", null);
}
