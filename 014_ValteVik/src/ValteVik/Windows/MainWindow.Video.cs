/*
 * Sets up and refreshes the tutorial video canvas controls: drop-down menus for aspect, framing
 * and background, and a button that sets video scale. InitializeVideoCanvas builds the menus and
 * handlers once; UpdateVideoCanvasControls copies the canvas from _videoTrimState into labels,
 * visibility and accessibility status. Scale handlers capture _projectNavigationRevision and
 * re-check it after each await, so a scale is not applied to a project the user has left.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Each call adds another Click handler to the scale button and another SizeChanged handler to
    /// the preview scroller.
    /// </summary>
    private void InitializeVideoCanvas()
    {
        InitializeVideoStyleInspector();
        SetAccessibleLabel(VideoCanvasMenu, "VideoCanvasAspect");
        SetAccessibleLabel(VideoFramingMenu, "VideoCanvasFraming");
        SetAccessibleLabel(VideoBackgroundMenu, "VideoCanvasBackground");
        SetAccessibleLabel(VideoCanvasScaleButton, "VideoCanvasVideoScale");
        ToolTipService.SetToolTip(VideoCanvasMenu, LicenseText("VideoCanvasAspect"));
        ToolTipService.SetToolTip(VideoFramingMenu, LicenseText("VideoCanvasFraming"));
        ToolTipService.SetToolTip(VideoBackgroundMenu, LicenseText("VideoCanvasBackground"));
        ToolTipService.SetToolTip(
            VideoCanvasScaleButton,
            LicenseText("VideoCanvasVideoScaleHelp"));
        var aspectMenu = new MenuFlyout();
        // One entry per stored aspect, followed by a separator and the custom size entry.
        foreach (RecordingAspect aspect in CanvasAspects)
        {
            AddCanvasOption(aspectMenu, CanvasAspectKey(aspect), () =>
                this.UpdateTutorialVideoCanvas(aspect));
        }
        aspectMenu.Items.Add(new MenuFlyoutSeparator());
        // The custom size entry goes through EditVideoCanvasAsync rather than updating the canvas
        // directly.
        AddCanvasOption(aspectMenu, "VideoCanvasCustom", () => EditVideoCanvasAsync(ChooseCustomVideoCanvasAsync));
        VideoCanvasMenu.Flyout = aspectMenu;
        VideoFramingMenu.Flyout = CreateVideoFramingMenu();

        var backgroundMenu = new MenuFlyout();
        // Four fixed backgrounds come first, then a separator and the image option.
        foreach (RecordingCanvasBackground background in new[]
        {
            RecordingCanvasBackground.Black,
            RecordingCanvasBackground.Graphite,
            RecordingCanvasBackground.Indigo,
            RecordingCanvasBackground.Sand,
        })
        {
            AddCanvasOption(backgroundMenu, CanvasBackgroundKey(background), () =>
                this.UpdateTutorialVideoCanvasBackground(background));
        }
        backgroundMenu.Items.Add(new MenuFlyoutSeparator());
        AddCanvasOption(backgroundMenu, "VideoCanvasImage", ChooseCanvasImageAsync);
        VideoBackgroundMenu.Flyout = backgroundMenu;
        VideoCanvasScaleButton.Click += async (_, _) =>
        {
            long navigation = _projectNavigationRevision;
            if (!TryGetCurrentVideoTrimState(navigation, out _))
            {
                return;
            }
            TutorialVideoCanvasSizing? suggestion = _tutorialVideoCanvasSuggestion;
            RecordingCanvasScaleDecision? previous = _tutorialVideoCanvasScaleOverride;
            // With an existing override, its ProvenScale is applied directly and no dialog is
            // shown.
            if (previous is { } scaleOverride)
            {
                await SetTutorialVideoCanvasScaleAsync(scaleOverride.ProvenScale, navigation);
                return;
            }
            // A stored suggestion is copied; otherwise sizing is loaded, and the navigation check
            // after that await drops a stale click.
            TutorialVideoCanvasSizing sizing = suggestion is not null
                ? new(suggestion.Size, suggestion.ProvenScale)
                : await LoadTutorialVideoCanvasSizingAsync();
            if (!IsCurrentTutorialVideoCanvasAction(navigation))
            {
                return;
            }
            // isCurrent also requires the override to be the same instance seen at click time, so
            // a scale set elsewhere while the dialog is open makes it stale. Without trim state
            // the current scale shows as AutomaticScale.
            await TutorialVideoCanvasScaleDialog.ShowAsync(
                this,
                xamlRoot: RootLayout.XamlRoot,
                currentScale: _videoTrimState?.Canvas.ResolvedScale
                    ?? RecordingCanvas.AutomaticScale,
                title: LicenseText("VideoCanvasVideoScale"),
                style1080p: (Style)RootLayout.Resources[
                    "NumberBoxScreenshotStyle1080pStyle"],
                style4K: (Style)RootLayout.Resources[
                    "NumberBoxScreenshotStyle4KStyle"],
                message: LicenseText("VideoCanvasVideoScaleMessage"),
                autoLabel: LicenseText("VideoCanvasVideoScaleAuto"),
                provenSizeFormat: ReadLocalizedTemplate("VideoCanvasVideoScaleProven"),
                cancelLabel: LicenseText("Cancel"),
                doneLabel: LicenseText("Done"),
                validationMessage: LicenseText("VideoCanvasInvalid"),
                tooLargeMessage: LicenseText("VideoCanvasVideoScaleTooLarge"),
                isCurrent: () => IsCurrentTutorialVideoCanvasAction(navigation) && ReferenceEquals(
                    _tutorialVideoCanvasScaleOverride, previous),
                suggestedScale: VisibleStepSuggestion(suggestion),
                recommendedSize: sizing.Size,
                provenScale: sizing.ProvenScale,
                ensureCanDiscardUnsavedChanges: () =>
                    ConfirmDiscardUnsavedChangesAsync(cancelFindReplace: false),
                applyScale: async scale =>
                    await SetTutorialVideoCanvasScaleAsync(scale, navigation));
        };
        InitializeVideoQuickCanvas();
        VideoPreviewScroll.SizeChanged += (_, _) => UpdateVideoCanvasLayout();
    }

    private MenuFlyout CreateVideoFramingMenu()
    {
        var menu = new MenuFlyout();
        AddCanvasOption(menu, "VideoCanvasFit", () =>
            this.UpdateTutorialVideoCanvasFraming(false));
        AddCanvasOption(menu, "VideoCanvasFill", () =>
            this.UpdateTutorialVideoCanvasFraming(true));
        return menu;
    }

    /// <summary>
    /// Each item click awaits the given task; its text comes from LicenseText with the key.
    /// </summary>
    private void AddCanvasOption(
        MenuFlyout menu,
        string key,
        Func<Task> select)
    {
        var item = new MenuFlyoutItem { Text = LicenseText(key) };
        item.Click += async (_, _) => await select();
        menu.Items.Add(item);
    }

    /// <summary>
    /// Without trim state a default canvas still fills the labels, but every control is hidden. A
    /// custom size shows as "width × height", for example "1280 × 720". Framing is offered only for
    /// a custom size or an aspect other than AutomaticRecording.
    /// </summary>
    private void UpdateVideoCanvasControls()
    {
        RecordingCanvas canvas = _videoTrimState?.Canvas ?? default;
        bool available = _videoTrimState is not null;
        SetCanvasMenu(
            VideoCanvasMenu,
            canvas.CustomSize is { } custom
                ? $"{custom.Width} × {custom.Height}"
                : LicenseText(CanvasAspectKey(canvas.Aspect)),
            available);
        SetCanvasMenu(
            VideoFramingMenu,
            LicenseText(canvas.FillsCanvas ? "VideoCanvasFill" : "VideoCanvasFit"),
            available && (canvas.CustomSize is not null
                || canvas.Aspect != RecordingAspect.AutomaticRecording));
        SetCanvasMenu(
            VideoBackgroundMenu,
            LicenseText(CanvasBackgroundKey(canvas.Background)),
            available);
        // P0 formats the scale as a percentage without decimals under the current culture; 0.75
        // becomes "75%" in en-US.
        string scale = $"{canvas.ResolvedScale:P0}";
        VideoCanvasScaleButton.Content = $"{LicenseText("VideoCanvasVideoScale")} · {scale}";
        AutomationProperties.SetItemStatus(VideoCanvasScaleButton, scale);
        VideoCanvasScaleButton.Visibility = available ? Visibility.Visible : Visibility.Collapsed;
        UpdateVideoQuickCanvas(canvas);
        UpdateVideoStyleInspector();
        UpdateVideoCanvasLayout();
    }

    /// <summary>
    /// Visible buttons are still disabled while a video edit is saving; the selected text doubles
    /// as the automation item status.
    /// </summary>
    private void SetCanvasMenu(
        DropDownButton button,
        string selected,
        bool available)
    {
        button.Content = selected;
        button.Visibility = available ? Visibility.Visible : Visibility.Collapsed;
        button.IsEnabled = available && !_savingVideoEdit;
        AutomationProperties.SetItemStatus(button, selected);
    }
}
