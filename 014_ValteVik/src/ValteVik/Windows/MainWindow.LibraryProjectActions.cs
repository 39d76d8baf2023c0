/*
 * Runs the per-project actions of the library screen: the notice about interrupted drafts, the
 * context menu for a project row, and pin, rename, duplicate, export, finish-draft and delete.
 * Most single-project actions go through RunLibraryProjectActionAsync, which checks
 * CanUpdateLibraryProject, sets _updatingLibraryProject, runs the action and refreshes the library
 * when the action reports a change or fails. The window-level flags _updatingLibraryProject,
 * _deletingLibraryProjects, _openingLibraryProject and _licenseDialogOpen are shared state, and
 * they block one another. Menu items check these flags again each time the menu opens, because the
 * flags can change after the menu is built.
 */
using Microsoft.UI.Xaml;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Project;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ValteVik.Windows;

public partial class MainWindow
{
    /// <summary>
    /// Maps each Drive connection error kind to localized text. The guarded Unknown arm must come
    /// before the plain Unknown arm: when _googleDrive.IsAvailable it gives the response-error
    /// text, otherwise the settings-unavailable text. For ApiFailed a missing status code is shown
    /// as 0. Any kind not listed falls through to the authorization text.
    /// </summary>
    private string GoogleDriveErrorText(GoogleDriveConnectionException error) =>
        error.Error switch
        {
            GoogleDriveConnectionError.MissingConfiguration => LicenseText("DriveErrorConfiguration"),
            GoogleDriveConnectionError.NotConnected => LicenseText("DriveErrorNotConnected"),
            GoogleDriveConnectionError.CallbackFailed => LicenseText("DriveErrorCallback"),
            GoogleDriveConnectionError.ApiFailed => LicenseText("DriveErrorHttp", error.StatusCode ?? 0),
            GoogleDriveConnectionError.Expired => LicenseText("DriveErrorExpired"),
            GoogleDriveConnectionError.AccountChanged => LicenseText("DriveErrorAccountChanged"),
            GoogleDriveConnectionError.UploadUrlUnavailable => LicenseText("DriveErrorUploadUrl"),
            GoogleDriveConnectionError.DuplicateName => LicenseText("DriveErrorDuplicate"),
            GoogleDriveConnectionError.DocumentUnavailable => LicenseText("DriveDocumentUnavailable"),
            GoogleDriveConnectionError.TutorialUnavailable => LicenseText("DriveTutorialUnavailable"),
            GoogleDriveConnectionError.DocumentNotUploaded => LicenseText("DriveDocumentUnconfirmed"),
            GoogleDriveConnectionError.Unknown when _googleDrive.IsAvailable =>
                LicenseText("DriveErrorResponse"),
            GoogleDriveConnectionError.Unknown => LicenseText("DriveSettingsUnavailable"),
            GoogleDriveConnectionError.InvalidResponse => LicenseText("DriveErrorResponse"),
            _ => LicenseText("DriveErrorAuthorization")
        };

    /// <summary>
    /// True only for exception types from file access, permissions, decryption, bad data or JSON
    /// parsing. Any other exception type gives false, so callers can tell these failures apart from
    /// the rest.
    /// </summary>
    private static bool IsDriveCredentialError(Exception error) =>
        error is System.IO.IOException
            or System.IO.InvalidDataException
            or UnauthorizedAccessException
            or System.Security.Cryptography.CryptographicException
            or System.Text.Json.JsonException;

    /// <summary>
    /// Sets the notice's fixed captions once. The message text is filled in later by
    /// UpdateInterruptedDraftNotice.
    /// </summary>
    private void InitializeInterruptedDraftNotice()
    {
        InterruptedDraftTitle.Text = LicenseText("LibraryDraftTitle");
        OpenInterruptedDraftButton.Content = LicenseText("LibraryDraftOpen");
        DismissInterruptedDraftButton.Content = LicenseText("LibraryDraftDismiss");
    }

    /// <summary>
    /// Unfinished projects count as interrupted drafts unless they belong to the capture session
    /// now running. When no session is active, every unfinished project counts.
    /// </summary>
    private bool IsInterruptedDraft(ProjectLibraryItem project) =>
        !project.IsFinished && project.Id != _activeSessionID;

    /// <summary>
    /// Pairs the draft's step count with its last step id. The same pair goes to ShouldShow when
    /// the notice is built and to DismissAsync when it is dismissed.
    /// </summary>
    private static ValteVik.Windows.Settings.InterruptedDraftFingerprint DraftFingerprint(
        ProjectLibraryItem project) => new(
            project.StepTitles.Count,
            project.LastStepId);

