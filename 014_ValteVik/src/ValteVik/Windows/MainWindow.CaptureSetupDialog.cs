/*
 * Builds and runs the modal capture setup dialog and returns the chosen capture request, window
 * and region, or null when nothing is started. Target, region, window and options are seeded from
 * a retry selection first, then a tutorial manifest, then remembered values and preferences. Each
 * change of tab, listed window or picked region runs PreviewWindow, which updates the live preview
 * and recomputes confirmedRequest from scratch. Start is refused while confirmedRequest is null.
 * After Start, the option controls are read back into a copy of the options. Handlers and device
 * watchers added while the dialog is open are removed in the inner finally, and the preview is
 * disposed in the outer one.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Windowing;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using ValteVik.Windows.Services;
using Microsoft.Windows.ApplicationModel.Resources;
using SkiaSharp;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using Windows.ApplicationModel.Activation;
using Windows.Graphics;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Settings;
using WindowChoice = ValteVik.Windows.Services.RecordableWindowInfo;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Returns null when the root has no XamlRoot, when the dialog is cancelled or when no request
    /// was confirmed. For target and region, retry wins over tutorialOriginal, which wins over
    /// stored preferences.
    /// </summary>
    async Task<CaptureSetupSelection?> ShowCaptureSetupAsync(
        CaptureMode mode,
        CaptureSetupSelection? retry = null,
        SessionManifest? tutorialOriginal = null)
    {
        // Without a XamlRoot the ContentDialog has nothing to attach to, so nothing is built.
        var xamlRoot = RootLayout.XamlRoot;
        if (xamlRoot is null) return null;
        var display = new SelectorBarItem { Text = LicenseText("LibraryTargetFullScreen") };
        AutomationProperties.SetAutomationId(display, "CaptureTargetDisplay");
        var window = new SelectorBarItem { Text = LicenseText("LibraryTargetActiveWindow") };
        var region = new SelectorBarItem { Text = LicenseText("LibraryTargetRegion") };
        // Tabs are compared by reference everywhere below, so the item order only changes what the
        // user sees.
        var target = new SelectorBar { Items = { window, display, region } };
        AutomationProperties.SetName(target, LicenseText("CaptureTarget"));
        var preferred = _preferences.Capture;
        // Example: a retry of kind GraphicsCapturePicker or Region opens the region tab. With no
        // retry, the tutorial's Target is used, then the preference; any target other than Display
        // or Region falls back to the window tab.
        target.SelectedItem = retry?.Request.Kind switch
        {
            RecordingSourceKind.Display or RecordingSourceKind.PrimaryDisplay => display,
            RecordingSourceKind.GraphicsCapturePicker or RecordingSourceKind.Region => region,
            RecordingSourceKind.Window => window,
            _ => (tutorialOriginal?.Target ?? preferred.Target) switch
            {
                CaptureTarget.Display => display,
                CaptureTarget.Region => region,
                _ => window
            }
        };
        var panel = new StackPanel { Spacing = 10 };
        panel.Children.Add(new TextBlock
        {
            Text = LicenseText(mode == CaptureMode.MomentOfTruth ? "CaptureModeScreenHint" : "CaptureModeActionsHint"),
            TextWrapping = TextWrapping.WrapWholeWords,
            Opacity = .74
        });
        // The second column starts at zero width and mediaPanel sits in row 1 under the context
        // panel until PositionCaptureDialog finds the root wide enough.
        var columns = new Grid { ColumnSpacing = 18, RowSpacing = 16 };
        columns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        var mediaColumn = new ColumnDefinition { Width = new GridLength(0) };
        columns.ColumnDefinitions.Add(mediaColumn);
        columns.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        columns.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        panel.Children.Add(columns);
        var contextPanel = new StackPanel { Spacing = 10 };
        var mediaPanel = new StackPanel { Spacing = 10 };
        columns.Children.Add(contextPanel);
        columns.Children.Add(mediaPanel);
        Grid.SetRow(mediaPanel, 1);
        contextPanel.Children.Add(new TextBlock
        {
            Text = LicenseText("CaptureTarget"),
            FontWeight = FontWeights.SemiBold
        });
        contextPanel.Children.Add(target);
        var hint = new TextBlock
        {
            TextWrapping = TextWrapping.WrapWholeWords,
            FontSize = 12,
            Opacity = .74
        };
        contextPanel.Children.Add(hint);
        var windowList = LicenseText("CaptureWindowChoose");
        var windowPicker = new ListView
        {
            SelectionMode = ListViewSelectionMode.Single,
            MaxHeight = 168,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Style = (Style)Application.Current.Resources["ValteVikCaptureTargetsStyle"],
            CornerRadius = new CornerRadius(8)
        };
        AutomationProperties.SetName(windowPicker, windowList);
        // selectedWindow is also written back to _lastCaptureWindow when a window capture starts,
        // so the next dialog starts from it.
        var selectedWindow = retry?.Window ?? _lastCaptureWindow;
        // Set while the window list is rebuilt so the list's own SelectionChanged events do not
        // overwrite selectedWindow.
        var refreshingWindows = false;
        var refresh = new Button
        {
            Content = new FontIcon { Glyph = "\uE72C", FontSize = 14 },
            VerticalAlignment = VerticalAlignment.Center
        };
        var refreshTip = LicenseText("CaptureWindowRefresh");
        ToolTipService.SetToolTip(refresh, refreshTip);
        AutomationProperties.SetName(refresh, refreshTip);
        var windows = new Grid { ColumnSpacing = 8, RowSpacing = 5 };
        windows.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        windows.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        windows.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        windows.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        windows.Children.Add(new TextBlock { Text = windowList, VerticalAlignment = VerticalAlignment.Center });
        windows.Children.Add(refresh);
        Grid.SetColumn(refresh, 1);
        windows.Children.Add(windowPicker);
        Grid.SetColumnSpan(windowPicker, 2);
        Grid.SetRow(windowPicker, 1);
        contextPanel.Children.Add(windows);
        var chooseRegion = new Button();
        contextPanel.Children.Add(chooseRegion);
        // A retry supplies its own Region even when that is null; only without a retry does the
        // tutorial manifest decide, and only without both is the last region or the preference
        // used.
        var selectedRegion = retry is not null
            ? retry.Region
            : tutorialOriginal is not null ? tutorialOriginal.RegionRect : _lastCaptureRegion ?? preferred.Region;
        // The display holding the region is known only from a region-kind retry, or from the last
        // region when there is neither retry nor tutorial. When it stays null, the region tab
        // previews but cannot confirm a request until a region is picked again.
        var selectedRegionDisplay = retry?.Request.Kind is RecordingSourceKind.GraphicsCapturePicker or RecordingSourceKind.Region
            ? retry.Request.ConfirmedDisplay
            : retry is null && tutorialOriginal is null && _lastCaptureRegion.HasValue ? _lastCaptureRegionDisplay : null;
        var targetStatus = new TextBlock
        {
            TextWrapping = TextWrapping.WrapWholeWords
        };
        // Polite live setting, so text set by Announce is read out after the current speech.
        AutomationProperties.SetLiveSetting(targetStatus, AutomationLiveSetting.Polite);
        contextPanel.Children.Add(targetStatus);
        contextPanel.Children.Add(new TextBlock
        {
            Text = LicenseText("CaptureOptions"),
            FontWeight = FontWeights.SemiBold
        });
        // This options record seeds every control and the media pickers; on Start it is copied
        // with the values read back from the controls.
        var options = retry?.Request.Options ?? DefaultRecordingOptions(preferred);
        var countdown = new ComboBox { MinWidth = 104 };
        // Each item keeps its seconds in Tag. If options.CountdownSeconds is not 0, 3, 5 or 10, no
        // item is selected and the value is kept unchanged on Start.
        foreach (var (seconds, key) in new[]
                 {
                     (0, "CaptureDelay0"),
                     (3, "CaptureDelay3"),
                     (5, "CaptureDelay5"),
                     (10, "CaptureDelay10")
                 })
        {
            var item = new ComboBoxItem { Content = LicenseText(key), Tag = seconds };
            countdown.Items.Add(item);
            if (seconds == options.CountdownSeconds) countdown.SelectedItem = item;
        }
        var highlights = new ToggleSwitch
        {
            IsOn = options.HighlightsActions,
            OnContent = null,
            OffContent = null,
            MinWidth = 0
        };
        var merge = new ToggleSwitch
        {
            IsOn = options.MergesTyping,
            OnContent = null,
            OffContent = null,
            MinWidth = 0
        };
        contextPanel.Children.Add(CreateCaptureOptionRow("CaptureCountdown", "CaptureCountdownHint", countdown));
        contextPanel.Children.Add(CreateCaptureOptionRow("CaptureHighlight", "CaptureHighlightHint", highlights));
        contextPanel.Children.Add(CreateCaptureOptionRow("CaptureMergeTyping", "CaptureMergeTypingHint", merge));
        contextPanel.Children.Add(new TextBlock { Text = LicenseText("CapturePrivacyHint"), TextWrapping = TextWrapping.WrapWholeWords, FontSize = 11, Opacity = .74 });
        mediaPanel.Children.Add(new TextBlock
        {
            Text = LicenseText("CaptureMediaTitle"),
            FontWeight = FontWeights.SemiBold
        });
        // The camera picker's work stops either when the dialog ends (Cancel in the inner finally)
        // or when the window's lifetime token is cancelled. The source itself is disposed on
        // method exit.
        using var mediaPickerLifetime = CancellationTokenSource.CreateLinkedTokenSource(_lifetimeCancellation.Token);
        var camera = new CaptureCameraPicker(options, LicenseText, mediaPickerLifetime.Token);
        mediaPanel.Children.Add(CreateCaptureOptionRow("CaptureCamera", "CaptureCameraHint", camera.Toggle));
        mediaPanel.Children.Add(camera.Details);
        var microphone = new CaptureMicrophonePicker(options, LicenseText);
        mediaPanel.Children.Add(CreateCaptureOptionRow("CaptureMicrophone", "CaptureMicrophoneHint", microphone.Toggle));
        mediaPanel.Children.Add(microphone.Details);
        var generateCaptions = new ToggleSwitch
        {
            IsOn = options.GeneratesCaptions,
            OnContent = null,
            OffContent = null,
            MinWidth = 0
        };
        AutomationProperties.SetAutomationId(generateCaptions, "CaptureAutomaticCaptionsToggle");
        var generateCaptionsRow = CreateCaptureOptionRow(
            "CaptureAutomaticCaptions",
            "CaptureAutomaticCaptionsHint",
            generateCaptions);
        mediaPanel.Children.Add(generateCaptionsRow);
        var speechLanguage = new ComboBox { MinWidth = 104 };
        AutomationProperties.SetAutomationId(speechLanguage, "CaptureSpeechLanguagePicker");
        // As with the countdown, a language not in this list leaves nothing selected, and on Start
        // the original SpeechLanguage is kept.
        foreach (var (language, key) in new[]
                 {
                     (RecordingSpeechLanguage.Chinese, "CaptionLanguageChinese"),
                     (RecordingSpeechLanguage.English, "CaptionLanguageEnglish"),
                     (RecordingSpeechLanguage.Japanese, "CaptionLanguageJapanese")
                 })
        {
            var item = new ComboBoxItem { Content = LicenseText(key), Tag = language };
            speechLanguage.Items.Add(item);
            if (language == options.SpeechLanguage) speechLanguage.SelectedItem = item;
        }
        var speechLanguageRow = CreateCaptureOptionRow("CaptureSpeechLanguage", null, speechLanguage);
        mediaPanel.Children.Add(speechLanguageRow);
        // Either toggle re-runs the visibility rule, and the direct call makes the initial layout
        // match the seeded options.
        microphone.Toggle.Toggled += (_, _) => RefreshAutomaticNarrationControls();
        generateCaptions.Toggled += (_, _) => RefreshAutomaticNarrationControls();
        RefreshAutomaticNarrationControls();
        // Captions are generated from the microphone, so they and their language show only with it.
        void RefreshAutomaticNarrationControls()
        {
            generateCaptionsRow.Visibility = microphone.Toggle.IsOn ? Visibility.Visible : Visibility.Collapsed;
            speechLanguageRow.Visibility = microphone.Toggle.IsOn && generateCaptions.IsOn ? Visibility.Visible : Visibility.Collapsed;
        }
        var editableCursor = new ToggleSwitch
        {
            IsOn = options.EditableCursor,
            OnContent = null,
            OffContent = null,
            MinWidth = 0
        };
        mediaPanel.Children.Add(CreateCaptureOptionRow(
            "CaptureEditableCursor",
            "CaptureEditableCursorHint",
            editableCursor));
        var keystrokes = new ToggleSwitch
        {
            IsOn = options.ShowsKeystrokes,
            OnContent = null,
            OffContent = null,
            MinWidth = 0
        };
        mediaPanel.Children.Add(CreateCaptureOptionRow("CaptureShowKeys", "CaptureShowKeysHint", keystrokes));
        var setupScroll = new ScrollViewer { Content = panel };
        AutomationProperties.SetAutomationId(setupScroll, "CaptureSetupScroll");
        var dialog = new ContentDialog
        {
            XamlRoot = xamlRoot,
            Title = LicenseText("CaptureSetupTitle"),
            PrimaryButtonText = LicenseText("CaptureStart"),
            CloseButtonText = LicenseText("LibraryCancel"),
            DefaultButton = ContentDialogButton.Close,
            Content = setupScroll
        };
        AutomationProperties.SetAutomationId(dialog, "CaptureSetupDialog");
        // Matches the wide surface width passed to _refreshDialogSurface when the media column
        // sits beside the target.
        dialog.Resources["ContentDialogMaxWidth"] = 760d;
        // The request Start will use. Only PreviewWindow sets it; MarkCapturePreviewChanged can
        // clear it; null means Start is refused.
        RecordingRequest? confirmedRequest = null;
        // A window that closed under the preview can no longer be started, nor can unavailable media.
        void MarkCapturePreviewChanged()
        {
            if (confirmedRequest is { Kind: RecordingSourceKind.Window } chosen
                && !WindowCaptureProtection.IsWindowAvailable(chosen.WindowHandle, chosen.WindowIdentity))
                confirmedRequest = null;
            // The button tracks only media readiness; whether a target is confirmed is checked
            // separately in PrimaryButtonClick.
            dialog.IsPrimaryButtonEnabled = camera.CanStart && microphone.CanStart;
        }
        // The preview reports its changes through MarkCapturePreviewChanged. It uses the window
        // lifetime token rather than mediaPickerLifetime and is disposed asynchronously by the
        // outer finally.
        var preview = new CaptureWindowPreview(
            LicenseText,
            MarkCapturePreviewChanged,
            _lifetimeCancellation.Token);
        // The outer try makes sure the preview is disposed even if building or showing the dialog
        // throws.
        try
        {
            mediaPanel.Children.Insert(0, preview.View);
            windowPicker.SelectionChanged += RefreshWindowSelection;
            microphone.Changed += MarkCapturePreviewChanged;
            camera.Changed += MarkCapturePreviewChanged;
            var dispatcher = DispatcherQueue;
            // A one-shot 160 ms timer; stopping and restarting it on each activation collapses
            // rapid activations into a single camera refresh.
            DispatcherQueueTimer? mediaRefresh = dispatcher.CreateTimer();
            mediaRefresh.Interval = TimeSpan.FromMilliseconds(160);
            mediaRefresh.IsRepeating = false;
            mediaRefresh.Tick += (_, _) => camera.Refresh();
            DeviceListWatcher? cameraWatcher = null;
            DeviceListWatcher? microphoneWatcher = null;
            // Records whether the default-device subscription succeeded, so the finally removes
            // only a handler that was actually added.
            var listeningForDefaultMicrophone = false;
            // Listeners are attached only once the dialog is open; the activation handler,
            // default-device handler and watchers are undone in the inner finally.
            dialog.Opened += (_, _) =>
            {
                preview.StateChanged += (_, _) =>
                {
                    // A null preview region keeps the current selection; any size change is then
                    // laid out again.
                    selectedRegion = preview.Region ?? selectedRegion;
                    PositionCaptureDialog();
                };
                // Access can change while the capture sheet is open. Device
                // changes update only the live preview; export resolves the
                // selected device again.
                Activated += RefreshMediaPermissionState;
                // Watcher callbacks are queued onto the UI dispatcher. TryStart may leave the
                // watcher null, which the finally tolerates.
                cameraWatcher = DeviceListWatcher.TryStart(global::Windows.Media.Devices.MediaDevice.GetVideoCaptureSelector, () => dispatcher.TryEnqueue(camera.Refresh));
                // The no-preference default alias is part of the preview identity
                // and changes devices without raising the concrete watcher.
                try
                {
                    global::Windows.Media.Devices.MediaDevice.DefaultAudioCaptureDeviceChanged += RefreshMicrophone;
                    listeningForDefaultMicrophone = true;
                }
                catch (Exception error) when (CaptureMediaPrivacy.IsDeviceException(error))
                {
                    listeningForDefaultMicrophone = false;
                }
                // One refresh at open so the microphone state reflects the current default before
                // any change event arrives.
                microphone.RefreshIfDefaultDevice();
                microphoneWatcher = DeviceListWatcher.TryStart(global::Windows.Media.Devices.MediaDevice.GetAudioCaptureSelector, () => dispatcher.TryEnqueue(microphone.RefreshIfDefaultDevice));
            };
            // Cancelling the click keeps the dialog open, so the dialog can only close with
            // Primary while a request is confirmed; the result is checked again after the await.
            dialog.PrimaryButtonClick += (_, args) =>
            {
                if (confirmedRequest is null)
                {
                    args.Cancel = true;
                    // Live HWND availability is rechecked after the await. Do not
                    // turn a window that closed while the provider was showing its
                    // UI into a later full-display capture.
                    Announce(LicenseText("CaptureWindowMissing"));
                }
            };
            // Stops any preview still running once the dialog closes, whatever the result.
            dialog.Closed += (_, _) => preview.Cancel();
            refresh.Click += (_, _) => RefreshWindows();
            // Display confirms the primary display at once. Region confirms only when its display
            // is known and AvailableRegion yields a rectangle. Window confirms according to the
            // capture route decision.
            void PreviewWindow()
            {
                confirmedRequest = null;
                if (target.SelectedItem == display)
                {
                    confirmedRequest = RecordingRequest.PrimaryDisplay;
                    preview.PreviewDisplay();
                    return;
                }
                if (target.SelectedItem == region)
                {
                    preview.PreviewRegion(selectedRegion);
                    // Example: a retried region without a ConfirmedDisplay gets a preview but no
                    // request, so Start announces CaptureWindowMissing until the region is picked
                    // again.
                    confirmedRequest = selectedRegionDisplay is not null && AvailableRegion(selectedRegion, selectedRegionDisplay) is { } available
                        ? RecordingRequest.ForRegion(available, selectedRegionDisplay)
                        : null;
                    return;
                }
                // When the list has no selection, for example before it is loaded or when the
                // remembered window is no longer listed, the remembered selectedWindow is used.
                var choice = (windowPicker.SelectedItem as ListViewItem)?.Tag as WindowChoice ?? (WindowChoice?)selectedWindow;
                if (choice is null)
                {
                    preview.PreviewWindow(null);
                    return;
                }
                var frame = choice.Frame;
                // The frame centre decides display membership. Example: X 100 and Width 800 give
                // (100+100+800)/2 = 500. outsideDisplay is true when no current display contains
                // that point.
                var outsideDisplay = !DisplayCaptureService.TryDisplay(
                    _displayStreamService.Displays(),
                    (frame.X + frame.X + frame.Width) / 2d,
                    (frame.Y + frame.Y + frame.Height) / 2d,
                    out _);
                // The window is identified only when its OpenGameToolsority flag is set; otherwise
                // it is treated as None.
                var directWindow = choice.OpenGameToolsority
                    ? GameToolsorityImage.Identify(choice.Handle)
                    : GameToolsorityImage.Image.None;
                var direct = RecordingRequest.ForSelectedWindow(choice).WithOptions(options);
                // The fallback is a region covering the window frame, unless either side is under
                // 2. Example: a 1×600 frame falls back to the direct request itself.
                var fallback = frame.Width < 2 || frame.Height < 2 ? direct : RecordingRequest.ForRegion(frame);
                // route can be null, which is why later reads use route?.
                var route = _captureCompositor.DescribeChosenPath(direct, directWindow, fallback)
                    .WithSurroundingScreen(GameToolsorityConsentSource.Settings, outsideDisplay);
                // A blocked route announces its error but does not return; the decision below is
                // still made and may leave confirmedRequest null.
                if (route is { Authority: RecordingCaptureAuthority.Blocked })
                    Announce(ServiceErrorText(route.ErrorCode));
                // Surrounding screen is allowed only when the window centre lies off every display
                // and the preference permits it.
                var decision = CaptureGameToolsoritySource.Decide(
                    route?.RequestedPath,
                    direct.Options.AllowRawInput,
                    outsideDisplay && _preferences.GameTools.AllowSurroundingScreen);
                // A standard-fallback route replaces the decision with one for the bounded desktop
                // path, made without the surrounding-screen argument.
                decision = route is { Authority: RecordingCaptureAuthority.StandardFallback }
                    ? CaptureGameToolsoritySource.Decide(
                        ValteVik.Contracts.CapturePath.BoundedDesktop,
                        direct.Options.AllowRawInput)
                    : decision;
                preview.PreviewWindow(choice.Handle, decision, options.AllowRawInput);
                // A direct window confirms its own request, a consent-blocked one the bounded desktop
                // around it; a window with no capture path leaves confirmedRequest null.
                if (decision == GameToolsoritySourceDecision.Direct) confirmedRequest = direct;
                if (decision != GameToolsoritySourceDecision.BlockUntilConsent) return;
                confirmedRequest = fallback;
            }
            // A tab change cancels the running preview, shows the controls for the new tab,
            // recomputes the request and lays the dialog out again.
            target.SelectionChanged += (_, _) =>
            {
                preview.Cancel();
                UpdateCaptureTargetControls();
                PreviewWindow();
                PositionCaptureDialog();
            };
            // The preview is cancelled before the region picker opens. A picked region is stored
            // with its display, previewed, and the region tab is selected.
            chooseRegion.Click += (_, _) =>
            {
                preview.Cancel();
                BeginRegionSelection((chosenRegion, displayBounds) =>
                {
                    selectedRegion = chosenRegion;
                    selectedRegionDisplay = displayBounds;
                    PreviewWindow();
                    target.SelectedItem = region;
                    PositionCaptureDialog();
                });
            };
            // Deselecting or picking an untagged item keeps the previous selectedWindow but still
            // re-previews.
            void RefreshWindowSelection(object sender, SelectionChangedEventArgs args)
            {
                if (refreshingWindows) return;
                if ((windowPicker.SelectedItem as ListViewItem)?.Tag is RecordableWindowInfo chosen) selectedWindow = chosen;
                PreviewWindow();
            }
            void RefreshWindows()
            {
                // The list's own selection events are ignored while it is rebuilt.
                refreshingWindows = true;
                try
                {
                    // Materialised with ToArray so the same array is the ItemsSource and the
                    // collection searched for reselection.
                    var recordable = WindowsVideoRecorder.GetRecordableWindows(_windowHandle)
                        .Select(item => CreateCaptureWindowItem(item, CaptureWindowApplicationName(item.Identity.ProcessID)))
                        .ToArray();
                    windowPicker.ItemsSource = recordable;
                    // A listed window matches only when both its Handle and Identity equal the
                    // remembered one. No match leaves the list unselected, and PreviewWindow falls
                    // back to selectedWindow.
                    windowPicker.SelectedItem = recordable.FirstOrDefault(item => item.Tag is WindowChoice listed &&
                        listed.Handle == selectedWindow?.Handle && listed.Identity == selectedWindow.Identity);
                }
                finally
                {
                    // Cleared in finally so a failing enumeration does not leave selection events
                    // ignored for the rest of the dialog.
                    refreshingWindows = false;
                }
                // An empty list shows CaptureWindowEmpty; otherwise the status line is cleared.
                targetStatus.Text = windowPicker.Items.Count == 0 ? LicenseText("CaptureWindowEmpty") : string.Empty;
                PreviewWindow();
            }
            // The window list loads the first time its tab shows; the other tabs preview at once.
            void UpdateCaptureTargetControls()
            {
                windows.Visibility = target.SelectedItem == window ? Visibility.Visible : Visibility.Collapsed;
                chooseRegion.Visibility = target.SelectedItem == region ? Visibility.Visible : Visibility.Collapsed;
                chooseRegion.Content = LicenseText(selectedRegion is null ? "CaptureRegionChoose" : "CaptureRegionChooseAgain");
                hint.Text = LicenseText(target.SelectedItem == display ? "CaptureDisplayHint"
                    : target.SelectedItem == region ? "CaptureRegionHint" : "CaptureWindowHint");
                targetStatus.Text = string.Empty;
                // ItemsSource is null only before the first load; later visits keep the loaded
                // list until refresh is clicked.
                if (target.SelectedItem == window && windowPicker.ItemsSource is null) RefreshWindows();
                else PreviewWindow();
            }
            // Media sits beside the target when the window is wide enough, else below it.
            void PositionCaptureDialog(object? sender = null, SizeChangedEventArgs? args = null)
            {
                // Example: width 1024 gives a star media column with the media panel at column 1,
                // row 0, and a 760 surface. Width 700 gives a zero-width column with the media
                // panel at row 1 and a 410 surface.
                var wide = xamlRoot.Size.Width >= 800;
                mediaColumn.Width = new GridLength(wide ? 1 : 0, GridUnitType.Star);
                Grid.SetColumn(mediaPanel, wide ? 1 : 0);
                Grid.SetRow(mediaPanel, wide ? 0 : 1);
                _refreshDialogSurface?.Invoke(wide ? 760 : 410);
            }
            // A chosen region is handed on with the one display that holds it, or none.
            async void BeginRegionSelection(Action<LogicalRect, RecordingDisplay?> chosen)
            {
                // The picker starts from the current region. When it returns no region, the
                // preview cancelled by the caller is restored and nothing changes.
                if (await ChooseCaptureRegionAsync(selectedRegion) is not { } picked)
                {
                    PreviewWindow();
                    return;
                }
                RecordingDisplay? pickedDisplay;
                // If Resolve throws ArgumentOutOfRangeException, the region is kept with no
                // display, so it previews but confirms no request.
                try { pickedDisplay = RecordingRegionGeometry.Resolve(picked, _displayStreamService.Displays()).Display; }
                catch (ArgumentOutOfRangeException) { pickedDisplay = null; }
                chosen(picked, pickedDisplay);
            }
            void Announce(string text)
            {
                targetStatus.Text = text;
                // The peer can be null; raising LiveRegionChanged makes assistive technology read
                // the new status.
                FrameworkElementAutomationPeer.FromElement(targetStatus)?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
            }
            // The resource key is the prefix plus the route's code; a null code yields the bare
            // prefix.
            string ServiceErrorText(string? code) => LicenseText("OnboardingIssue_" + code);
            void RefreshMediaPermissionState(object sender, WindowActivatedEventArgs args)
            {
                // Only activation triggers a refresh: the microphone is refreshed at once, the
                // camera after the timer delay.
                if (args.WindowActivationState == WindowActivationState.Deactivated) return;
                mediaRefresh.Stop();
                mediaRefresh.Start();
                microphone.Refresh();
            }
            // The default-device event arrives off the UI thread.
            void RefreshMicrophone(object sender, global::Windows.Media.Devices.DefaultAudioCaptureDeviceChangedEventArgs args) =>
                dispatcher.TryEnqueue(microphone.RefreshIfDefaultDevice);
            UpdateCaptureTargetControls();
            if (window == target.SelectedItem) RefreshWindows();
            // The dialog is laid out again on each root resize until the inner finally removes the
            // handler.
            RootLayout.SizeChanged += PositionCaptureDialog;
            try
            {
                var choice = await ShowScrollableDialogAsync(dialog, setupScroll, 410, 150);
                // Cancel, close, or a primary result without a confirmed request return null, and
                // nothing is remembered.
                if (choice != ContentDialogResult.Primary || confirmedRequest is null) return null;
                // The window is remembered for the next dialog only when a window-kind request
                // starts.
                if (confirmedRequest.Kind == RecordingSourceKind.Window)
                    _lastCaptureWindow = selectedWindow;
                var selectedCountdown = countdown.SelectedItem as ComboBoxItem;
                // Controls are read only on Start. The countdown and language keep their earlier
                // values when no item is selected, and device IDs come from the pickers.
                options = options with { CountdownSeconds = selectedCountdown?.Tag is int seconds ? seconds : options.CountdownSeconds,
                HighlightsActions = highlights.IsOn,
                MergesTyping = merge.IsOn,
                ShowsKeystrokes = keystrokes.IsOn,
                RecordsMicrophone = microphone.Toggle.IsOn,
                MicrophoneDeviceID = microphone.SelectionID,
                RecordsCamera = camera.Toggle.IsOn,
                CameraDeviceID = camera.SelectionID,
                EditableCursor = editableCursor.IsOn,
                GeneratesCaptions = generateCaptions.IsOn,
                SpeechLanguage = speechLanguage.SelectedItem is ComboBoxItem { Tag: RecordingSpeechLanguage selectedLanguage }
                    ? selectedLanguage
                    : options.SpeechLanguage };
                // Mode and the final options are applied to the confirmed request. Window and
                // region are returned too, so a retry can seed the next dialog.
                return new CaptureSetupSelection(confirmedRequest.WithMode(mode).WithOptions(options), selectedWindow, selectedRegion);
            }
            finally
            {
                RootLayout.SizeChanged -= PositionCaptureDialog;
                // Cancelling here stops camera picker work before the using declaration disposes
                // the source.
                mediaPickerLifetime.Cancel();
                Activated -= RefreshMediaPermissionState;
                mediaRefresh.Stop();
                // Removed only if it was added, swallowing the same device exceptions as the
                // subscription.
                if (listeningForDefaultMicrophone)
                {
                    try
                    {
                        global::Windows.Media.Devices.MediaDevice.DefaultAudioCaptureDeviceChanged -= RefreshMicrophone;
                    }
                    catch (Exception error) when (CaptureMediaPrivacy.IsDeviceException(error))
                    {
                    }
                }
                // Watchers stay null if the dialog never opened or TryStart did not start them.
                microphoneWatcher?.Dispose();
                cameraWatcher?.Dispose();
            }
        }
        finally
        {
            // Runs last, after the inner cleanup, including when building the dialog failed before
            // it was shown.
            if (preview is not null)
                await preview.DisposeAsync();
        }
    }
}
