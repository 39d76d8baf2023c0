/*
 * Runs main-window actions that share one pattern: check window state, await, then check it again.
 * The actions are replacing or removing the brand logo, running a capture-step edit during a live
 * recording, applying the selected video focus clip, exporting a brand preset file and committing
 * a caption drag on the video timeline. After each await the methods check _windowClosed, the
 * active session or the reference identity of the trim state and timeline, so results for a closed
 * window or a replaced project are dropped. Three of the methods turn expected failures into
 * localized messages through LicenseText.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.Windows.Storage.Pickers;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WinRT.Interop;
using StorageFile = global::Windows.Storage.StorageFile;
using WinRtFileOpenPicker = global::Windows.Storage.Pickers.FileOpenPicker;
using WinRtPickerLocationId = global::Windows.Storage.Pickers.PickerLocationId;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window {
    /// <summary>
    /// When removing is true, no picker is shown and logo stays null, so the save clears the logo.
    /// A disabled SaveSettingsButton doubles as the busy flag, so a second call returns at once
    /// while one is running.
    /// </summary>
    private async Task ChangeBrandLogoAsync(bool removing) {
        if (_windowClosed || !SaveSettingsButton.IsEnabled) return;
        CancellationToken cancellationToken = _lifetimeCancellation.Token;
        SaveSettingsButton.IsEnabled = false;
        ApplyBrandFilePresentation(CurrentExportEntitlement());
        SetBrandLogoMessage("");
        try {
            // License state is loaded first so RequireBranding can check it. RequireBranding runs
            // again after the picker and is handed to the save, so the entitlement is checked
            // again after each long await.
            await _licenseManager.InitializeAsync(cancellationToken);
            RequireBranding();
            string? logo = null;
            if (!removing) {
                var picker = new WinRtFileOpenPicker { SuggestedStartLocation = WinRtPickerLocationId.PicturesLibrary };
                foreach (string extension in LocalImageFile.FileExtensions()) {
                    picker.FileTypeFilter.Add(extension);
                }
                InitializeWithWindow.Initialize(picker, _windowHandle);
                StorageFile? file = await picker.PickSingleFileAsync();
                // A dismissed picker or a closed window returns here, and the finally block still
                // re-enables the button.
                if (file is null || _windowClosed) return;
                RequireBranding();
                // ReadPngAsync turns the picked image into PNG bytes, which are stored in
                // preferences as Base64 text.
                logo = Convert.ToBase64String(await BrandLogoImage.ReadPngAsync(file, cancellationToken));
            }
            // The coordinator's returned preferences replace _preferences, so later edits build on
            // the saved state.
            _preferences = await _settingsCommitCoordinator.SaveBrandLogoAsync(logo, cancellationToken, RequireBranding);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) {
        }
        catch (BrandLogoLicenseRequiredException) {
            if (!_windowClosed) SetBrandLogoMessage(LicenseText("LicenseBrandLocked", Array.Empty<object>()));
        }
        catch (Exception ex) when (IsBrandLogoError(ex)) {
            if (!_windowClosed) SetBrandLogoMessage(LicenseText("BrandLogoFailure", Array.Empty<object>()));
        }
        finally {
            // Controls are touched only while the window is open.
            if (!_windowClosed) {
                SaveSettingsButton.IsEnabled = true;
                ApplyLicensePresentation();
            }
        }
    }

    /// <summary>
    /// The edit receives the session id captured here, so it acts on that session even if another
    /// session starts during the await.
    /// </summary>
    private async Task RunCaptureStepEditAsync(Func<Guid, Task> edit, string errorKey) {
        if (_captureStepEditBusy || !_recordingState.CanStop || _activeSessionID is not Guid sessionId) return;
        // The busy flag and the disabled undo and restore controls stop a second edit from
        // overlapping this one.
        _captureStepEditBusy = true;
        _recordingHud?.SetUndoBusy(true);
        _liveDocument?.SetRestoreError(null);
        _liveDocument?.SetRestoreEnabled(false);
        try {
            await edit(sessionId);
        }
        catch (OperationCanceledException) when (_windowClosed) {
        }
        catch (Exception ex) {
            // The error is shown only if the same session is still recording, so a stale failure
            // does not land on a newer session.
            if (!_windowClosed && _activeSessionID == sessionId && _recordingState.CanStop) {
                string message = LicenseText(errorKey, ex.Message);
                StatusText.Text = message;
                _liveDocument?.SetRestoreError(message);
            }
        }
        finally {
            // The flag is cleared even when the session ended, so a later session is not left
            // blocked.
            _captureStepEditBusy = false;
            if (!_windowClosed && _activeSessionID == sessionId && _recordingState.CanStop) {
                _recordingHud?.SetUndoBusy(false);
                _liveDocument?.SetRestoreEnabled(true);
            }
        }
    }

    /// <summary>
    /// Any missing precondition returns without a message.
    /// </summary>
    private async Task ApplySelectedVideoFocusAsync() {
        if (!CanUseVideoFocus
            || _openedProject is not { } project
            || _videoTrimState is not { } state
            || state.Focus is not { } focus
            || SelectedVideoFocus is not { } selected) return;
        double duration = OriginalVideoDuration();
        RecordingFocusClips? updated = null;
        // Moves the clip end to start plus length, within the original duration. For example,
        // start 4.0 and length 2.5 give an end of 6.5. If Resize or Find yields nothing, updated
        // stays null.
        if (focus.Resize(selected.Id, false, selected.Start + VideoFocusLength.Value, duration)?.Find(selected.Id) is { } clip) {
            // FollowsCursor takes the toggle only when cursor playback data exists, and Automatic
            // false marks the clip as set by hand.
            RecordingFocusClip edited = clip with {
                Magnification = VideoFocusAmount.Value,
                TransitionDuration = VideoFocusTransition.Value,
                FollowsCursor = _playbackCursor is not null ? VideoFocusFollowsCursor.IsOn : clip.FollowsCursor,
                Automatic = false,
            };
            updated = focus.Set(edited, duration);
        }
        // A failed resize or Set saves nothing and shows the invalid message.
        if (updated is null) {
            ShowVideoFocusMessage("VideoFocusInvalid", Array.Empty<object>());
            return;
        }
        await SaveVideoFocusAsync(project, state, updated, null);
    }

    private async Task ExportBrandPresetAsync(CancellationToken cancellationToken) {
        // The preset overlays the current editor text and accent on the saved preferences, so
        // unsaved edits are exported too.
        SharedBrandPreset preset = SharedBrandPreset.FromPreferences(_preferences with {
            BrandName = BrandNameEditor.Text,
            AccentHex = CurrentBrandAccent(),
            FooterNote = FooterNoteEditor.Text,
        });
        var picker = new FileSavePicker(AppWindow.Id) {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
            SuggestedFileName = LicenseText("BrandPresetDefaultName", Array.Empty<object>()),
            DefaultFileExtension = ".acbrand",
            FileTypeChoices = {
                { LicenseText("BrandPresetTitle", Array.Empty<object>()), new List<string> { ".acbrand" } },
            },
        };
        PickFileResult? result = await picker.PickSaveFileAsync();
        if (result is null || _windowClosed) return;
        string destination = result.Path;
        // The file write runs on the thread pool with the same token.
        await Task.Run(() => WriteBrandPresetAsync(preset, destination, cancellationToken), cancellationToken);
        if (!_windowClosed) ShowBrandPresetStatus(LicenseText("BrandPresetExported", Array.Empty<object>()));
    }

    private async Task CompleteVideoCaptionDragAsync(PointerRoutedEventArgs args) {
        VideoCaptionDrag? drag = _videoCaptionDrag;
        if (drag is null) return;
        args.Handled = true;
        VideoCaptionDrag resolved = ResolveVideoCaptionDrag(drag, args.GetCurrentPoint(VideoTimelineContent).Position);
        // Drag state is cleared before any await, so a second pointer release returns early.
        CancelVideoCaptionDrag();
        // A drag that never engaged counts as a click, and a Move gesture then seeks to the
        // selected caption.
        if (!resolved.Engaged) {
            if (drag.Gesture == CaptionGesture.Move) await SeekSelectedCaptionAsync();
            return;
        }
        if (!await RequireVideoEditingAccessAsync()
            || !IsCurrentRecordingExportProject(drag.Project)
            || !ReferenceEquals(_videoTrimState, drag.State)
            || resolved.Range is not RecordingTimeRange range
            || resolved.Speech is not { } speech) return;
        // If the timeline map was replaced during the drag, the resolved range no longer matches
        // it.
        if (!ReferenceEquals(BrowserPlaybackTimeline, drag.Map)) {
            StatusText.Text = LicenseText("VideoCaptionTimelineChanged", Array.Empty<object>());
            return;
        }
        try {
            // Captions are reloaded from disk, and every identity check is repeated after the
            // await.
            RecordingCaptions? captions = await RecordingCaptions.LoadAsync(drag.Inputs.Path, _lifetimeCancellation.Token);
            drag.Inputs.RequireCurrent();
            if (!IsCurrentRecordingExportProject(drag.Project)
                || !ReferenceEquals(_videoTrimState, drag.State)
                || !ReferenceEquals(BrowserPlaybackTimeline, drag.Map)) return;
            IEnumerable<RecordingCaption> source = captions?.SourceCues(null) ?? Array.Empty<RecordingCaption>();
            // The speech cues captured at drag start must equal the reloaded cues, or the file has
            // changed underneath.
            if (!speech.SequenceEqual(source)) {
                StatusText.Text = LicenseText("VideoCaptionSourceChanged", Array.Empty<object>());
                return;
            }
            RecordingTrimState state = drag.State;
            int index = drag.Caption.Index;
            // A negative index marks a manual caption. A non-negative index is corrected only when
            // corrections exist and the index is within speech; otherwise the state is saved
            // unchanged.
            if (index < 0) {
                state = state with { ManualCaptions = state.ManualCaptions.WithRange(index, range) };
            }
            else if (state.CaptionCorrections is { } corrections && index < speech.Count) {
                state = state with { CaptionCorrections = corrections.WithRange(index, speech[index], range) };
            }
            await SaveVideoEditAsync(drag.Project, state, "VideoManualCaptionSaveFailed", true, true, null, null, null, drag.Inputs.RequireCurrent, default);
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested) {
        }
        catch (Exception ex) when (IsVideoEditError(ex)) {
            // The error message appears only while the dragged project is still current.
            if (IsCurrentRecordingExportProject(drag.Project)) {
                StatusText.Text = LicenseText("VideoCaptionSourceChanged", Array.Empty<object>());
            }
        }
    }
}
