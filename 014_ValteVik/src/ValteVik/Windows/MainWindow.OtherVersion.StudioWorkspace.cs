/*
 * Builds and runs the capture setup dialog. The user picks a whole display, one window or a screen
 * region, plus camera, microphone and transcript options, and the method returns the resulting
 * recording request or null. All working state lives in locals captured by nested functions and
 * handlers, so the selected target, the remembered window, the chosen region and the primary
 * button's enabled state are shared through closures. Device watchers, default-microphone changes
 * and window activation all feed one debounced refresh of camera and microphone. The system-level
 * subscriptions and watchers are released in a finally block once the dialog returns.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using ValteVik.Contracts;
using ValteVik.Windows.Services;
using ValteVik.Windows.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Media.Core;
using Windows.Media.Devices;
using Windows.Media.Playback;
using Windows.Storage.Pickers;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Returns null if the dialog ends with anything other than the primary button. Otherwise it
    /// returns the confirmed request with audio options attached, and it may store the speech
    /// language preference as a side effect.
    /// </summary>
    private async Task<RecordingRequest?> PromptForCaptureTargetAsync()
    {
        // This token is shared by the window preview and the refresh callbacks. Cancelling it when
        // the dialog closes stops any pending or later device refreshes from touching the
        // controls.
        var mediaPickerLifetime = new CancellationTokenSource();
        var dispatcher = DispatcherQueue;
        // A one-shot timer used as a debounce. Each restart pushes the refresh 300 ms further out,
        // so a burst of device events ends in a single refresh.
        var mediaRefresh = dispatcher.CreateTimer();
        mediaRefresh.Interval = TimeSpan.FromMilliseconds(300);
        mediaRefresh.IsRepeating = false;
        DeviceListWatcher? cameraWatcher = null;
        DeviceListWatcher? microphoneWatcher = null;
        // Records whether the `DefaultAudioCaptureDeviceChanged` subscription succeeded, so the
        // finally block only unsubscribes a handler that was actually added.
        var listeningForDefaultMicrophone = false;
        // Set only in the primary button handler, after the target passes `ConfirmDisplayTarget`.
        // It stays null on every other path.
        RecordingRequest? confirmedRequest = null;
        RefreshCapturePermissions();

        var window = new SelectorBarItem { Text = LicenseText("CaptureWindow") };
        var display = new SelectorBarItem { Text = LicenseText("CaptureDisplay"), IsSelected = true };
        var region = new SelectorBarItem { Text = LicenseText("CaptureRegion") };
        var target = new SelectorBar
        {
            Items =
            {
                window,
                display,
                region
            }
        };
        var windows = new Grid();
        var windowPicker = new ListView
        {
            SelectionMode = ListViewSelectionMode.Single,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        var refreshWindowList = new Button
        {
            Content = new SymbolIcon(Symbol.Refresh),
            HorizontalAlignment = HorizontalAlignment.Right
        };
        windows.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        windows.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        Grid.SetRow(windowPicker, 1);
        windows.Children.Add(refreshWindowList);
        windows.Children.Add(windowPicker);
        var chooseRegion = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Visibility = Visibility.Collapsed
        };
        var targetStatus = new TextBlock
        {
            Visibility = Visibility.Collapsed,
            Foreground = (Brush)Application.Current.Resources["SystemCriticalBrush"],
            TextWrapping = TextWrapping.Wrap
        };
        var hint = new TextBlock { Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"], TextWrapping = TextWrapping.Wrap };
        // Remembers the last window the user picked and is never cleared by a null selection. This
        // lets `RefreshWindowList` reselect the same window after the list is rebuilt.
        RecordableWindowInfo? selectedWindow = null;
        RecordingDisplay? selectedRegionDisplay = null;
        LogicalRect? selectedRegion = null;
        // Set while the window list is being rebuilt, so the list's `SelectionChanged` events from
        // `Clear` and from reselection are ignored until the rebuild finishes.
        var refreshingWindows = false;
        var panel = new StackPanel { Width = 490 };
        var columns = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ColumnSpacing = 0,
            RowSpacing = 16
        };
        // The media column starts at zero pixels, so the preview starts stacked below the options
        // until the layout function widens the dialog.
        var mediaColumn = new ColumnDefinition { Width = new GridLength(0) };
        columns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        columns.ColumnDefinitions.Add(mediaColumn);
        columns.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        columns.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        Grid.SetColumn(panel, 0);
        columns.Children.Add(panel);
        var mediaPanel = new StackPanel();
        Grid.SetColumn(mediaPanel, 1);
        Grid.SetRow(mediaPanel, 1);
        columns.Children.Add(mediaPanel);
        var preview = new CaptureWindowPreview(
            windowPicker,
            mediaPickerLifetime.Token);
        var microphone = new CaptureMicrophonePicker(
            LicenseText("CaptureVoice"),
            LicenseText("CaptureVoiceDisabled"),
            focusable: false);
        var generateCaptions = new ToggleSwitch
        {
            Header = LicenseText("CaptureGenerateTranscript"),
            OffContent = LicenseText("Disabled"),
            OnContent = LicenseText("Enabled"),
            IsOn = AppPreferences.Current.GenerateTranscriptByDefault
        };
        var camera = new CaptureCameraPicker(
            LicenseText("CaptureCamera"),
            LicenseText("CaptureCameraDisabled"),
            UpdateCaptureDialogLayout,
            focusable: false);
        var generateCaptionsRow = SettingRow(
            LicenseText("CaptureAudioOptions"),
            generateCaptions,
            LicenseText("CaptureGenerateTranscriptHint"));
        var speechLanguageRow = SettingRow(
            LicenseText("CaptureTranscriptLanguage"),
            PreferredSpeechLanguagePicker(out var speechLanguagePicker),
            LicenseText("CaptureTranscriptLanguageHint"));
        var dialog = CreateDialog(
            LicenseText("CaptureSetupTitle"),
            columns,
            LicenseText("CaptureStart"),
            confirmEnabled: true,
            minWidth: 700,
            secondaryButtonText: LicenseText("Cancel"));

        // Only the window target gets a two-column layout. The width is clamped between 180 and
        // the root width minus 96. With a window target and a root width of 800, the width is
        // min(690, 704) = 690, which is at least 610, so the preview sits beside the options. With
        // a root width of 650 it is 554, so the preview drops to the second row. A display or
        // region target never goes wide.
        void UpdateCaptureDialogLayout()
        {
            var windowSelected = target.SelectedItem == window;
            var desired = windowSelected ? 690d : 490d;
            var width = Math.Max(180d, Math.Min(desired, RootLayout.ActualWidth - 96d));
            var wide = windowSelected && width >= 610d;
            panel.Width = width;
            columns.ColumnSpacing = wide ? 18 : 0;
            columns.RowSpacing = wide ? 0 : 16;
            mediaColumn.Width = new GridLength(wide ? 1 : 0, wide ? GridUnitType.Star : GridUnitType.Pixel);
            Grid.SetColumn(mediaPanel, wide ? 1 : 0);
            Grid.SetRow(mediaPanel, wide ? 0 : 1);
        }
        // A display target is always valid. A window target needs a tagged list item whose handle
        // and identity still name an available window. A region target needs `AvailableRegion` to
        // accept the stored region and display. A null result keeps the primary button disabled.
        RecordingRequest? SelectedCaptureRequest()
        {
            if (target.SelectedItem == display)
            {
                return RecordingRequest.PrimaryDisplay;
            }
            if (target.SelectedItem == window &&
                windowPicker.SelectedItem is ListViewItem { Tag: RecordableWindowInfo selected } &&
                WindowCaptureProtection.IsWindowAvailable(selected.Handle, selected.Identity))
            {
                return RecordingRequest.ForSelectedWindow(selected);
            }
            if (target.SelectedItem == region && AvailableRegion(selectedRegion, selectedRegionDisplay) is { } availableRegion)
            {
                return RecordingRequest.ForRegion(availableRegion, selectedRegionDisplay);
            }
            return null;
        }
        // Clears the status text and then calls `UpdateCaptureTargetStatus` last. That way a stale
        // or invalid target message written there replaces the region summary set just before.
        void UpdateTargetDetails()
        {
            var windowSelected = target.SelectedItem == window;
            windows.Visibility = preview.View.Visibility = windowSelected ? Visibility.Visible : Visibility.Collapsed;
            UpdateCaptureDialogLayout();
            chooseRegion.Visibility = target.SelectedItem == region ? Visibility.Visible : Visibility.Collapsed;
            hint.Text = LicenseText(windowSelected ? "CaptureWindowHint" : target.SelectedItem == region ? "CaptureRegionHint" : "CaptureDisplayHint");
            targetStatus.Text = string.Empty;
            if (target.SelectedItem == region)
            {
                chooseRegion.Content = LicenseText(selectedRegion == null ? "CaptureRegionChoose" : "CaptureRegionChooseAgain");
                targetStatus.Text = AvailableRegion(selectedRegion, selectedRegionDisplay) is { } availableRegion
                    ? LicenseText("CaptureRegionDimensions", availableRegion.Width, availableRegion.Height, availableRegion.X, availableRegion.Y)
                    : LicenseText(selectedRegion == null ? "CaptureRegionNone" : "OnboardingIssue_invalidCaptureTarget");
            }
            UpdateCaptureTargetStatus();
        }
        // `selectedWindow` is only overwritten when a real window is selected, so an empty
        // selection keeps the previous choice. The preview is told about the window only while the
        // window target is active.
        void SelectPreviewWindow()
        {
            var selectedItem = windowPicker.SelectedItem as ListViewItem;
            var selected = selectedItem?.Tag as RecordableWindowInfo;
            if (selected != null)
            {
                selectedWindow = selected;
            }
            UpdateCaptureTargetStatus();
            preview.Select(target.SelectedItem == window ? selected : null);
        }
        void UpdateCaptureTargetStatus()
        {
            var request = SelectedCaptureRequest();
            var confirmed = request != null;
            // The start button needs a valid target and also both the camera and microphone
            // pickers reporting `CanStart`.
            dialog.IsPrimaryButtonEnabled = confirmed && camera.CanStart && microphone.CanStart;
            // The invalid-target message only appears when the user has made a choice that no
            // longer resolves, such as a window that is gone or a region that is no longer
            // available. It does not appear when nothing was chosen yet.
            if (!confirmed && ((target.SelectedItem == window && windowPicker.SelectedItem is ListViewItem) || (target.SelectedItem == region && selectedRegion.HasValue)))
            {
                targetStatus.Text = LicenseText("OnboardingIssue_invalidCaptureTarget");
            }
        }

        // The transcript toggle only matters with a microphone on, and the language row needs both
        // the microphone and transcripts on.
        void UpdateAudioOptionState()
        {
            generateCaptionsRow.Visibility = microphone.Toggle.IsOn
                ? Visibility.Visible
                : Visibility.Collapsed;
            speechLanguageRow.Visibility = microphone.Toggle.IsOn && generateCaptions.IsOn
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
        // The button stays disabled for the whole asynchronous pick so a second click cannot start
        // another picker. The current region is passed in as the starting value. If the picker
        // returns nothing, the previous region and display are kept.
        async void choose(object sender, RoutedEventArgs args)
        {
            chooseRegion.IsEnabled = false;
            try
            {
                if (await ChooseCaptureRegionAsync(AvailableRegion(selectedRegion, selectedRegionDisplay)) is { } chosen)
                {
                    // The display is resolved before `selectedRegion` is assigned. If
                    // `ConfirmDisplayTarget` throws, neither the region nor its display changes
                    // and the failure message is shown.
                    selectedRegionDisplay = WindowsVideoRecorder.ConfirmDisplayTarget(
                        RecordingRequest.ForRegion(chosen, null)).ConfirmedDisplay;
                    selectedRegion = chosen;
                }
                // Each UI update after the await is guarded by `_windowClosed`, because the main
                // window may have closed while the picker was open.
                if (!_windowClosed)
                {
                    UpdateTargetDetails();
                }
            }
            catch (Exception ex)
            {
                if (!_windowClosed)
                {
                    targetStatus.Text = LicenseText("CaptureRegionFailure", ex.Message);
                }
            }
            finally
            {
                if (!_windowClosed)
                {
                    chooseRegion.IsEnabled = true;
                    chooseRegion.Focus(FocusState.Programmatic);
                }
            }
        }
        void RefreshWindowList()
        {
            refreshingWindows = true;
            windowPicker.Items.Clear();
            targetStatus.Text = string.Empty;
            try
            {
                // Caches application names per process ID, so three windows from one process cost
                // one `CaptureWindowApplicationName` lookup.
                var applicationNames = new Dictionary<uint, string>();
                foreach (var item in WindowsVideoRecorder.GetRecordableWindows(_windowHandle))
                {
                    if (!applicationNames.TryGetValue(item.Identity.ProcessID, out var appName))
                    {
                        appName = CaptureWindowApplicationName(item.Identity.ProcessID);
                        applicationNames.Add(item.Identity.ProcessID, appName);
                    }
                    var rowItem = CreateCaptureWindowItem(item, appName);
                    windowPicker.Items.Add(rowItem);
                    // A window is reselected only if both its handle and its identity match, so a
                    // reused handle that now belongs to another window is not picked up.
                    if (selectedWindow != null &&
                        item.Handle == selectedWindow.Handle &&
                        item.Identity == selectedWindow.Identity)
                    {
                        windowPicker.SelectedItem = rowItem;
                    }
                }
                if (windowPicker.Items.Count == 0)
                {
                    targetStatus.Text = LicenseText("CaptureWindowEmpty");
                }
                else if (selectedWindow != null && windowPicker.SelectedItem == null)
                {
                    targetStatus.Text = LicenseText("OnboardingIssue_invalidCaptureTarget");
                }
            }
            catch (Exception ex)
            {
                // On failure the partially filled list is cleared, so no half-built set of windows
                // stays selectable.
                windowPicker.Items.Clear();
                targetStatus.Text = LicenseText("CaptureWindowFailure", ex.Message);
            }
            finally
            {
                refreshingWindows = false;
                windowPicker.Visibility = windowPicker.Items.Count > 0
                    ? Visibility.Visible
                    : Visibility.Collapsed;
                // The preview and status are updated once, after `refreshingWindows` is reset,
                // instead of once per selection change during the rebuild.
                SelectPreviewWindow();
            }
        }
        void refreshWindows(object sender, RoutedEventArgs args)
        {
            RefreshWindowList();
        }
        // Returns at once after the dialog has closed. The microphone refresh is synchronous and
        // the camera refresh is awaited after it.
        async Task RefreshCaptureInputsAsync()
        {
            if (mediaPickerLifetime.IsCancellationRequested)
            {
                return;
            }
            microphone.Refresh();
            await camera.RefreshAsync();
        }
        // Enqueues the work on the dialog's dispatcher queue, so callers on any thread restart the
        // timer through the UI dispatcher. Refreshes are skipped while both the camera and the
        // microphone are switched off.
        void RefreshCaptureInputsDelayed()
        {
            dispatcher.TryEnqueue(() =>
            {
                if (mediaPickerLifetime.IsCancellationRequested || (!camera.Toggle.IsOn && !microphone.Toggle.IsOn))
                {
                    return;
                }
                mediaRefresh.Stop();
                mediaRefresh.Start();
            });
        }
        // Every activation state other than `Deactivated` triggers a delayed refresh, so device
        // lists are re-read each time the main window regains activation.
        void HandleCaptureTargetWindowActivated(object sender, WindowActivatedEventArgs args)
        {
            if (args.WindowActivationState != WindowActivationState.Deactivated)
            {
                RefreshCaptureInputsDelayed();
            }
        }
        void HandleDefaultAudioCaptureDeviceChanged(object sender, DefaultAudioCaptureDeviceChangedEventArgs args)
        {
            RefreshCaptureInputsDelayed();
        }
        async void HandleCaptureDialogOpened(ContentDialog sender, ContentDialogOpenedEventArgs args)
        {
            // `TryStart` may yield null, so the watchers are disposed with null-conditional calls
            // later. Both watchers feed the same debounced refresh.
            cameraWatcher = DeviceListWatcher.TryStart(
                MediaDevice.GetVideoCaptureSelector,
                RefreshCaptureInputsDelayed);
            microphoneWatcher = DeviceListWatcher.TryStart(
                MediaDevice.GetAudioCaptureSelector,
                RefreshCaptureInputsDelayed);
            // Subscribing can throw a device exception, which is ignored. In that case
            // `listeningForDefaultMicrophone` stays false and the finally block skips the matching
            // unsubscribe.
            try
            {
                MediaDevice.DefaultAudioCaptureDeviceChanged += HandleDefaultAudioCaptureDeviceChanged;
                listeningForDefaultMicrophone = true;
            }
            catch (Exception ex) when (CaptureMediaPrivacy.IsDeviceException(ex))
            {
            }
            Activated += HandleCaptureTargetWindowActivated;
            await RefreshCaptureInputsAsync();
        }
        // Both pickers are checked again at click time, because devices or permissions may have
        // changed since the last refresh. Setting `args.Cancel` keeps the dialog open whenever the
        // target or devices fail, so a primary result always comes with `confirmedRequest` set.
        void HandleCaptureDialogButtonClicked(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            microphone.Refresh();
            camera.RecheckPermission();
            if (camera.CanStart && microphone.CanStart &&
                SelectedCaptureRequest() is { } request)
            {
                try
                {
                    confirmedRequest = WindowsVideoRecorder.ConfirmDisplayTarget(request);
                }
                catch (RecordingCaptureTargetChangedException)
                {
                    args.Cancel = true;
                    targetStatus.Text = LicenseText("OnboardingIssue_invalidCaptureTarget");
                }
            }
            else
            {
                args.Cancel = true;
                UpdateCaptureTargetStatus();
            }
        }

        // Cancelling here stops the preview and makes later timer ticks and enqueued refreshes
        // return without touching the controls.
        void HandleCaptureDialogClosed(ContentDialog sender, ContentDialogClosedEventArgs args)
        {
            preview.Cancel();
            mediaPickerLifetime.Cancel();
        }

        generateCaptions.Toggled += (sender, args) => UpdateAudioOptionState();
        microphone.Toggle.Toggled += (sender, args) => UpdateAudioOptionState();
        panel.SizeChanged += (sender, args) => UpdateCaptureDialogLayout();
        chooseRegion.Click += choose;
        refreshWindowList.Click += refreshWindows;
        // Switching to the window target rebuilds the window list. Any other target clears the
        // preview.
        target.SelectionChanged += (sender, args) =>
        {
            UpdateTargetDetails();
            if (target.SelectedItem == window)
            {
                RefreshWindowList();
            }
            else
            {
                preview.Select(null);
            }
        };
        windowPicker.SelectionChanged += (sender, args) =>
        {
            if (refreshingWindows)
            {
                return;
            }
            targetStatus.Text = string.Empty;
            SelectPreviewWindow();
        };
        mediaRefresh.Tick += async (timer, args) => await RefreshCaptureInputsAsync();
        dialog.Opened += HandleCaptureDialogOpened;
        dialog.PrimaryButtonClick += HandleCaptureDialogButtonClicked;
        dialog.Closed += HandleCaptureDialogClosed;

        panel.Children.Add(CaptureSection(LicenseText("CaptureTarget"), target, windows, chooseRegion, targetStatus, hint));
        panel.Children.Add(CaptureSection(LicenseText("CaptureCamera"), camera.Header, camera.Content, camera.Status));
        panel.Children.Add(CaptureSection(LicenseText("CaptureMicrophone"), microphone.Header, microphone.Content, microphone.Status));
        panel.Children.Add(generateCaptionsRow);
        panel.Children.Add(speechLanguageRow);
        mediaPanel.Children.Add(preview.View);

        // Runs the initial layout, visibility and device refresh before the dialog is shown,
        // starting with the display target that is selected by default.
        UpdateTargetDetails();
        UpdateAudioOptionState();
        await RefreshCaptureInputsAsync();

        try
        {
            if (await ShowContentDialogAsync(dialog) != ContentDialogResult.Primary)
            {
                return null;
            }
        }
        finally
        {
            mediaRefresh.Stop();
            Activated -= HandleCaptureTargetWindowActivated;
            if (listeningForDefaultMicrophone)
            {
                MediaDevice.DefaultAudioCaptureDeviceChanged -= HandleDefaultAudioCaptureDeviceChanged;
            }
            cameraWatcher?.Dispose();
            microphoneWatcher?.Dispose();
        }
        // The language preference is saved only when a transcript will actually be made. Index 0
        // clears the stored language; any other entry with a language stores its tag.
        if (generateCaptions.IsOn && microphone.SelectedDevice != null)
        {
            if (speechLanguagePicker.SelectedIndex == 0)
            {
                AppPreferences.Current.PreferredSpeechLanguage = null;
            }
            else if (speechLanguagePicker.SelectedItem is LanguageEntity lang && lang.Language != null)
            {
                AppPreferences.Current.PreferredSpeechLanguage = lang.Language.LanguageTag;
            }
        }
        // The transcript flag is forced off when no microphone is selected, even if the toggle is
        // on.
        return confirmedRequest?.WithAudio(new RecordingAudioOptions(
            microphone.SelectedDevice,
            generateCaptions.IsOn && microphone.SelectedDevice != null,
            camera.SelectedDevice));
    }
}