    private void UpdateInterruptedDraftNotice()
    {
        // No drafts are listed while the screenshot library or edit mode is showing. Otherwise
        // unfinished drafts that the notice store still allows are listed newest first.
        var drafts = ShowingScreenshotLibrary || _editingLibrary
            ? Array.Empty<ProjectLibraryItem>()
            : _librarySnapshot.Projects
                .Where(project => IsInterruptedDraft(project) &&
                    _interruptedDraftNotices.ShouldShow(project.Id, DraftFingerprint(project)))
                .OrderByDescending(project => project.CreatedAt)
                .ToArray();
        // Keeps exactly the drafts on display, so the Open and Dismiss buttons act on what the
        // user sees.
        _shownInterruptedDrafts = drafts;
        InterruptedDraftNotice.Visibility = drafts.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        if (drafts.Length == 0) return;

        // With one draft the message names it and gives its capture step count. With two or more
        // it gives only the number of drafts.
        InterruptedDraftMessage.Text = drafts.Length == 1
            ? LicenseText("LibraryDraftOne", drafts[0].Name, drafts[0].CaptureStepCount)
            : LicenseText("LibraryDraftMany", drafts.Length);
        // The Dismiss button stays disabled while a dismissal is still being written.
        DismissInterruptedDraftButton.IsEnabled = !_dismissingInterruptedDraftNotice;
    }

    private async void OpenInterruptedDraft_Click(object sender, RoutedEventArgs args)
    {
        // Opens only the newest draft shown. The draft is checked again because a capture session
        // may have started since the notice was built.
        var draft = _shownInterruptedDrafts.FirstOrDefault();
        if (draft is not null && IsInterruptedDraft(draft))
            await OpenLibraryProjectAsync(draft, null, true);
    }

    private async void DismissInterruptedDraft_Click(object sender, RoutedEventArgs args)
    {
        // Ignores repeated clicks while a dismissal runs, and does nothing when no drafts are
        // shown.
        if (_dismissingInterruptedDraftNotice || _shownInterruptedDrafts.Length == 0) return;
        // Copies the list first, because the next update replaces _shownInterruptedDrafts.
        var drafts = _shownInterruptedDrafts;
        // Setting the flag before the update disables the Dismiss button during the save.
        _dismissingInterruptedDraftNotice = true;
        UpdateInterruptedDraftNotice();
        try
        {
            // Drafts that became the active session since the notice was shown are left out of the
            // dismissal.
            await _interruptedDraftNotices.DismissAsync(
                drafts.Where(IsInterruptedDraft)
                    .Select(project => new KeyValuePair<Guid, ValteVik.Windows.Settings.InterruptedDraftFingerprint>(
                        project.Id, DraftFingerprint(project))),
                _lifetimeCancellation.Token);
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
        }
        catch (Exception error) when (error is System.IO.IOException or UnauthorizedAccessException)
        {
            // Only file and permission errors are caught here. They are shown in the status bar,
            // and only while the window is still open.
            if (!_windowClosed) StatusText.Text = LicenseText("LibraryDraftNoticeFailed");
        }
        finally
        {
            // Clears the flag and rebuilds the notice after success or failure, so the button is
            // enabled again and dismissed drafts disappear.
            _dismissingInterruptedDraftNotice = false;
            if (!_windowClosed) UpdateInterruptedDraftNotice();
        }
    }

    /// <summary>
    /// Returns true on success so the library refreshes. A false result from the library and a
    /// missing-capture exception both become IOExceptions with localized messages.
    /// RunLibraryProjectActionAsync then shows that message in its failure text and refreshes.
    /// </summary>
    private Task MarkInterruptedDraftFinishedAsync(ProjectLibraryRow row) =>
        RunLibraryProjectActionAsync(row, "LibraryDraftFinishFailed", async () =>
        {
            // A false result means the draft changed before it could be marked finished.
            try
            {
                if (!await _projectLibrary.MarkInterruptedDraftFinishedAsync(
                        row.Project,
                        _lifetimeCancellation.Token))
                    throw new System.IO.IOException(LicenseText("LibraryDraftChanged"));
            }
            catch (InterruptedCaptureUnavailableException error)
            {
                // The original exception is kept as the inner exception while the user sees the
                // no-recoverable-content text.
                throw new System.IO.IOException(
                    LicenseText("LibraryDraftNoRecoverableContent"),
                    error);
            }
            // Reached only when the library accepted the change.
            return true;
        });

