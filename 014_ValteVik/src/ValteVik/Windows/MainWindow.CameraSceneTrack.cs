/*
 * Builds the camera-layout picker cards and the camera scene track on the video timeline, and
 * handles selecting, splitting and relabelling those scenes. Each picker card holds a small drawn
 * preview of its layout and passes clicks to a callback from the caller. Timeline scene buttons
 * are placed on a canvas below the video track rows, and each has a context menu that calls
 * SetCameraLayoutAsync. Selecting a scene clears the other timeline selections, redraws the
 * dependent tracks and can seek playback to a preview frame. Button styling is then reapplied from
 * _selectedCameraSceneId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using ValteVik.Windows.Project;
using Color = Windows.UI.Color;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// The camera track sits below every video track row at 62 units per row; for example, a
    /// timeline top of 100 with two rows puts it at 224.
    /// </summary>
    private double CameraSceneTrackTop => VideoTimelineTrackTop + _videoTrackRows.Count * 62d;

    /// <summary>
    /// Fills an empty grid with one toggle card per distinct layout, two per row, and returns the
    /// cards so the caller can track their selection.
    /// </summary>
    private IReadOnlyList<CameraLayoutCard> BuildCameraCards(Grid host,
        Func<RecordingCameraLayout, Task> choose)
    {
        host.ColumnSpacing = host.RowSpacing = 8;
        host.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
        host.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
        // Distinct drops enum names that share one underlying value, so no layout gets two cards.
        var modes = Enum.GetValues<RecordingCameraLayout>().Distinct().ToArray();
        // Rounds up so an odd count still gets a row; 5 layouts need 3 rows, and the last row
        // holds one card.
        for (var row = 0; row < (modes.Length + 1) / 2; row++)
            host.RowDefinitions.Add(new() { Height = GridLength.Auto });
        var cards = new List<CameraLayoutCard>(modes.Length);
        for (var index = 0; index < modes.Length; index++)
        {
            var mode = modes[index];
            var label = new TextBlock { Text = CameraSceneTitle(mode), FontSize = 12,
                TextWrapping = TextWrapping.Wrap, TextTrimming = TextTrimming.CharacterEllipsis, MaxLines = 2 };
            var symbol = CameraLayoutGlyph(mode);
            var cue = new FontIcon { Glyph = "\uE73E", FontSize = 14, Visibility = Visibility.Collapsed,
                Foreground = App.AccentTextBrush, HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top };
            var asset = new Grid { Height = 30 };
            asset.Children.Add(new Viewbox { Child = symbol, Stretch = Stretch.Uniform,
                StretchDirection = StretchDirection.DownOnly, MaxWidth = 54, MaxHeight = 30,
                HorizontalAlignment = HorizontalAlignment.Left });
            asset.Children.Add(cue);
            var content = new StackPanel { Spacing = 4 };
            content.Children.Add(asset);
            content.Children.Add(label);
            var shell = new Border
            {
                BorderThickness = new(1), BorderBrush = InspectorBorder, Background = InspectorCard,
                CornerRadius = new(10), Padding = new(8), Child = content
            };
            var button = new ToggleButton
            {
                Padding = default, Height = 80, BorderThickness = default,
                Background = new SolidColorBrush(Colors.Transparent),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Stretch, Content = shell
            };
            var card = new CameraLayoutCard(mode, button, shell, symbol, label, cue);
            button.Click += async (_, _) =>
            {
                // A ToggleButton flips IsChecked on its own when clicked, so this puts it back to
                // the card's Selected state and leaves the real choice to the callback.
                button.IsChecked = card.Selected;
                await choose(mode);
            };
            button.PointerEntered += (_, _) =>
            {
                // Hover shading applies only to unselected cards so it never hides the selected
                // card's background.
                if (!card.Selected) shell.Background = InspectorHover;
            };
            button.PointerExited += (_, _) =>
            {
                if (!card.Selected) shell.Background = InspectorCard;
            };
            AutomationProperties.SetName(button, label.Text);
            // The preview graphic and cue icon are kept out of the automation tree; the button's
            // name comes from the label text.
            AutomationProperties.SetAccessibilityView(asset, AccessibilityView.Raw);
            ToolTipService.SetToolTip(button, label.Text);
            // Index 3 goes to row 1, column 1, and index 4 goes to row 2, column 0.
            Grid.SetRow(button, index / 2);
            Grid.SetColumn(button, index % 2);
            host.Children.Add(button);
            cards.Add(card);
        }
        return cards;
    }

    /// <summary>
    /// Draws a 54 by 30 miniature of a layout. Two gray bars stand for screen content in every
    /// layout except FullScreen. A camera frame appears in every layout except ScreenOnly. The
    /// frame fills the right side for SplitScreen, and it is a small bottom-right box for Overlay
    /// and Cutout, with no fill for Cutout.
    /// </summary>
    private static Border CameraLayoutGlyph(RecordingCameraLayout mode)
    {
        var root = new Grid();
        if (mode != RecordingCameraLayout.FullScreen)
        {
            var text = new StackPanel { Margin = new(6), Spacing = 3 };
            text.Children.Add(new Border { Width = 13, Height = 2, Background = InspectorGray, HorizontalAlignment = HorizontalAlignment.Left });
            text.Children.Add(new Border { Width = 8, Height = 2, Background = InspectorGray, HorizontalAlignment = HorizontalAlignment.Left });
            root.Children.Add(text);
        }
        if (mode != RecordingCameraLayout.ScreenOnly)
        {
            var avatar = new FontIcon
            {
                Glyph = "\uE77B", FontSize = mode == RecordingCameraLayout.Overlay ? 9 : 15,
                Foreground = InspectorGray, HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            var frame = new Border { Child = avatar, Background = InspectorSelection };
            switch (mode)
            {
                case RecordingCameraLayout.SplitScreen:
                    frame.Width = VideoMusicTrackHeight; frame.HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                case RecordingCameraLayout.Overlay or RecordingCameraLayout.Cutout:
                    frame.Width = 20; frame.Height = 15; frame.Margin = new(0, 0, 2, 2); frame.CornerRadius = new(3);
                    frame.HorizontalAlignment = HorizontalAlignment.Right; frame.VerticalAlignment = VerticalAlignment.Bottom;
                    if (mode == RecordingCameraLayout.Cutout) frame.Background = null;
                    break;
            }
            root.Children.Add(frame);
        }
        return new()
        {
            Width = 54, Height = 30, HorizontalAlignment = HorizontalAlignment.Left,
            Background = InspectorCanvas, BorderBrush = InspectorGray,
            BorderThickness = new(1), CornerRadius = new(6), Child = root
        };
    }

    private async void VideoCameraExamples_Click(object sender, RoutedEventArgs args)
    {
        // Returns without doing anything while editing is unavailable, a save is running, the
        // examples or license dialog is already open, or the layout has no XamlRoot to host the
        // dialog.
        if (!CanEditVideo() || _savingVideoEdit || _cameraExamplesOpen || _licenseDialogOpen
                || RootLayout.XamlRoot is not { } root) return;
        // The flag is set before the await so a second click can't open another dialog. The
        // inspector is refreshed on both sides so it shows the flag, and finally clears it even if
        // the dialog throws.
        _cameraExamplesOpen = true;
        try
        {
            UpdateCameraInspector();
            await ShowCameraExamplesAsync(root);
        }
        finally
        {
            _cameraExamplesOpen = false;
            UpdateCameraInspector();
        }
    }

    /// <summary>
    /// Unpacks a 0xRRGGBB value into an opaque color; 0x336699 gives red 0x33, green 0x66 and blue
    /// 0x99, and the byte casts discard the higher bits.
    /// </summary>
    private static SolidColorBrush InspectorBrush(uint rgb) => new(Color.FromArgb(255,
        (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb));

    /// <summary>
    /// Returns null when there is no camera info, the project has a browser tutorial, there is no
    /// trim state, or the duration is not positive. Saved scenes are used only if they match the
    /// current duration.
    /// </summary>
    private RecordingCameraScenes CurrentCameraScenes()
    {
        if (_playbackCameraInfo is null || HasBrowserTutorial(_openedProject)
                || _videoTrimState is not { } trim) return null;
        var duration = OriginalVideoDuration();
        if (duration <= 0) return null;
        if (trim.CameraScenes is { } scenes)
            return scenes.MatchesDuration(duration) ? scenes : null;
        // With no saved scenes, a default set for the whole duration is cached. It is rebuilt when
        // its first item no longer ends at the current duration.
        if (_originalCameraScenes is null || _originalCameraScenes.Items[0].End != duration)
            _originalCameraScenes = RecordingCameraScenes.Original(duration);
        return _originalCameraScenes;
    }

    /// <summary>
    /// Any layout without its own key falls through to the overlay title.
    /// </summary>
    private string CameraSceneTitle(RecordingCameraLayout layout) => LicenseText(layout switch
    {
        RecordingCameraLayout.FullScreen => "VideoCameraFullscreen",
        RecordingCameraLayout.SplitScreen => "VideoCameraSplitScreen",
        RecordingCameraLayout.ScreenOnly => "VideoCameraScreenOnly",
        RecordingCameraLayout.Cutout => "VideoCameraCutout",
        _ => "VideoCameraOverlay"
    });

    /// <summary>
    /// Rebuilds the scene buttons from scratch on each call, so any old buttons and their menus are
    /// discarded.
    /// </summary>
    private void DrawCameraSceneTrack()
    {
        VideoTimelineCameraScenes.Children.Clear();
        if (_videoTimelineViewport.Duration <= 0 || CurrentCameraScenes() is not { } scenes) return;
        foreach (var scene in scenes.Items)
        {
            var left = _videoTimelineViewport.XAt(scene.Start);
            var width = _videoTimelineViewport.XAt(scene.End) - left;
            // Scenes that map to zero or negative width at the current viewport get no button.
            if (width <= 0) continue;
            var title = CameraSceneTitle(scene.Layout);
            var badge = new Border
            {
                Background = _cameraSceneBadge, CornerRadius = new(3), Padding = new(6, 3, 6, 3),
                Child = new TextBlock { Text = title, TextTrimming = TextTrimming.CharacterEllipsis, FontSize = 11 }
            };
            var button = new Button
            {
                Content = badge, HorizontalContentAlignment = HorizontalAlignment.Left,
                Width = Math.Max(1, width - 1), Height = 56, Padding = new(6, 0, 6, 0),
                BorderThickness = default, Tag = scene.Id
            };
            button.Click += (_, _) => SelectCameraScene(scene, true);
            button.ContextFlyout = CameraSceneMenu(scene);
            AutomationProperties.SetName(button, LicenseText("VideoCameraSceneItem", title,
                FormatTime(scene.Start), FormatTime(scene.End)));
            ToolTipService.SetToolTip(button, LicenseText(scene.Layout == RecordingCameraLayout.Cutout
                && _playbackCutoutUnavailable ? "VideoCameraCutoutUnavailable" : "VideoCameraSceneHelp"));
            Canvas.SetLeft(button, left);
            Canvas.SetTop(button, CameraSceneTrackTop);
            VideoTimelineCameraScenes.Children.Add(button);
        }
        // The buttons are new, so selection styling has to be applied again.
        UpdateCameraSceneSelection();
    }

    /// <summary>
    /// Builds a menu with a split item, where a null layout means split, followed by one toggle
    /// item per distinct layout.
    /// </summary>
    private MenuFlyout CameraSceneMenu(RecordingCameraScene scene)
    {
        var menu = new MenuFlyout();
        var split = new MenuFlyoutItem { Text = LicenseText("VideoClipSplit") };
        split.Click += async (_, _) => await SetCameraLayoutAsync(scene.Id, null);
        menu.Items.Add(split);
        menu.Items.Add(new MenuFlyoutSeparator());
        foreach (var mode in Enum.GetValues<RecordingCameraLayout>().Distinct())
        {
            var item = new ToggleMenuFlyoutItem { Text = CameraSceneTitle(mode), Tag = mode };
            item.Click += async (_, _) => await SetCameraLayoutAsync(scene.Id, mode);
            menu.Items.Add(item);
        }
        // The menu state is refreshed each time it opens, because whether the scene can change and
        // which layout it has may differ from when the menu was built. Opening the menu also
        // selects the scene without seeking.
        menu.Opening += (_, _) =>
        {
            split.IsEnabled = CanChangeCameraScene();
            foreach (var item in menu.Items.OfType<ToggleMenuFlyoutItem>())
                item.IsChecked = Equals(item.Tag, scene.Layout);
            SelectCameraScene(scene, false);
        };
        return menu;
    }

    private void SelectCameraTrack() => SetVideoInspector(VideoInspector.Camera);

    /// <summary>
    /// Looks the scene up again by id in the current scenes, so a stale scene object from an old
    /// button is ignored if it no longer exists.
    /// </summary>
    private void SelectCameraScene(RecordingCameraScene scene, bool seek)
    {
        if (CurrentCameraScenes()?.Find(scene.Id) is not { } current
                || _playbackCameraInfo is not { } camera) return;
        // If the camera file has changed since playback loaded, the playback camera is invalidated
        // and nothing is selected.
        if (!camera.File.IsCurrent)
        {
            InvalidateChangedPlaybackCamera();
            return;
        }
        // A camera scene selection is exclusive, so every other timeline selection is cleared
        // before the dependent tracks are redrawn.
        _selectedVideoClipId = null;
        _selectedVideoFocusId = null;
        _selectedVideoMusicClip = null;
        _selectedVideoPlacement = null;
        _selectedCameraSceneId = scene.Id;
        SetVideoInspector(VideoInspector.Camera);
        DrawVideoFocusTrack();
        DrawVideoMusicTrack();
        DrawVideoPlacementPreview(_playbackSession);
        if (seek && _playbackSession is { } session)
        {
            var position = SourcePositionForPlayback(session.Position).TotalSeconds;
            var duration = OriginalVideoDuration();
            // The trimmed clip timeline is used only when its clips match the source duration;
            // otherwise the playback timeline is used.
            var timeline = _videoTrimState is { Clips: { } clips } trim && clips.MatchesDuration(duration)
                ? clips.Timeline(duration, default, trim.CameraScenes, camera.TrackEnd)
                : PlaybackTimeline;
            var noFrame = LicenseText("VideoCameraNoRetainedFrame");
            // A null preview means the scene has no retained frame to show, so a status message is
            // set. Otherwise that message is cleared only if it is the one still shown, and
            // playback seeks only when the preview time differs from the current position.
            if (current.PreviewTime(position, timeline, camera) is { } preview)
            {
                if (StatusText.Text == noFrame) StatusText.Text = string.Empty;
                if (preview != position) SeekSourceVideoTimeline(preview, false, false);
            }
            else StatusText.Text = noFrame;
        }
        UpdateVideoTrackRows();
        UpdateCameraSceneSelection();
        DrawVideoClipMarkers();
        UpdateVideoClipControls();
    }

    private void UpdateCameraSceneSelection()
    {
        var selectedText = LicenseText("VideoCameraSceneSelected");
        foreach (var button in VideoTimelineCameraScenes.Children.OfType<Button>())
        {
            // Every button on this canvas carries a Guid tag from DrawCameraSceneTrack. A null
            // selection never matches any of them.
            var selected = (Guid)button.Tag == _selectedCameraSceneId;
            button.Background = selected ? _cameraSceneSelection : _cameraSceneFill;
            AutomationProperties.SetItemStatus(button, selected ? selectedText : string.Empty);
            button.BorderBrush = App.AccentTextBrush;
            button.BorderThickness = new(selected ? 1 : 0);
        }
    }

    /// <summary>
    /// A scene can change only while the project video is showing, the window is open, no save,
    /// dialog, drag, resize, move or playback transition is in progress, and the playback session
    /// can seek.
    /// </summary>
    private bool CanChangeCameraScene() => !_windowClosed && ShowingProjectVideo
        && ProjectPanel.Visibility == Visibility.Visible && !_savingVideoEdit && !_cameraExamplesOpen
        && _videoClipResize is null && _videoTrackMove is null && _videoTrimDrag is null
        && !VideoPlaybackTransitionPending && _playbackSession is { CanSeek: true };

    /// <summary>
    /// Music selection takes priority, then a selected camera scene, then the selected video clip.
    /// Nothing happens during a playback transition.
    /// </summary>
    private Task SplitTimelineSelectionAsync()
    {
        if (VideoPlaybackTransitionPending) return Task.CompletedTask;
        if (HasVideoMusicSelection) return SplitVideoMusicAsync();
        return _selectedCameraSceneId is { } sceneId
            ? SetCameraLayoutAsync(sceneId, null)
            : SplitSelectedVideoClipAsync();
    }

    private void ClearSelectedCameraScene()
    {
        // Returns early so clearing an empty selection doesn't restyle buttons or refresh the
        // inspector.
        if (_selectedCameraSceneId is null) return;
        _selectedCameraSceneId = null;
        UpdateCameraSceneSelection();
        UpdateCameraInspector();
    }

    /// <summary>
    /// Applies localized text to the caption generation menu and its language and cancel items.
    /// </summary>
    private void InitializeCaptionGeneration()
    {
        GenerateCaptionsMenu.Text = LicenseText("GenerateCaptions");
        GenerateChineseCaptionsItem.Text = LicenseText("CaptionLanguageChinese");
        GenerateEnglishCaptionsItem.Text = LicenseText("CaptionLanguageEnglish");
        GenerateJapaneseCaptionsItem.Text = LicenseText("CaptionLanguageJapanese");
        CancelCaptionGenerationItem.Text = LicenseText("CancelCaptionGeneration");
    }
}
