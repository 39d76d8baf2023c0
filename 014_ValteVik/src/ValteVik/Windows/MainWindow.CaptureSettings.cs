/*
 * Drives the capture part of the settings panel: global capture hotkeys, the capture storage
 * folder and the default capture options, plus the checks that gate starting a capture. Hotkeys
 * are edited in _captureHotkeyDraft, which ApplyCaptureHotkeySettings seeds from preferences and
 * key recording changes through SetCaptureHotkeyDraft. WithCaptureHotkeyDraft folds the draft into
 * a preferences record. Saving is two-step: PrepareCaptureHotkeySave checks the native
 * registration, then CommitCaptureHotkeySave commits it. The folder is staged in
 * _captureLocationDraft, and the default options move between controls and CapturePreferences
 * through ApplyCaptureSettings and ReadCaptureSettings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Services;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Update;
using ValteVik.Windows.VideoCompositing;
using Windows.Storage.Pickers;
using Windows.System;
using SkiaSharp;
using WinRT.Interop;

namespace ValteVik.Windows
{
    public sealed partial class MainWindow
    {
        /// <summary>
        /// Reloads the hotkey UI from saved preferences and throws away any unsaved draft edits.
        /// The toggle assignment is bracketed by _bindingCaptureHotkeys so this programmatic change
        /// can be told apart from a user edit.
        /// </summary>
        private void ApplyCaptureHotkeySettings() {
            _bindingCaptureHotkeys = true;
            _enableCaptureHotkeys.IsOn = _preferences.UsesGlobalScreenshotShortcut;
            _captureHotkeyDraft = new(_preferences.DesktopHotkeys.Resolve(
                _preferences.QuickScreenshotShortcut));
            _bindingCaptureHotkeys = false;
            _editedCaptureHotkeys = false;
            _captureHotkeyFeedback.Text = string.Empty;
            // Also refreshes the record buttons, which reads the draft set just above, so the
            // draft must be rebuilt first.
            EndCaptureHotkeyRecording();
            var unavailable = _captureNativeHotkeys.Registration.Unavailable;
            // Each row gets a conflict message only when the native registration reports its
            // action as unavailable. Empty text collapses the status line, so rows without a
            // conflict take no space.
            foreach (var (action, (_, _, status)) in _captureHotkeyRows) {
                status.Text = unavailable.Contains(action)
                    ? LicenseText("ScreenshotHotkeyConflict", _captureHotkeyDraft[action].Display)
                    : string.Empty;
                status.Visibility = status.Text.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
            }
            UpdateScreenshotLibraryCaptureLabels();
        }

        /// <summary>
        /// Returns a new record built with `with`, so the passed-in preferences are left unchanged.
        /// A quick screenshot binding equal to ScreenshotShortcut.Default is stored as a null
        /// override, and the whole draft is written to DesktopHotkeys as well.
        /// </summary>
        private AppPreferences WithCaptureHotkeyDraft(AppPreferences preferences) {
            var screenshot = _captureHotkeyDraft[CaptureHotkeyAction.QuickScreenshot];
            var next = preferences with {
                UsesGlobalScreenshotShortcut = _enableCaptureHotkeys.IsOn,
                ScreenshotShortcutOverride = screenshot == ScreenshotShortcut.Default
                    ? null : screenshot,
            };
            next = next with { DesktopHotkeys = CaptureHotkeys.FromBindings(_captureHotkeyDraft) };
            return next;
        }

        /// <summary>
        /// Returns true straight away when nothing was edited and no binding is currently
        /// unavailable, so an unrelated settings save never touches registration. Otherwise it
        /// prepares the hotkeys enabled in the candidate. On a conflict it names the clashing
        /// action and its binding and returns false.
        /// </summary>
        private bool PrepareCaptureHotkeySave(AppPreferences candidate) {
            var registration = _captureNativeHotkeys.Registration;
            if (!_editedCaptureHotkeys && registration.Unavailable.Count == 0)
                return true;
            if (registration.TryPrepare(EnabledCaptureHotkeys(candidate), out var conflict))
                return true;
            _captureHotkeyFeedback.Text = LicenseText(
                "CaptureHotkeySaveConflict",
                CaptureHotkeyTitle(conflict), _captureHotkeyDraft[conflict].Display);
            return false;
        }

        /// <summary>
        /// Commits whatever the registration prepared, so it belongs after a
        /// PrepareCaptureHotkeySave that returned true. It then publishes the active hotkeys.
        /// </summary>
        private void CommitCaptureHotkeySave() {
            _captureNativeHotkeys.Registration.Commit();
            PublishActiveCaptureHotkeys();
        }

        /// <summary>
        /// Turns the next key press into a binding for the action being recorded and does nothing
        /// when no recording is active. Modifiers come from the current thread's key state rather
        /// than the event. For example, holding Ctrl and Shift and pressing S gives key S with
        /// Control|Shift.
        /// </summary>
        private void RecordCaptureHotkeyKeyDown(object sender, KeyRoutedEventArgs args) {
            bool IsDown(VirtualKey key) =>
                Microsoft.UI.Input.InputKeyboardSource.GetKeyStateForCurrentThread(key)
                    .HasFlag(global::Windows.UI.Core.CoreVirtualKeyStates.Down);
            if (_recordingCaptureHotkey is not { } action) return;
            // The press is consumed while recording, so Escape and Back act on the recorder and
            // reach no other control.
            args.Handled = true;
            if (args.Key == VirtualKey.Escape) {
                EndCaptureHotkeyRecording();
                return;
            }
            if (args.Key == VirtualKey.Back) {
                // Back restores the action's default, but still goes through validation and the
                // duplicate check.
                SetCaptureHotkeyDraft(action, CaptureHotkeys.Default(action));
                return;
            }
            // A press of a modifier key alone is ignored, so the user can hold modifiers and
            // recording waits for the main key.
            if (args.Key is VirtualKey.Control or VirtualKey.LeftControl
                or VirtualKey.RightControl or VirtualKey.Menu or VirtualKey.LeftMenu
                or VirtualKey.RightMenu or VirtualKey.Shift or VirtualKey.LeftShift
                or VirtualKey.RightShift or VirtualKey.LeftWindows or VirtualKey.RightWindows)
                return;
            var modifiers = ScreenshotShortcutModifiers.None;
            if (IsDown(VirtualKey.Control)) modifiers |= ScreenshotShortcutModifiers.Control;
            if (IsDown(VirtualKey.Menu)) modifiers |= ScreenshotShortcutModifiers.Alt;
            if (IsDown(VirtualKey.Shift)) modifiers |= ScreenshotShortcutModifiers.Shift;
            // Either Windows key counts as the Windows modifier.
            if (IsDown(VirtualKey.LeftWindows) || IsDown(VirtualKey.RightWindows))
                modifiers |= ScreenshotShortcutModifiers.Windows;
            SetCaptureHotkeyDraft(action,
                new ScreenshotShortcut((int)args.Key, modifiers));
        }

        /// <summary>
        /// Validates a candidate binding before it enters the draft. On a validation or duplicate
        /// failure only the feedback text changes and recording is not ended, so the prompt stays
        /// up for another try.
        /// </summary>
        private void SetCaptureHotkeyDraft(
            CaptureHotkeyAction action,
            ScreenshotShortcut binding) {
            string? problem = binding.Validate() switch {
                ScreenshotShortcutIssue.NeedsModifier => "ScreenshotHotkeyNeedsModifier",
                ScreenshotShortcutIssue.Reserved => "ScreenshotHotkeyReserved",
                ScreenshotShortcutIssue.UnsupportedKey => "ScreenshotHotkeyUnsupported",
                _ => null,
            };
            if (problem is not null) {
                _captureHotkeyFeedback.Text = LicenseText(problem); return;
            }
            // Only other actions are compared, so setting an action to the binding it already
            // holds is not a duplicate.
            foreach (var (other, existing) in _captureHotkeyDraft) {
                if (other != action && existing == binding) {
                    _captureHotkeyFeedback.Text = LicenseText("CaptureHotkeyDuplicate", CaptureHotkeyTitle(other));
                    return;
                }
            }
            // On success it stores the binding, marks hotkeys edited so PrepareCaptureHotkeySave
            // will register them, ends recording and flags the settings draft as edited.
            _captureHotkeyDraft[action] = binding;
            _editedCaptureHotkeys = true; _captureHotkeyFeedback.Text = string.Empty;
            EndCaptureHotkeyRecording(); SettingsDraftEdited();
        }

        private void ResetCaptureHotkeyDraft() {
            _enableCaptureHotkeys.IsOn = true;
            // Resolves an empty CaptureHotkeys against the default screenshot shortcut, giving
            // each action its default binding.
            _captureHotkeyDraft = new(new CaptureHotkeys().Resolve(ScreenshotShortcut.Default));
            _editedCaptureHotkeys = true; _captureHotkeyFeedback.Text = string.Empty;
            EndCaptureHotkeyRecording();
        }

        private void EndCaptureHotkeyRecording() {
            _recordingCaptureHotkey = null;
            UpdateCaptureHotkeyControls();
        }

        /// <summary>
        /// Hotkey controls are editable only while the Save button is enabled. Record and reset
        /// buttons also need the global toggle on. The row being recorded shows the prompt instead
        /// of its binding.
        /// </summary>
        private void UpdateCaptureHotkeyControls() {
            var maintenanceEditable = SaveSettingsButton.IsEnabled;
            _enableCaptureHotkeys.IsEnabled = maintenanceEditable;
            foreach (var (action, (record, reset, _)) in _captureHotkeyRows) {
                record.Content = _recordingCaptureHotkey == action
                    ? LicenseText("ScreenshotHotkeyPrompt")
                    : _captureHotkeyDraft[action].Display;
                record.IsEnabled = reset.IsEnabled = maintenanceEditable
                    && _enableCaptureHotkeys.IsOn;
            }
        }
    
        /// <summary>
        /// Folder actions are blocked while a save, retention pass or unreferenced-media cleanup is
        /// running.
        /// </summary>
        private bool CanEditCaptureFolder => StorageSettingsAreActive && !_savingSettings && !_applyingRetention && !_cleaningUnreferencedMedia;

        /// <summary>
        /// Lists three fixed folders under the storage root. It then adds the retained legacy
        /// collection for each of those and for the default video root, dropping null results. The
        /// result holds 3 to 7 entries.
        /// </summary>
        private static string[] OtherProjectFolders() {
            var root = AppStoragePaths.Root;
            string[] projects = [
                Path.Combine(root, "Imported"),
                Path.Combine(root, "ScreenshotReplies"),
                Path.Combine(root, "ImportedScreenshotReplies")
            ];
            var folders = new List<string>(projects);
            folders.AddRange(projects.Append(WindowsVideoRecorder.DefaultStorageRoot)
                .Select(AppStoragePaths.RetainedLegacyCollection).OfType<string>());
            return folders.ToArray();
        }

        /// <summary>
        /// The effective folder is the custom folder, or the default video root when none is set.
        /// Only a custom folder is checked, and any exception from the check reaches the caller.
        /// </summary>
        private string CheckCaptureFolder(CaptureProjectLocation location) {
            var folder = location.EffectiveFolder(WindowsVideoRecorder.DefaultStorageRoot);
            if (location.CustomFolder is not null) CaptureProjectLocation.CheckRegularFolder(folder);
            return folder;
        }

        /// <summary>
        /// Rebuilds the project library from the saved location, not from _captureLocationDraft.
        /// </summary>
        private void ApplyCaptureLibraryLocation() => _projectLibrary = new(_preferences.ProjectLocation, WindowsVideoRecorder.DefaultStorageRoot, null);

        /// <summary>
        /// Subscribes the folder button handlers; each call adds another set of subscriptions.
        /// </summary>
        private void InitializeCaptureLocationSettings() {
            SettingsStorageLocationHeading.Text = LicenseText("SettingsStorageLocationHeading");
            SettingsStorageLocationHint.Text = LicenseText("SettingsStorageLocationHint");
            ChooseSettingsStorageButton.Content = LicenseText("SettingsStorageChangeLocation");
            OpenSettingsStorageButton.Content = LicenseText("SettingsStorageOpenFolder");
            ResetSettingsStorageLocationButton.Content = LicenseText("SettingsStorageResetLocation");
            ChooseSettingsStorageButton.Click += async (sender, args) => await OpenSettingsStorageEvent(sender, args);
            OpenSettingsStorageButton.Click += async (_, _) =>
                await RevealCaptureFolderAsync();
            ResetSettingsStorageLocationButton.Click += (_, _) => StageDefaultCaptureFolder();
        }

        /// <summary>
        /// Feedback is hidden whenever the draft changes, and the reset button is shown only when a
        /// custom folder is set.
        /// </summary>
        private void SetCaptureLocationDraft(CaptureProjectLocation location) {
            _captureLocationDraft = location;
            SettingsStorageLocation.Text = location.EffectiveFolder(WindowsVideoRecorder.DefaultStorageRoot);
            SettingsStorageFeedback.Visibility = Visibility.Collapsed;
            ResetSettingsStorageLocationButton.Visibility = location.CustomFolder is null
                ? Visibility.Collapsed : Visibility.Visible;
        }

        private void StageDefaultCaptureFolder() {
            // A location with no custom folder selects the default. Only the draft changes, and preferences
            // stay as they are until a save.
            SetCaptureLocationDraft(new CaptureProjectLocation());
            SettingsDraftEdited();
        }

        /// <summary>
        /// Opens the draft folder, which may not be saved yet. _revealingCaptureFolder and the
        /// disabled button stop a second press while one is in progress.
        /// </summary>
        private async Task RevealCaptureFolderAsync() {
            if (!CanEditCaptureFolder || _revealingCaptureFolder) return;
            _revealingCaptureFolder = true;
            OpenSettingsStorageButton.IsEnabled = false;
            SettingsStorageFeedback.Visibility = Visibility.Collapsed;
            try {
                if (!await TryRevealCaptureFolderAsync(_captureLocationDraft))
                    ShowCaptureFolderFeedback("SettingsStorageOpenFailed");
            } finally {
                _revealingCaptureFolder = false;
                // The button is re-enabled only if the window is still open once the await
                // finishes.
                if (!_windowClosed) OpenSettingsStorageButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// CanEditCaptureFolder is checked again here because state may change while the reveal is
        /// awaited.
        /// </summary>
        private void ShowCaptureFolderFeedback(string key) {
            if (!CanEditCaptureFolder) return;
            SettingsStorageFeedback.Text = LicenseText(key);
            SettingsStorageFeedback.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Each picker item carries its enum value in Tag, and ReadCaptureSettings and
        /// ApplyCaptureSettings match on that Tag rather than on position or text.
        /// </summary>
        private void InitializeCaptureSettings() {
            CaptureDefaultsHeading.Text = LicenseText("CaptureDefaultsTitle");
            CaptureDefaultsHint.Text = LicenseText("CaptureDefaultsHint");
            CaptureDefaultModePicker.Header = LicenseText("CaptureDefaultMode");
            CaptureDefaultModePicker.Items.Add(new ComboBoxItem { Content = LicenseText("LibraryActionDrivenTitle"), Tag = CaptureMode.Steps });
            CaptureDefaultModePicker.Items.Add(new ComboBoxItem { Content = LicenseText("LibraryScreenRecordingTitle"), Tag = CaptureMode.Video });
            CaptureDefaultTargetPicker.Header = LicenseText("CaptureDefaultTarget");
            CaptureDefaultTargetPicker.Items.Add(new ComboBoxItem { Content = LicenseText("LibraryTargetActiveWindow"), Tag = CaptureTarget.ActiveWindow });
            CaptureDefaultTargetPicker.Items.Add(new ComboBoxItem { Content = LicenseText("LibraryTargetFullScreen"), Tag = CaptureTarget.Display });
            CaptureDefaultTargetPicker.Items.Add(new ComboBoxItem { Content = LicenseText("LibraryTargetRegion"), Tag = CaptureTarget.Region });
            CaptureDefaultRegionHeading.Text = LicenseText("CaptureDefaultRegion");
            ChooseDefaultRegionButton.Content = LicenseText("CaptureChooseDefaultRegion");
            CaptureStepSettingsHeading.Text = LicenseText("CaptureStepSettings");
            CaptureDefaultMergeToggle.Header = LicenseText("CaptureMergeTyping");
            CaptureDefaultMergeHint.Text = LicenseText("CaptureDefaultMergeHint");
            CaptureDefaultHighlightToggle.Header = LicenseText("CaptureHighlight");
            CaptureDefaultHighlightHint.Text = LicenseText("CaptureDefaultHighlightHint");
        }

        /// <summary>
        /// When a picker has no selection, the saved preference value is used. Region comes from
        /// _settingsCaptureRegion, because no control holds it.
        /// </summary>
        private CapturePreferences ReadCaptureSettings() => new() {
            Mode = CaptureDefaultModePicker.SelectedItem is ComboBoxItem { Tag: CaptureMode mode }
                ? mode
                : _preferences.Capture.Mode,
            Target = CaptureDefaultTargetPicker.SelectedItem is ComboBoxItem { Tag: CaptureTarget target }
                ? target
                : _preferences.Capture.Target,
            Region = _settingsCaptureRegion,
            HighlightsActions = CaptureDefaultHighlightToggle.IsOn,
            MergesTyping = CaptureDefaultMergeToggle.IsOn
        };

        /// <summary>
        /// If no item's Tag matches the setting, the picker ends up with no selection, and
        /// ReadCaptureSettings then falls back to saved preferences.
        /// </summary>
        private void ApplyCaptureSettings(CapturePreferences settings) {
            _settingsCaptureRegion = settings.Region;
            CaptureDefaultModePicker.SelectedItem = CaptureDefaultModePicker.Items.OfType<ComboBoxItem>()
                .FirstOrDefault(item => item.Tag is CaptureMode mode && mode == settings.Mode);
            CaptureDefaultTargetPicker.SelectedItem = CaptureDefaultTargetPicker.Items.OfType<ComboBoxItem>()
                .FirstOrDefault(item => item.Tag is CaptureTarget target && target == settings.Target);
            CaptureDefaultHighlightToggle.IsOn = settings.HighlightsActions;
            CaptureDefaultMergeToggle.IsOn = settings.MergesTyping;
            UpdateCaptureRegionSettings();
        }

        private void CaptureDefaultTarget_SelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e) {
            UpdateCaptureRegionSettings();
        }

        /// <summary>
        /// The region panel is visible only when Region is the selected target. The summary shows
        /// the region's width and height, or an unset message.
        /// </summary>
        private void UpdateCaptureRegionSettings() {
            CaptureDefaultRegionPanel.Visibility =
                CaptureDefaultTargetPicker.SelectedItem is ComboBoxItem { Tag: CaptureTarget target }
                && target == CaptureTarget.Region
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            CaptureDefaultRegionSummary.Text = _settingsCaptureRegion is { } region
                ? LicenseText("CaptureWindowPreviewDimensions", region.Width, region.Height)
                : LicenseText("CaptureDefaultRegionUnset");
        }

        /// <summary>
        /// Async void handler, so all failures are caught here and shown in the region summary. A
        /// null result leaves the setting unchanged, and _windowClosed is checked again after the
        /// await before the UI is touched.
        /// </summary>
        private async void ChooseDefaultRegionButton_Click(object sender, RoutedEventArgs e) {
            if (_windowClosed || !SaveSettingsButton.IsEnabled) return;
            ChooseDefaultRegionButton.IsEnabled = false;
            try {
                var region = await ChooseCaptureRegionAsync(_settingsCaptureRegion);
                if (region is { } selected && !_windowClosed) {
                    _settingsCaptureRegion = selected;
                    UpdateCaptureRegionSettings();
                    SettingsDraftEdited();
                }
            } catch (Exception ex) {
                if (!_windowClosed)
                    CaptureDefaultRegionSummary.Text = LicenseText("CaptureRegionFailure", ex.Message);
            } finally {
                if (!_windowClosed) {
                    ChooseDefaultRegionButton.IsEnabled = true;
                    ChooseDefaultRegionButton.Focus(FocusState.Keyboard);
                }
            }
        }

        /// <summary>
        /// Capture may start only when every busy or modal flag is clear, the recorder can start,
        /// navigation is idle, and settings and onboarding are hidden. With tutorialOriginal set,
        /// the project panel must be showing that same project. Otherwise the library panel must be
        /// visible, or the project panel when the request comes from a hotkey.
        /// </summary>
        private bool CanStartCapture(OpenedProject? tutorialOriginal, bool fromHotkey = false) =>
            _capturePreferencesReady && !_windowClosed && !_applicationExitInProgress
            && !_licenseDialogOpen && !_editingLibrary && !_screenshotPickerOpen
            && !_tutorialUpdateOpen && _recordingState.CanStart && IsProjectNavigationIdle()
            && SettingsPanel.Visibility == Visibility.Collapsed
            && OnboardingPanel.Visibility == Visibility.Collapsed
            && (tutorialOriginal is not null
                ? ProjectPanel.Visibility == Visibility.Visible
                    && _openedProject?.Manifest.Id == tutorialOriginal.Manifest.Id
                : LibraryPanel.Visibility == Visibility.Visible
                    || (fromHotkey && ProjectPanel.Visibility == Visibility.Visible));

        /// <summary>
        /// fromNotificationArea is passed as fromHotkey, so notification-area requests may also
        /// start from the project panel. The setup must not already be open.
        /// </summary>
        private bool CanOpenCaptureSetup(
            OpenedProject? tutorialOriginal = null, bool fromNotificationArea = false) =>
            !_captureSetupOpen && CanStartCapture(tutorialOriginal, fromNotificationArea);
    
}

}
