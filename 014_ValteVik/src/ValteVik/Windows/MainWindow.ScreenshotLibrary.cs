/*
 * Drives two parts of the main window. The first is the edited-recording preview in the project
 * player: it swaps between a composed preview and the original recording, applies a deferred seek
 * once the new source opens, and tears everything down when the original file stops being current.
 * The second is the screenshot library scope: it switches the library panel into screenshot mode,
 * refreshes a snapshot through a version counter, builds filtered cards, labels the capture
 * buttons and runs the capture-and-open flow. The preview methods share _activeRecordingPreview,
 * the two handler fields and _pendingVideoSeek, so their call order matters.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using ValteVik.Windows.Services;
using ValteVik.Windows.Settings;
using ValteVik.Windows.RegionPicker;
using System.Globalization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Media.Playback;
using Path = System.IO.Path;

namespace ValteVik.Windows;
public sealed partial class MainWindow
{
    /// <summary>
    /// Hides the video card and styled backdrop (opacity 0) only when a position is given, playback
    /// is camera-only at that point, and the canvas is not showing the original. Any other case
    /// restores opacity 1.
    /// </summary>
    void UpdateCameraOnlyBackdrop(TimeSpan? position)
    {
        TimeSpan value;
        var cameraOnly = position.HasValue
            && IsCameraOnlyPlayback(value = position.GetValueOrDefault())
            && !VisibleVideoCanvas.IsOriginal;
        // For example, a null position always yields 1. A camera-only position on the styled
        // canvas yields 0. The writes below happen only when the value differs, so repeated
        // timeline ticks don't reassign either property.
        var opacity = cameraOnly ? 0d : 1;
        if (ProjectVideoCard.Opacity != opacity)
        {
            ProjectVideoCard.Opacity = opacity;
        }
        if (ProjectVideoStyledBackdrop.Opacity != opacity)
        {
            ProjectVideoStyledBackdrop.Opacity = opacity;
        }
    }

    /// <summary>
    /// Stores the seek request, then hooks a one-shot MediaOpened handler before assigning the
    /// source, so the seek is applied only after the new item opens. The handler must be registered
    /// first or the open event could fire before anyone listens.
    /// </summary>
    void SetPreparedRecordingSource(
        MediaPlayer player,
        MediaPlaybackItem item,
        RecordingPlaybackSeek request)
    {
        _pendingVideoSeek = request;
        // Declared as null first so the lambda can refer to itself, both to unsubscribe and to
        // compare against the current field.
        TypedEventHandler<MediaPlayer, object>? opened = null;
        opened = (_, _) =>
            DispatcherQueue.TryEnqueue(new DispatcherQueueHandler(() =>
            {
                // A handler left over from an earlier source no longer matches
                // _recordingPreviewOpened and does nothing once it reaches the UI thread. This
                // keeps a late event from seeking the wrong item.
                if (!ReferenceEquals(_recordingPreviewOpened, opened))
                {
                    return;
                }
                player.MediaOpened -= opened;
                _recordingPreviewOpened = null;
                ApplyPendingVideoSeek();
                if (!_windowClosed && ShowingProjectVideo)
                {
                    UpdateVideoTimelineTransport();
                }
            }));
        _recordingPreviewOpened = opened;
        player.MediaOpened += opened;
        ProjectPlayer.Source = item;
        ApplyProjectRecordingVisibility();
    }

    /// <summary>
    /// Switches the player from a composed preview back to the original recording. It acts only
    /// while the given preview is still the active one, the window is open, a player exists and an
    /// editor recording is loaded.
    /// </summary>
    void RestoreOriginalRecording(
        RecordingCompositionPlayback preview,
        bool? play = null,
        string? failure = null)
    {
        if (_windowClosed
            || !ReferenceEquals(_activeRecordingPreview, preview)
            || ProjectPlayer.MediaPlayer is not { } player
            || _editorRecording is not { } original)
        {
            return;
        }
        try
        {
            // If this check on the original throws an I/O or access exception, the whole edit
            // state is invalidated instead of the original being reopened.
            original.Original.RequireCurrent();
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            InvalidateChangedRecordingPreview();
            return;
        }
        // Without a failure, the current player position is captured. After a failure the player's
        // position may not be usable, so the fallback order is the pending seek, then the native
        // seek request, then the last known source position, paused and keeping the step
        // selection.
        var request = failure is null
            ? CaptureVideoPlayback(player)
            : _pendingVideoSeek ?? _nativeVideoSeek?.Request
                ?? new RecordingPlaybackSeek(_lastVideoSourcePosition, Play: false)
                {
                    PreserveStepSelection = true
                };
        // An explicit play argument overrides the captured play state. The next check still forces
        // a pause whenever the project video isn't showing.
        if (play is bool shouldPlay)
        {
            request = request with { Play = shouldPlay };
        }
        if (!ShowingProjectVideo)
        {
            request = request with { Play = false };
        }
        // Releasing clears _recordingPreviewFailed and _pendingVideoSeek, so the new failure
        // handler and the seek (set inside SetPreparedRecordingSource) must be assigned after this
        // point.
        player.Pause();
        DetachPlaybackSession();
        ReleaseRecordingPreview();
        TypedEventHandler<MediaPlayer, MediaPlayerFailedEventArgs>? failed = null;
        failed = (_, error) =>
            DispatcherQueue.TryEnqueue(new DispatcherQueueHandler(() =>
            {
                // The identity check drops a failure event from a handler that has already been
                // replaced or released.
                if (_windowClosed || !ReferenceEquals(_recordingPreviewFailed, failed))
                {
                    return;
                }
                // If the original itself fails to open, the player is left with no source and an
                // unavailable-recording status, rather than trying again.
                DetachPlaybackSession();
                ReleaseRecordingPreview();
                ProjectPlayer.Source = null;
                Trace.TraceWarning("Could not reopen the original recording: {0}", error.ErrorMessage);
                StatusText.Text = LicenseText("ProjectRecordingUnavailable");
                UpdateVideoTimelineTransport();
            }));
        _recordingPreviewFailed = failed;
        player.MediaFailed += failed;
        SetPreparedRecordingSource(player, original.Item, request);
        // The preview failure is reported only after the original has been queued, so the status
        // text set here replaces the one from the reopen path.
        if (failure is not null)
        {
            ReportRecordingPreviewFailure(preview.Tutorial is not null, failure);
        }
    }

    /// <summary>
    /// The browser flag chooses between the tutorial and clip message keys. When trim placements
    /// exist, a retry flag is set so the media inspector can offer another attempt. Full-screen
    /// playback also gets its own failure display.
    /// </summary>
    void ReportRecordingPreviewFailure(bool browser, string reason)
    {
        Trace.TraceWarning("Could not prepare the edited recording preview: {0}", reason);
        var message = browser ? "BrowserTutorialPreviewFailed" : "VideoClipPreviewFailed";
        StatusText.Text = LicenseText(message, reason);
        if (_videoTrimState?.Placements?.HasItems == true)
        {
            _videoPlacementPreviewNeedsRetry = true;
            ShowVideoMediaMessage("VideoMediaPreviewFailed");
            UpdateVideoMediaInspector();
        }
        if (VideoIsFullScreen)
        {
            ShowVideoFullScreenFailure(message, reason);
        }
    }

    /// <summary>
    /// Drops the music, media and clip-revision state and any running load, but keeps trim state
    /// and edit history. It also clears the source-changed flag, unlike
    /// InvalidateChangedRecordingPreview.
    /// </summary>
    void ResetRecordingPreview()
    {
        _recordingPreviewSourceChanged = false;
        ResetVideoMusicSource();
        ResetVideoMediaSource();
        CancelRecordingPreviewLoad();
        _clipPreviewRevision = null;
        ReleaseRecordingPreview();
    }

    /// <summary>
    /// Used when the original recording can no longer be trusted as current. It marks the source as
    /// changed and discards trim state and edit history along with overlays, camera source, seeks
    /// and the player source. Then it refreshes the button, overlays and timeline.
    /// </summary>
    void InvalidateChangedRecordingPreview()
    {
        _recordingPreviewSourceChanged = true;
        CancelRecordingPreviewLoad();
        ResetVideoMusicSource();
        ResetVideoMediaSource();
        _videoTrimState = null;
        _videoEditHistory = new RecordingVideoEditHistory();
        ReconcileVideoEditSelection();
        SetPlaybackOverlaySource(null);
        SetPlaybackCameraSource(null);
        _pendingVideoSeek = null;
        ResetNativeVideoSeek();
        ProjectPlayer.MediaPlayer?.Pause();
        DetachPlaybackSession();
        ReleaseRecordingPreview();
        ProjectPlayer.Source = null;
        StatusText.Text = LicenseText("VideoOriginalSourceChanged");
        UpdateBrowserTutorialPreviewButton();
        UpdatePlaybackOverlays();
        UpdateVideoTimeline();
    }

    /// <summary>
    /// Takes the active preview and clears the field first, so anything reached during teardown
    /// already sees no active preview. Handlers are unsubscribed only when a player exists, but the
    /// handler fields and pending seek are cleared in every case.
    /// </summary>
    void ReleaseRecordingPreview()
    {
        var preview = _activeRecordingPreview;
        _activeRecordingPreview = null;
        if (ProjectPlayer.MediaPlayer is { } player)
        {
            if (_recordingPreviewFailed is { } failed)
            {
                player.MediaFailed -= failed;
            }
            if (_recordingPreviewOpened is { } opened)
            {
                player.MediaOpened -= opened;
            }
        }
        _recordingPreviewFailed = null;
        _recordingPreviewOpened = null;
        _pendingVideoSeek = null;
        // With no preview, the player source is left as it is, so releasing after the original is
        // loaded does not blank it.
        if (preview is null)
        {
            return;
        }
        try
        {
            // The source is detached before disposal. The finally block makes sure the preview is
            // disposed even if clearing the source throws.
            ProjectPlayer.Source = null;
        }
        finally
        {
            preview.Dispose();
        }
    }

    /// <summary>
    /// The field is cleared before cancelling, so code that runs during cancellation sees no load
    /// in progress.
    /// </summary>
    void CancelRecordingPreviewLoad()
    {
        var load = _recordingPreviewLoad;
        _recordingPreviewLoad = null;
        load?.Cancel();
    }

    /// <summary>
    /// The button shows only for an open window on the project video when a tutorial preview is
    /// active or the project qualifies. It is disabled while a load runs. Its label reads
    /// preparing, play original, or tutorial preview, in that priority.
    /// </summary>
    void UpdateBrowserTutorialPreviewButton()
    {
        var available = !_windowClosed
            && ShowingProjectVideo
            && (_activeRecordingPreview?.Tutorial is not null
                || HasBrowserTutorial(_openedProject));
        BrowserTutorialPreviewButton.Visibility = available
            ? Visibility.Visible : Visibility.Collapsed;
        BrowserTutorialPreviewButton.IsEnabled = available
            && _recordingPreviewLoad is null;
        var resourceName = _recordingPreviewLoad is not null
            ? "BrowserTutorialPreviewPreparing"
            : _activeRecordingPreview?.Tutorial is not null
                ? "BrowserPlayOriginal"
                : "BrowserTutorialPreview";
        BrowserTutorialPreviewButton.Content = LicenseText(resourceName);
        UpdateVideoCaptionInspector();
    }

    /// <summary>
    /// Requires a recording-mode manifest with a recording path, a current export project, and trim
    /// state that reports a browser tutorial. A null trim state counts as no tutorial.
    /// </summary>
    bool HasBrowserTutorial(OpenedProject? project)
        => project?.Manifest is { Mode: CaptureMode.Recording } manifest
        && project.RecordingPath is not null
        && IsCurrentRecordingExportProject(project)
        && (_videoTrimState?.HasBrowserTutorial ?? false);

    /// <summary>
    /// Maps a playback-timeline position to a source position through the timeline map. Without a
    /// map the position passes through unchanged; for example, 5 s stays 5 s.
    /// </summary>
    TimeSpan SourcePositionForPlayback(TimeSpan position)
        => PlaybackTimeline is { } map
            ? TimeSpan.FromSeconds(map.SourceTimeFor(position.TotalSeconds))
            : position;

    bool ShowingScreenshotLibrary => LibraryScopeList.SelectedItem
        is ListViewItem { Tag: LibraryFixedScope.Screenshots };

    bool ScreenshotLibraryIsVisible => ShowingScreenshotLibrary
        && LibraryPanel.Visibility == Visibility.Visible;

    /// <summary>
    /// Returns early when the scope hasn't changed since the last call, so visibility and the view
    /// mode are applied only on a real switch.
    /// </summary>
    void PresentScreenshotLibraryScope()
    {
        var selected = ShowingScreenshotLibrary;
        if (selected == _screenshotScopePresented)
        {
            return;
        }
        _screenshotScopePresented = selected;
        var projectControl = selected ? Visibility.Collapsed : Visibility.Visible;
        LibraryGridButton.Visibility = projectControl;
        LibraryListButton.Visibility = projectControl;
        ScreenshotCards.Visibility = selected ? Visibility.Visible : Visibility.Collapsed;
        if (selected)
        {
            ProjectLibraryList.Visibility = Visibility.Collapsed;
            ProjectLibraryCards.Visibility = Visibility.Collapsed;
            UpdateScreenshotLibraryCaptureLabels();
        }
        else
        {
            // Leaving the screenshot scope clears the cards' items and restores the saved project
            // grid or list mode.
            ScreenshotCards.ItemsSource = null;
            ScreenshotCaptureButton.Visibility = Visibility.Collapsed;
            LibraryEditButton.Visibility = Visibility.Visible;
            ApplyLibraryViewMode(_libraryViewPreference.Load());
        }
        NewCaptureButtonText.Text = LicenseText(selected
            ? "ScreenshotCapture"
            : "LibraryNewCapture");
    }

    Task RefreshScreenshotLibraryAsync() => RefreshScreenshotLibraryAsync(false);

    /// <summary>
    /// Each call takes a new version number. After the await, the result is dropped if the window
    /// closed or a newer refresh started, so an older list can't overwrite a newer one.
    /// </summary>
    async Task RefreshScreenshotLibraryAsync(bool onlyIfChanged)
    {
        if (_windowClosed)
        {
            return;
        }
        var version = ++_screenshotRefreshVersion;
        try
        {
            var snapshot = await _screenshotLibrary.ListAsync(_lifetimeCancellation.Token);
            if (_windowClosed || version != _screenshotRefreshVersion)
            {
                return;
            }
            // With onlyIfChanged, the cards are rebuilt only when the new snapshot differs. The
            // snapshot is stored either way, even when the screenshot scope isn't showing.
            var changed = !onlyIfChanged
                || !ScreenshotLibraryQuery.SameCards(_screenshotSnapshot, snapshot);
            _screenshotSnapshot = snapshot;
            if (changed && ShowingScreenshotLibrary)
            {
                // The current selection is carried into the new snapshot by card item, so selected
                // cards stay selected after a refresh.
                var selectedPaths = ScreenshotCards.SelectedItems
                    .OfType<ScreenshotLibraryCard>()
                    .Select(card => card.Item);
                ApplyScreenshotLibraryFilter(
                    ScreenshotLibraryQuery.RetainSelection(snapshot.Projects, selectedPaths));
            }
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // A read error is shown only if this call is still the newest refresh and the
            // screenshot scope is visible.
            if (!_windowClosed && ShowingScreenshotLibrary && version == _screenshotRefreshVersion)
            {
                LibrarySummaryText.Text = LicenseText(
                    "LibraryReadFailed", exception.Message);
            }
        }
    }

    /// <summary>
    /// Builds cards from the stored snapshot filtered by the search text. When the resource
    /// language is empty, the current culture is used instead.
    /// </summary>
    void ApplyScreenshotLibraryFilter(IReadOnlySet<string>? selectedPaths = null)
    {
        var language = ApplicationLanguage.ResourceLanguage(App.LaunchInterfaceLanguage);
        var culture = language.Length == 0
            ? CultureInfo.CurrentCulture
            : CultureInfo.GetCultureInfo(language);
        var all = ScreenshotLibraryQuery.Replies(_screenshotSnapshot.Projects);
        var items = ScreenshotLibraryQuery.Filter(
            all, ProjectSearchBox.Text, culture)
            .Select(item =>
            {
                var date = ScreenshotLibraryQuery.DateLabel(item, culture);
                var firstCaption = item.StepCaptions.FirstOrDefault();
                var shotCount = LicenseText(item.CaptureStepCount == 1
                    ? "ScreenshotShotCountOne" : "ScreenshotShotCount",
                    item.CaptureStepCount);
                // The first step caption becomes the title, with the shot count and date below.
                // Without a caption, the date is the title and the count stands alone. For
                // example, three shots captioned "Open settings" give that title and "3 shots ·
                // date".
                return new ScreenshotLibraryCard(
                    item,
                    firstCaption ?? date,
                    firstCaption is null ? shotCount : $"{shotCount} · {date}");
            })
            .ToArray();
        // "all" counts the whole library and "items" counts only matches. An empty library leaves
        // edit mode and shows the empty-library texts, while a non-empty library with no matches
        // shows the no-match texts.
        if (all.Length == 0)
        {
            ExitLibraryEditing();
        }
        ReplaceLibraryRows(ScreenshotCards, items,
            selectedPaths ?? ReadLibrarySelection(ScreenshotCards));
        EmptyLibraryView.Visibility = items.Length == 0
            ? Visibility.Visible : Visibility.Collapsed;
        EmptyLibraryTitle.Text = LicenseText(all.Length == 0
            ? "ScreenshotEmptyTitle" : "LibraryNoMatchTitle");
        EmptyLibraryDetail.Text = LicenseText(all.Length == 0
            ? "ScreenshotEmptyHint" : "LibraryNoMatchMessage");
        EmptyLibraryGlyph.Glyph = all.Length == 0 ? "\uEB9F" : "\uE721";
        UpdateScreenshotLibraryCaptureLabels();
        EmptyNewCaptureButton.Visibility = all.Length == 0
            ? Visibility.Visible : Visibility.Collapsed;
        ScreenshotCaptureButton.Visibility = all.Length > 0
            ? Visibility.Visible : Visibility.Collapsed;
        LibraryEditButton.Visibility = all.Length > 0
            ? Visibility.Visible : Visibility.Collapsed;
        OpenExampleProjectButton.Visibility = Visibility.Collapsed;
        var summary = LicenseText(items.Length == 1
            ? "ScreenshotLibraryCountOne" : "ScreenshotLibraryCount", items.Length);
        // The unreadable project count is appended to the summary only when it is above zero.
        LibrarySummaryText.Text = _screenshotSnapshot.UnreadableProjectCount > 0
            ? $"{summary} · {LicenseText("LibraryUnreadable", _screenshotSnapshot.UnreadableProjectCount)}"
            : summary;
    }

    /// <summary>
    /// Shows the shortcut in the label and tooltip only when it is actually usable: the global
    /// shortcut is enabled, the quick-screenshot action isn't listed as unavailable, and the
    /// shortcut is among the active hotkey keys. With no native hotkeys object, the comparison
    /// against false fails and no shortcut is shown.
    /// </summary>
    void UpdateScreenshotLibraryCaptureLabels()
    {
        if (!ShowingScreenshotLibrary)
        {
            return;
        }
        var shortcut = _preferences.QuickScreenshotShortcut;
        // Volatile.Read gets the most recently published set of active keys.
        var hotkeyActive = _preferences.UsesGlobalScreenshotShortcut
            && _captureNativeHotkeys?.Registration.Unavailable.Contains(
                CaptureHotkeyAction.QuickScreenshot) == false
            && Volatile.Read(in _activeCaptureHotkeyKeys).Contains(shortcut);
        var label = LicenseText("ScreenshotCapture");
        var named = hotkeyActive ? $"{label} ({shortcut.Display})" : label;
        var tooltip = hotkeyActive
            ? LicenseText("ScreenshotShortcutHelp", shortcut.Display)
            : null;
        ScreenshotCaptureButton.Content = named;
        EmptyNewCaptureButton.Content = named;
        ToolTipService.SetToolTip(ScreenshotCaptureButton, tooltip);
        ToolTipService.SetToolTip(EmptyNewCaptureButton, tooltip);
    }

    /// <summary>
    /// Every listed condition must hold. Capture is refused during exit, before preferences are
    /// ready, while a dialog, picker, open or trash operation is running, while a preview transfer
    /// is in progress, during onboarding, or when the browser capture window blocks it.
    /// </summary>
    bool CanTakeScreenshot()
        => !_windowClosed && !_applicationExitInProgress
        && _capturePreferencesReady && _recordingState.CanStart
        && !_licenseDialogOpen && !_screenshotPickerOpen
        && !_openingScreenshotReply && !_trashingScreenshotReplies
        && _screenshotPreview?.IsTransferring != true
        && OnboardingPanel.Visibility == Visibility.Collapsed
        && _browserCaptureWindow?.BlocksQuickScreenshot != true;

    /// <summary>
    /// Besides CanTakeScreenshot, this also refuses while a capture setup is already open or while
    /// the save-settings button is disabled.
    /// </summary>
    async Task CaptureScreenshotReplyAsync(bool scrolling = false)
    {
        if (!CanTakeScreenshot() || _captureSetupOpen || !SaveSettingsButton.IsEnabled)
        {
            return;
        }
        // A scrolling capture without entitlement opens the license center instead.
        if (scrolling && !CanCaptureScrollingScreenshot())
        {
            ShowMainWindow();
            await ShowLicenseCenterAsync(
                LicenseText("ScreenshotProFeature",
                    LicenseText("ScreenshotScrollTitle")),
                teamOffer: false);
            return;
        }
        // This flag and the disabled entry points stop a second capture from starting. The finally
        // block always clears the flag and re-enables entry based on the recording state.
        _captureSetupOpen = true;
        SetCaptureEntryEnabled(false);
        SavedCaptureProject? manifest = null;
        try
        {
            // When a screenshot reply is already open, the capture is added to it rather than
            // creating a new one. A scrolling capture passes a picker that requests scrolling.
            if (_activeScreenshotReply is { } activeReply)
            {
                await activeReply.AddAsync(scrolling ? () => PickScreenshotRegionAsync(true) : null);
                return;
            }
            if (await PickScreenshotRegionAsync(scrolling) is not { } screenshot || _windowClosed)
            {
                return;
            }
            try
            {
                var title = LicenseText("ScreenshotReplyTitle");
                var language = ReadLocalizedTemplate("CaptureStepLanguage");
                var capturedAt = DateTimeOffset.UtcNow;
                // The save runs through a retry helper that may ask the user to retry. It stops
                // while the window is open and the app isn't exiting. Scrolling saves also pass an
                // access check, which can raise the entitlement exception caught below.
                manifest = await ScreenshotCaptureSave.RunAsync(
                    screenshot.IsScrolling,
                    () => _screenshotLibrary.SaveScreenshotReplyAsync(
                        screenshot.Png, screenshot.Region, title, language,
                        capturedAt, _lifetimeCancellation.Token,
                        screenshot.IsScrolling
                            ? RequireScrollingScreenshotAccess
                            : null),
                    ShowScreenshotSaveRetryAsync,
                    _lifetimeCancellation.Token,
                    () => !_windowClosed && !_applicationExitInProgress);
                if (manifest is null)
                {
                    return;
                }
            }
            catch (ExportEntitlementChangedException)
            {
                // Reached when scrolling access is lost between picking and saving.
                StatusText.Text = LicenseText("ScreenshotProFeature",
                    LicenseText("ScreenshotScrollTitle"));
                return;
            }
            catch (Exception exception) when (exception is IOException
                or InvalidDataException or UnauthorizedAccessException)
            {
                StatusText.Text = LicenseText("ScreenshotArchiveFailed");
                return;
            }
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
            return;
        }
        catch (ScrollingScreenshotViewportChangedException)
        {
            if (!_windowClosed)
            {
                StatusText.Text = LicenseText("ScreenshotScrollSelectionChanged");
            }
            return;
        }
        catch (Exception exception) when (exception is InvalidOperationException
            or ArgumentException or ExternalException)
        {
            if (!_windowClosed)
            {
                StatusText.Text = LicenseText("ScreenshotCaptureFailed");
            }
            return;
        }
        finally
        {
            _captureSetupOpen = false;
            if (!_windowClosed)
            {
                SetCaptureEntryEnabled(_recordingState.CanStart);
            }
        }
        // Opening and refreshing run after the finally block, so the setup flag is already cleared
        // and capture entry is restored. The refresh follows the open so the new reply appears in
        // the list.
        if (!_windowClosed && manifest is not null)
        {
            await OpenScreenshotReplyAsync(true,
                token => _screenshotLibrary.OpenSavedScreenshotReplyAsync(manifest, token));
            await RefreshScreenshotLibraryAsync();
        }
    }

    /// <summary>
    /// Returns false without showing a dialog when the window is closed or the app is exiting,
    /// which tells the save helper not to retry.
    /// </summary>
    Task<bool> ShowScreenshotSaveRetryAsync()
    {
        if (_windowClosed || _applicationExitInProgress)
        {
            return Task.FromResult(false);
        }
        ShowMainWindow();
        return ScreenshotCaptureSave.ConfirmRetryAsync(
            RootLayout.XamlRoot, key => LicenseText(key));
    }

    async void ScreenshotThumbnail_Loaded(object sender, RoutedEventArgs args)
    {
        if (sender is Image image)
        {
            await LoadScreenshotCardImageAsync(image);
        }
    }

    async void ScreenshotThumbnail_ContextChanged(
        FrameworkElement sender, DataContextChangedEventArgs args)
    {
        if (sender is Image image)
        {
            await LoadScreenshotCardImageAsync(image);
        }
    }

    /// <summary>
    /// The Tag records the data context the image was last loaded for, so the Loaded and
    /// DataContextChanged events don't load the same card twice. The source is cleared first so a
    /// recycled image never shows the previous card's thumbnail.
    /// </summary>
    static Task LoadScreenshotCardImageAsync(Image image)
    {
        if (ReferenceEquals(image.Tag, image.DataContext))
        {
            return Task.CompletedTask;
        }
        image.Tag = image.DataContext;
        image.Source = null;
        // Cards without a thumbnail path keep an empty image.
        if (image.DataContext is not ScreenshotLibraryCard { Item:
            { ThumbnailPath: { } thumbnailPath } item })
        {
            return Task.CompletedTask;
        }
        return ScreenshotPreviewImages.LoadThumbnailAsync(
            image, thumbnailPath, item.ThumbnailStep,
            item.ThumbnailStyle, Path.GetDirectoryName(item.ManifestPath));
    }

    /// <summary>
    /// Clicks are ignored while the library is in edit mode or while a released hold is pending, so
    /// a press-and-hold doesn't also open the reply.
    /// </summary>
    async void ScreenshotCard_ItemClick(object sender, ItemClickEventArgs args)
    {
        if (!_editingLibrary && _releasedLibraryHold is null
            && args.ClickedItem is ScreenshotLibraryCard card)
        {
            await OpenScreenshotReplyAsync(card.Item);
        }
    }

    /// <summary>
    /// The parameterless overload picks a normal, non-scrolling region.
    /// </summary>
    Task<ScreenshotSelection?> PickScreenshotRegionAsync()
        => PickScreenshotRegionAsync(false);
}
