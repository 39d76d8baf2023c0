/*
 * Runs the recording and output side of the browser capture window. It toggles step recording,
 * lists recorded steps, repairs or discards them, saves the draft as one of several outputs and
 * recovers tabs after WebView2 process exits. The state is shared through _draft,
 * _browserRecorder, _savedCapture, _browserBusy and the guard flags _reviewingRepairs,
 * _confirmingDiscard and _editingViewport, which the entry points check before acting.
 * RefreshBrowserRecordingControls is re-run after changes to re-derive every button from that
 * state. A successful save replaces the draft with an empty one, sets _savedCapture and opens the
 * project, after which recording and saving are blocked and the primary button reopens the saved
 * project.
 */
using System.Runtime.InteropServices;
using System.Text.Json;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Text;
using Microsoft.Win32;
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Project;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Services;
using Microsoft.Web.WebView2.Core;
using Windows.System;
using Windows.UI.Text;

namespace ValteVik.Windows;

public sealed partial class BrowserCaptureWindow
{
    /// <summary>
    /// Sets only control properties, so it can be called after any state change. The record button
    /// is enabled only when nothing is busy or saved, the draft is under its limit, no final video
    /// exists and no finish is pending. It also needs either an active recording (so pausing stays
    /// possible) or an active tab that is not loading.
    /// </summary>
    void RefreshBrowserRecordingControls()
    {
        BrowserRecordLabel.Text = Text(_draft.IsRecording ? "BrowserPauseRecording" : "BrowserRecordSteps");
        BrowserRecordGlyph.Glyph = _draft.IsRecording ? "\uE769" : "\uE7C8";
        AutomationProperties.SetName(BrowserRecordButton, BrowserRecordLabel.Text);
        // Screen readers hear the page-action status only while recording on a tab whose page
        // capture is ready; otherwise the status is cleared to empty.
        AutomationProperties.SetItemStatus(BrowserRecordButton,
            _draft.IsRecording && ActiveTab?.PageCaptureReady == true
                ? Text("BrowserRecordingPageActions")
                : string.Empty);
        BrowserRecordButton.Background = _draft.IsRecording ? _browserPauseBrush : _browserRecordBrush;
        BrowserRecordButton.IsEnabled = !_browserBusy && _savedCapture is null && !_draft.AtLimit && _finalBrowserVideo is null &&
            _browserRecorder?.FinishRequested != true &&
            (_draft.IsRecording || ActiveTab is not { Loading: true });
        BrowserViewportMenu.IsEnabled = _savedCapture is null && !BrowserViewportLocked;
        // The keep-video choice is locked once a step exists or recording runs, because
        // RecordSteps_Click only begins a video when the draft has no steps.
        BrowserKeepVideoToggle.IsEnabled = _savedCapture is null && !BrowserViewportLocked && !_draft.IsRecording && _draft.Count == 0;
        // After a save the draft has been replaced by an empty one, so the count comes from the
        // saved capture instead.
        var count = _savedCapture?.StepCount ?? _draft.Count;
        BrowserStepsCount.Text = Text("BrowserStepsRecorded", count);
        BrowserStepsHint.Visibility = count == 0 && _savedCapture is null ? Visibility.Visible : Visibility.Collapsed;
        BrowserGuideActions.Visibility = HasBrowserContent || _savedCapture is not null ? Visibility.Visible : Visibility.Collapsed;
        var options = BrowserSaveOptions;
        // Whatever Primary returns for the last requested output is what the primary button saves.
        // Alternative shows a menu item only when there is video, the output differs from that
        // primary one and CanSave allows it, so with no video no alternatives appear.
        var output = options.Primary(_requestedBrowserOutput);
        Visibility Alternative(BrowserCaptureOutput alternative) =>
            options.HasVideo && alternative != output && options.CanSave(alternative) ? Visibility.Visible : Visibility.Collapsed;
        // Once a capture is saved the button reads as opening the saved project; any output not
        // named in the switch falls back to the guide label.
        BrowserOutputLabel.Text = Text(_savedCapture is not null
            ? "CaptureOpenSavedProject"
            : output switch
            {
                BrowserCaptureOutput.VideoTutorial => "BrowserTutorialGenerate",
                BrowserCaptureOutput.OriginalRecording => "BrowserSaveOriginal",
                BrowserCaptureOutput.GuideWithoutRecording => "BrowserGuideWithoutRecording",
                _ => "BrowserGenerateGuide"
            });
        BrowserOutputGlyph.Glyph = _savedCapture is not null
            ? "\uE8E5"
            : output switch
            {
                BrowserCaptureOutput.OriginalRecording => "\uE8B2",
                BrowserCaptureOutput.VideoTutorial => "\uE714",
                _ => "\uE8A5"
            };
        AutomationProperties.SetName(BrowserPrimaryOutput, BrowserOutputLabel.Text);
        BrowserPrimaryOutput.IsEnabled = !_browserBusy;
        BrowserGuideMenu.Visibility = _savedCapture is null ? Visibility.Visible : Visibility.Collapsed;
        BrowserGuideMenu.IsEnabled = !_browserBusy;
        // Repair is offered whenever there are steps; undo appears only after at least one step
        // has been repaired.
        BrowserRepairItem.Visibility = _draft.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        BrowserGenerateVideoTutorialItem.Visibility = Alternative(BrowserCaptureOutput.VideoTutorial);
        BrowserSaveOriginalItem.Visibility = Alternative(BrowserCaptureOutput.OriginalRecording);
        BrowserGenerateGuideItem.Visibility = Alternative(BrowserCaptureOutput.Guide);
        BrowserGuideWithoutRecordingItem.Visibility = Alternative(BrowserCaptureOutput.GuideWithoutRecording);
        BrowserTutorialMusicToggle.Visibility = options.CanSave(BrowserCaptureOutput.VideoTutorial)
            ? Visibility.Visible : Visibility.Collapsed;
        BrowserTutorialMusicToggle.IsEnabled = !_browserBusy;
        BrowserUndoRepairItem.Visibility = _draft.RepairedCount > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Pauses if recording. Otherwise it requires a fully loaded page, then either begins a new
    /// video (keep-video on, no recorder, no steps) or resumes an existing recorder, and finally
    /// starts collecting steps.
    /// </summary>
    async void RecordSteps_Click(object sender, RoutedEventArgs args)
    {
        if (_closed || _browserBusy || _reviewingRepairs || _confirmingDiscard ||
            _editingViewport || _savedCapture is not null || _draft.AtLimit ||
            _finalBrowserVideo is not null || (_browserRecorder?.FinishRequested ?? false)) return;
        if (_draft.IsRecording)
        {
            // The status is cleared only when the pause actually took effect, as reported by
            // PauseBrowserRecording.
            if (PauseBrowserRecording()) RecordingStatus(null);
            RefreshBrowserRecordingControls();
            return;
        }
        var tab = ActiveTab;
        if (tab is not { HasPage: true, Loading: false, PageDocumentReady: true })
        {
            RecordingStatus("BrowserRecordLoadFirst");
            return;
        }
        // The new-video path returns here and does not fall through to StartBrowserSteps.
        if (_browserRecorder is null && BrowserKeepVideoToggle.IsChecked == true && _draft.Count == 0)
        {
            await BeginBrowserVideoAsync(tab);
            return;
        }
        if (_browserRecorder is { } recorder)
        {
            try
            {
                // When the viewport geometry no longer matches the recorder, the video is finished
                // as interrupted instead of resumed, and no steps start.
                if (!HasCurrentBrowserVideoGeometry())
                {
                    await FinishInterruptedBrowserVideoAsync("BrowserVideoGeometryChanged");
                    return;
                }
                recorder.Resume();
            }
            catch (Exception ex) when (IsBrowserVideoError(ex))
            {
                await FinishInterruptedBrowserVideoAsync("BrowserVideoStopped");
                return;
            }
        }
        StartBrowserSteps(tab);
    }

    /// <summary>
    /// A demo tab gets the demo project name. Otherwise the name uses the host of the page source,
    /// falling back to the browser label when HttpUri yields nothing.
    /// </summary>
    void StartBrowserSteps(BrowserTab tab)
    {
        var title = tab.IsDemo
            ? Text("BrowserDemoProject")
            : Text("BrowserProjectName", BrowserAddress.HttpUri(tab.View.CoreWebView2?.Source)?.Host ?? Text("LibraryBrowser"));
        _draft.Start(title, DateTimeOffset.UtcNow);
        _browserPointerMonitor?.Resume();
        RecordingStatus(null);
        RefreshBrowserRecordingControls();
        // Syncing the page bridge comes last, after the draft has started and the controls reflect
        // the recording state.
        SyncPageBridge(tab, null);
    }

    /// <summary>
    /// Returns null without recording anything when the revision is missing or belongs to another
    /// recording session, when no CSS layout size is known, or when the video time cannot be read.
    /// </summary>
    CaptureStep RecordNavigation(string key, string label, int? revision)
    {
        if (revision is null || revision != _draft.RecordingRevision ||
            CurrentLayout()?.CssSize is not { } size || !TryReadBrowserVideoTime(size, out var video)) return null;
        if (label is not null)
        {
            // A label that normalizes to an empty string is shown as the new-tab text instead.
            var normalized = BrowserCaptureDraft.NormalizeLabel(label);
            label = normalized.Length > 0 ? normalized : Text("BrowserNewTab");
        }
        // With no label the key text stands alone; otherwise the label fills the key's
        // placeholder.
        var formatted = label is null ? Text(key) : Text(key, label);
        var step = _draft.RecordNavigation(revision, formatted, label, size,
            Text("LibraryBrowser"), DateTimeOffset.UtcNow, video);
        // The draft may refuse the step (returning null), in which case no row is added.
        if (step is not null) AppendBrowserStep(step);
        return step;
    }

    /// <summary>
    /// Adds a two-column row: a 24-pixel step number and a star-sized title. The number is
    /// _draft.Count, so this must run right after the draft gains the step; the third step shows 3.
    /// </summary>
    void AppendBrowserStep(CaptureStep step)
    {
        var row = new Grid { ColumnSpacing = 8 };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.Children.Add(new TextBlock { Text = _draft.Count.ToString(System.Globalization.CultureInfo.CurrentCulture), Opacity = 0.66 });
        var title = new TextBlock { Text = step.Title, TextWrapping = TextWrapping.Wrap };
        Grid.SetColumn(title, 1);
        row.Children.Add(title);
        // Keyed by step id so RefreshRepairedSteps can later strike through this title.
        _browserStepTitles.Add(step.Id, title);
        BrowserStepsRows.Children.Add(row);
        // Scrolling is deferred through the dispatcher so the new row is in the tree first, and it
        // is skipped if the window closed in between.
        DispatcherQueue.TryEnqueue(() =>
        {
            if (!_closed) row.StartBringIntoView();
        });
        // Reaching the draft limit pauses recording, and the limit message is shown only if that
        // pause succeeded.
        if (_draft.AtLimit && PauseBrowserRecording()) RecordingStatus("BrowserRecordLimit");
        RefreshBrowserRecordingControls();
    }

    /// <summary>
    /// Headers that are not strings or are blank become the new-tab text. An absolute http or https
    /// URL header is cut down to its host, so an address with a path shows only the site name.
    /// </summary>
    string NavigationTabLabel(BrowserTab tab)
    {
        var header = tab.Item.Header as string ?? Text("BrowserNewTab");
        var web = Uri.TryCreate(header, UriKind.Absolute, out var uri) &&
            uri.Scheme is "https" or "http";
        if (web) header = uri.Host;
        return string.IsNullOrWhiteSpace(header) ? Text("BrowserNewTab") : header;
    }

    /// <summary>
    /// Undoing repairs changes the steps, so a prepared tutorial is discarded and the
    /// no-timed-steps flag reset.
    /// </summary>
    void UndoRepairs_Click(object sender, RoutedEventArgs args)
    {
        if (_browserBusy || _reviewingRepairs) return;
        _draft.UndoRepairs();
        ReleasePreparedTutorial();
        _tutorialHasNoTimedSteps = false;
        RefreshRepairedSteps();
        RecordingStatus(null);
    }

    /// <summary>
    /// Proceeds only when PauseBrowserRecording returns true, so the draft is paused before the
    /// review. _reviewingRepairs blocks the other entry points while the dialog is open.
    /// </summary>
    async void RepairSteps_Click(object sender, RoutedEventArgs args)
    {
        if (_closed || _browserBusy || _reviewingRepairs || _confirmingDiscard || _editingViewport ||
            _savedCapture is not null || _draft.Count == 0 || !PauseBrowserRecording()) return;
        _reviewingRepairs = true;
        try
        {
            // The review pauses the draft, so its revision stays fixed until the chosen repairs apply.
            var review = _draft.ReviewRepairs(_language, DateTimeOffset.UtcNow);
            RefreshBrowserRecordingControls();
            // With no candidates, a status message replaces the dialog and the finally block still
            // refreshes the controls.
            if (review.Candidates.Count == 0)
            {
                RecordingStatus("BrowserRepairNone");
                return;
            }
            // Every candidate starts checked, and each box's Tag carries the step id that is read
            // back as a Guid when applying.
            var choices = review.Candidates.Select(step => new CheckBox { Content = step.Title, IsChecked = true, Tag = step.Id }).ToArray();
            var list = new StackPanel { Spacing = 4 };
            foreach (var choice in choices) list.Children.Add(choice);
            var dialog = new ContentDialog
            {
                XamlRoot = BrowserRoot.XamlRoot,
                Title = Text("BrowserRepair"),
                PrimaryButtonText = Text("BrowserRepair"),
                CloseButtonText = Text("LibraryCancel"),
                DefaultButton = ContentDialogButton.Primary,
                Content = new StackPanel
                {
                    Spacing = 12,
                    Children =
                    {
                        new TextBlock { Text = Text("BrowserRepairDetail"), TextWrapping = TextWrapping.Wrap },
                        new ScrollViewer { Content = list, MaxHeight = 360 }
                    }
                }
            };
            // Cancelling, closing the window during the dialog, or ApplyRepairs returning false
            // all leave the steps and any prepared tutorial untouched.
            if (await dialog.ShowAsync() != ContentDialogResult.Primary || _closed ||
                !_draft.ApplyRepairs(review, choices.Where(choice => choice.IsChecked == true)
                    .Select(choice => (Guid)choice.Tag).ToHashSet())) return;
            // Repairs change the steps, so a prepared tutorial no longer matches.
            ReleasePreparedTutorial();
            _tutorialHasNoTimedSteps = false;
            RefreshRepairedSteps();
            RecordingStatus(null);
        }
        catch (InvalidOperationException) when (_closed)
        {
        }
        finally
        {
            _reviewingRepairs = false;
            if (!_closed) RefreshBrowserRecordingControls();
        }
    }

    /// <summary>
    /// Asks before discarding and clears the recorder's video, page snapshots, draft and step list.
    /// The guard flag keeps other actions out while the dialog is open.
    /// </summary>
    async void DiscardCapture_Click(object sender, RoutedEventArgs args)
    {
        if (_closed || _browserBusy || _reviewingRepairs || _confirmingDiscard || _editingViewport ||
            _savedCapture is not null || !HasBrowserContent) return;
        _confirmingDiscard = true;
        try
        {
            PauseBrowserRecording();
            RefreshBrowserRecordingControls();
            var dialog = new ContentDialog
            {
                XamlRoot = BrowserRoot.XamlRoot,
                Title = Text("BrowserDiscardCapture"),
                Content = new TextBlock { Text = Text("BrowserDiscardCaptureDetail"), TextWrapping = TextWrapping.Wrap },
                PrimaryButtonText = Text("BrowserDiscardCapture"),
                CloseButtonText = Text("LibraryCancel"),
                DefaultButton = ContentDialogButton.Close
            };
            // State is re-checked after the dialog because the window may have closed or become
            // busy while it was open.
            if (await dialog.ShowAsync() != ContentDialogResult.Primary || _closed || _browserBusy) return;
            // The video workspace is deleted with the recorder; the steps go with the draft.
            if (_browserRecorder is { } recorder)
                try { await recorder.DiscardAsync(); }
                catch (Exception error) when (IsBrowserVideoError(error))
                { System.Diagnostics.Trace.TraceWarning("Could not discard the browser capture video: {0}", error.Message); }
            // The window can close during the awaited discard, so nothing is touched after that.
            if (_closed) return;
            ReleaseBrowserVideo();
            ClearPageSnapshots();
            _draft = new BrowserCaptureDraft();
            _browserStepTitles.Clear();
            BrowserStepsRows.Children.Clear();
            RecordingStatus(null);
        }
        catch (InvalidOperationException) when (_closed)
        {
        }
        finally
        {
            _confirmingDiscard = false;
            if (!_closed) RefreshBrowserRecordingControls();
        }
    }

    void ReleasePreparedTutorial()
    {
        // Disposes the cached tutorial assets before dropping the reference.
        _preparedTutorial?.Dispose();
        _preparedTutorial = null;
    }

    /// <summary>
    /// Strikes through repaired step titles and dims them to 0.62 opacity, restoring full opacity
    /// for unrepaired ones.
    /// </summary>
    void RefreshRepairedSteps()
    {
        foreach (var (id, title) in _browserStepTitles)
        {
            var repaired = _draft.IsRepaired(id);
            title.TextDecorations = repaired ? TextDecorations.Strikethrough : TextDecorations.None;
            title.Opacity = repaired ? .62 : 1;
        }
       RefreshBrowserRecordingControls();
    }

    async void BrowserPrimaryOutput_Click(object sender, RoutedEventArgs args)
    {
        // After a save the primary button reopens the project as a user action; before one it
        // saves the primary output.
        if (_savedCapture is not null) await OpenSavedBrowserCaptureAsync(true);
        else await SaveBrowserProjectAsync(BrowserSaveOptions.Primary(_requestedBrowserOutput));
    }

    async void GenerateBrowserVideoTutorial_Click(object sender, RoutedEventArgs args) =>
        await SaveBrowserProjectAsync(BrowserCaptureOutput.VideoTutorial);

    async void GenerateGuide_Click(object sender, RoutedEventArgs args) =>
        await SaveBrowserProjectAsync(BrowserCaptureOutput.Guide);

    async void SaveBrowserOriginal_Click(object sender, RoutedEventArgs args) =>
        await SaveBrowserProjectAsync(BrowserCaptureOutput.OriginalRecording);

    async void SaveBrowserGuideWithoutRecording_Click(object sender, RoutedEventArgs args) =>
        await SaveBrowserProjectAsync(BrowserCaptureOutput.GuideWithoutRecording);

    /// <summary>
    /// Saves the draft as the given output. The steps are pause, finalize video, reconfirm if an
    /// earlier attempt lost its source, build the publication, optionally generate the tutorial,
    /// then save. Each await is followed by a _closed check.
    /// </summary>
    async System.Threading.Tasks.Task SaveBrowserProjectAsync(BrowserCaptureOutput output)
    {
        if (_closed || _browserBusy || _reviewingRepairs || _confirmingDiscard || _editingViewport ||
            _savedCapture is not null || !BrowserSaveOptions.CanSave(output)) return;
        _requestedBrowserOutput = output;
        var guideOnly = output == BrowserCaptureOutput.GuideWithoutRecording;
        // The busy flag is set before the first await so repeated clicks are ignored; the finally
        // block always clears it.
        _browserBusy = true;
        PauseBrowserSteps();
        ClearPageSnapshots();
        RefreshBrowserRecordingControls();
        RecordingStatus(HasBrowserVideo && !guideOnly ? "BrowserVideoSaving" : "BrowserSavingGuide");
        // saved stays null on every failure path, so only a successful save reaches the code after
        // the finally block.
        SavedCaptureProject? saved = null;
        var publishingVideo = false;
        try
        {
            // A guide-only save skips video finalization; a finalize failure is reported and ends
            // the attempt.
            if (HasBrowserVideo && !guideOnly) try { await FinalizeBrowserVideoAsync(); }
            catch (Exception ex) when (IsBrowserVideoError(ex))
            {
                ReportBrowserVideoFinalizeFailure(ex);
                return;
            }
            if (_closed) return;
            // After an earlier source-changed failure, the finalized video must be reconfirmed.
            // Once it is, the guide-without-recording fallback is withdrawn.
            if (!guideOnly &&
                _browserRecordingNeedsReconfirmation && _finalBrowserVideo is { } finalized)
            {
                var reconfirmed = await finalized.ReconfirmAsync(_browserLifetime.Token);
                if (_closed) return;
                _finalBrowserVideo = reconfirmed;
                _browserRecordingNeedsReconfirmation = false;
                _canSaveGuideWithoutRecording = false;
            }
            var publication = _draft.PreparePublication(_language, DateTimeOffset.UtcNow,
                title => Text("BrowserScreenshotCaption", title),
                guideOnly ? null : _finalBrowserVideo);
            if (output == BrowserCaptureOutput.VideoTutorial && publication.Recording is { } tutorialSource)
            {
                var failures = _draft.TutorialValidationFailures();
                var music = BrowserTutorialMusicToggle.IsChecked == true;
                var narration = Text(music ? "BrowserTutorialAudioMix" : "BrowserTutorialNarration");
                // A prepared tutorial is reused only when it matches this publication, narration
                // text, music choice and validation failures; otherwise it is rebuilt.
                if (_preparedTutorial?.MatchesRequest(publication, narration, music, failures) != true)
                {
                    ReleasePreparedTutorial();
                    var beats = BrowserTutorialPlan.Beats(publication.Manifest.Steps,
                        tutorialSource.Duration, _language, null, failures);
                    // With no timed beats a tutorial cannot be built; the flag records this and
                    // the save stops.
                    if (beats.Count == 0)
                    {
                        _tutorialHasNoTimedSteps = true;
                        RecordingStatus("BrowserTutorialNoSteps");
                        return;
                    }
                    RecordingStatus("BrowserTutorialGenerating");
                    var assets = await WindowsBrowserTutorial.GenerateAsync(
                        tutorialSource, publication.Manifest.Steps, _language,
                        narration, music,
                        failures, _browserLifetime.Token);
                    // Assets generated after the window closed are disposed at once rather than
                    // cached.
                    if (_closed) { assets.Dispose(); return; }
                    _preparedTutorial = assets;
                }
                else RecordingStatus("BrowserTutorialSavingPrepared");
                publication = publication with { Tutorial = _preparedTutorial };
            }
            // Set just before saving so the error handler knows whether a video was being
            // published.
            publishingVideo = publication.Recording is not null;
            var path = await _saveProject(publication);
            saved = new SavedCaptureProject(path, publication);
        }
        catch (BrowserTutorialVoiceUnavailableException)
        {
            if (!_closed) RecordingStatus("BrowserTutorialVoiceUnavailable");
        }
        catch (CaptureFolderUnavailableException)
        {
            if (!_closed) RecordingStatus("CaptureProjectFolderUnavailable");
        }
        catch (BrowserRecordingSourceChangedException ex)
        {
            // Without a finalized video this is treated as a finalize failure. Otherwise the next
            // save must reconfirm the video, and a guide without recording is offered if steps
            // exist.
            if (_finalBrowserVideo is not { } published)
            {
                ReportBrowserVideoFinalizeFailure(ex);
                return;
            }
            if (!_closed)
            {
                _browserRecordingNeedsReconfirmation = true;
                _canSaveGuideWithoutRecording = _draft.Count > 0;
                // Points the user at the folder of the video file, or at the path itself when it
                // has no directory part.
                var folder = System.IO.Path.GetDirectoryName(published.Path) ?? published.Path;
                var recovery = Text("BrowserVideoRetryUnchanged", folder);
                if (_canSaveGuideWithoutRecording)
                    RecordingStatus("BrowserVideoSaveFailedStepsRetained",
                        recovery, Text("BrowserGuideWithoutRecording"));
                else RecordingStatus("BrowserVideoSaveFailed", recovery);
            }
        }
        catch (BrowserNarrationSourceChangedException)
        {
            // Changed narration invalidates the prepared tutorial so the next attempt regenerates
            // it.
            ReleasePreparedTutorial();
            if (!_closed) RecordingStatus("BrowserTutorialNarrationChanged");
        }
        catch (Exception ex) when (IsBrowserVideoError(ex) || ex is NotSupportedException)
        {
            // When video publishing failed and steps exist, saving the guide without the recording
            // is offered as a way out.
            if (!_closed && !guideOnly && (publishingVideo || _browserRecordingNeedsReconfirmation) &&
                _draft.Count > 0)
            {
                _canSaveGuideWithoutRecording = true;
                RecordingStatus("BrowserVideoSaveFailedStepsRetained", ex.Message,
                    Text("BrowserGuideWithoutRecording"));
            }
            else if (!_closed) RecordingStatus(HasBrowserVideo && !guideOnly ? "BrowserVideoSaveFailed" : "BrowserGuideSaveFailed", ex.Message);
        }
        finally
        {
            _browserBusy = false;
            if (!_closed) RefreshBrowserRecordingControls();
        }
        if (saved is null || _closed) return;
        // For a guide-only save the recorder workspace is preserved and handed to the saved
        // capture; otherwise the workspace is marked as saved.
        var preserved = guideOnly ? _browserRecorder?.PreserveWorkspace() : null;
        _savedCapture = new SavedBrowserCapture(saved, output, _draft.Count, preserved);
        if (!guideOnly) _browserRecorder?.MarkWorkspaceSaved();
        ReleaseBrowserVideo();
        // A fresh draft replaces the saved one, and from here on the window only reopens the saved
        // project.
        _draft = new BrowserCaptureDraft();
        await OpenSavedBrowserCaptureAsync(false);
    }

    /// <summary>
    /// _openSavedProject reports whether the window should close. Open failures show the error plus
    /// any retained recording folder, and the capture stays saved so the user can retry.
    /// </summary>
    async System.Threading.Tasks.Task OpenSavedBrowserCaptureAsync(bool userInitiated)
    {
        if (_closed || _browserBusy || _savedCapture is not { } saved) return;
        _browserBusy = true;
        RefreshBrowserRecordingControls();
        var closed = false;
        try { closed = await _openSavedProject(saved.Project, saved.Output, userInitiated, saved.RecoveryFolder); }
        catch (Exception ex)
        {
            if (!_closed)
            {
                RecordingStatus("BrowserGuideOpenFailed", ex.Message);
                if (saved.RecoveryFolder is { } folder)
                    BrowserRecordingStatus.Text += " " + Text("BrowserRecordingFolderRetained", folder);
            }
            return;
        }
        finally
        {
            _browserBusy = false;
            if (!_closed) RefreshBrowserRecordingControls();
        }
        if (_closed) return;
        // If the opener asked to close, the window closes through base.Close(); otherwise the
        // status says the project is ready to open.
        if (closed)
        {
            base.Close();
        }
        else
        {
            RecordingStatus("BrowserSavedReadyToOpen", Text("CaptureOpenSavedProject"));
            if (saved.RecoveryFolder is { } folder)
                BrowserRecordingStatus.Text += " " + Text("BrowserRecordingFolderRetained", folder);
        }
    }

    /// <summary>
    /// Any existing recorder blocks quick screenshots, even while paused.
    /// </summary>
    internal bool BlocksQuickScreenshot => _browserBusy || _draft.IsRecording || _browserRecorder is not null;

    /// <summary>
    /// Closing is allowed only when idle with no content. Otherwise a save reminder is shown
    /// (unless busy) and the window is brought forward.
    /// </summary>
    internal bool CanCloseCaptureBrowser()
    {
        if (!_browserBusy && !HasBrowserContent) return true;
        if (!_browserBusy) RecordingStatus(HasBrowserVideo ? "BrowserVideoBeforeClose" : "BrowserSaveBeforeClose");
        Activate();
        return false;
    }

    /// <summary>
    /// A null key clears and hides the status line; any other key shows its formatted text.
    /// </summary>
    void RecordingStatus(string? key, params object[] args)
    {
        BrowserRecordingStatus.Text = key is null ? "" : Text(key, args);
        BrowserRecordingStatus.Visibility = key is null ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Ignores failure kinds other than browser or render process exits. The tab's page state is
    /// reset, its counters are bumped and it is marked to reload.
    /// </summary>
    void HandleBrowserProcessExit(
        BrowserTab tab, CoreWebView2ProcessFailedKind kind, Task<CoreWebView2Environment> environment)
    {
        if (kind is not CoreWebView2ProcessFailedKind.BrowserProcessExited and
            not CoreWebView2ProcessFailedKind.RenderProcessExited)
        {
            return;
        }
        tab.Request++;
        tab.PageSequence++;
        tab.PendingDemoLoad = false;
        tab.LoadingPage = default;
        tab.Navigation = null;
        tab.QueuedNavigation = null;
        tab.NavigationImage = null;
        tab.Loading = false;
        tab.Secure = false;
        tab.PageDocumentReady = false;
        tab.PageRecordingRevision = null;
        tab.PageCaptureReady = false;
        tab.PageToken = null;
        tab.PageContext = null;
        tab.PageOperation++;
        tab.PageWork = Task.CompletedTask;
        tab.ReloadAfterFailure = true;
        // A browser process exit also requires a new view. The cached environment is dropped only
        // if it is the same task that failed, so a newer environment survives.
        if (kind is CoreWebView2ProcessFailedKind.BrowserProcessExited)
        {
            tab.RecreateView = true;
            if (ReferenceEquals(_environment, environment)) _environment = null;
        }
        tab.Status = "BrowserPageStopped";
        // Snapshots, recording and the visible tab state are touched only when the failed tab is
        // the active one.
        if (!ReferenceEquals(ActiveTab, tab)) return;
        ClearPageSnapshots();
        _snapshotWork = Task.CompletedTask;
        if (_draft.IsRecording) PauseBrowserRecording();
        RefreshActiveTab();
    }

    /// <summary>
    /// Swaps in a fresh hidden WebView2, clears the state tied to the old view and closes the
    /// exited one after it leaves the host.
    /// </summary>
    void ReplaceExitedBrowserView(BrowserTab tab)
    {
        var exited = tab.View;
        tab.View = new WebView2 { Visibility = Visibility.Collapsed };
        AttachLinkTabGesture(tab);
        tab.Initialization = null;
        tab.AppliedViewport = null;
        tab.PageReceiver = null;
        tab.PageBindingInstalled = false;
        tab.RecreateView = false;
        tab.HasDemoInHistory = false;
        BrowserPageHost.Children.Remove(exited);
        BrowserPageHost.Children.Add(tab.View);
        CloseBrowserView(exited);
    }

    static void CloseBrowserView(WebView2 view)
    {
        // Close errors recognised by IsBrowserVideoError are ignored because the view is being
        // thrown away anyway.
        try { view.Close(); }
        catch (Exception ex) when (IsBrowserVideoError(ex)) { }
    }

    /// <summary>
    /// Falls back to a scale of 1 before the window has a XamlRoot.
    /// </summary>
    double BrowserRasterizationScale => BrowserRoot.XamlRoot?.RasterizationScale ?? 1;
    void ClearPageSnapshots()
    {
        // The request counter is bumped before cancelling, so a snapshot that is still completing
        // can tell it is out of date.
        _snapshotRequest++;
        CancelPageSnapshot();
        _pageSnapshot = null;
        _snapshotTarget = null;
    }
}
