/*
 * Prepares, checks and runs tutorial exports and shares, and runs the review that updates the open
 * tutorial from another finished recording. Before export, the open project is re-fetched, pending
 * text is saved and any redaction scan is awaited; then the step range and branding entitlement
 * are checked and the chosen defaults are stored. Every flow that awaits captures
 * _projectNavigationRevision and checks IsCurrentProjectAction afterwards, so work for a project
 * the user has left is dropped. Pending re-recordings live in _pendingTutorialRevisions under
 * TutorialRerecordKey. Web-share attachments are disposed by the share flow unless handed to
 * _sharedTutorialPages, which DisposeSharedTutorialPages releases.
 */
using System.Threading;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Maps each of the four export formats to a key passed to LicenseText; any other enum value
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    private string ExportFormatSummary(ProjectExportFormat format) => format switch
    {
        ProjectExportFormat.Pdf => LicenseText("ExportFormatPdf"),
        ProjectExportFormat.Markdown => LicenseText("ExportFormatMarkdown"),
        ProjectExportFormat.Html => LicenseText("ExportFormatHtml"),
        ProjectExportFormat.Notion => LicenseText("ExportFormatNotion"),
        _ => throw new ArgumentOutOfRangeException(nameof(format)),
    };

    /// <summary>
    /// Returns a resource key rather than display text, and PdfPresetSummary builds on it: StepDeck
    /// gives "PdfLayoutStepDeck", so its summary key is "PdfLayoutStepDeckSummary". An unlisted
    /// preset throws.
    /// </summary>
    private static string PdfPresetName(PdfLayoutPreset preset)
    {
        return preset switch
        {
            PdfLayoutPreset.StandardGuide => "PdfLayoutStandardGuide",
            PdfLayoutPreset.QuickReference => "PdfLayoutQuickReference",
            PdfLayoutPreset.StepDeck => "PdfLayoutStepDeck",
            _ => throw new ArgumentOutOfRangeException(nameof(preset)),
        };
    }

    private static string PdfPresetSummary(PdfLayoutPreset preset) => PdfPresetName(preset) + "Summary";

    /// <summary>
    /// Gives one icon glyph character per export format; an unlisted format throws.
    /// </summary>
    private static string ExportFormatGlyph(ProjectExportFormat format)
    {
        return format switch
        {
            ProjectExportFormat.Pdf => "\uE8A5",
            ProjectExportFormat.Markdown => "\uE8E4",
            ProjectExportFormat.Html => "\uE774",
            ProjectExportFormat.Notion => "\uE7C3",
            _ => throw new ArgumentOutOfRangeException(nameof(format)),
        };
    }

    /// <summary>
    /// Returns the current instance of the baseline project, or null when the window has closed,
    /// the project panel is hidden, the baseline is no longer current, or a pending text save
    /// fails. Cancellation surfaces as OperationCanceledException rather than null.
    /// </summary>
    private async Task<OpenedProject?> PrepareTutorialProjectAsync(
        OpenedProject baseline,
        CancellationToken token = default)
    {
        // A token that cannot be cancelled, including the default one, is replaced by the window
        // lifetime token, so closing the window still ends the wait for a scan.
        if (!token.CanBeCanceled)
        {
            token = _lifetimeCancellation.Token;
        }
        token.ThrowIfCancellationRequested();
        if (_windowClosed
            || ProjectPanel.Visibility != Visibility.Visible
            || !TryGetCurrentProject(baseline, out _))
        {
            return null;
        }

        if (HasPendingDocumentText && !await SaveSelectedStepAsync())
        {
            return null;
        }
        // Only a scan registered for this manifest id is awaited; WaitAsync stops the wait when
        // the token is cancelled but does not stop the scan.
        if (_pendingRedactionScans.TryGetValue(baseline.Manifest.Id, out Task<SessionManifest>? scan))
        {
            StatusText.Text = LicenseText("PrivacyWaitingForScan");
            await scan.WaitAsync(token);
        }
        // The checks repeat after the scan wait because the user may have switched projects,
        // closed the window or typed more text during it.
        if (_windowClosed || !TryGetCurrentProject(baseline, out _))
        {
            return null;
        }
        if (HasPendingDocumentText && !await SaveSelectedStepAsync())
        {
            return null;
        }
        token.ThrowIfCancellationRequested();
        // The result comes from TryGetCurrentProject, not the baseline argument, so the caller
        // receives the project as it stands after the saves.
        return !_windowClosed
            && ProjectPanel.Visibility == Visibility.Visible
            && TryGetCurrentProject(baseline, out OpenedProject currentProject)
            ? currentProject
            : null;
    }

    /// <summary>
    /// Passes "stepId is not null" to every range query, so a null step means the whole tutorial.
    /// On refusal the status explains the first matching cause: pending privacy reviews (the first
    /// is focused and the count shown), then a selected step that is skipped or locked, otherwise
    /// an empty preview.
    /// </summary>
    private bool ValidateTutorialExportRange(
        OpenedProject project,
        Guid? stepId,
        ExportEntitlement entitlement)
    {
        ExportRangeSummary range = ExportRangeSummary.Analyze(
            project.Manifest,
            entitlement,
            stepId);
        if (range.CanExport(stepId is not null))
        {
            return true;
        }

        if (range.FirstPendingReview(stepId is not null) is { } target)
        {
            FocusPrivacyReview(project, target);
            StatusText.Text = LicenseText(
                "ExportPrivacyPending",
                range.PendingReviewCount(stepId is not null));
        }
        else if (range.SelectedStep is not null)
        {
            StatusText.Text = LicenseText(
                range.SelectedStep.IsSkipped
                    ? "ExportRangeSkipped"
                    : "ExportRangeLocked");
        }
        else
        {
            StatusText.Text = LicenseText("TutorialPreviewEmptyDetail");
        }
        return false;
    }

    /// <summary>
    /// Throws only when the export began under an entitlement that allows branding and the current
    /// one no longer does; an export begun without branding is never stopped here.
    /// </summary>
    private void RequireCurrentExportAccess(ExportEntitlement entitlement)
    {
        if (
            ExportEntitlementPolicy.AllowsBranding(entitlement)
            && !ExportEntitlementPolicy.AllowsBranding(CurrentExportEntitlement()))
        {
            throw new ExportEntitlementChangedException();
        }
    }

    /// <summary>
    /// Stores the format as lower-case text (Pdf becomes "pdf"), quality as "standard" for Standard
    /// and "high" for every other value, and the layout only when the entitlement allows branding,
    /// else null.
    /// </summary>
    private async Task RememberTutorialExportAsync(
        TutorialExportChoice choice,
        ExportEntitlement entitlement)
    {
        var defaults = new DocumentExportDefaults(
            choice.Format.ToString().ToLowerInvariant(),
            choice.Quality == ProjectImageQuality.Standard ? "standard" : "high",
            ExportEntitlementPolicy.AllowsBranding(entitlement)
                ? choice.Layout
                : null,
            choice.Brand);
        try
        {
            // The coordinator receives a callback that re-reads the current entitlement rather
            // than a fixed branding flag.
            AppPreferences preferences =
                await _settingsCommitCoordinator.RememberDocumentExportAsync(
                    defaults,
                    () => ExportEntitlementPolicy.AllowsBranding(
                        CurrentExportEntitlement()),
                    _lifetimeCancellation.Token);
            // Preferences are adopted only while the window is open, so a late save does not touch
            // a closed window.
            if (!_windowClosed)
            {
                _preferences = preferences;
            }
        }
        catch (UnauthorizedAccessException) when (
            ExportEntitlementPolicy.AllowsBranding(entitlement)
            && !ExportEntitlementPolicy.AllowsBranding(CurrentExportEntitlement()))
        {
            // An access failure that coincides with losing branding is reported as an entitlement
            // change; this filter is tried before the general one below, which only shows a status
            // and lets the export go on.
            throw new ExportEntitlementChangedException();
        }
        catch (Exception exception) when (
            exception is IOException
                or UnauthorizedAccessException
                or System.Text.Json.JsonException)
        {
            if (!_windowClosed)
            {
                StatusText.Text = LicenseText("SettingsSaveFailed", exception.Message);
            }
        }
        // Checked after the save whether it succeeded or failed, because the entitlement can
        // change during the await.
        RequireCurrentExportAccess(entitlement);
    }

    /// <summary>
    /// A brand on the choice overrides preference values for name, watermark flag and watermark
    /// text; accent and footer always come from preferences. The logo is never sent for Notion, and
    /// otherwise only for previews or branding entitlements with a non-empty stored base64 string,
    /// which Convert.FromBase64String decodes. A chosen step becomes a one-element filter set; with
    /// none, null is passed.
    /// </summary>
    private ExportProject CreateTutorialExportProject(
        OpenedProject project,
        TutorialExportChoice choice,
        ExportEntitlement entitlement,
        bool previewAppearance = false)
    {
        return new ExportProject(
            project.Manifest,
            project.ScreenshotPaths,
            new ProjectExportOptions
            {
                BrandName = choice.Brand?.Name ?? _preferences.BrandName,
                AccentHex = _preferences.AccentHex,
                LogoPng = !choice.Format.Equals(ProjectExportFormat.Notion)
                    && (previewAppearance
                        || ExportEntitlementPolicy.AllowsBranding(entitlement))
                    && _preferences.BrandLogoBase64 is { Length: > 0 } logo
                    ? Convert.FromBase64String(logo)
                    : null,
                FooterNote = _preferences.FooterNote,
                IncludesWatermark = choice.Brand?.IncludesWatermark
                    ?? _preferences.IncludesWatermark,
                WatermarkText = choice.Brand?.WatermarkText
                    ?? _preferences.WatermarkText,
                ImageQuality = choice.Quality,
                PdfLayout = choice.Layout,
            },
            entitlement,
            choice.StepId is { } stepId ? new HashSet<Guid> { stepId } : null)
        {
            // The method group is passed, not its result, so the export can read the entitlement
            // again later.
            CurrentEntitlement = CurrentExportEntitlement,
            ScreenshotStyles = project.ScreenshotStyles,
            PresentationLanguage = ReadLocalizedTemplate("CaptureStepLanguage"),
        };
    }

    /// <summary>
    /// Upper-casing the directory with the invariant culture makes paths that differ only in case,
    /// such as "c:\a" and "C:\A", share one pending-revision entry.
    /// </summary>
    private static (Guid Id, DateTimeOffset CreatedAt, string Directory) TutorialRerecordKey(
        OpenedProject project)
    {
        return (
            project.Manifest.Id,
            project.Manifest.CreatedAt,
            project.ProjectDirectory.ToUpperInvariant());
    }

    /// <summary>
    /// The same title text serves as the visible label and the automation name; the subtitle
    /// becomes the tooltip.
    /// </summary>
    private void InitializeTutorialUpdatePresentation()
    {
        string title = LicenseText("TutorialUpdateTitle");
        TutorialUpdateButtonLabel.Text = title;
        AutomationProperties.SetName(TutorialUpdateButton, title);
        ToolTipService.SetToolTip(TutorialUpdateButton, LicenseText("TutorialUpdateSubtitle"));
    }

    private async void TutorialUpdateButton_Click(object sender, RoutedEventArgs args)
    {
        await ReviewTutorialUpdateAsync();
    }

    /// <summary>
    /// Runs only for an open, visible project with no video shown and a XamlRoot. It saves pending
    /// edits, lists finished library projects other than this one newest first, resolves any
    /// pending re-recording, shows TutorialUpdateDialog, and then opens the updated copy or queues
    /// a re-recording.
    /// </summary>
    private async Task ReviewTutorialUpdateAsync()
    {
        if (!CanOpenCaptureResult(false) || ShowingProjectVideo
            || _openedProject is not { } project
            || ProjectPanel.Visibility != Visibility.Visible
            || RootLayout.XamlRoot is not { } root)
        {
            return;
        }

        // Compared through IsCurrentProjectAction after each await; a mismatch means the user
        // navigated away and the flow returns quietly.
        long navigation = _projectNavigationRevision;
        // The open flag and the disabled button are both reset in the finally block on every exit
        // path.
        _tutorialUpdateOpen = true;
        TutorialUpdateButton.IsEnabled = false;
        TutorialUpdateCopy? updated = null;
        OpenedProject? rerecord = null;
        try
        {
            CancelDocumentOptimization();
            if (!await SavePendingProjectEditsAsync(project))
            {
                return;
            }
            if (!IsCurrentProjectAction(navigation)
                || !TryGetCurrentProject(project, out OpenedProject original))
            {
                return;
            }

            CancellationToken token = _lifetimeCancellation.Token;
            ProjectLibrarySnapshot library = await _projectLibrary.ListAsync(token);
            if (!IsCurrentProjectAction(navigation) || _openedProject != original)
            {
                return;
            }
            ProjectLibraryItem[] candidates = library.Projects
                .Where(item => item.IsFinished && item.Id != original.Manifest.Id)
                .OrderByDescending(item => item.UpdatedAt)
                .ToArray();
            ValueTuple<Guid, DateTimeOffset, string> originalKey =
                TutorialRerecordKey(original);
            PendingTutorialRevision? pending = _pendingTutorialRevisions.GetValueOrDefault(originalKey);
            ProjectLibraryItem? pendingCandidate = pending is null
                ? null
                : candidates.FirstOrDefault(pending.Matches);
            // A pending revision whose recording is no longer a candidate, or has no step titles,
            // is removed and explained in a notice instead of opening the dialog.
            if (pending is not null
                && (pendingCandidate is null || pendingCandidate.StepTitles.Count == 0))
            {
                _pendingTutorialRevisions.Remove(originalKey);
                if (pendingCandidate is null)
                {
                    await ShowTutorialRerecordNoticeAsync("TutorialUpdateFailed");
                }
                else
                {
                    await ShowTutorialRerecordNoticeAsync(
                        "TutorialUpdateRecordEmptyTitle",
                        "TutorialUpdateRecordEmpty");
                }
                return;
            }
            DataTemplate cardTemplate = (DataTemplate)RootLayout.Resources["ProjectReviewCardTemplate"];
            // The dialog gets a getter for _openedProject, not its value, so it can see the
            // project that is open when it checks.
            var dialog = new TutorialUpdateDialog(
                root,
                cardTemplate,
                original,
                candidates,
                _projectLibrary,
                () => _openedProject,
                LicenseText,
                token,
                pendingCandidate,
                pending?.RecoveryFolder);
            updated = await dialog.ShowAsync();
            // The pending entry is removed only if the dialog applied it and the map still holds
            // that same instance, so a newer entry stored meanwhile stays.
            bool appliedPending = pending?.Matches(dialog.AppliedRevision) == true;
            if (appliedPending
                && _pendingTutorialRevisions.GetValueOrDefault(originalKey) == pending)
            {
                _pendingTutorialRevisions.Remove(originalKey);
            }
            if (!IsCurrentProjectAction(navigation))
            {
                return;
            }
            if (updated is null)
            {
                // Only remembered here; capture setup opens after the finally block has cleared
                // the open flag and re-enabled the button.
                if (dialog.RerecordRequested)
                {
                    rerecord = original;
                }
            }
            else
            {
                await ShowProjectAsync(updated.ManifestPath, ProjectEditorWorkspace.Document);
                await RefreshProjectLibraryAsync();
                // The retained-folder notice appears only when the applied revision was the
                // pending one and the updated project is the one now open.
                if (appliedPending
                    && pending?.RecoveryFolder is { } recoveryFolder
                    && _openedProject?.Manifest.Id == updated.Manifest.Id)
                {
                    StatusText.Text = LicenseText(
                        "BrowserRecordingFolderRetained",
                        recoveryFolder);
                }
            }
        }
        catch (OperationCanceledException) when (_windowClosed)
        {
            // Cancellation is swallowed only once the window has closed; otherwise it propagates
            // to the caller.
            return;
        }
        catch (Exception exception) when (
            exception is IOException
                or UnauthorizedAccessException
                or InvalidDataException
                or System.Text.Json.JsonException
                or InvalidOperationException
                or System.Runtime.InteropServices.COMException)
        {
            if (!_windowClosed)
            {
                // Before the dialog returns a copy, any failure counts as a failed update; after
                // it, the failure came from opening the copy and its message is shown.
                StatusText.Text = updated is null
                    ? LicenseText("TutorialUpdateFailed")
                    : LicenseText("LibraryOpenFailed", exception.Message);
            }
        }
        finally
        {
            _tutorialUpdateOpen = false;
            if (!_windowClosed)
            {
                TutorialUpdateButton.IsEnabled = true;
            }
        }

        // Placed outside the try so capture setup runs with the review state already cleared and
        // its exceptions are not turned into review failures.
        if (rerecord is not null)
        {
            await ShowCaptureSetupAsync(rerecord, false);
        }
    }

    /// <summary>
    /// Stores the pending revision under the original's key so the next update review offers it,
    /// and reports any retained recovery folder. Nothing is stored once the window has closed, and
    /// the result is false in every case.
    /// </summary>
    private bool DeferTutorialRerecord(
        OpenedProject original,
        PendingTutorialRevision pending)
    {
        if (!_windowClosed)
        {
            _pendingTutorialRevisions[TutorialRerecordKey(original)] = pending;
            StatusText.Text = LicenseText("TutorialUpdateRerecordDeferred");
            if (pending.RecoveryFolder is { } recoveryFolder)
            {
                StatusText.Text +=
                    " " + LicenseText("BrowserRecordingFolderRetained", recoveryFolder);
            }
        }
        return false;
    }

    /// <summary>
    /// Any savedStatus replaces whatever status text the review left behind.
    /// </summary>
    private async Task<bool> CompleteTutorialRerecordAsync(
        OpenedProject original,
        PendingTutorialRevision pending,
        string? savedStatus = null,
        bool compareAfterBrowserCloses = false,
        bool allowDifferentProject = false)
    {
        // Must be assigned before the comparison opens, because the result is read back from
        // _rerecord afterwards.
        _rerecord = new RerecordSession(
            original,
            pending,
            compareAfterBrowserCloses,
            allowDifferentProject);
        // The new recording is offered to the original's update review, as a deferred one is.
        _pendingTutorialRevisions[TutorialRerecordKey(original)] = pending;
        // When the original is no longer current, no review runs and the pending entry stays for a
        // later review.
        if (TryGetCurrentProject(original, out _)) await ReviewTutorialUpdateAsync();
        // True when the review already cleared the session, or left it Preparing with no
        // project open.
        bool opened = _rerecord is null
            || (_rerecord.State == RerecordState.Preparing && _openedProject is null);
        if (savedStatus is not null && !_windowClosed)
        {
            StatusText.Text = savedStatus;
        }
        return opened;
    }

    /// <summary>
    /// The dialog title is always the update title; titleKey becomes a bold heading and bodyKey,
    /// when given, a wrapped paragraph below it.
    /// </summary>
    private async Task ShowTutorialRerecordNoticeAsync(
        string titleKey,
        string? bodyKey = null)
    {
        var detail = new StackPanel { Spacing = 10 };
        if (bodyKey is not null)
        {
            detail.Children.Add(new TextBlock
            {
                Text = LicenseText(bodyKey),
                TextWrapping = TextWrapping.Wrap,
            });
        }
        var dialog = new ContentDialog
        {
            XamlRoot = RootLayout.XamlRoot,
            Title = LicenseText("TutorialUpdateTitle"),
            Content = new StackPanel
            {
                Spacing = 14,
                MinWidth = 320,
                Children =
                {
                    new TextBlock
                    {
                        Text = LicenseText(titleKey),
                        Style = (Style)RootLayout.Resources["BodyStrongTextBlockStyle"],
                    },
                    detail,
                },
            },
            PrimaryButtonText = LicenseText("Close"),
            DefaultButton = ContentDialogButton.Primary,
        };
        await ShowContentDialogAsync(dialog);
    }

    /// <summary>
    /// Prepares the page from snapshot.ForDelivery() and opens the Windows share UI. After the
    /// share returns with the window still open, the attachment moves to _sharedTutorialPages; on
    /// every other path the finally block disposes it.
    /// </summary>
    private async Task ShareTutorialWebPageAsync(
        OpenedProject project,
        TutorialExportSnapshot snapshot)
    {
        long navigation = _projectNavigationRevision;
        TutorialWebShareAttachment? attachment =
            await PrepareTutorialShareWithProgressAsync(snapshot.ForDelivery());
        if (attachment is null)
        {
            return;
        }
        bool handedOff = false;
        try
        {
            if (!IsCurrentProjectAction(navigation))
            {
                return;
            }
            // A blank or whitespace project name falls back to "ValteVik" as the share title.
            string title = string.IsNullOrWhiteSpace(project.Manifest.Name)
                ? "ValteVik"
                : project.Manifest.Name;
            await WindowsFileShare.ShowAsync(
                _windowHandle,
                attachment,
                title,
                LicenseText("TutorialShareWebFailed"),
                LicenseText("ExportAfterDowngrade"),
                _lifetimeCancellation.Token,
                () => IsCurrentProjectAction(navigation));
            if (!_windowClosed)
            {
                _sharedTutorialPages.Add(attachment);
                handedOff = true;
            }
        }
        catch (OperationCanceledException)
            when (!IsCurrentProjectAction(navigation)
                || _lifetimeCancellation.IsCancellationRequested)
        {
            // Cancellation is swallowed only when the project changed or the window lifetime
            // ended; any other cancellation propagates after the finally block disposes the
            // attachment.
            return;
        }
        finally
        {
            if (!handedOff)
            {
                attachment.Dispose();
            }
        }
    }

    /// <summary>
    /// Shows a progress dialog with Cancel as its only button. Work starts from Opened so the
    /// dialog is visible first, and the worker hides the dialog when it ends, which completes
    /// ShowAsync. Returns null on cancellation, navigation, failure, or if the dialog never opened.
    /// </summary>
    private async Task<TutorialWebShareAttachment?> PrepareTutorialShareWithProgressAsync(
        ExportProject project)
    {
        long navigation = _projectNavigationRevision;
        ProgressBar progress = new()
        {
            IsIndeterminate = true,
            MinWidth = 340,
        };
        TextBlock phaseText = new()
        {
            Text = LicenseText("ExportPhasePreparing"),
        };
        var dialog = new ContentDialog
        {
            XamlRoot = RootLayout.XamlRoot,
            Title = LicenseText("ExportBusyTitle"),
            Content = new StackPanel
            {
                Spacing = 12,
                MinWidth = 340,
                Children =
                {
                    new TextBlock
                    {
                        Text = LicenseText("TutorialShareRecordingsTitle",
                            project.Manifest.Steps.Count, project.ScreenshotPaths.Count),
                        TextWrapping = TextWrapping.Wrap,
                    },
                    phaseText,
                    progress,
                },
            },
            IsPrimaryButtonEnabled = false,
            IsSecondaryButtonEnabled = true,
            SecondaryButtonText = LicenseText("Cancel"),
            DefaultButton = ContentDialogButton.Secondary,
        };
        // The linked source fires on window shutdown or on Cancel, so preparation sees both.
        using var cancellation = CancellationTokenSource
            .CreateLinkedTokenSource(_lifetimeCancellation.Token);
        Task<TutorialWebShareAttachment?>? startTask = null;
        dialog.Opened += (_, _) =>
        {
            dialog.SecondaryButtonClick += (_, args) =>
            {
                // Cancelling the click keeps the dialog open to show the cancelling state; the
                // worker closes it once preparation stops.
                args.Cancel = true;
                progress.IsIndeterminate = false;
                progress.Value = 0;
                dialog.IsSecondaryButtonEnabled = false;
                phaseText.TextWrapping = TextWrapping.Wrap;
                phaseText.Text = LicenseText("TutorialShareRecordingsCancelling");
                cancellation.Cancel();
            };
            startTask = StartTutorialShareAsync();
        };

        async Task<TutorialWebShareAttachment?> StartTutorialShareAsync()
        {
            // Yielding lets the Opened handler return before preparation begins.
            await Task.Yield();
            TutorialWebShareAttachment? attachment = null;
            try
            {
                // Task.Run keeps preparation off the UI thread.
                attachment = await Task.Run(() => TutorialWebShareAttachment.PrepareAsync(
                    project, _lifetimeCancellation.Token, cancellation.Token), cancellation.Token);
                // A result produced after Cancel, after navigation, or for a dialog whose root no
                // longer matches the window is treated as cancelled, so the catch below disposes
                // it.
                if (cancellation.IsCancellationRequested
                    || !IsCurrentProjectAction(navigation)
                    || !ReferenceEquals(dialog.XamlRoot, RootLayout.XamlRoot))
                {
                    throw new OperationCanceledException(cancellation.Token);
                }
                dialog.Hide();
                return attachment;
            }
            catch (OperationCanceledException)
            {
                attachment?.Dispose();
                dialog.Hide();
                return null;
            }
            catch (Exception exception) when (
                exception is ExportEntitlementChangedException
                or IOException
                or InvalidDataException
                or InvalidOperationException
                or System.Text.Json.JsonException
                or UnauthorizedAccessException)
            {
                if (attachment is not null)
                {
                    attachment.Dispose();
                    attachment = null;
                }
                // The error shows only for a live request; an entitlement change gets the
                // downgrade message instead of the exception text.
                if (!cancellation.IsCancellationRequested
                    && IsCurrentProjectAction(navigation))
                {
                    StatusText.Text = exception is ExportEntitlementChangedException
                        ? LicenseText("ExportAfterDowngrade")
                        : LicenseText("TutorialExportFailed", exception.Message);
                }
                dialog.Hide();
                return null;
            }
        }

        await dialog.ShowAsync();
        // ConfigureAwait(true) resumes on the UI context after awaiting the worker.
        return cancellation.IsCancellationRequested
            || !IsCurrentProjectAction(navigation)
            || startTask is null
                ? null
                : (await startTask.ConfigureAwait(true));
    }

    /// <summary>
    /// Disposes every handed-off page and empties the list, so a second call does nothing.
    /// </summary>
    private void DisposeSharedTutorialPages()
    {
        foreach (TutorialWebShareAttachment page in _sharedTutorialPages)
        {
            page.Dispose();
        }
        _sharedTutorialPages.Clear();
    }
}
