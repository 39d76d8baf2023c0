/*
 * Holds MainWindow helpers for camera checks, guarded brand preset saves, recording playback,
 * browser captures, screenshot replies and video placements. A camera check session runs one
 * device refresh or test at a time, sets the dialog's buttons and status line, and stops once the
 * dialog closes and cancels its token. The preset save takes a fingerprint of the destination at
 * the start and checks it again from a callback during the write. Several helpers compare a
 * navigation revision taken earlier with _projectNavigationRevision, so a result that finishes
 * late is dropped.
 */
using ValteVik.Contracts;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;
using Windows.Media.Playback;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Ties one save to its owner window and to the destination path that is fingerprinted and then
    /// written.
    /// </summary>
    private sealed class SaveSettingsRequest(MainWindow owner, string brandPresetDestination)
    {
        internal async Task WriteAsync(SharedBrandPreset preset, CancellationToken cancellationToken)
        {
            // The check runs before the fingerprint is taken and again inside the callback, so if
            // the condition lapses during the write, the write stops.
            owner.RequireTeamBrandPreset();
            // The destination is fingerprinted when the write starts; a preset
            // changed on disk in the meantime is never replaced.
            var confirmedVersion = CaptureBrandPresetDestination(brandPresetDestination);
            // The callback repeats both checks and throws BrandPresetDestinationChangedException
            // when the current fingerprint no longer equals confirmedVersion.
            await preset.WriteAsync(brandPresetDestination, cancellationToken, () =>
            {
                owner.RequireTeamBrandPreset();
                if (CaptureBrandPresetDestination(brandPresetDestination) != confirmedVersion)
                    throw new BrandPresetDestinationChangedException();
            }).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Shares the dialog's controls and one cancellation token across all handlers; closing the
    /// dialog cancels operation, which ends this session's work.
    /// </summary>
    private sealed class CameraCheckSession(
        MainWindow owner,
        Button refresh,
        ComboBox devices,
        Button test,
        TextBlock status,
        CancellationTokenSource operation,
        CancellationToken token)
    {
        /// <summary>
        /// True only while RunAsync awaits an action; it disables every control and blocks
        /// overlapping runs.
        /// </summary>
        private bool _busy;

        internal void UpdateButtons()
        {
            refresh.IsEnabled = !_busy;
            devices.IsEnabled = !_busy;
            // Test stays off unless the selected entry is an enabled ComboBoxItem, so an
            // unavailable device cannot be tested.
            test.IsEnabled = !_busy && devices.SelectedItem is ComboBoxItem { IsEnabled: true };
        }

        // Runs one device operation at a time and reports device failures in the status line.
        internal async Task RunAsync(Func<Task> action)
        {
            // A click or window activation during a run is dropped, not queued, and nothing starts
            // after cancellation.
            if (_busy || token.IsCancellationRequested)
                return;
            _busy = true;
            UpdateButtons();
            status.Text = owner.LicenseText("CaptureCameraChecking");
            try
            {
                await action();
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
            }
            catch (Exception exception) when (CaptureMediaPrivacy.IsDeviceException(exception))
            {
                // Once the dialog has closed, the status line is left alone.
                if (!token.IsCancellationRequested)
                {
                    status.Text = owner.LicenseText(CaptureMediaPrivacy.IsPermissionDenied(exception)
                        ? "CaptureCameraPermission"
                        : "CaptureCameraUnavailable");
                }
            }
            finally
            {
                _busy = false;
                // The buttons are not touched after cancellation because the dialog is already
                // closing.
                if (!token.IsCancellationRequested)
                    UpdateButtons();
            }
        }

        internal async Task RefreshDevicesAsync()
        {
            // The selected device's tag is kept so PopulateDevices can select that device again in
            // the new list.
            string? selected = (devices.SelectedItem as ComboBoxItem)?.Tag as string;
            var found = await CaptureCameraAccess.ReadDevicesAsync(token);
            // The dialog may have closed while devices were read; cancelling here keeps the closed
            // dialog's list from being filled.
            token.ThrowIfCancellationRequested();
            CaptureCameraPicker.PopulateDevices(devices, found, selected, owner.LicenseText);
            string text;
            // Order of precedence: a blocked camera wins over "no devices", and the status is
            // empty only when the selected entry is usable.
            if (CaptureMediaPrivacy.IsCameraBlocked())
                text = owner.LicenseText("CaptureCameraPermission");
            else if (found.Count == 0)
                text = owner.LicenseText("CaptureMediaDeviceNone");
            else
                text = devices.SelectedItem is ComboBoxItem { IsEnabled: true }
                    ? string.Empty
                    : owner.LicenseText("CaptureCameraUnavailable");
            status.Text = text;
        }

        internal async Task TestAsync()
        {
            // Does nothing when no enabled device is selected, because the button state can lag
            // behind the selection.
            if (devices.SelectedItem is not ComboBoxItem { IsEnabled: true } item)
                return;
            var check = await CaptureCameraAccess.CheckAsync(item.Tag as string, token);
            token.ThrowIfCancellationRequested();
            // A null issue key means the check found no problem, so the ready text is shown.
            status.Text = owner.LicenseText(CaptureCameraAccess.IssueKey(check) ?? "CaptureCameraReady");
        }

        internal void DevicesSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // During a run the "checking" text set by RunAsync is kept, and only the buttons are
            // updated.
            if (!_busy)
                status.Text = string.Empty;
            UpdateButtons();
        }

        /// <summary>
        /// These async void handlers route through RunAsync. Device exceptions and cancellations
        /// from this token are caught there; any other exception leaves the handler.
        /// </summary>
        internal async void DialogOpened(ContentDialog sender, ContentDialogOpenedEventArgs args)
            => await RunAsync(RefreshDevicesAsync);

        internal async void RefreshClick(object sender, RoutedEventArgs args)
            => await RunAsync(RefreshDevicesAsync);

        internal async void TestClick(object sender, RoutedEventArgs args)
            => await RunAsync(TestAsync);

        /// <summary>
        /// Each activation state other than Deactivated triggers a fresh device refresh.
        /// </summary>
        internal async void OwnerActivated(object sender, WindowActivatedEventArgs args)
        {
            if (args.WindowActivationState != WindowActivationState.Deactivated)
                await RunAsync(RefreshDevicesAsync);
        }

        internal void DialogClosing(ContentDialog sender, ContentDialogClosingEventArgs args)
            => operation.Cancel();
    }

    /// <summary>
    /// The stream stays open while the tracks are read and is disposed on return. RequireCurrent
    /// runs after the read, so the tracks are returned only once that check passes.
    /// </summary>
    private static async Task<RecordingInputPresentation> ReadRecordingInputTracksAsync(
        OpenedRecordingFile recording,
        bool browser,
        CancellationToken cancellationToken)
    {
        await using var stream = await recording.OpenReadAsync(cancellationToken);
        var tracks = RecordingInputTracks.Read(recording.File.Path, true, true, browser, cancellationToken);
        recording.RequireCurrent();
        return tracks;
    }

    // True while the recording timeline opened for this navigation is still on screen.
    private bool RecordingTimelineStillShowing(OpenedProject project, long navigation) =>
        IsCurrentRecordingExportProject(project) &&
        _projectNavigationRevision == navigation &&
        ShowingProjectVideo &&
        ProjectPanel.Visibility == Visibility.Visible;

    /// <summary>
    /// Task.Run moves preparation off the UI thread; the token goes to prepare and is not passed to
    /// Task.Run.
    /// </summary>
    private static Task<RecordingCompositionPlayback> PrepareRecordingPlaybackAsync(
        Func<RecordingMediaFile, CancellationToken, Task<RecordingCompositionPlayback>> prepare,
        RecordingMediaFile input,
        CancellationToken token) =>
        Task.Run(() => prepare(input, token));

    // A failing composition preview falls back to the original recording, paused.
    private TypedEventHandler<MediaPlayer, MediaPlayerFailedEventArgs> RestoreOriginalRecordingWhenPreviewFails(
        RecordingCompositionPlayback preview) =>
        (_, error) => DispatcherQueue.TryEnqueue(() =>
            RestoreOriginalRecording(preview, false, error.ErrorMessage));

    /// <summary>
    /// The handler captures its own variable, so it can tell whether it is still the one stored in
    /// _recordingPreviewFailed; a replaced handler does nothing.
    /// </summary>
    private TypedEventHandler<MediaPlayer, MediaPlayerFailedEventArgs> CreateRecordingPreviewFailedHandler()
    {
        TypedEventHandler<MediaPlayer, MediaPlayerFailedEventArgs>? failed = null;
        failed = (_, error) => DispatcherQueue.TryEnqueue(() =>
        {
            // Only the handler of the current preview may tear it down.
            if (_windowClosed || !ReferenceEquals(_recordingPreviewFailed, failed))
                return;
            // Teardown order: detach the session, release the preview, clear the source, then
            // update the status and transport.
            DetachPlaybackSession();
            ReleaseRecordingPreview();
            ProjectPlayer.Source = null;
            Trace.TraceWarning("Could not reopen the original recording: {0}", error.ErrorMessage);
            StatusText.Text = LicenseText("ProjectRecordingUnavailable");
            UpdateVideoTimelineTransport();
        });
        return failed;
    }

    /// <summary>
    /// The save is tied to the window's lifetime token, not to any one navigation.
    /// </summary>
    private Task<string> SaveBrowserCaptureAsync(BrowserCapturePublication publication) =>
        _projectLibrary.SaveBrowserCaptureAsync(publication, _lifetimeCancellation.Token);

    /// <summary>
    /// Drops both references once the capture window closes, so nothing keeps pointing at the
    /// closed window.
    /// </summary>
    private void BrowserCaptureWindowClosed(object sender, WindowEventArgs args)
    {
        _browserCaptureWindow = null;
        _browserCaptureOriginal = null;
    }

    /// <summary>
    /// Captures the navigation revision and tutorial original when the callback is built, so the
    /// later open can be checked against them.
    /// </summary>
    private Func<SavedCaptureProject, BrowserCaptureOutput, bool, string, Task<bool>> OpenSavedBrowserProjectFrom(
        long sourceNavigation,
        OpenedProject tutorialOriginal) =>
        (path, output, userInitiated, recoveryFolder) =>
            OpenSavedBrowserProjectAsync(path, output, userInitiated, sourceNavigation, tutorialOriginal, recoveryFolder);

    /// <summary>
    /// A result is wanted only if the navigation revision is unchanged. A user-started capture
    /// needs CaptureViewAcceptsNavigation, and a background one needs CanReplaceCaptureView.
    /// </summary>
    private bool CaptureResultStillWanted(long navigation, bool userInitiated)
    {
        if (CanOpenCaptureResult(false) && navigation == _projectNavigationRevision)
            return userInitiated ? CaptureViewAcceptsNavigation() : CanReplaceCaptureView();
        return false;
    }

    private void TrackScreenshotReply(ScreenshotReplyWindow editor, ProjectLibraryItem replyItem)
    {
        editor.Activated += (_, args) =>
        {
            if (args.WindowActivationState == WindowActivationState.Deactivated)
                return;
            // Previews are kept while the editor shows a capture save retry.
            if (!editor.ShowingCaptureSaveRetry)
                _screenshotPreview?.HidePreviews();
            _activeScreenshotReply = editor;
        };
        editor.Closed += (_, _) =>
        {
            // The reply entry is removed by item id, even if another editor is active.
            _screenshotReplies.Remove(replyItem.Id);
            // _activeScreenshotReply and _screenshotPreview are cleared only when they belong to
            // this editor, so another editor's state survives.
            if (ReferenceEquals(_activeScreenshotReply, editor))
                _activeScreenshotReply = null;
            var preview = _screenshotPreview;
            if (preview is not null && ReferenceEquals(preview.Editor, editor))
            {
                preview.ClosePreviews();
                _screenshotPreview = null;
            }
        };
    }

    /// <summary>
    /// Compares each item with the card's item captured when the predicate is built.
    /// </summary>
    private static Func<ProjectLibraryItem, bool> SameReplyAs(ScreenshotLibraryCard contextCard) =>
        item => ScreenshotLibraryQuery.IsSameReply(item, contextCard.Item);

    private static Func<ProjectLibraryItem, bool> SelectedIn(IReadOnlySet<string> selectedPaths) =>
        item => selectedPaths.Contains(item.ManifestPath);

    private Task MoveScreenshotToRecycleBinAsync(string directory) =>
        WindowsScreenshotRecycleBin.MoveAsync(directory, _windowHandle);

    // Places a library asset on the video at the current playback position.
    private async Task AddVideoPlacementAsync(RecordingMediaAsset asset, LogicalPoint center)
    {
        // Placements cannot be added while editing is off or a playback transition is still
        // pending.
        if (!CanEditVideoPlacements || VideoPlaybackTransitionPending)
            return;
        var trim = _videoTrimState;
        var placements = trim?.Placements;
        var library = trim?.MediaLibrary;
        // The asset must belong to the current trim's media library; otherwise nothing is added.
        if (trim is null || placements is null || library is null || !library.Assets.Contains(asset))
            return;
        var project = _openedProject;
        if (project is null)
            return;
        try
        {
            // The playback position is mapped to source time, and it is zero when no session
            // exists.
            double position = SourcePositionForPlayback(_playbackSession?.Position ?? TimeSpan.Zero).TotalSeconds;
            RecordingMediaPlacement? added = null;
            // Add returns a new placement collection and passes out the new placement; the trim
            // itself is not changed here.
            var updated = placements.Add(asset, center, VideoPlacementCanvas, position, OriginalVideoDuration(), out added);
            // A copy of the trim with the updated placements is saved, and the new placement is
            // selected only if the save succeeds.
            if (await SaveVideoPlacementAsync(project, trim with { Placements = updated }, null))
                SelectVideoPlacement(added, true);
        }
        catch (InvalidDataException exception)
        {
            // InvalidDataException from Add or the save is shown to the user instead of being
            // thrown.
            ShowVideoMediaMessage("VideoPlacementFailed", exception.Message);
        }
    }
}
