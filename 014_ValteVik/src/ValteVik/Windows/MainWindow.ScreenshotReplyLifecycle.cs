/*
 * Picks screenshot regions, opens screenshot reply editors and trashes library items for the main
 * window, and also builds the screenshot-preview and settings-shell controls. Region picking hides
 * the app's own visible windows, runs the region picker, gates scrolling capture on the export
 * entitlement, and then restores only windows that are still registered. Opening a reply reads it
 * through a delegate, reuses an editor already registered under the same id in _screenshotReplies,
 * or creates and registers a new one. Flags such as _screenshotPickerOpen, _openingScreenshotReply
 * and _trashingScreenshotReplies are set around each flow, and CanTrashScreenshotReplies reads
 * them to block trashing while another flow runs.
 */
using System.Runtime.InteropServices;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using SkiaSharp;
using ValteVik.Intelligence;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.Services;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Update;
using ValteVik.Windows.RegionPicker;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;
using ColorEditor = Microsoft.UI.Xaml.Controls.ColorPicker;
using InvalidDataException = System.IO.InvalidDataException;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Returns null when capture is not allowed, the window closes, the user cancels, or scrolling
    /// access is lost. Otherwise it returns the chosen region and PNG. The method is also handed to
    /// each reply editor, so editors capture through the same hide-and-restore path.
    /// </summary>
    async Task<ScreenshotSelection?> PickScreenshotRegionAsync(bool scrolling)
    {
        if (!CanTakeScreenshot())
        {
            return null;
        }

        // Set before anything is hidden and cleared in the finally block, so trashing stays
        // disabled for as long as the picker is open.
        _screenshotPickerOpen = true;
        // Gathers the main window, every registered reply editor, and any preview, gallery, quick
        // look and browser capture window, so none of them appears in the captured image.
        var capturedWindows = _screenshotReplies.Values.Cast<Window>().Prepend(this).ToList();
        if (_screenshotPreview is { } preview)
        {
            capturedWindows.Add(preview);
            if (preview.Gallery is { } gallery)
            {
                capturedWindows.Add(gallery);
            }

            if (preview.QuickLook is { } quickLook)
            {
                capturedWindows.Add(quickLook);
            }
        }

        if (_browserCaptureWindow is { } browser)
        {
            capturedWindows.Add(browser);
        }

        // Only windows that are visible and not minimized are hidden, so the restore step never
        // brings back a window the user had already hidden or minimized.
        var visible = capturedWindows.Where(window => window.AppWindow.IsVisible
            && window.AppWindow.Presenter is not OverlappedPresenter
                { State: OverlappedPresenterState.Minimized })
            .ToArray();
        // Records which hidden window had the foreground, so that only this one is activated again
        // on restore.
        var foreground = visible.FirstOrDefault(window =>
            WindowCaptureProtection.IsForegroundWindow(
                WindowNative.GetWindowHandle(window)));
        try
        {
            foreach (Window window in visible)
            {
                window.AppWindow.Hide();
            }

            // Gives the hides time to take effect before the picker reads the screen. If the
            // window closes, the lifetime token cancels the delay; that exception is not caught
            // here, so it passes to the caller after the finally block runs.
            await Task.Delay(TimeSpan.FromMilliseconds(40), _lifetimeCancellation.Token);
            if (_windowClosed)
            {
                return null;
            }

            var scrollingTitle = LicenseText("ScreenshotScrollTitle");
            // When scrolling capture is allowed, its title is shown as is; otherwise it is wrapped
            // in the pro-feature text. The picker still offers the option, so a scrolling choice
            // can come back without entitlement.
            var pickerOptions = new ScreenshotPickerOptions(
                LicenseText("ScreenshotConfirm"),
                CanCaptureScrollingScreenshot()
                    ? scrollingTitle
                    : LicenseText("ScreenshotProFeature", scrollingTitle),
                LicenseText("ScreenshotScrollCancel"));
            // A caller that asks for scrolling skips the ordinary picker and goes straight to
            // selecting a scrolling region.
            var choice = scrolling
                ? RegionPicker.RegionPicker.SelectScrollingScreenshotRegion()
                : RegionPicker.RegionPicker.SelectScreenshot(pickerOptions);
            if (choice is null)
            {
                return null;
            }

            // A plain region is returned right away with the PNG the picker already captured.
            if (!choice.Scrolling)
            {
                return new ScreenshotSelection(
                    choice.Region,
                    choice.Png);
            }

            // The entitlement is checked again here because a scrolling choice can come from the
            // ordinary picker while unlicensed. The exception thrown is caught below and leads to
            // the license prompt after the method's main try block.
            RequireScrollingScreenshotAccess();
            await Task.Delay(TimeSpan.FromMilliseconds(40), _lifetimeCancellation.Token);
            // Every caption for the scrolling capture UI is localized here. The height caption is
            // a function, so the capture can format it with the current height.
            var labels = new ScrollingScreenshotLabels(
                scrollingTitle,
                LicenseText("ScreenshotScrollPreview"),
                LicenseText("ScreenshotScrollHint"),
                LicenseText("ScreenshotScrollOverlap"),
                LicenseText("ScreenshotScrollFull"),
                LicenseText("ScreenshotScrollCancel"),
                LicenseText("ScreenshotScrollDone"),
                height => LicenseText("ScreenshotScrollHeight", height),
                LicenseText("ScreenshotScrollAuto"),
                LicenseText("ScreenshotScrollPause"),
                LicenseText("ScreenshotScrollPauseAccessible"),
                LicenseText("ScreenshotScrollAutoRunning"),
                LicenseText("ScreenshotScrollAutoStopped"),
                LicenseText("ScreenshotScrollAutoTargetUnavailable"),
                LicenseText("ScreenshotScrollDisplayUnavailable"),
                LicenseText("ScreenshotScrollSourceUnavailable"),
                LicenseText("ScreenshotScrollPreviewInSelection"),
                LicenseText("ScreenshotScrollCaptureInterrupted"));
            // The entitlement check is passed as a delegate rather than a value, so the capture
            // can query it while it runs, and the lifetime token stops it when the window closes.
            return RegionPicker.RegionPicker.CaptureScrollingScreenshot(
                choice,
                labels,
                CanCaptureScrollingScreenshot,
                _lifetimeCancellation.Token);
        }
        catch (ExportEntitlementChangedException)
        {
        }
        finally
        {
            _screenshotPickerOpen = false;
            if (!_windowClosed)
            {
                // Windows are restored in reverse order of collection. A window is skipped when it
                // is no longer the current main, browser, preview, gallery or quick look window,
                // or no longer a registered reply. This covers an editor that was removed, or a
                // preview that was replaced, while the picker was open.
                foreach (Window window in visible.Reverse())
                {
                    if (!ReferenceEquals(window, this)
                        && !ReferenceEquals(window, _browserCaptureWindow)
                        && !ReferenceEquals(window, _screenshotPreview)
                        && !ReferenceEquals(window, _screenshotPreview?.Gallery)
                        && !ReferenceEquals(window, _screenshotPreview?.QuickLook)
                        && (window is not ScreenshotReplyWindow reply
                            || !_screenshotReplies.ContainsValue(reply)))
                    {
                        continue;
                    }

                    window.AppWindow.Show(ReferenceEquals(window, foreground));
                }

                // Runs after _screenshotPickerOpen has been cleared, so the availability it
                // refreshes reflects that the picker is closed.
                NotificationAvailabilityChanged();
            }
        }

        // This point is reached only through the caught ExportEntitlementChangedException, because
        // every other path returns or throws inside the try block. The user is told scrolling
        // capture is a pro feature and is shown the license center.
        if (!_windowClosed)
        {
            var message = LicenseText("ScreenshotProFeature", LicenseText("ScreenshotScrollTitle"));
            StatusText.Text = message;
            ShowMainWindow();
            await ShowLicenseCenterAsync(message, false, false);
        }

        return null;
    }

    bool CanCaptureScrollingScreenshot() =>
        ExportEntitlementPolicy.AllowsScreenshotProFeatures(CurrentExportEntitlement());

    /// <summary>
    /// Turns a lost entitlement into an exception, so the scrolling path ends through the catch in
    /// PickScreenshotRegionAsync.
    /// </summary>
    void RequireScrollingScreenshotAccess()
    {
        if (!CanCaptureScrollingScreenshot())
        {
            throw new ExportEntitlementChangedException();
        }
    }

    /// <summary>
    /// Library entry point: loads the reply's project from the screenshot library and passes false
    /// for fromCapture, so no capture feedback is completed as if a capture had triggered it.
    /// </summary>
    Task OpenScreenshotReplyAsync(ProjectLibraryItem item) =>
        OpenScreenshotReplyAsync(false, async token =>
        {
            var reply = item;
            var project = await _screenshotLibrary.OpenScreenshotReplyAsync(item, token);
            return (reply, project);
        });

    /// <summary>
    /// Shared opener. readReply supplies the library item and its opened project, and fromCapture
    /// decides what CompleteCaptureFeedback reports. Every exit clears the busy state and the
    /// opening flag.
    /// </summary>
    async Task OpenScreenshotReplyAsync(
        bool fromCapture,
        Func<CancellationToken, Task<(ProjectLibraryItem Reply, OpenedProject Project)>> readReply)
    {
        // Refuses to start when the library cannot open projects, a recording is running, or
        // another reply is still opening, which prevents overlapping opens.
        if (!CanOpenLibraryProject(false) || !_recordingState.CanStart || _openingScreenshotReply)
        {
            return;
        }

        _openingScreenshotReply = true;
        ShowMainWindow();
        SetBusy(true);
        StatusText.Text = LicenseText("LibraryOpening");
        ProjectLibraryItem? targetReply = null;
        ScreenshotReplyWindow? editor = null;
        // Each open takes a new generation number and is abandoned after any await if the number
        // has moved. For example, an open holding 5 whose counter becomes 6 during the read
        // returns without creating an editor.
        var generation = ++_libraryOpenGeneration;
        try
        {
            var (reply, project) = await readReply(_lifetimeCancellation.Token);
            if (_windowClosed || generation != _libraryOpenGeneration)
            {
                return;
            }

            // Capture feedback is marked successful as soon as the read works, even if an existing
            // editor is then reused.
            CompleteCaptureFeedback(fromCapture, true);
            targetReply = reply;
            // If the reply already has an editor, it is reused and no second window is created.
            // With editor still null, the finally block takes the branch that shows the main
            // window.
            if (await ActivateExistingScreenshotReplyAsync(reply))
            {
                return;
            }

            // This step can await a confirmation, so the closed-window and generation checks are
            // repeated after it.
            var (range, version) = await TakeRecentProjectWarningAsync(project, "LibraryOpenSensitiveConfirm");
            if (_windowClosed || generation != _libraryOpenGeneration)
            {
                return;
            }

            // The editor gets delegates back into this window for localized text, region picking,
            // library refresh, entitlement checks, the license center, the floating preview and
            // the Notion and Google Drive integrations.
            editor = new ScreenshotReplyWindow(
                _screenshotLibrary,
                reply,
                project,
                (key, arguments) => LicenseText(key, arguments),
                PickScreenshotRegionAsync,
                RefreshScreenshotLibraryAsync,
                CurrentExportEntitlement,
                (notice, canResume) => ShowLicenseCenterAsync(notice, false, false, canResume),
                ShowFloatingScreenshotPreview,
                _notion,
                _lifetimeCancellation.Token,
                ReloadNotionConnection,
                _googleDrive.CaptureConnectionCheck,
                ShowScreenshotReplyGoogleDocumentAsync);
            // The editor is registered by reply id before it is shown, so a later open of the same
            // id is routed to ActivateExistingScreenshotReplyAsync and trashing can find it.
            _screenshotReplies[reply.Id] = editor;
            TrackScreenshotReply(editor, reply);
            _activeScreenshotReply = editor;
            StatusText.Text = LicenseText("Ready");
            editor.ShowReply();
        }
        catch (OperationCanceledException)
        {
            CompleteCaptureFeedback(fromCapture, false);
            ShowMainWindow();
        }
        catch (Exception exception) when (exception is ExportResourceLimitException or FileNotFoundException
            or InvalidDataException or UnauthorizedAccessException)
        {
            CompleteCaptureFeedback(fromCapture, false);
            ShowMainWindow();
            await ShowLicenseCenterAsync(exception.Message, true, false);
        }
        catch (Exception exception) when (exception is IOException or RecordingCoordinatorException or ArgumentException
            or InvalidOperationException)
        {
            CompleteCaptureFeedback(fromCapture, false);
            ShowMainWindow();
            StatusText.Text = LicenseText("LibraryOpenFailed", exception.Message);
        }
        catch (Exception exception)
        {
            CompleteCaptureFeedback(fromCapture, false);
            ShowMainWindow();
            await ShowLibraryOpenUnavailableAsync(exception);
        }
        finally
        {
            _openingScreenshotReply = false;
            try
            {
                // An editor created just as the window closed is closed here rather than left open
                // without an owner.
                if (_windowClosed)
                {
                    editor?.Close();
                }
                else if (editor is not null)
                {
                    // When a capture is pending, came through a capture invocation and the library
                    // is visible, the new editor is returned to the library. targetReply is always
                    // set here because editor is only assigned after it.
                    if (_pendingScreenshotCapture is not null && IsCaptureInvocation && ScreenshotLibraryIsVisible)
                    {
                        var replyId = targetReply!.Id;
                        _activeScreenshotReply = null;
                        await ReturnScreenshotToLibraryAsync(replyId);
                    }
                }
                else
                {
                    // With no editor, because the open failed, became stale or reused an existing
                    // editor, the main window is shown, and the library too if a capture is
                    // pending.
                    ShowMainWindow();
                    if (_pendingScreenshotCapture is not null && IsCaptureInvocation)
                    {
                        await ShowScreenshotLibraryAsync(false);
                    }
                }
            }
            finally
            {
                // This is a nested finally, so the busy state and command state are restored even
                // if the library calls above throw.
                if (!_windowClosed)
                {
                    SetBusy(false);
                    RefreshLicenseStatus();
                    NotificationAvailabilityChanged();
                    CaptureCommandChanged();
                }
            }
        }
    }

    /// <summary>
    /// Returns false only when no editor is registered for the id. Otherwise it returns true, even
    /// if the editor declines to reopen, and it becomes the active reply only when it does reopen.
    /// </summary>
    async Task<bool> ActivateExistingScreenshotReplyAsync(ProjectLibraryItem reply)
    {
        if (!_screenshotReplies.TryGetValue(reply.Id, out var editor))
        {
            return false;
        }

        // An editor registered under the same id that no longer matches the item causes an
        // InvalidDataException, which the caller reports through the license center.
        if (!editor.MatchesReply(reply))
        {
            throw new InvalidDataException(LicenseText("ScreenshotReplyReplaced"));
        }

        if (await editor.ReopenReplyEditorAsync())
        {
            _activeScreenshotReply = editor;
        }

        return true;
    }

    void CloseScreenshotReplies()
    {
        // Loops over a copy of the editors so the dictionary can change while they close. The file
        // transfer is disposed after every close has been started.
        foreach (var editor in _screenshotReplies.Values.ToArray())
        {
            editor.CloseSavingAsync();
        }

        _screenshotFileTransfer.Dispose();
    }

    /// <summary>
    /// Keeps one floating preview, bound to one editor at a time. Switching editors closes the old
    /// previews and builds a new window that shares the same preferences, save callback and file
    /// transfer.
    /// </summary>
    void ShowFloatingScreenshotPreview(ScreenshotReplyWindow editor)
    {
        if (_windowClosed)
        {
            return;
        }

        try
        {
            if (!ReferenceEquals(_screenshotPreview?.Editor, editor))
            {
                var previous = _screenshotPreview;
                // The field is cleared before the old previews close, so anything reading
                // _screenshotPreview during that close finds no preview.
                _screenshotPreview = null;
                previous?.ClosePreviews();
                _screenshotPreview = new FloatingScreenshotPreviewWindow(
                    editor,
                    LicenseText,
                    _screenshotPreviewPreferences,
                    SaveScreenshotPreviewSettings,
                    _screenshotFileTransfer);
            }

            _activeScreenshotReply = editor;
            // While a recording runs, CanStart is false, so the preview is excluded from capture.
            _screenshotPreview.SetRecordingCaptureExclusion(!_recordingState.CanStart);
            _screenshotPreview.ShowLatest();
            // The editor is hidden only after the preview is shown; if that fails, the catch
            // activates the editor instead and shows the error.
            editor.AppWindow.Hide();
        }
        catch (Exception exception) when (exception is InvalidOperationException or COMException)
        {
            editor.Activate();
            StatusText.Text = LicenseText("LibraryOpenFailed", exception.Message);
        }
    }

    /// <summary>
    /// Trashing needs the library to be visible and no picker, setup, open, license dialog, trash
    /// or preview transfer in progress.
    /// </summary>
    bool CanTrashScreenshotReplies() =>
        !_windowClosed && ScreenshotLibraryIsVisible && !_trashingScreenshotReplies
        && !_screenshotPickerOpen && !_captureSetupOpen && !_openingScreenshotReply && !_licenseDialogOpen
        && _screenshotPreview?.IsTransferring != true;

    MenuFlyout CreateScreenshotLibraryMenu(ScreenshotLibraryCard card)
    {
        var flyout = new MenuFlyout();
        // While the library is being edited, the menu offers only trashing.
        if (!_editingLibrary)
        {
            var open = new MenuFlyoutItem { Text = LicenseText("ScreenshotOpenReply") };
            open.Click += async (_, _) =>
            {
                await OpenScreenshotReplyAsync(card.Item);
            };
            flyout.Items.Add(open);
        }

        var moveToTrash = new MenuFlyoutItem
        {
            Text = LicenseText("ScreenshotTrash"),
            IsEnabled = CanTrashScreenshotReplies()
        };
        moveToTrash.Click += async (_, _) =>
        {
            await ConfirmScreenshotTrashAsync(card);
        };
        flyout.Items.Add(moveToTrash);
        return flyout;
    }

    async Task ConfirmScreenshotTrashAsync(ScreenshotLibraryCard? contextCard = null)
    {
        if (!CanTrashScreenshotReplies())
        {
            return;
        }

        // The selection includes the right-clicked card when one is given. An empty result ends
        // quietly, and a single card switches the dialog to singular wording.
        var cards = _screenshotLibraryFilter.SelectedCards(contextCard);
        if (!cards.Any())
        {
            return;
        }

        var confirmed = await ConfirmRejectionAsync(ScreenshotCards.XamlRoot,
            LicenseText(cards.Count == 1 ? "ScreenshotTrashConfirmTitle" : "ScreenshotTrashSelectedConfirmTitle"),
            LicenseText(cards.Count == 1 ? "ScreenshotTrashConfirmMessage" : "ScreenshotTrashSelectedConfirmMessage"),
            LicenseText("ScreenshotTrashConfirmAction"));
        if (!confirmed)
        {
            return;
        }

        _trashingScreenshotReplies = true;
        SetBusy(true);
        StatusText.Text = LicenseText("ScreenshotTrashing");
        // Pending contextual saves for exactly these ids finish before any editor closes or file
        // moves.
        await DrainContextualSaveTasksAsync(cards.Select(card => card.Item.Id).ToHashSet());
        var failures = new List<AppOperationFailure>();
        var trashed = new List<Guid>();
        foreach (var card in cards)
        {
            try
            {
                // An open editor must close and save first. If saving fails, the card is not
                // trashed and the failure is recorded, and the editor leaves the registry only if
                // it could be preserved in the library.
                if (_screenshotReplies.TryGetValue(card.Item.Id, out var editor)
                    && !await editor.CloseSavingAsync())
                {
                    failures.Add(new AppOperationFailure($"{card.Title}: {editor.SaveFailureText}"));
                    if (await editor.PreserveClosedEditorInLibraryAsync(card.Item))
                    {
                        _screenshotReplies.Remove(card.Item.Id);
                    }

                    continue;
                }

                await _screenshotLibrary.MoveToTrashAsync(card.Item);
                // The cached thumbnail is deleted under that item's thumbnail write lock, after
                // the item has moved to the trash.
                await _screenshotFileTransfer.WithThumbnailWriteLockAsync(card.Item.Id, ct => Task.Run(() =>
                    ScreenshotThumbnailCache.Global.Delete(card.Item.Id), ct));
                _screenshotReplies.Remove(card.Item.Id);
                trashed.Add(card.Item.Id);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                failures.Add(new AppOperationFailure($"{card.Title}: {exception.Message}", exception));
            }
        }

        try
        {
            // After refreshing, the selection is narrowed to refreshed cards whose ids were
            // trashed, and the failure report lists at most the first three failures as bullets.
            await RefreshScreenshotLibraryAsync();
            _screenshotLibraryFilter.SelectOnly(_screenshotCards.Where(card => trashed.Contains(card.Item.Id)));
            ScreenshotLibrarySelectionChanged();
            if (failures.Count > 0)
            {
                await ReportScreenshotTrashFailureAsync(string.Join(Environment.NewLine,
                    failures.Take(3).Select(failure => $"• {failure.Message}")));
            }
        }
        catch (Exception exception)
        {
            StatusText.Text = LicenseText("UnhandledErrorStatus", exception.Message);
            // If the refresh or the report fails, a global thumbnail cleanup is scheduled along
            // with the status message.
            ScreenshotThumbnailCache.ScheduleGlobalCleanup();
        }
        finally
        {
            _trashingScreenshotReplies = false;
            if (!_windowClosed)
            {
                SetBusy(false);
            }
        }
    }

    /// <summary>
    /// A dialog is shown only when the card list has a XamlRoot; otherwise the details go to the
    /// status line. The secondary button copies the same message to the clipboard.
    /// </summary>
    async Task ReportScreenshotTrashFailureAsync(string details)
    {
        if (ScreenshotCards.XamlRoot is not null)
        {
            try
            {
                var dialog = new ContentDialog
                {
                    XamlRoot = ScreenshotCards.XamlRoot,
                    Title = LicenseText("ScreenshotTrashIncomplete"),
                    Content = new ScrollViewer
                    {
                        Content = new TextBlock
                        {
                            Text = LicenseText("ScreenshotTrashIncompleteMessage", details),
                            IsTextSelectionEnabled = true,
                            TextWrapping = TextWrapping.Wrap
                        },
                        VerticalScrollBarVisibility = ScrollBarVisibility.Auto
                    },
                    PrimaryButtonText = LicenseText("LibraryErrorAction"),
                    SecondaryButtonText = LicenseText("LibraryErrorCopy"),
                    DefaultButton = ContentDialogButton.Primary
                };
                if (await dialog.ShowAsync() == ContentDialogResult.Secondary)
                {
                    var data = new global::Windows.ApplicationModel.DataTransfer.DataPackage { RequestedOperation = global::Windows.ApplicationModel.DataTransfer.DataPackageOperation.Copy };
                    data.SetText(LicenseText("ScreenshotTrashIncompleteMessage", details));
                    global::Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(data);
                }
            }
            catch (InvalidOperationException exception)
            {
                StatusText.Text = LicenseText("UnhandledErrorStatus", exception.Message);
            }
        }
        else
        {
            StatusText.Text = LicenseText("ScreenshotTrashFailed", details);
        }
    }

    void InitializeScreenshotPreviewSettings()
    {
        // Stored preferences load first, so the controls show them before their change handlers
        // are attached at the end.
        _screenshotPreviewPreferences = _screenshotPreviewStore.Load();
        var heading = new TextBlock
        {
            Text = LicenseText("ScreenshotCapture"),
            FontSize = 16,
            FontWeight = FontWeights.SemiBold
        };
        _pinScreenshotPreview.Header = LicenseText("ScreenshotPreviewPin");
        _screenshotPreviewSide.Header = LicenseText("ScreenshotPreviewPosition");
        // The combo-box index encodes the side: 0 is left and 1 is right.
        // PresentScreenshotPreviewSettings and UpdateScreenshotPreviewSettings rely on this order.
        _screenshotPreviewSide.Items.Add(LicenseText("ScreenshotPreviewLeft"));
        _screenshotPreviewSide.Items.Add(LicenseText("ScreenshotPreviewRight"));
        ScreenshotPreviewSettings.Children.Add(heading);
        ScreenshotPreviewSettings.Children.Add(_pinScreenshotPreview);
        ScreenshotPreviewSettings.Children.Add(new TextBlock
        {
            Text = LicenseText("ScreenshotPreviewPinHint"),
            TextWrapping = TextWrapping.Wrap,
            FontSize = 11
        });
        ScreenshotPreviewSettings.Children.Add(_screenshotPreviewSide);
        // A polite live region lets screen readers announce save errors written into the feedback
        // text.
        AutomationProperties.SetLiveSetting(
            _screenshotPreviewSettingsFeedback,
            AutomationLiveSetting.Polite);
        ScreenshotPreviewSettings.Children.Add(_screenshotPreviewSettingsFeedback);
        PresentScreenshotPreviewSettings();
        _pinScreenshotPreview.Toggled += (_, _) => UpdateScreenshotPreviewSettings();
        _screenshotPreviewSide.SelectionChanged += (_, _) => UpdateScreenshotPreviewSettings();
    }

    void PresentScreenshotPreviewSettings()
    {
        // While this flag is set, the Toggled and SelectionChanged handlers ignore these
        // programmatic changes, so presenting values never triggers a save.
        _presentingScreenshotPreviewSettings = true;
        _pinScreenshotPreview.IsOn = _screenshotPreviewPreferences.IsPinned;
        _screenshotPreviewSide.SelectedIndex = _screenshotPreviewPreferences.OnLeft ? 0 : 1;
        _presentingScreenshotPreviewSettings = false;
    }

    void UpdateScreenshotPreviewSettings()
    {
        // An index of -1 means nothing is selected, so no preference can be built from it.
        if (_presentingScreenshotPreviewSettings || _screenshotPreviewSide.SelectedIndex < 0)
        {
            return;
        }

        var preference = new ScreenshotPreviewPreference(
            _pinScreenshotPreview.IsOn,
            _screenshotPreviewSide.SelectedIndex == 0);
        // The returned error text, if any, is shown. Presenting again afterwards puts the controls
        // back to the stored preferences when the save failed.
        _screenshotPreviewSettingsFeedback.Text = SaveScreenshotPreviewSettings(preference) ?? string.Empty;
        PresentScreenshotPreviewSettings();
    }

    /// <summary>
    /// Returns null on success or when nothing changed, and localized error text otherwise. The
    /// floating preview receives it as its save callback too.
    /// </summary>
    string? SaveScreenshotPreviewSettings(ScreenshotPreviewPreference preference)
    {
        if (preference == _screenshotPreviewPreferences)
        {
            return null;
        }

        try
        {
            // The in-memory preference changes only after the store write succeeds, so a failed
            // write leaves the old values in force.
            _screenshotPreviewStore.Save(preference);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return LicenseText("SettingsSaveFailed", exception.Message);
        }

        _screenshotPreviewPreferences = preference;
        _screenshotPreviewSettingsFeedback.Text = string.Empty;
        PresentScreenshotPreviewSettings();
        try
        {
            // By this point the preference has already been saved, so a failure here reports an
            // error while the stored value stays changed.
            _screenshotPreview?.ApplyPreferences(preference);
        }
        catch (Exception exception) when (exception is InvalidOperationException or COMException)
        {
            return LicenseText("LibraryOpenFailed", exception.Message);
        }

        return null;
    }

    bool SettingsViewIsOpen => SettingsPanel.Visibility == Visibility.Visible;
    /// <summary>
    /// Settings take input only while the settings view is open and onboarding is hidden.
    /// </summary>
    bool SettingsInputAvailable => SettingsViewIsOpen && OnboardingPanel.Visibility == Visibility.Collapsed;

    void InitializeSettingsShell()
	    {
	        // The search culture comes from a localized template, so filtering follows the UI
	        // language's rules.
	        _settingsSearchCulture = System.Globalization.CultureInfo.GetCultureInfo(
	            ReadLocalizedTemplate("CaptureStepLanguage"));
	        // Distinct drops enum names that share a value. Each section's texts come from keys
	        // built from its name, such as SettingsSectionCapture and
	        // SettingsSectionCaptureSubtitle. A keywords text like "a| b |" splits into "a" and
	        // "b".
	        _settingsSections = Enum.GetValues<SettingsSection>().Distinct().Select(section =>
	        {
	            var subtitle = LicenseText("SettingsSection" + section + "Subtitle");
	            var keywords = LicenseText("SettingsSection" + section + "Keywords")
	                .Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
	            return new SettingsSectionEntry(
	                section,
	                LicenseText("SettingsSection" + section),
	                subtitle,
	                keywords);
	        }).ToArray();
	        _settingsPanes = new Dictionary<SettingsSection, StackPanel>
	        {
	            [SettingsSection.Capture] = SettingsCapturePane,
	            [SettingsSection.Intelligence] = SettingsIntelligencePane,
	            [SettingsSection.Privacy] = SettingsPrivacyPane,
	            [SettingsSection.Storage] = SettingsStoragePane,
	            [SettingsSection.License] = SettingsLicensePane,
	            [SettingsSection.Branding] = SettingsBrandingPane,
	            [SettingsSection.Integration] = SettingsIntegrationPane,
	            [SettingsSection.General] = SettingsGeneralPane
	        };
        OpenSettingsLabel.Text = LicenseText("SettingsTitle");
        SettingsSidebarTitle.Text = LicenseText("SettingsSidebarTitle");
        SettingsSearchBox.PlaceholderText = LicenseText("SettingsSearchPlaceholder");
        AutomationProperties.SetName(SettingsSearchBox, SettingsSearchBox.PlaceholderText);
        AutomationProperties.SetName(SettingsNavigationList, SettingsSidebarTitle.Text);
        SettingsSearchEmpty.Text = LicenseText("SettingsSearchEmpty");
        var closeLabel = LicenseText("SettingsClose");
        AutomationProperties.SetName(SettingsCloseButton, closeLabel);
        ToolTipService.SetToolTip(SettingsCloseButton, closeLabel);
        SettingsResetButton.Content = LicenseText("SettingsResetAction");
        SaveSettingsButtonText.Text = LicenseText("SettingsSaveAction");
        InitializeCaptureLocationSettings();
        InitializeStorageMaintenance();
        InitializeStorageRetention();
        InitializeSettingsLicense();
        SettingsBrandHeading.Text = LicenseText("SettingsBrandHeading");
        BrandNameEditor.Header = LicenseText("SettingsBrandName");
        BrandNameEditor.PlaceholderText = LicenseText("SettingsBrandNamePlaceholder");
        SettingsBrandNameHint.Text = LicenseText("SettingsBrandNameHint");
        SettingsBrandAccentLabel.Text = LicenseText("SettingsBrandAccent");
        AutomationProperties.SetName(AccentColorPicker, SettingsBrandAccentLabel.Text);
        SettingsBrandAccentDefaultButton.Content = LicenseText("SettingsBrandAccentDefault");
        SettingsBrandAccentHint.Text = LicenseText("SettingsBrandAccentHint");
        FooterNoteEditor.Header = LicenseText("SettingsBrandFooter");
        FooterNoteEditor.PlaceholderText = LicenseText("SettingsBrandFooterPlaceholder");
        SettingsBrandFooterHint.Text = LicenseText("SettingsBrandFooterHint");
        IncludesWatermarkToggle.Header = LicenseText("SettingsBrandWatermark");
        SettingsBrandWatermarkHint.Text = LicenseText("SettingsBrandWatermarkHint");
        WatermarkTextEditor.Header = LicenseText("SettingsBrandWatermarkText");
        WatermarkTextEditor.PlaceholderText = LicenseText("SettingsBrandWatermarkTextPlaceholder");
        SettingsBrandWatermarkTextHint.Text = LicenseText("SettingsBrandWatermarkTextHint");
        InitializeAppUpdates();
        InitializeGeneralSettings();
        SettingsPanel.SizeChanged += (_, args) => ApplySettingsLayout(args.NewSize.Width);
        SettingsPanel.KeyDown += SettingsPanel_KeyDown;
        // While an input-method composition is active, TextChanged does not filter. The callback
        // filters once composition ends, but only if settings are open.
        _settingsSearchComposition = new SearchTextComposition(
            SettingsSearchBox,
            () =>
            {
                if (SettingsViewIsOpen)
                {
                    FilterSettingsNavigation();
                }
            });
        SettingsSearchBox.TextChanged += (_, _) =>
        {
            if (_settingsSearchComposition?.IsActive != true)
            {
                FilterSettingsNavigation();
            }
        };
        SettingsSearchBox.KeyDown += (_, args) =>
        {
            // Enter or Down moves keyboard focus from the search box to the selected navigation
            // item.
            if (_settingsSearchComposition?.IsActive != true
                && args.Key is global::Windows.System.VirtualKey.Enter or global::Windows.System.VirtualKey.Down
                && SettingsNavigationList.SelectedItem is ListViewItem target)
            {
                args.Handled = true;
                target.Focus(FocusState.Keyboard);
            }
        };
        SettingsNavigationList.SelectionChanged += (_, _) =>
        {
            // Selection changes made while the list is being rebound are ignored, so rebinding
            // does not switch sections.
            if (!_bindingSettingsNavigation
                && SettingsNavigationList.SelectedItem is ListViewItem { Tag: SettingsSection section })
            {
                ShowSettingsSection(section);
            }
        };
	        SettingsResetButton.Click += ResetSettingsPage_Click;
	        // Ctrl with key code 188 opens settings from anywhere in the root layout.
	        var returnShortcut = new KeyboardAccelerator
	        {
	            Key = (global::Windows.System.VirtualKey)188,
	            Modifiers = global::Windows.System.VirtualKeyModifiers.Control
	        };
	        returnShortcut.Invoked += (_, args) =>
	        {
	            if (OnboardingPanel.Visibility == Visibility.Visible)
	            {
	                return;
	            }
	            // During onboarding the shortcut is left unhandled. When settings are already open
	            // it is consumed without action, and otherwise it opens settings only if the
	            // settings button is enabled.
	            args.Handled = SettingsViewIsOpen || SettingsButton.IsEnabled;
	            if (args.Handled && !SettingsViewIsOpen)
	            {
	                OpenSettingsView();
	            }
	        };
	        RootLayout.KeyboardAccelerators.Add(returnShortcut);
	        ConnectSettingsDraftControls();
	        // The first filter fills the navigation list after the draft controls are connected.
	        FilterSettingsNavigation();
	    }
}