    /// <summary>
    /// Builds a new menu for one row. In edit mode it holds only Reveal and Delete. Otherwise the
    /// order is Open, Video edit (optional), Pin, Rename, Duplicate, Export, tag items, the
    /// optional finish-draft section, then Reveal and Delete. Enabled states are set in Opening
    /// handlers, so they reflect the flags at the moment the menu appears.
    /// </summary>
    private Microsoft.UI.Xaml.Controls.MenuFlyout CreateLibraryProjectMenu(ProjectLibraryRow row)
    {
        var flyout = new Microsoft.UI.Xaml.Controls.MenuFlyout();
        if (!_editingLibrary)
        {
            var open = new Microsoft.UI.Xaml.Controls.MenuFlyoutItem
            {
                Text = LicenseText("LibraryOpenEditor")
            };
            // Opening goes through OpenVisibleLibraryProjectAsync with the row, so the action uses
            // the row's current visible project.
            open.Click += async (_, _) => await OpenVisibleLibraryProjectAsync(row);

            // Pin is created here but added after the optional video item, so it appears below it.
            var pin = new Microsoft.UI.Xaml.Controls.MenuFlyoutItem { Text = row.PinLabel };
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetAutomationId(
                pin, "LibraryPinAction");
            pin.Click += async (_, _) => await ToggleLibraryPinAsync(row);
            flyout.Items.Add(open);
            // Video editing is offered only for projects that have a recording and are not the
            // capture session now running.
            if (row.Project.HasRecording && row.Project.Id != _activeSessionID)
            {
                var video = new Microsoft.UI.Xaml.Controls.MenuFlyoutItem
                {
                    Text = LicenseText("LibraryEditVideo"),
                    Icon = new Microsoft.UI.Xaml.Controls.SymbolIcon(
                        Microsoft.UI.Xaml.Controls.Symbol.Video)
                };
                video.Click += async (_, _) => await OpenVisibleLibraryProjectAsync(
                    row,
                    ProjectEditorWorkspace.Video);
                flyout.Items.Add(video);
                // Video uses the looser CanManageLibraryProjects check, so it does not need the
                // per-row update conditions.
                flyout.Opening += (_, _) => video.IsEnabled = CanManageLibraryProjects();
            }

            var rename = new Microsoft.UI.Xaml.Controls.MenuFlyoutItem
            {
                Text = LicenseText("LibraryRenameMenu")
            };
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetAutomationId(
                rename, "LibraryRenameAction");
            rename.Click += async (_, _) => await RenameLibraryProjectAsync(row);
            flyout.Items.Add(pin);
            flyout.Items.Add(rename);

            var duplicate = new Microsoft.UI.Xaml.Controls.MenuFlyoutItem
            {
                Text = LicenseText("LibraryDuplicate")
            };
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetAutomationId(
                duplicate, "LibraryDuplicateProject");
            duplicate.Click += async (_, _) => await DuplicateLibraryProjectAsync(row);
            flyout.Items.Add(duplicate);

            var export = new Microsoft.UI.Xaml.Controls.MenuFlyoutItem
            {
                Text = LicenseText("LibraryExportPackage")
            };
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetAutomationId(
                export, "LibraryExportProjectPackage");
            export.Click += async (_, _) => await ExportLibraryProjectPackageAsync(row);
            flyout.Items.Add(export);
            flyout.Items.Add(new Microsoft.UI.Xaml.Controls.MenuFlyoutSeparator());
            // Tag items sit between the export separator and the finish-draft section.
            AddLibraryTagMenuItems(flyout, row);

            // Only unfinished projects outside the active session get the finish-draft entry.
            if (IsInterruptedDraft(row.Project))
            {
                flyout.Items.Add(new Microsoft.UI.Xaml.Controls.MenuFlyoutSeparator());
                var finish = new Microsoft.UI.Xaml.Controls.MenuFlyoutItem
                {
                    Text = LicenseText("LibraryDraftMarkFinished")
                };
                Microsoft.UI.Xaml.Automation.AutomationProperties.SetAutomationId(
                    finish, "LibraryFinishInterruptedDraft");
                // Without a recording, the tooltip explains the recovery limits before the user
                // tries to finish the draft.
                if (!row.Project.HasRecording)
                    Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(
                        finish,
                        LicenseText("LibraryDraftRecoveryHint"));
                finish.Click += async (_, _) => await MarkInterruptedDraftFinishedAsync(row);
                flyout.Items.Add(finish);
                // Finishing goes through RunLibraryProjectActionAsync, so it is enabled under the
                // same CanUpdateLibraryProject rule that action checks.
                flyout.Opening += (_, _) => finish.IsEnabled = CanUpdateLibraryProject(row);
            }
            flyout.Items.Add(new Microsoft.UI.Xaml.Controls.MenuFlyoutSeparator());
            flyout.Opening += (_, _) =>
            {
                // Open needs only that no open, update or delete is in progress. The stricter
                // per-row update rule does not apply to it.
                open.IsEnabled = !_openingLibraryProject && !_openingProjectFromPicker &&
                    !_updatingLibraryProject && !_deletingLibraryProjects;
                pin.IsEnabled = CanUpdateLibraryProject(row);
                // Rename also waits until no other dialog is open, because it shows its own prompt
                // dialog.
                rename.IsEnabled = CanUpdateLibraryProject(row) && !_licenseDialogOpen;
                duplicate.IsEnabled = CanUpdateLibraryProject(row);
                export.IsEnabled = CanUpdateLibraryProject(row);
            };
        }
        // Reveal is added in every mode and has no enable check.
        var reveal = new Microsoft.UI.Xaml.Controls.MenuFlyoutItem
        {
            Text = LicenseText("LibraryReveal")
        };
        reveal.Click += async (_, _) => await RevealLibraryProjectAsync(row);
        flyout.Items.Add(reveal);

        var delete = new Microsoft.UI.Xaml.Controls.MenuFlyoutItem
        {
            Text = LicenseText("LibraryDelete")
        };
        delete.Click += async (_, _) => await ConfirmLibraryDeletionAsync(row);
        // Delete is enabled when library management is idle and the library panel is visible.
        flyout.Opening += (_, _) => delete.IsEnabled = CanManageLibraryProjects();
        flyout.Items.Add(delete);
        return flyout;
    }

