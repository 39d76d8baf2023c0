/*
 * Builds the quick canvas bar: one aspect toggle and one menu entry per canvas aspect, a
 * display-only custom-aspect toggle, the framing menu, and a scale flyout holding a slider and a
 * reset button. UpdateVideoQuickCanvas mirrors a stored canvas back onto these controls and
 * enables them only when CanEditVideoQuickCanvas allows it. Changes go through
 * ChooseVideoQuickAspectAsync, ChangeVideoCanvasAsync and the shared slider tracking. The reel
 * guide picker sets _videoReelGuide and re-runs the canvas layout.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using ValteVik.Contracts;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private bool CanEditVideoQuickCanvas
    {
        // Every condition must hold. A save in progress, an open canvas editor, the license dialog
        // or a zero-length source each lock the bar.
        get => !_windowClosed && !_applicationExitInProgress && ShowingProjectVideo &&
               ProjectPanel.Visibility == Visibility.Visible && !VideoIsFullScreen &&
               _videoFocusPick == null && !_savingVideoEdit && !_editingVideoCanvas && !_licenseDialogOpen &&
               OriginalVideoDuration() > 0 &&
               CanEditVideo();
    }

    private void InitializeVideoQuickCanvas()
    {
        SetAccessibleLabel(VideoQuickAspectButtons, "VideoCanvasAspect");
        SetAccessibleLabel(VideoQuickAspectMenu, "VideoCanvasAspect");
        SetAccessibleLabel(VideoQuickFramingMenu, "VideoCanvasFraming");
        SetAccessibleLabel(VideoQuickScaleButton, "VideoCanvasVideoScale");
        ToolTipService.SetToolTip(VideoQuickScaleButton, LicenseText("VideoCanvasVideoScaleHelp"));
        var aspect = new MenuFlyout();
        foreach (var ratio in CanvasAspects)
        {
            var value = ratio;
            // Each ratio gets a toggle and a menu entry that call the same method. The Tag holds
            // the aspect so UpdateVideoQuickCanvas can match it.
            var key = QuickVideoAspectKey(value);
            var toggle = new ToggleButton
            {
                Content = LicenseText(key),
                Tag = value,
                Padding = new Thickness(6, 3, 6, 3),
            };
            SetAccessibleLabel(toggle, CanvasAspectKey(value));
            toggle.Click += async (_, _) => await ChooseVideoQuickAspectAsync(value);
            VideoQuickAspectButtons.Children.Add(toggle);
            AddCanvasOption(aspect, key, () => ChooseVideoQuickAspectAsync(value));
        }
        // The custom toggle stays checked and disabled and has no Tag, so the update loop skips
        // it. Only its visibility changes, depending on whether a custom size is set.
        _videoQuickCustomAspect = new ToggleButton
        {
            Content = LicenseText("VideoQuickAspectCustom"),
            IsChecked = true,
            IsEnabled = false,
            Visibility = Visibility.Collapsed,
            Padding = new Thickness(6, 3, 6, 3),
        };
        VideoQuickAspectButtons.Children.Add(_videoQuickCustomAspect);
        VideoQuickAspectMenu.Flyout = aspect;
        VideoQuickFramingMenu.Flyout = CreateVideoFramingMenu();
        _videoQuickScaleSlider = CreateCanvasSlider("VideoCanvasVideoScale", 1,
            1.5, .25, 1);
        var reset = new Button
        {
            Content = LicenseText("VideoCanvasVideoScaleReset"),
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        var panel = new StackPanel { Width = 206, Spacing = 8 };
        panel.Children.Add(_videoQuickScaleSlider);
        panel.Children.Add(reset);
        var scale = new Flyout
        {
            Content = panel,
            Placement = FlyoutPlacementMode.Bottom,
        };
        VideoQuickScaleButton.Flyout = scale;
        _videoQuickScaleReset = reset;
        // Opening marks the scale flyout as open, and closing hands off to CloseVideoCanvasFlyout.
        scale.Opening += (_, _) => _videoQuickScaleOpen = true;
        scale.Closed += (_, _) => CloseVideoCanvasFlyout();
        // Reset writes DefaultVideoScale rather than clearing VideoScale. It is enabled only while
        // VideoScale is non-null.
        reset.Click += async (_, _) => await ChangeVideoCanvasAsync(canvas =>
            canvas with { VideoScale = RecordingCanvas.DefaultVideoScale });
        // The reader and writer let the shared slider tracking read ResolvedScale and store a new
        // VideoScale on a copy of the canvas.
        TrackVideoCanvasSlider(panel, _videoQuickScaleSlider,
            canvas => canvas.ResolvedScale,
            (canvas, value) => canvas with { VideoScale = value },
            () => VideoCanvasEditingInFlyout);
    }

    /// <summary>
    /// Shows the stored canvas on the quick bar: its aspect toggled on (the custom entry when a size
    /// is set) and its scale on the slider, with the controls enabled only while editing is allowed.
    /// </summary>
    private void UpdateVideoQuickCanvas(RecordingCanvas canvas)
    {
        var editable = CanEditVideoQuickCanvas;
        foreach (var toggle in VideoQuickAspectButtons.Children.OfType<ToggleButton>())
        {
            if (toggle.Tag is not RecordingAspect aspect) continue;
            // With a custom size set, no preset toggle is checked, and the custom entry is shown
            // instead.
            toggle.IsChecked = canvas.CustomSize is null && aspect == canvas.Aspect;
            toggle.IsEnabled = editable;
        }
        if (_videoQuickCustomAspect is { } custom)
            custom.Visibility = canvas.CustomSize is null ? Visibility.Collapsed : Visibility.Visible;
        VideoQuickAspectMenu.IsEnabled = VideoQuickScaleButton.IsEnabled = editable;
        // Framing needs a canvas that differs from the source: either a custom size or an aspect
        // other than Original.
        VideoQuickFramingMenu.IsEnabled = editable && (canvas.CustomSize is not null || canvas.Aspect != RecordingAspect.Original);
        if (_videoQuickScaleReset is { } reset) reset.IsEnabled = editable && canvas.VideoScale is not null;
        // A drag on the quick slider keeps its value; otherwise it shows the stored scale.
        if (_videoQuickScaleSlider is not { } slider || _videoStyleSliderDraft?.Slider == slider) return;
        // The flag marks this assignment as a binding rather than a user change, and finally
        // clears it even if the assignment throws. For example, a ResolvedScale of 1.25 puts the
        // slider at 125.
        _bindingVideoQuickScale = true;
        try { slider.Value = canvas.ResolvedScale * 100; }
        finally { _bindingVideoQuickScale = false; }
    }

    /// <summary>
    /// Any aspect other than these three gets the source label.
    /// </summary>
    private static string QuickVideoAspectKey(RecordingAspect ratio) => ratio switch
    {
        RecordingAspect.Wide16x9 => "VideoQuickAspectWide",
        RecordingAspect.Square => "VideoQuickAspectSquare",
        RecordingAspect.Vertical9x16 => "VideoQuickAspectVertical",
        _ => "VideoQuickAspectSource",
    };

    private void InitializeVideoReelGuide()
    {
        VideoReelGuidePicker.Header = LicenseText("VideoReelGuide");
        VideoReelGuideHint.Text = LicenseText("VideoReelGuideHelp");
        VideoReelGuidePicker.Items.Add(new ComboBoxItem
        {
            Content = LicenseText("VideoReelGuideOff"),
            Tag = RecordingReelGuide.Off,
        });
        VideoReelGuidePicker.Items.Add(new ComboBoxItem
        {
            Content = LicenseText("VideoReelGuideInstagram"),
            Tag = RecordingReelGuide.InstagramReel,
        });
        VideoReelGuidePicker.Items.Add(new ComboBoxItem
        {
            Content = LicenseText("VideoReelGuideTikTok"),
            Tag = RecordingReelGuide.TikTokReel,
        });
        // The first item is selected before the handler is attached, so this initial selection
        // does not trigger a relayout.
        VideoReelGuidePicker.SelectedIndex = 0;
        VideoReelGuidePicker.SelectionChanged += (_, _) =>
        {
            // When the picker is disabled or editing is blocked, the combo box can show a new item
            // while _videoReelGuide keeps its previous value.
            if (VideoReelGuidePicker.SelectedItem is ComboBoxItem { Tag: RecordingReelGuide value }
                && VideoReelGuidePicker.IsEnabled
                && CanStartVideoStyleCommand && CanEditVideo())
            {
                _videoReelGuide = value;
                UpdateVideoCanvasLayout();
            }
        };
    }
}
