/*
 * Builds the onboarding example preview inside the main window. The preview is a framed screenshot
 * with a numbered highlight and a gesture callout, a step selector, and extras that depend on the
 * tab: a reply-number toggle, a capture sequence or a video timeline. All preview state lives in
 * locals captured by nested functions. The combo box, the slider and the tab buttons meet in
 * DisplayShowcaseStep, and a revision counter drops image loads that finish late. The rest of the
 * file sets up the playback-caption and caption-export menu items, decides when they are shown or
 * enabled, and places the caption and key badges over the playing video.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Creates every control, appends the finished tree to OnboardingDetails, then wires events and
    /// selects the first tab. Event handlers are attached only after the controls get their initial
    /// values, so those values cause no redraw.
    /// </summary>
    private void ShowOnboardingShowcase(OnboardingPage page)
    {
        var sample = ReadExampleProjectText();
        // The canvas, image and highlight share one 720x450 coordinate space, so the hard-coded
        // action points in DisplayShowcaseStep land on the screenshot whatever size the Viewbox
        // scales it to.
        var image = new Image
        {
            Width = 720,
            Height = 450,
            Stretch = Stretch.Fill
        };
        var highlight = new Border
        {
            IsHitTestVisible = false,
            BorderThickness = new Thickness(4)
        };
        var stepNumber = new TextBlock
        {
            Text = "1",
            Foreground = new SolidColorBrush(Microsoft.UI.Colors.White),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 16,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold
        };
        highlight.Child = stepNumber;
        var frame = new Canvas { Width = 720, Height = 450 };
        frame.Children.Add(image);
        frame.Children.Add(highlight);
        // The Viewbox scales the fixed canvas down to at most 300 pixels high. Its width limit is
        // set from the root's width further down.
        var framed = new Viewbox { MaxHeight = 300, Child = frame };
        var selector = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            MaxDropDownHeight = 240
        };
        var mark = new ToggleButton
        {
            Content = LicenseText("ShowcaseReplyStepNumbers"),
            IsChecked = true
        };
        AutomationProperties.SetAutomationId(mark, "OnboardingReplyNumbers");
        var caption = new TextBlock
        {
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap
        };
        AutomationProperties.SetAutomationId(caption, "OnboardingExampleCaption");
        var exampleTitle = new TextBlock
        {
            FontSize = 17,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            TextWrapping = TextWrapping.Wrap
        };
        var formats = new TextBlock { FontSize = 11, Opacity = .8 };
        // Range(1, 2) yields the values 1 and 2, which gives "1. <target label>  →  2. <start
        // label>".
        var captureSequence = new TextBlock
        {
            Text = string.Join("  →  ", Enumerable.Range(1, 2).Select(
                value => OnboardingCaptureSequenceStep(value))),
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap
        };
        var captureSaved = new TextBlock
        {
            Text = LicenseText("ShowcaseStepSaved"),
            FontSize = 11,
            TextWrapping = TextWrapping.Wrap,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold
        };
        // The Maximum is step count minus one, so each snapped whole value is a step index. With
        // three steps the slider runs from 0 to 2.
        var playback = new Slider
        {
            Maximum = sample.Steps.Count - 1,
            StepFrequency = 1,
            SnapsTo = SliderSnapsTo.StepValues,
            Value = 1,
            IsThumbToolTipEnabled = false,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        AutomationProperties.SetAutomationId(playback, "OnboardingVideoTimeline");
        AutomationProperties.SetName(playback, LicenseText("ShowcaseVideoTimeline"));
        var videoTimeline = OnboardingVideoTimeline(
            playback,
            LicenseText("ShowcaseVideoCaption"));
        var title = new TextBlock { FontSize = 12, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold };
        var grid = new Grid { ColumnSpacing = 4 };
        var buttons = new Dictionary<Showcase, ToggleButton>();
        var content = new StackPanel { Spacing = 12 };
        var details = new StackPanel
        {
            Spacing = 10,
            Padding = new Thickness(14)
        };
        details.Children.Add(exampleTitle);
        details.Children.Add(selector);
        details.Children.Add(mark);
        details.Children.Add(framed);
        details.Children.Add(caption);
        details.Children.Add(captureSaved);
        details.Children.Add(captureSequence);
        details.Children.Add(videoTimeline);
        details.Children.Add(formats);
        // On the Welcome page this band holds the row of tab buttons. On every other page it shows
        // only the title of the current example kind.
        content.Children.Add(new Border
        {
            Background = new SolidColorBrush(global::Windows.UI.Color.FromArgb(255, 34, 38, 51)),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(8),
            Child = page == OnboardingPage.Welcome ? grid : title
        });
        content.Children.Add(details);
        var previewBrush = new LinearGradientBrush
        {
            StartPoint = new global::Windows.Foundation.Point(0, 0),
            EndPoint = new global::Windows.Foundation.Point(1, 1)
        };
        previewBrush.GradientStops.Add(new GradientStop
        {
            Offset = 0,
            Color = global::Windows.UI.Color.FromArgb(255, 41, 61, 112)
        });
        previewBrush.GradientStops.Add(new GradientStop
        {
            Offset = 1,
            Color = global::Windows.UI.Color.FromArgb(255, 71, 48, 110)
        });
        var preview = new Border
        {
            Background = previewBrush,
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(12),
            Child = content
        };
        var root = new StackPanel { Spacing = 8 };
        var heading = new Grid { ColumnSpacing = 12 };
        heading.ColumnDefinitions.Add(new ColumnDefinition());
        heading.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        heading.Children.Add(new TextBlock
        {
            Text = LicenseText("ShowcasePreview"),
            FontSize = 12,
            Opacity = 0.8,
            TextWrapping = TextWrapping.Wrap
        });
        var exampleLabel = new TextBlock
        {
            Text = LicenseText("ShowcaseExample"),
            FontSize = 10,
            Opacity = 0.65
        };
        Grid.SetColumn(exampleLabel, 1);
        heading.Children.Add(exampleLabel);
        // Keeps the Viewbox no wider than the panel, so the example shrinks with the window
        // instead of overflowing it.
        root.SizeChanged += (_, _) => framed.MaxWidth = root.ActualWidth;
        root.Children.Add(heading);
        root.Children.Add(preview);
        OnboardingDetails.Children.Add(root);

        // The gesture callout names the example step's target beside its highlight.
        var gestureText = new TextBlock { Foreground = new SolidColorBrush(Microsoft.UI.Colors.White), FontSize = 16 };
        // The popup is a child of the frame canvas, so Canvas.SetLeft and SetTop place it in the
        // same coordinates as the highlight. It starts open because the toggle starts checked.
        var showcaseGesturePopup = new Popup
        {
            Child = new Border
            {
                Padding = new Thickness(8, 4, 8, 4),
                CornerRadius = new CornerRadius(4),
                Background = new SolidColorBrush(global::Windows.UI.Color.FromArgb(230, 32, 32, 32)),
                Child = gestureText
            },
            IsOpen = mark.IsChecked == true
        };
        frame.Children.Add(showcaseGesturePopup);
        // selected is the active tab and configuring blocks redraws while a tab rebuilds the
        // selector. revision numbers image loads, selectedExamples remembers each tab's index, and
        // displayedStep is the index now drawn, where null forces the next draw.
        var selected = Showcase.Guide;
        var configuring = false;
        var revision = 0;
        var selectedExamples = new Dictionary<Showcase, int>();
        int? displayedStep = null;
        // These three labels replace the example step titles in the selector on the Capture tab.
        string[] targets =
        [
            LicenseText("LibraryTargetFullScreen"),
            LicenseText("LibraryTargetActiveWindow"),
            LicenseText("LibraryTargetRegion")
        ];
        var labels = new Dictionary<Showcase, string>
        {
            [Showcase.Guide] = LicenseText("ShowcaseWrittenGuide"),
            [Showcase.Video] = LicenseText("ShowcaseVideoEditing"),
            [Showcase.Reply] = LicenseText("ShowcaseScreenshotReply"),
            [Showcase.Capture] = LicenseText("ShowcaseCapturing")
        };
        // Capture is skipped, so at most three buttons are made. Each gets its own star column at
        // the next free index, so they share the width equally.
        if (page == OnboardingPage.Welcome)
        {
            foreach (var (kind, label) in labels)
            {
                if (kind == Showcase.Capture)
                    continue;
                var button = new ToggleButton
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Content = new TextBlock
                    {
                        Text = label,
                        TextWrapping = TextWrapping.Wrap,
                        FontSize = 12
                    }
                };
                AutomationProperties.SetAutomationId(
                    button,
                    "OnboardingShowcase" + kind.ToString());
                AutomationProperties.SetName(button, label);
                var column = grid.ColumnDefinitions.Count;
                grid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });
                Grid.SetColumn(button, column);
                grid.Children.Add(button);
                buttons.Add(kind, button);
                button.Checked += (_, _) => ShowShowcase(kind);
                // selected already holds the new kind when ShowShowcase unchecks the other
                // buttons. Only a user click on the active tab is reverted here.
                button.Unchecked += (_, _) =>
                {
                    // A selected tab is intentional navigation, not a toggle.
                    if (selected == kind)
                        button.IsChecked = true;
                };
            }
        }
        // Each selection change redraws the step. During a tab rebuild, configuring makes
        // DisplayShowcaseStep return at once.
        selector.SelectionChanged += (_, _) => DisplayShowcaseStep();
        mark.Checked += (_, _) => showcaseGesturePopup.IsOpen = true;
        mark.Unchecked += (_, _) => showcaseGesturePopup.IsOpen = false;
        // Maps the slider to a selector index. Rounding and clamping keep it valid, so with three
        // items a value of 1.6 becomes 2. If the index differs, setting SelectedIndex redraws
        // through SelectionChanged; otherwise the handler draws directly. DisplayShowcaseStep
        // writes the value back, and that re-entry stops at its displayedStep check.
        playback.ValueChanged += (_, _) =>
        {
            var step = Math.Clamp((int)Math.Round(playback.Value), 0, Math.Max(0, selector.Items.Count - 1));
            if (selector.SelectedIndex != step)
            {
                selector.SelectedIndex = step;
                return;
            }

            DisplayShowcaseStep();
        };
        // The Capture page opens the Capture tab and the Edit page opens Video. Every other page
        // opens Guide, and Reply is reached only through the Welcome buttons.
        ShowShowcase(page switch
        {
            OnboardingPage.Capture => Showcase.Capture,
            OnboardingPage.Edit => Showcase.Video,
            _ => Showcase.Guide
        });

        // Fills the example for a tab; the step last shown on that tab is selected again.
        void ShowShowcase(Showcase kind)
        {
            // Clearing items and resetting the selection would otherwise fire SelectionChanged
            // halfway through the rebuild. The finally block clears the flag even if filling
            // fails.
            configuring = true;
            try
            {
                // Saves the index of the tab being left before selected changes. It is skipped
                // when nothing is selected, which happens on the first call.
                if (selector.SelectedIndex >= 0) selectedExamples[selected] = selector.SelectedIndex;
                selected = kind;
                foreach (var (key, button) in buttons) button.IsChecked = key == kind;
                title.Text = labels[kind];
                exampleTitle.Text = kind == Showcase.Capture ? LicenseText("OnboardingCaptureTarget") : sample.Name;
                selector.Items.Clear();
                // The Capture tab lists the three capture targets. Every other tab lists the
                // example's step titles.
                foreach (var item in kind == Showcase.Capture ? targets : sample.Steps.Select(step => step.Title))
                    selector.Items.Add(item);
                mark.Visibility = kind == Showcase.Reply ? Visibility.Visible : Visibility.Collapsed;
                captureSequence.Visibility = captureSaved.Visibility =
                    kind == Showcase.Capture ? Visibility.Visible : Visibility.Collapsed;
                videoTimeline.Visibility = kind == Showcase.Video ? Visibility.Visible : Visibility.Collapsed;
                formats.Text = LicenseText(kind == Showcase.Reply ? "ShowcaseScreenshotReplyDetail" : "ShowcaseSteps");
                // Forces a redraw even when the new tab selects the same index the previous tab
                // showed.
                displayedStep = null;
                // Restores the tab's last index, or 0, capped at the last item. With no items this
                // gives -1, and nothing is drawn.
                selector.SelectedIndex = Math.Min(selectedExamples.GetValueOrDefault(kind, 0), selector.Items.Count - 1);
            }
            finally { configuring = false; }
            // Runs after configuring is cleared, because the selection changes made inside the try
            // were ignored.
            DisplayShowcaseStep();
        }

        // Draws the selected example step: its screenshot, the numbered highlight at its action
        // point (the example's 1440x900 frame at half scale) and its caption.
        async void DisplayShowcaseStep()
        {
            // On the Capture tab the selector holds three targets, which can exceed the step
            // count, so a higher target shows the last step. -1 means nothing is selected.
            var index = Math.Min(selector.SelectedIndex, sample.Steps.Count - 1);
            if (configuring || index < 0 || displayedStep == index) return;
            displayedStep = index;
            // Setting the slider re-enters its ValueChanged handler, which returns here at the
            // displayedStep check.
            playback.Value = index;
            var step = sample.Steps[index];
            // These are fixed action points for the first and second steps; every later step uses
            // the third point. For index 1, the point (360, 215) gives a 40x40 highlight at (340,
            // 195), and radius 20 makes it a circle. The callout goes to (386, 201).
            var (x, y) = index switch { 0 => (136d, 77d), 1 => (360d, 215d), _ => (595d, 395d) };
            stepNumber.Text = (index + 1).ToString(System.Globalization.CultureInfo.CurrentCulture);
            SetShowcaseHighlight(highlight, new global::Windows.Foundation.Rect(x - 20, y - 20, 40, 40), 20,
                global::Windows.UI.Color.FromArgb(255, 0xEC, 0x30, 0x13));
            gestureText.Text = step.Target;
            Canvas.SetLeft(showcaseGesturePopup, x + 26);
            Canvas.SetTop(showcaseGesturePopup, y - 14);
            // The Capture tab shows a generic demo caption instead of the step's own caption.
            caption.Text = selected == Showcase.Capture ? LicenseText("ShowcaseDemoStep") : step.Caption;
            // Each draw takes a new revision before loading. An older load that finishes
            // afterwards sees a mismatch and leaves the image alone.
            var current = ++revision;
            var bitmap = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage();
            // Artwork is numbered from 1 for each locale. It is copied into a memory stream so it
            // can be rewound and wrapped as the random-access stream that
            // BitmapImage.SetSourceAsync takes.
            await using (var artwork = ExampleProjectCatalog.OpenArtwork(sample.Locale, index + 1))
            {
                var buffer = new MemoryStream();
                await artwork.CopyToAsync(buffer);
                buffer.Position = 0;
                await bitmap.SetSourceAsync(System.IO.WindowsRuntimeStreamExtensions.AsRandomAccessStream(buffer));
            }
            // A newer step or tab replaced this one while the image loaded.
            if (current == revision) image.Source = bitmap;
        }
    }

    /// <summary>One line of the capture sequence in the onboarding example.</summary>
    private string OnboardingCaptureSequenceStep(int value) =>
        $"{value}. {LicenseText(value == 1 ? "OnboardingCaptureTarget" : "CaptureStart")}";

    /// <summary>Builds the video timeline strip below the playback slider.</summary>
    private static StackPanel OnboardingVideoTimeline(
        Slider playback, string subtitle)
    {
        // The timeline stacks the slider, a captioned clip label and a decorative waveform strip,
        // in that order.
        var caption = new Border
        {
            Child = new TextBlock
            {
                Text = subtitle,
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap
            },
            Padding = new Thickness(8, 4, 8, 4),
            CornerRadius = new CornerRadius(4),
            Background = new SolidColorBrush(global::Windows.UI.Color.FromArgb(255, 111, 65, 49))
        };
        var strip = new Grid
        {
            ColumnSpacing = 2,
            Height = VideoFocusTileHeight
        };
        // Raw view keeps the 32 decorative bars out of the control and content views of UI
        // Automation.
        AutomationProperties.SetAccessibilityView(
            strip, AccessibilityView.Raw);
        var clip = new SolidColorBrush(
            global::Windows.UI.Color.FromArgb(255, 111, 201, 213));
        for (var bar = 0; bar < 32; bar++)
        {
            strip.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            // Multiplication happens before the remainder, so heights range from 4 to 18. For
            // example, bar 3 gives 21 % 15 = 6, so its height is 10.
            var height = 4 + bar * 7 % 15;
            var marker = new Border
            {
                Height = height, VerticalAlignment = VerticalAlignment.Center,
                CornerRadius = new CornerRadius(2), Background = clip
            };
            Grid.SetColumn(marker, bar);
            strip.Children.Add(marker);
        }
        var panel = new StackPanel { Spacing = 5 };
        panel.Children.Add(playback);
        panel.Children.Add(caption);
        panel.Children.Add(strip);
        return panel;
    }

    /// <summary>
    /// Places a Border on its Canvas at the given bounds with the given colour. A corner radius of
    /// half the size, as DisplayShowcaseStep passes, turns it into a circle.
    /// </summary>
    private static void SetShowcaseHighlight(
        Border outline, global::Windows.Foundation.Rect bounds,
        double cornerRadius, global::Windows.UI.Color color)
    {
        Canvas.SetLeft(outline, bounds.X);
        Canvas.SetTop(outline, bounds.Y);
        outline.Width = bounds.Width;
        outline.Height = bounds.Height;
        outline.CornerRadius = new CornerRadius(cornerRadius);
        outline.BorderBrush = new SolidColorBrush(color);
    }

    /// <summary>
    /// Sets the initial menu texts and wires the caption toggle to refresh the overlays. Both
    /// original-caption items start with the plain export text and carry the original-speech
    /// wording only as a tooltip. UpdateOriginalCaptionExport may later put that wording in the
    /// item text.
    /// </summary>
    private void InitializePlaybackCaptions()
    {
        PlaybackCaptionMenu.Content = LicenseText("PlaybackCaptions");
        PlaybackCaptionToggle.Text = LicenseText("PlaybackShowCaptions");
        PlaybackCaptionToggle.Click += (_, _) => UpdatePlaybackOverlays();
        InitializeCaptionGeneration();
        var noEditsCaption = LicenseText("ExportOriginalSpeechCaptions");
        ExportEditedCaptionsItem.Text = LicenseText("ExportCaptions");
        ExportEditedPlayerCaptionsItem.Text = ExportEditedCaptionsItem.Text;
        ExportOriginalCaptionsItem.Text = LicenseText("ExportCaptions");
        ExportOriginalCaptionsPlayerItem.Text = ExportOriginalCaptionsItem.Text;
        ToolTipService.SetToolTip(ExportOriginalCaptionsItem, noEditsCaption);
        ToolTipService.SetToolTip(ExportOriginalCaptionsPlayerItem, noEditsCaption);
    }

    private void UpdateOriginalCaptionExport()
    {
        // A project counts as open only while the window is not closed and the project has a
        // recording path.
        var open = !_windowClosed && _openedProject?.RecordingPath is not null;
        var original = open && OriginalSpeechCues().Count > 0;
        var hasEdits = open && HasEditedRecording(_openedProject);
        // isolated is true only when manual captions exist. The null-conditional comparison is
        // false when the trim state or its captions are null.
        var isolated = _videoTrimState?.ManualCaptions?.Items.Count > 0;
        // The edited-caption items appear only for an edited recording that has original speech
        // cues or manual captions.
        var anyOriginal =
            hasEdits && (original || isolated);
        // Once the recording has edits, the original item uses the original-speech wording so it
        // stands apart from the edited export.
        var caption = LicenseText(hasEdits
            ? "ExportOriginalSpeechCaptions" : "ExportCaptions");
        ExportOriginalCaptionsItem.Text = caption;
        ExportOriginalCaptionsPlayerItem.Text = caption;
        ExportOriginalCaptionsItem.Visibility = original
            ? Visibility.Visible : Visibility.Collapsed;
        PlaybackCaptionMenu.Visibility = open && ShowingProjectVideo
            ? Visibility.Visible : Visibility.Collapsed;
        PlaybackCaptionToggle.IsEnabled = open && HasPlaybackCaptions();
        // Every caption export is disabled while any export runs or while the player shows an
        // export result.
        var exportAllowed = !RecordingExportInProgress && !UsingVideoExportResult;
        ExportOriginalCaptionsItem.IsEnabled = original && exportAllowed;
        // The player item is hidden only when edits exist but no original cues do. Otherwise it
        // stays visible but is enabled only when original cues exist.
        ExportOriginalCaptionsPlayerItem.Visibility = hasEdits && !original
            ? Visibility.Collapsed : Visibility.Visible;
        ExportOriginalCaptionsPlayerItem.IsEnabled = original && exportAllowed;
        ExportEditedCaptionsItem.Visibility = anyOriginal
            ? Visibility.Visible : Visibility.Collapsed;
        ExportEditedPlayerCaptionsItem.Visibility = ExportEditedCaptionsItem.Visibility;
        ExportEditedCaptionsItem.IsEnabled = anyOriginal && exportAllowed;
        ExportEditedPlayerCaptionsItem.IsEnabled = ExportEditedCaptionsItem.IsEnabled;
        UpdateCaptionGeneration();
    }

    /// <summary>
    /// A tutorial preview's captions take precedence. Next come the edited playback captions
    /// whenever that list is non-null, even if it is empty, and only then the original speech cues.
    /// </summary>
    private bool HasPlaybackCaptions()
    {
        var tutorial = _activeRecordingPreview?.Tutorial;
        if (tutorial is not null)
            return tutorial.Captions.Count > 0;
        return (_ordinaryEditedPlaybackCaptions?.Count ?? OriginalSpeechCues().Count) > 0;
    }

    /// <summary>
    /// Shows the spoken caption and the pressed-key text as badges over the video for the current
    /// position.
    /// </summary>
    private void RefreshPlaybackTextBadges(
        global::Windows.Media.Playback.MediaPlaybackSession? session, string? key)
    {
        string? spoken = null;
        // Text is shown only while a session is playing or paused, no transition is pending, and
        // the position is not camera-only. In any other state the key text is cleared too.
        if (session is not null
            && session.PlaybackState is global::Windows.Media.Playback.MediaPlaybackState.Playing
                or global::Windows.Media.Playback.MediaPlaybackState.Paused
            && !VideoPlaybackTransitionPending
            && !IsCameraOnlyPlayback(session.Position))
        {
            if (PlaybackCaptionToggle.IsChecked)
            {
                var position = session.Position;
                // Uses the same source order as HasPlaybackCaptions: tutorial captions, then
                // edited cues, then the general playback captions.
                spoken = _activeRecordingPreview?.Tutorial is { } tutorial
                    ? tutorial.CaptionAt(position)
                    : _ordinaryEditedPlaybackCaptions is { } ordinaryCues
                        ? RecordingCaptions.CaptionAt(ordinaryCues, position)
                        : _playbackCaptions?.CaptionAt(position);
            }
        }
        else
            key = null;

        var width = ProjectVideoCanvas.ActualWidth;
        var height = ProjectVideoCanvas.ActualHeight;
        var canvas = VisibleVideoCanvas;
        // Both badges are hidden when there is no session, the canvas has not been laid out yet,
        // or there is no text to show.
        if (session is null || width <= 0 || height <= 0 ||
            (string.IsNullOrEmpty(spoken) && string.IsNullOrEmpty(key)))
        {
            PlaybackCaptionBadge.Visibility = Visibility.Collapsed;
            PlaybackKeyBadge.Visibility = Visibility.Collapsed;
            return;
        }

        // For the original canvas, the badges are placed inside the video's fitted rectangle
        // within the canvas, worked out from the natural video size. Any other canvas uses its
        // full area.
        var bounds = !canvas.IsOriginal
            ? new ValteVik.Contracts.LogicalRect(0, 0, width, height)
            : RecordingVideoViewport.Fit(
                width, height,
                session.NaturalVideoWidth, session.NaturalVideoHeight);

        // Both badges take the caption renderer's layout, so the preview matches the export.
        UpdateVideoOverlay(PlaybackCaptionBadge, PlaybackCaptionText, PlaybackCaptionOffset,
            spoken, false, bounds, canvas, width, height);
        UpdateVideoOverlay(PlaybackKeyBadge, PlaybackKeyText, PlaybackKeyOffset,
            key, true, bounds, canvas, width, height);
    }

    /// <summary>
    /// Does nothing when no project is open.
    /// </summary>
    private async void ExportOriginalCaptions_Click(object sender, RoutedEventArgs e)
    {
        if (_openedProject is { } projectWithSpeech)
            await ExportOriginalCaptionsAsync(projectWithSpeech);
    }

    /// <summary>
    /// Collects what the original-caption export needs, using the window's lifetime token for
    /// cancellation.
    /// </summary>
    private async Task<OriginalCaptionInputs> ReadOriginalCaptionInputsAsync(
        OpenedProject project)
    {
        var token = _lifetimeCancellation.Token;
        var source = await CaptureOriginalRecordingSourceAsync(project, true);
        // The confirmed contents stay open until the method returns, which covers the caption load
        // and the duration read.
        using var confirmed = await source.OpenConfirmedContentsAsync(token);
        var captions = await RecordingCaptions.LoadAsync(source.Path, token);
        // If no captions load, the method returns a zero duration and reports that there are no
        // cues, without reading the duration. It still calls RequireCurrent on the source before
        // returning.
        if (captions is null)
        {
            source.RequireCurrent();
            return new OriginalCaptionInputs(source, 0, false);
        }
        // The duration is read on a thread-pool thread. It then limits the source cues, and the
        // export counts as having speech only if at least one cue remains.
        var duration = await Task.Run(
            () => source.ReadDuration(token), token);
        source.RequireCurrent();
        return new OriginalCaptionInputs(
            source, duration, captions.SourceCues(duration).Count > 0);
    }

    /// <summary>
    /// True while any of the three exports runs. The caption menu uses it to disable its export
    /// items.
    /// </summary>
    private bool RecordingExportInProgress => _exportingOriginalVideo ||
        _exportingEditedRecording || _exportingOriginalCaptions;
}