    /// <summary>
    /// Walks up the visual tree from the event source. It returns true if a button is reached
    /// before the row's list or grid container, and false if the container or the tree root comes
    /// first. For example, a tap on a pin button inside a row template finds ButtonBase first and
    /// gives true, while a tap on the row's text reaches ListViewItem and gives false.
    /// </summary>
    private static bool OriginatesFromRowButton(DependencyObject source)
    {
        for (var current = source as UIElement; current is not null; current =
            Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(current) as UIElement)
        {
            if (current is Microsoft.UI.Xaml.Controls.ListViewItem or Microsoft.UI.Xaml.Controls.GridViewItem)
                return false;
            if (current is Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)
                return true;
        }
        return false;
    }

    private async void ProjectPinButton_Click(object sender, RoutedEventArgs e)
    {
        // Only senders whose DataContext is a project row are handled. Any other sender is
        // ignored.
        if (sender is Microsoft.UI.Xaml.FrameworkElement { DataContext: ProjectLibraryRow row })
            await ToggleLibraryPinAsync(row);
    }

    /// <summary>
    /// Idle means no delete, open, picker open or update is running and the window has not closed.
    /// </summary>
    private bool IsProjectNavigationIdle() =>
        !_deletingLibraryProjects && !_openingLibraryProject && !_openingProjectFromPicker &&
        !_updatingLibraryProject && !_windowClosed;

    private bool CanManageLibraryProjects() =>
        IsProjectNavigationIdle() && LibraryPanel.Visibility == Visibility.Visible;

    /// <summary>
    /// All of these must hold: not in edit mode, the open-project button enabled, the row not the
    /// active capture session, no project open in the editor, and the row still resolving to a
    /// visible project. RunLibraryProjectActionAsync checks this, so every wrapped action is
    /// refused while a project is open.
    /// </summary>
    private bool CanUpdateLibraryProject(ProjectLibraryRow row) =>
        CanManageLibraryProjects() && !_editingLibrary &&
        OpenProjectButton.IsEnabled && row.Project.Id != _activeSessionID &&
        _openedProject is null && VisibleLibraryProject(row) is not null;

    /// <summary>
    /// Gathers ids that deletion must skip: the running session, the project open in the editor,
    /// projects with post-capture media work, and projects with pending redaction scans. The set is
    /// rebuilt on each call.
    /// </summary>
    private IReadOnlySet<Guid> BusyLibraryProjectIds()
    {
        var ids = new HashSet<Guid>();
        if (_activeSessionID is { } sessionID) ids.Add(sessionID);
        if (_openedProject is { } opened) ids.Add(opened.Manifest.Id);
        ids.UnionWith(_postCaptureMediaWork);
        ids.UnionWith(_pendingRedactionScans.Keys);
        return ids;
    }

    /// <summary>
    /// Sets the opposite of the row's cached pinned state and then refreshes. A quick second toggle
    /// is blocked by the update flag until the refresh ends.
    /// </summary>
    private Task ToggleLibraryPinAsync(ProjectLibraryRow row) =>
        RunLibraryProjectActionAsync(row, "LibraryPinFailed", async () =>
        {
            await _projectLibrary.SetPinnedAsync(
                row.Project, !row.Project.IsPinned, _lifetimeCancellation.Token);
            return true;
        });

