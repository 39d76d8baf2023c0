using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Web.WebView2.Core;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Storage;
using SkiaSharp;
using Windows.Graphics;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System;
using System.Text.Json;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows.Input;
using Windows.UI;
using Windows.ApplicationModel.DataTransfer;
using DragStartingEventArgs = Microsoft.UI.Xaml.DragStartingEventArgs;
using DragEventArgs = Microsoft.UI.Xaml.DragEventArgs;
using Drawing = System.Drawing;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private async Task AddManualCaptionAsync(
        RecordingCaptionDraftMode mode)
    {
        if (_windowClosed || !CanAuthorCaptions || !ShowingProjectVideo
            || _videoInspector != VideoInspector.Captions
            || _openedProject is not { RecordingPath: { } } project
            || _videoTrimState is not { ManualCaptions: not null } confirmedState
            || RootLayout.XamlRoot is not { } xamlRoot)
        {
            return;
        }

        // The access prompt awaits, so the project and caption permission are checked again
        // afterwards.
        if (!await RequireVideoEditingAccessAsync()
            || !IsCurrentRecordingExportProject(project)
            || !CanAuthorCaptions)
        {
            return;
        }

        // Duration, start and segments are captured once when the dialog opens. Later playback
        // does not move the insertion point.
        var duration = OriginalVideoDuration();
        var start = SourcePositionForPlayback(
            _playbackSession?.Position ?? TimeSpan.Zero).TotalSeconds;
        var state = confirmedState;
        var browserTutorial = HasBrowserTutorial(project);
        var recording = _editorRecording?.Original;
        if (recording is null) return;
        var multiple = mode == RecordingCaptionDraftMode.Multiple;
        // Playback is paused so the video stays at the position the draft is anchored to.
        ProjectPlayer.MediaPlayer?.Pause();
        CancelVideoTrimPlayback();
        var draft = new TextBox
        {
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            Height = multiple ? 228 : 110
        };
        SetAccessibleLabel(draft, "VideoManualCaptionText");
        var instructions = new TextBlock
        {
            Text = LicenseText(multiple
                ? "VideoPasteCaptionScriptHelp"
                : "VideoAddCaptionHelp",
                FormatTrimBoundary(start)),
            TextWrapping = TextWrapping.Wrap
        };
        var issue = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Visibility = Visibility.Collapsed,
            Foreground = new SolidColorBrush(Color.FromArgb(
                255, 0xF2, 0x68, 0x7A))
        };
        var accessNotice = new TextBlock
        {
            Text = LicenseText("VideoInspectorProDetail"),
            TextWrapping = TextWrapping.Wrap
        };
        AutomationProperties.SetLiveSetting(
            accessNotice,
            Microsoft.UI.Xaml.Automation.Peers.AutomationLiveSetting.Polite);
        var unlock = new HyperlinkButton
        {
            Content = LicenseText("VideoInspectorUnlock")
        };
        AutomationProperties.SetAutomationId(
            unlock,
            "VideoCaptionDraftUnlock");
        var panel = new StackPanel
        {
            Spacing = 12,
            MaxWidth = 475
        };
        panel.Children.Add(instructions);
        panel.Children.Add(draft);
        panel.Children.Add(issue);
        panel.Children.Add(accessNotice);
        panel.Children.Add(unlock);
        async void RefreshAccess()
        {
            var availability = CaptionDraftValidation.Evaluate(
                draft.Text,
                duration,
                start,
                state.Segments,
                mode,
                browserTutorial,
                effectiveManualCaptionLimit);
            // The first arm wins for every availability value, so entitled users see no message
            // here.
            var message = availability switch
            {
                _ when CurrentExportEntitlement()
                    .AllowsAutomaticVideoCaptions()
                    => null,
                CaptionDraftValidation.Availability.EmptyDraft => null,
                CaptionDraftValidation.Availability.NoSpeech => null,
                CaptionDraftValidation.Availability.Ready => null,
                CaptionDraftValidation.Availability.NoDetectedSpeech
                    => LicenseText("VideoCaptionDraftNoSpeech"),
                CaptionDraftValidation.Availability.UnsafeHtml
                    => LicenseText("ErrorManualCaptionsContainMarkup"),
                CaptionDraftValidation.Availability.OutsideCaptionableRange
                    => LicenseText("VideoCaptionDraftOutsideCaptionSegments"),
                CaptionDraftValidation.Availability.TooManySegments
                    => LicenseText("VideoCaptionDraftTooManySegments", mode == RecordingCaptionDraftMode.Compact ? DefaultCaptionSegmentLimit : TutorialCaptionSegmentLimit),
                CaptionDraftValidation.Availability.InvalidSpeech
                    => LicenseText("VideoCaptionDraftInvalidSpeech"),
                _ => LicenseText("ErrorManualCaptionsTooLong")
            };
            issue.Text = message ?? string.Empty;
            issue.Visibility = string.IsNullOrEmpty(message)
                ? Visibility.Collapsed
                : Visibility.Visible;
            panel.HorizontalAlignment = CurrentExportEntitlement()
                .AllowsAutomaticVideoCaptions()
                ? HorizontalAlignment.Stretch
                : HorizontalAlignment.Left;
            accessNotice.Visibility = CurrentExportEntitlement()
                .AllowsAutomaticVideoCaptions()
                ? Visibility.Collapsed
                : Visibility.Visible;
            unlock.Visibility = CurrentExportEntitlement()
                .AllowsAutomaticVideoCaptions()
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        bool CanContinueDraft() =>
            !_windowClosed
            && IsCurrentRecordingExportProject(project)
            && CanAuthorCaptions;

        var dialog = new ContentDialog
        {
            XamlRoot = xamlRoot,
            Title = LicenseText(multiple
                ? "VideoPasteCaptionScript"
                : "VideoAddCaption"),
            PrimaryButtonText = LicenseText(multiple
                ? "VideoSplitAndAddCaptions"
                : "VideoAddCaption"),
            CloseButtonText = LicenseText("LibraryCancel"),
            Content = panel,
            IsPrimaryButtonEnabled = true
        };
        AutomationProperties.SetAutomationId(
            dialog,
            "VideoCaptionDraftDialog");
        AutomationProperties.SetAutomationId(
            draft,
            "VideoCaptionDraftText");
        // Prevents a second submit while one is in flight, whether from the button or from
        // Ctrl+Enter.
        var submitting = false;
        var unlockRequested = false;
        int? addedIndex = null;

        async Task SubmitDraftAsync(ContentDialogButtonClickDeferral? deferral)
        {
            submitting = true;
            try
            {
                if (!IsCurrentRecordingExportProject(project)
                    || !CanAuthorCaptions)
                {
                    await ShowMessageAsync(Strings["ErrorProjectBecameUnavailable"]);
                    return;
                }

                var availability = CaptionDraftValidation.Evaluate(
                    draft.Text,
                    duration,
                    start,
                    state.Segments,
                    mode,
                    browserTutorial,
                    effectiveManualCaptionLimit);
                // A draft with no speech adds a single padding caption at the start position
                // instead of expanded captions.
                if (availability == CaptionDraftValidation.Availability.NoSpeech)
                {
                    Caption[] padding =
                    [
                        new(CaptionContent.Message(
                            CaptionMessageKind.ContinuationPadding), start)
                    ];
                    // The trim service gets a check against the exact state it commits to, so a
                    // commit is dropped if the export request is no longer current.
                    var paddingAdded =
                        await _mediaFeatures.RecordingTrim
                            .AppendManualCaptionsAsync(
                                new(recording,
                                    _recordingExportSnapshot.Project,
                                    state,
                                    padding),
                                _lifetimeCancellation.Token,
                                verifyBeforeCommit: exactState => CurrentRecordingExportRequestFor(
                                    project,
                                    exactState) != null);
                    // The project may have changed during the await. In that case the result is
                    // not adopted here.
                    if (!IsCurrentRecordingExportProject(project))
                        return;
                    _recordingExportSnapshot = paddingAdded.Project;
                    AdoptCurrentVideoTrimState(paddingAdded.TrimState);
                    // The index is planned against the segments before the append, and it later
                    // selects the new caption in the list.
                    addedIndex = CaptionTimeline.PlanAppend(
                        state.Segments, padding).InsertIndex;
                    // Removes the close handler the unlock link may have attached, so this Hide is
                    // not treated as an unlock close.
                    dialog.CloseButtonClick -= EntitlementRegistry
                        .OnCloseButtonClick;
                    dialog.Hide();
                    return;
                }
                // Availability values not listed below keep whatever text RefreshAccess already
                // set.
                if (availability != CaptionDraftValidation.Availability.Ready)
                {
                    if (availability == CaptionDraftValidation.Availability.EmptyDraft)
                        issue.Text = LicenseText("VideoCaptionDraftEnterText");
                    else if (availability == CaptionDraftValidation.Availability.NoDetectedSpeech)
                        issue.Text = LicenseText("VideoCaptionDraftNoSpeech");
                    else if (availability == CaptionDraftValidation.Availability.UnsafeHtml)
                        issue.Text = LicenseText("ErrorManualCaptionsContainMarkup");
                    else if (availability == CaptionDraftValidation.Availability.OutsideCaptionableRange)
                        issue.Text = LicenseText("VideoCaptionDraftOutsideCaptionSegments");
                    else if (availability == CaptionDraftValidation.Availability.InvalidSpeech)
                        issue.Text = LicenseText("VideoCaptionDraftInvalidSpeech");
                    issue.Visibility = Visibility.Visible;
                    return;
                }
                if (!CurrentExportEntitlement()
                    .AllowsAutomaticVideoCaptions())
                {
                    // The deferral is completed before the license dialog so the primary click can
                    // finish. It is nulled so the finally block does not complete it twice.
                    deferral?.Complete();
                    deferral = null;
                    // Unsubscribed while the license dialog has focus, so the window handler does
                    // not run. Autosave is then triggered once explicitly.
                    Deactivated -= OnMainWindowDeactivated;
                    try
                    {
                        await EntitlementRegistry
                            .DetachDialogButtonsAsync(dialog, true);
                        if (!_windowClosed)
                            DeactivationAutoSave(this, EventArgs.Empty);
                        if (RootLayout.XamlRoot is not { } revalidatedRoot)
                            return;
                        await ValteVik.Windows.Licensing.ValteVikDialogs
                            .ShowLicenseAsync(revalidatedRoot);
                    }
                    finally
                    {
                        // Resubscribes and refreshes access, since the license may have changed.
                        // Focus is pulled back into the dialog if it fell to the root layout.
                        Deactivated += OnMainWindowDeactivated;
                        RefreshAccess();
                        if (ReferenceEquals(
                                Microsoft.UI.Xaml.Input.FocusManager
                                    .GetFocusedElement(RootLayout.XamlRoot),
                                RootLayout))
                        {
                            dialog.Focus(FocusState.Programmatic);
                        }
                    }
                    return;
                }
                double[] times;
                try
                {
                    var bounds = CaptionDraftValidation.SpeechBounds(
                        duration, start);
                    var segments = mode == RecordingCaptionDraftMode.Compact
                        ? CaptionDraftValidation.CompactSegmentDurations(
                            duration,
                            DefaultCaptionSegmentLimit,
                            effectiveManualCaptionLimit)
                        : null;
                    times = CaptionDraftValidation.ExpandDrafts(
                        draft.Text, bounds.Start, bounds.End,
                        effectiveManualCaptionLimit, segments);
                }
                catch (FormatException)
                {
                    issue.Text = LicenseText("VideoCaptionDraftInvalidSpeech");
                    issue.Visibility = Visibility.Visible;
                    return;
                }
                // The request is built from the pre-append state, and both commit checks compare
                // against it.
                var generation = new ValteVik.Windows.Export
                        .RecordingExportRequest(recording,
                        _recordingExportSnapshot.Project, state);
                // A stale state is rejected before anything is appended.
                if (CurrentRecordingExportRequestFor(project, state)
                    is null)
                {
                    throw new RecordingTrimStateConflictException(
                        state.Version, 0);
                }
                var appended = times.Select(second => new Caption(
                    CaptionContent.Message(
                        CaptionMessageKind.ContinuationPadding),
                    second)).ToArray();
                var added = await _mediaFeatures.RecordingTrim
                    .AppendManualCaptionsAsync(
                        new(recording,
                            _recordingExportSnapshot.Project,
                            state,
                            appended),
                        _lifetimeCancellation.Token,
                        verifyBeforeCommit: exactState => CurrentRecordingExportRequestFor(
                            project, exactState, generation) != null);
                // After the append, both the project and the new state are verified again. The
                // conflict carries the new and the old versions.
                if (!IsCurrentRecordingExportProject(project)
                    || CurrentRecordingExportRequestFor(
                        project, added.TrimState, generation) is not { } current)
                {
                    throw new RecordingTrimStateConflictException(
                        added.TrimState.Version, state.Version);
                }
                _recordingExportSnapshot = current.Project;
                AdoptCurrentVideoTrimState(added.TrimState);
                addedIndex = CaptionTimeline.PlanAppend(
                    state.Segments, appended).InsertIndex;
                dialog.CloseButtonClick -= EntitlementRegistry
                    .OnCloseButtonClick;
                dialog.Hide();
            }
            catch (Exception error) when (IsVideoEditError(error))
            {
                if (IsCurrentRecordingExportProject(project))
                {
                    StatusText.Text = LicenseText(
                        "VideoManualCaptionSaveFailed");
                }
            }
            finally
            {
                // Resets the guard. It completes the deferral only if the license path has not
                // already done so.
                submitting = false;
                deferral?.Complete();
            }
        }

        dialog.Opened += (_, _) => draft.Focus(FocusState.Keyboard);
        draft.TextChanged += (_, _) => RefreshAccess();
        // The unlock link closes the dialog with a flag set. The draft loop then runs
        // authorization and shows the dialog again.
        unlock.Click += (_, _) =>
        {
            unlockRequested = true;
            dialog.CloseButtonClick += EntitlementRegistry
                .OnCloseButtonClick;
            dialog.Hide();
        };
        dialog.PrimaryButtonClick += async (_, e) =>
        {
            if (submitting) return;
            await SubmitDraftAsync(e.GetDeferral());
        };
        // A close with no result is refused while the text box has focus and nothing has been
        // added, so typed text is not discarded.
        dialog.Closing += (_, e) =>
        {
            if (e.Result == ContentDialogResult.None
                && addedIndex is null
                && draft.FocusState != FocusState.Unfocused)
            {
                e.Cancel = true;
            }
        };
        // Ctrl+Enter submits only while the text box is in scope, and plain Enter still inserts a
        // line break.
        var addAccelerator = new KeyboardAccelerator
        {
            Key = VirtualKey.Enter,
            Modifiers = VirtualKeyModifiers.Control,
            ScopeOwner = draft
        };
        addAccelerator.Invoked += async (_, e) =>
        {
            if (dialog.IsPrimaryButtonEnabled && !submitting)
            {
                e.Handled = true;
                await SubmitDraftAsync(null);
            }
        };
        draft.KeyboardAccelerators.Add(addAccelerator);

        // The refresh callback is published so other code can update access while the draft is
        // open. It is cleared in finally.
        _manualCaptionDraftOpen = true;
        _refreshCaptionDraftAccess = RefreshAccess;
        RefreshManualCaptionSave();
        try
        {
            // The dialog is shown again after each unlock request, for as long as the project is
            // still current.
            while (CanContinueDraft())
            {
                RefreshAccess();
                await dialog.ShowAsync();
                if (!unlockRequested || !CanContinueDraft())
                    break;
                unlockRequested = false;
                await ExportAuthorization.RequestAsync(
                    _ => Task.FromResult(false),
                    CanContinueDraft,
                    CurrentExportEntitlement,
                    ExportEntitlementPolicy.AllowsVideoEditing);
            }
        }
        catch (Exception error) when (IsVideoEditError(error))
        {
            if (IsCurrentRecordingExportProject(project))
            {
                StatusText.Text = LicenseText(
                    "VideoManualCaptionSaveFailed");
            }
        }
        finally
        {
            _refreshCaptionDraftAccess = null;
            _manualCaptionDraftOpen = false;
            if (!_windowClosed) UpdateVideoCaptionInspector();
        }
        // The new caption is selected only after the dialog closes and only if the same project is
        // still open.
        if (addedIndex is { } inserted
            && IsCurrentRecordingExportProject(project))
        {
            PlaybackCaptionToggle.IsChecked = true;
            UpdatePlaybackOverlays();
            UpdateVideoTimeline();
            VideoManualCaptionList.SelectedItem = VideoManualCaptionList.Items
                .OfType<ListViewItem>()
                .FirstOrDefault(value =>
                    VideoManualCaptionList.Items.IndexOf(value) == inserted);
        }
    }
}