    private Task RenameLibraryProjectAsync(ProjectLibraryRow row)
    {
        // Does nothing while another dialog is open, because the prompt would be refused anyway.
        if (_licenseDialogOpen) return Task.CompletedTask;
        return RunLibraryProjectActionAsync(row, "LibraryRenameFailed", async () =>
        {
            // Looks up the row's current visible project again, because the row may be stale. If
            // it is gone, the action stops without a refresh.
            var current = VisibleLibraryProject(row);
            if (current is null) return false;
            var trimmed = await PromptForLibraryTextAsync(
                "LibraryRenameTitle",
                "LibraryRenameName",
                "LibraryRenameConfirm",
                current.Name ?? string.Empty);
            // A null result means the user cancelled or no prompt could be shown. Returning false
            // skips the refresh.
            if (trimmed is null) return false;

            try
            {
                // If the name changed underneath, a status message is shown instead of an error.
                // The refresh still runs so the row shows the current name.
                await _projectLibrary.RenameAsync(
                    current.Project, trimmed, _lifetimeCancellation.Token);
            }
            catch (ProjectLibraryNameChangedException)
            {
                if (!_windowClosed) StatusText.Text = LicenseText("LibraryRenameChanged");
            }
            return true;
        });
    }

    /// <summary>
    /// Returns null when another dialog is open or the window content has no XamlRoot. Otherwise it
    /// shows a modal text prompt and returns the trimmed text only after a valid confirm.
    /// </summary>
    private async Task<string?> PromptForLibraryTextAsync(
        string titleKey,
        string fieldKey,
        string confirmKey,
        string initialText,
        string? descriptionKey = null)
    {
        if (_licenseDialogOpen || ((XamlRoot?)null ?? Content.XamlRoot) is not { } root) return null;
        // MaxLength limits typing to 160 characters. The real limit is checked against
        // ProjectManifestValidator.MaximumNameLength on confirm.
        var input = new Microsoft.UI.Xaml.Controls.TextBox
        {
            Header = LicenseText(fieldKey),
            Text = initialText,
            TextWrapping = TextWrapping.Wrap,
            MaxLength = 160
        };
        var error = new Microsoft.UI.Xaml.Controls.TextBlock
        {
            Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                Microsoft.UI.Colors.Red),
            TextWrapping = TextWrapping.Wrap,
            Visibility = Visibility.Collapsed
        };
        var content = new Microsoft.UI.Xaml.Controls.StackPanel
        {
            Spacing = 16,
            Width = 420
        };
        // The optional description is capped at four lines within the 420-pixel panel width.
        if (descriptionKey is not null)
            content.Children.Add(new Microsoft.UI.Xaml.Controls.TextBlock
            {
                Text = LicenseText(descriptionKey),
                TextWrapping = TextWrapping.Wrap,
                MaxLines = 4,
                MaxWidth = 420,
                Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                    Microsoft.UI.Colors.Gray)
            });
        content.Children.Add(input);
        content.Children.Add(error);
        var dialog = new Microsoft.UI.Xaml.Controls.ContentDialog
        {
            Title = LicenseText(titleKey),
            Content = content,
            PrimaryButtonText = LicenseText(confirmKey),
            CloseButtonText = LicenseText("LicenseCancel"),
            DefaultButton = Microsoft.UI.Xaml.Controls.ContentDialogButton.Primary,
            XamlRoot = root,
            MaxWidth = 464
        };
        // Stays null unless the confirm handler accepts the text, so closing with Cancel returns
        // null.
        string? value = null;
        dialog.PrimaryButtonClick += (sender, arguments) =>
        {
            var trimmed = input.Text.Trim();
            // Whitespace-only input trims to length 0 and is rejected. Text longer than the
            // maximum name length is rejected too. Cancelling the click keeps the dialog open with
            // the error shown.
            if (trimmed.Length is 0 or > ProjectManifestValidator.MaximumNameLength)
            {
                arguments.Cancel = true;
                error.Text = LicenseText("LibraryRenameInvalid");
                error.Visibility = Visibility.Visible;
                return;
            }
            value = trimmed;
        };
        // The shared dialog flag is held for the whole ShowAsync call and cleared in finally, even
        // if showing the dialog throws.
        _licenseDialogOpen = true;
        try
        {
            await dialog.ShowAsync();
        }
        finally
        {
            _licenseDialogOpen = false;
        }
        return value;
    }

    /// <summary>
    /// Reads the name template and culture first, then reads the source project. The recovery
    /// review runs on the thread pool under the lifetime token. When a review is needed, the user
    /// must confirm it first. Declining, or a window that closed meanwhile, returns false with no
    /// refresh.
    /// </summary>
    private Task DuplicateLibraryProjectAsync(ProjectLibraryRow row) =>
        RunLibraryProjectActionAsync(row, "LibraryDuplicateFailed", async () =>
        {
            var template = ReadLocalizedTemplate("LibraryDuplicateName");
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            try
            {
                var token = _lifetimeCancellation.Token;
                var source = await _projectLibrary.ReadItemAsync(row.Project, token);
                var review = await Task.Run(
                    () => ProjectPackageExporter.ReviewRecovery(source),
                    token);
                if (_windowClosed ||
                    (review is not null && !await ConfirmRecoveredGuideAsync(source, false)))
                    return false;
                // The generated copy name puts the source name into the localized template,
                // formatted with the culture captured above.
                await _projectLibrary.DuplicateAsync(
                    row.Project,
                    source,
                    name => string.Format(culture, template, name),
                    review,
                    token);
            }
            catch (ProjectPackageSourceChangedException)
            {
                // A source that changed during duplication gives a status message, and the refresh
                // after it shows the library's current state.
                if (!_windowClosed)
                    StatusText.Text = LicenseText("LibraryDuplicateSourceChanged");
            }
            return true;
        });

    /// <summary>
    /// Returns false because a successful export leaves the library unchanged, so no refresh is
    /// needed. A thrown failure still refreshes through the wrapper.
    /// </summary>
    private Task ExportLibraryProjectPackageAsync(ProjectLibraryRow row) =>
        RunLibraryProjectActionAsync(row, "LibraryPackageFailed", async () =>
        {
            var project = await _projectLibrary.ReadItemAsync(
                row.Project, _lifetimeCancellation.Token);
            await SaveProjectPackageAsync(project, false);
            return false;
        });

    /// <summary>
    /// Shared wrapper for single-project actions. The action's bool result decides whether the
    /// library is refreshed after success.
    /// </summary>
    private async Task RunLibraryProjectActionAsync(
        ProjectLibraryRow row,
        string failureKey,
        Func<Task<bool>> action)
    {
        // Returns silently when the row cannot be updated now, for example while another action
        // holds the update flag.
        if (!CanUpdateLibraryProject(row)) return;
        // Setting this flag makes IsProjectNavigationIdle false, which disables every row's
        // actions until this one finishes.
        _updatingLibraryProject = true;
        try
        {
            // The refresh runs while the update flag is still set, so no other action can start
            // during it.
            if (await action() && !_windowClosed) await RefreshProjectLibraryAsync();
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
        }
        catch (Exception error)
        {
            // After an error the library is refreshed to show what actually changed. The message
            // appears only while the library panel is visible.
            if (!_windowClosed)
            {
                if (LibraryPanel.Visibility == Visibility.Visible)
                    StatusText.Text = LicenseText(failureKey, error.Message);
                await RefreshProjectLibraryAsync();
            }
        }
        finally
        {
            // Cleared in finally so a failed action cannot leave the library locked.
            _updatingLibraryProject = false;
        }
    }

    /// <summary>
    /// The toolbar delete button only works in edit mode. It trashes screenshots or deletes
    /// projects, depending on which library is showing.
    /// </summary>
    private async void LibraryDeleteButton_Click(object sender, RoutedEventArgs args)
    {
        if (!_editingLibrary) return;
        if (ShowingScreenshotLibrary) await ConfirmScreenshotTrashAsync();
        else await ConfirmLibraryDeletionAsync();
    }

    /// <summary>
    /// With no context row, the targets are the selected rows in edit mode. With a context row, it
    /// is the only target, and only if it belongs to the current project library.
    /// </summary>
    private async Task ConfirmLibraryDeletionAsync(ProjectLibraryRow? contextRow = null)
    {
        var targets = contextRow is null
            ? _editingLibrary
                ? _selectedLibraryRows.ToArray()
                : Array.Empty<ProjectLibraryRow>()
            : ReferenceEquals(contextRow.Library, _projectLibrary)
                ? new[] { contextRow }
                : Array.Empty<ProjectLibraryRow>();
        // Stops when there is nothing to delete, when another dialog is open, or when there is no
        // XamlRoot to show the confirmation on.
        if (targets.Length == 0 || _licenseDialogOpen ||
            ((XamlRoot?)null ?? Content.XamlRoot) is not { } root) return;

        // A project is counted once for each category that matches it, and guideCount is what
        // remains after subtracting the recording and draft counts.
        var recordingCount = targets.Count(target => target.Project.HasRecording);
        var unresolvedRecordingCount =
            targets.Count(target => target.Project.RequiresRecoveryReview);
        var disposableDraftCount =
            targets.Count(target => IsInterruptedDraft(target.Project));
        var guideCount = targets.Length - recordingCount - disposableDraftCount;
        // If any target still needs a recovery review, the delete becomes permanent and the
        // message switches to the recovery texts.
        var permanentReview = unresolvedRecordingCount > 0;
        string message;
        if (!permanentReview)
        {
            // The detail wording depends on whether this localized summary equals the English text
            // built below. For one target that text is "Delete 1 item?" and for two it is "Delete
            // 2 items?".
            var total = LicenseText("LibraryDeleteSummary", targets.Length);
            const string recordingLine = "video.mp4, optional .webm, original .mp4 exports, and metadata";
            const string guideLine = "the guide package (.json and screenshots) plus optional imported videos and metadata";
            var totalInEnglish = "Delete " + targets.Length +
                (targets.Length == 1 ? " item?" : " items?");
            if (totalInEnglish.Equals(total, StringComparison.Ordinal))
            {
                var details = new List<string>(3);
                if (guideCount > 0)
                    details.Add(guideCount + " " +
                        LicenseText(guideCount == 1 ? "LibraryType" : "LibraryTypes") +
                        ": " + (disposableDraftCount > 0 ? guideLine : "the .json guide and screenshots"));
                if (recordingCount > 0)
                    details.Add(recordingCount + " " +
                        LicenseText(recordingCount == 1 ? "LibraryVideo" : "LibraryVideos") +
                        ": " + recordingLine);
                if (disposableDraftCount > 0)
                    details.Add(disposableDraftCount + " " +
                        LicenseText(
                            disposableDraftCount == 1 ? "LibraryDraft" : "LibraryDrafts") +
                        ": " + guideLine);
                var detailLines = string.Join(Environment.NewLine, details.Select(
                    detail => "• " + detail));
                // Layout: summary, one bullet per non-empty category, the media-versions note, a
                // blank line, then the trash text and the hint.
                message = total + Environment.NewLine + detailLines +
                    Environment.NewLine + LicenseText("LibraryDetailsMediaVersions") +
                    Environment.NewLine + Environment.NewLine + LicenseText("LibraryMoveToTrash") + " " +
                    LicenseText("LibraryDeleteHint");
            }
            else
            {
                // This branch builds the whole message in English with singular and plural forms,
                // followed by the localized hint.
                var lines = new List<string>(3);
                if (guideCount > 0)
                    lines.Add(guideCount == 1
                        ? "• 1 guide: the .json guide and screenshots"
                        : $"• {guideCount} guides: the .json guide and screenshots");
                if (recordingCount > 0)
                    lines.Add(recordingCount == 1
                        ? "• 1 video: video.mp4, optional .webm, original .mp4 exports, and metadata"
                        : $"• {recordingCount} videos: video.mp4, optional .webm, original .mp4 exports, and metadata");
                if (disposableDraftCount > 0)
                    lines.Add(disposableDraftCount == 1
                        ? "• 1 draft: guide data plus any recording"
                        : $"• {disposableDraftCount} drafts: guide data plus any recording");
                message =
                    $"Delete {targets.Length} {(targets.Length == 1 ? "item" : "items")}?{Environment.NewLine}" +
                    string.Join(Environment.NewLine, lines) +
                    $"{Environment.NewLine}Media versions (proofread, redacted, narrated, and rendered exports) are included.{Environment.NewLine}{Environment.NewLine}" +
                    "Move to Trash. " +
                    LicenseText("LibraryDeleteHint");
            }
        }
        else if (targets.Count(target => target.Project.RecoveryProofReadMayBeUnsaved) ==
                unresolvedRecordingCount)
        {
            // Uses the recovery-draft text when every target needing review may have an unsaved
            // proofread. Otherwise the affected-items text is used. Both end with the
            // permanent-delete text and the hint.
            message = LicenseText("LibraryDeleteRecoveryDraft", unresolvedRecordingCount) +
                    $"{Environment.NewLine}{Environment.NewLine}" +
                    LicenseText("LibraryPermanentDelete") + " " +
                    LicenseText("LibraryDeleteHint");
        }
        else
            message = LicenseText("LibraryDeleteAffected", unresolvedRecordingCount) +
                    $"{Environment.NewLine}{Environment.NewLine}" +
                    LicenseText("LibraryPermanentDelete") + " " +
                    LicenseText("LibraryDeleteHint");

        // Marks a dialog as open so rename and other prompts are refused while this confirmation
        // shows.
        _licenseDialogOpen = true;
        try
        {
            // Close is the default button, so pressing Enter cancels. The primary label says
            // whether the items go to Trash or are deleted for good.
            var dialog = new Microsoft.UI.Xaml.Controls.ContentDialog
            {
                XamlRoot = root,
                Title = LicenseText("LibraryDeleteTitle"),
                Content = new Microsoft.UI.Xaml.Controls.TextBlock
                {
                    Text = message,
                    TextWrapping = TextWrapping.Wrap
                },
                PrimaryButtonText = LicenseText(permanentReview
                    ? "LibraryPermanentDelete"
                    : "LibraryMoveToTrash"),
                CloseButtonText = LicenseText("LicenseCancel"),
                DefaultButton = Microsoft.UI.Xaml.Controls.ContentDialogButton.Close,
                MaxWidth = 480
            };
            // Any result other than the primary button, or a window shutting down, ends the
            // operation with nothing deleted.
            if (await dialog.ShowAsync() !=
                    Microsoft.UI.Xaml.Controls.ContentDialogResult.Primary ||
                IsCancellationRequested())
                return;
        }
        finally
        {
            _licenseDialogOpen = false;
        }

        // Deletion runs after the dialog flag is cleared and skips busy projects. A move to Trash
        // gets no cancellation token; a permanent delete (recovery review) runs under the window's
        // lifetime token.
        ProjectLibraryDeletionResult result;
        // Blocks opening, updating and further deletes until the deletion returns.
        _deletingLibraryProjects = true;
        try
        {
            // Busy ids are gathered only now, after the dialog, so projects that became busy while
            // it was open are skipped too.
            result = permanentReview
                ? await new ProjectDeletion
                {
                    owner = this,
                    projects = targets.Select(target => target.Project).ToArray(),
                    busy = BusyLibraryProjectIds()
                }.DeleteAsync()
                : await _projectLibrary.DeleteAsync(targets.Select(target => target.Project),
                    BusyLibraryProjectIds(), moveToTrash: true);
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
            // On shutdown cancellation, the result dialog and the library refresh are both
            // skipped.
            return;
        }
        finally
        {
            _deletingLibraryProjects = false;
        }
        // Runs after the flag is cleared, so the refresh inside the result handling is not blocked
        // by the delete state.
        await ShowLibraryDeletionResultAsync(result);
    }

    /// <summary>
    /// Reports the outcome and then the per-project report. The library is refreshed in the finally
    /// block, so it also happens when no XamlRoot was available.
    /// </summary>
    private async Task ShowLibraryDeletionResultAsync(ProjectLibraryDeletionResult result)
    {
        try
        {
            if (!IsCancellationRequested() && ((XamlRoot?)null ?? Content.XamlRoot) is { } root)
            {
                // Moved means the items went somewhere they can be restored from. Otherwise the
                // recovery-folder notice is shown.
                var disposition = result.Moved
                    ? LicenseText("LibraryDeletedBecause")
                    : LicenseText("LibraryRecoveryFolderNotice");
                // The destination is named only when exactly one manifest was deleted, the result
                // gives a destination name, and the items were moved. Every other case keeps the
                // generic trash notice.
                var location = LicenseText("LibraryTrashNotice");
                if (result.DeletedManifestIds.Count == 1 &&
                    result.DestinationName is not null)
                    location = result.Moved
                        ? LicenseText("LibraryMovedToNamed", result.DestinationName)
                        : LicenseText("LibraryTrashNotice");
                // Held for the result dialog so no other prompt opens over it.
                _licenseDialogOpen = true;
                try
                {
                    await new Microsoft.UI.Xaml.Controls.ContentDialog
                    {
                        XamlRoot = root,
                        Title = LicenseText("LibraryDeleted"),
                        // A permanent delete has no place to find or restore the items.
                        Content = result.Moved
                            ? disposition + Environment.NewLine + location + Environment.NewLine +
                                LicenseText("LibraryRestoreNotice")
                            : disposition,
                        CloseButtonText = LicenseText("LicenseCancel"),
                        DefaultButton = Microsoft.UI.Xaml.Controls.ContentDialogButton.Close
                    }.ShowAsync();
                }
                finally
                {
                    // Cleared before the follow-up report, which can show further dialogs.
                    _licenseDialogOpen = false;
                }
                // Projects that were busy, failed or left cleanup behind are reported after it.
                await ShowLibraryDeleteReport(result);
            }
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
        }
        finally
        {
            // Skipped only when the window is shutting down. Success, failure and a missing
            // XamlRoot all refresh the library.
            if (!IsCancellationRequested()) await RefreshProjectLibraryAsync();
        }
    }

    /// <summary>
    /// Gives the manifest path for a screenshot card or a project row, and null for any other item
    /// or for null.
    /// </summary>
    private static string? LibraryManifestPath(object? item) => item switch
    {
        ScreenshotLibraryCard card => card.Item.ManifestPath,
        ProjectLibraryRow row => row.ManifestPath,
        _ => null
    };
}
