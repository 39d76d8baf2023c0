/*
 * Builds the display rows and context menus for a project's step list, and imports a shared brand
 * preset. CreateProjectStepItem turns each step entry into row data. The three menu builders
 * capture the project, row id or selection, and step order when the menu is built. Each click
 * handler then checks that this project is still current before passing an edit to
 * EditProjectStepAsync. The brand preset import checks the file's length and fingerprint, then
 * parses the file and hands the preset to the settings commit coordinator.
 */
using Microsoft.UI.Xaml;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;
using Windows.ApplicationModel.DataTransfer;
namespace ValteVik.Windows;
public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Upper bound on a brand preset's reported length; ImportBrandPresetAsync rejects any length
    /// above it and any length of zero or less.
    /// </summary>
    private const long MaxBrandPresetBytes = 7_056_042;

    /// <summary>
    /// Opens the license center with a message naming the requested reply format, passing canResume
    /// through; the bool result comes straight from ShowLicenseCenterAsync.
    /// </summary>
    private Task<bool> ShowScreenshotProFeatureAsync(
        ScreenshotReplyFormat encoding,
        Func<ExportEntitlement, bool> canResume
    ) =>
        ShowLicenseCenterAsync(
            LicenseText("ScreenshotProFeature", ScreenshotReplyFormats.Title(encoding)),
            false,
            false,
            canResume
        );

    private void CopyScreenshotPackage(DataPackage data)
    {
        Clipboard.SetContent(data);
        // Flush keeps the package available on the clipboard after the app closes, rather than
        // only while it runs.
        Clipboard.Flush();
        StatusText.Text = LicenseText("ScreenshotCopyDone");
    }

    private ProjectStepItem CreateProjectStepItem(
        OpenedProject project,
        ProjectStepListEntry entry
    )
    {
        var step = entry.Step;
        // Project notes and section titles are markers: they get indent 2, collapsed time
        // visibility and a kind label instead of a recording time.
        var isMarker =
            step.Kind is ActionKind.ProjectNote or ActionKind.SectionTitle;
        var isSection = step.Kind == ActionKind.SectionTitle;
        var title = step.Title;
        // Only markers fall back when untitled: first to the caption, then to a placeholder text.
        // For example, an untitled section captioned "Intro" shows "Intro", while a regular step
        // with an empty title stays empty.
        if (isMarker && title.Length == 0)
        {
            title = step.Caption.Length > 0
                ? step.Caption
                : LicenseText(
                    isSection
                        ? "ProjectStepUntitledSection"
                        : "ProjectStepEmptyNote"
                );
        }
        // Non-marker steps show their formatted recording time, or a no-time label when
        // RecordingTime is null.
        var kind = isMarker
            ? LicenseText(
                isSection
                    ? "ProjectStepSectionKind"
                    : "ProjectStepNoteKind"
            )
            : step.RecordingTime is { } time
                ? FormatTime(time)
                : LicenseText("ProjectStepNoRecordingTime");
        // The raw Title and Caption travel alongside the computed display title. The ordinal is
        // empty when the entry has none, and the screenshot path is the default value when the
        // project has no path for this step id.
        return new ProjectStepItem(
            step.Id,
            entry.Ordinal?.ToString(CultureInfo.CurrentCulture) ?? string.Empty,
            step.Title,
            step.Caption,
            title,
            isMarker ? 2 : 0,
            isMarker ? Visibility.Collapsed : Visibility.Visible,
            kind,
            step.RecordingTime,
            project.ScreenshotPaths.GetValueOrDefault(step.Id),
            step.IsSkipped ? LicenseText("ProjectStepSkipped") : string.Empty,
            step.IsSkipped ? Visibility.Visible : Visibility.Collapsed
        );
    }

    /// <summary>
    /// When selected is null, no thumbnail id can match, so the result is null.
    /// </summary>
    private ProjectStepItem? FindThumbnail(ProjectStepItem? selected) =>
        _screenshotThumbnails.FirstOrDefault(item => item.Id == selected?.Id);

    private ProjectStepItem? FindSavedThumbnail(SavedProjectStepEdit saved) =>
        _screenshotThumbnails.FirstOrDefault(item => item.Id == saved.StepId);

    private MenuFlyout CreateProjectRowContextMenu(
        OpenedProject project,
        ProjectStepItem row,
        bool editable,
        Guid next
    )
    {
        // Hiding is offered unless the step is found and already skipped, so a step missing from
        // the manifest counts as visible.
        var hide =
            project.Manifest.Steps.FirstOrDefault(step => step.Id == row.Id)?.IsSkipped
            != true;
        var menu = new MenuFlyout();

        var hideItem = new MenuFlyoutItem
        {
            Text = LicenseText(
                hide
                    ? "ProjectStepMenuHideFromOutput"
                    : "ProjectStepMenuIncludeStep"
            ),
            IsEnabled = editable,
        };
        // hide is captured when the menu is built, so the click performs the action the item's
        // text named at that time.
        hideItem.Click += async (_, _) =>
            await RunEditAsync(
                hide
                    ? DocumentStepEdit.Skip
                    : DocumentStepEdit.Restore
            );
        menu.Items.Add(hideItem);

        var duplicateItem = new MenuFlyoutItem
        {
            Text = LicenseText("ProjectStepMenuDuplicateStep"),
            IsEnabled = editable,
        };
        duplicateItem.Click += async (_, _) =>
            await RunEditAsync(DocumentStepEdit.Duplicate);
        menu.Items.Add(duplicateItem);

        var deleteItem = new MenuFlyoutItem
        {
            Text = LicenseText("ProjectStepMenuDeleteStep"),
            IsEnabled = editable,
        };
        deleteItem.Click += async (_, _) =>
            await RunEditAsync(DocumentStepEdit.Delete);
        menu.Items.Add(deleteItem);
        menu.Items.Add(new MenuFlyoutSeparator());

        var playItem = new MenuFlyoutItem
        {
            Text = LicenseText("ProjectStepMenuOpenInPlayer"),
        };
        playItem.Click += async (_, _) =>
            await PlayProjectRecordingFromStepAsync(project, row.Id);
        menu.Items.Add(playItem);

        var change = new MenuFlyoutItem
        {
            Text = LicenseText("ProjectStepMenuRotateScreenshot"),
            IsEnabled = editable,
        };
        change.Click += async (_, _) =>
            await RunEditAsync(DocumentStepEdit.RotateScreenshot);
        menu.Items.Add(change);

        var mergeItem = new MenuFlyoutItem
        {
            Text = LicenseText("ProjectStepMenuMergeWithNext"),
            IsEnabled = editable && next != Guid.Empty,
        };
        mergeItem.Click += async (_, _) =>
        {
            // Merge passes the row and next as a two-id selection with no single target step. The
            // click checks only that the project is current, not its CreatedAt or whether the row
            // still exists.
            if (TryGetCurrentProject(project, out _))
            {
                await EditProjectStepAsync(
                    null,
                    DocumentStepEdit.MergeSelection,
                    null,
                    new HashSet<Guid> { row.Id, next }
                );
            }
        };
        menu.Items.Add(mergeItem);

        AddEditItem("ProjectStepMenuChangeImage", DocumentStepEdit.ChangeImage);
        AddEditItem("ProjectStepMenuAdjustPixelate", DocumentStepEdit.AdjustPixelate);
        AddEditItem("ProjectStepMenuAdjustRay", DocumentStepEdit.AdjustRay);

        return menu;

        // The image edit items reuse the rotate item's enabled state, which equals editable.
        void AddEditItem(string key, DocumentStepEdit edit)
        {
            var item = new MenuFlyoutItem
            {
                Text = LicenseText(key),
                IsEnabled = change.IsEnabled,
            };
            item.Click += async (_, _) => await RunEditAsync(edit);
            menu.Items.Add(item);
        }

        // Clicks do nothing when there is no current project, when its manifest CreatedAt differs
        // from the captured one, or when the row's step was removed; otherwise only this row's
        // step is edited.
        Task RunEditAsync(DocumentStepEdit edit)
        {
            if (
                !TryGetCurrentProject(project, out var currentProject)
                || currentProject.Manifest.CreatedAt != project.Manifest.CreatedAt
                || !currentProject.Manifest.Steps.Any(candidate =>
                    candidate.Id == row.Id
                )
            )
            {
                return Task.CompletedTask;
            }
            return EditProjectStepAsync(row.Id, edit, null, null);
        }
    }

    private MenuFlyout CreateProjectStepMoveMenu(OpenedProject project, Guid stepId)
    {
        var menu = new MenuFlyout();
        // An unknown step id yields an empty menu, so index below is never -1 when items are
        // added.
        if (!project.Manifest.Steps.Any(step => step.Id == stepId))
            return menu;
        // The order is a snapshot taken at build time and is sent with the move, so the edit is
        // based on the order the menu offered.
        var order = project.Manifest.Steps.Select(entry => entry.Id).ToArray();
        var index = Array.IndexOf(order, stepId);

        // A null target leaves the item disabled and without a click handler.
        void AddLocalizedItem(string key, Guid? targetId, bool afterTarget)
        {
            var item = new MenuFlyoutItem
            {
                Text = LicenseText(key),
                IsEnabled = targetId is not null && CanEditProjectSteps(),
            };
            if (targetId is { } target)
            {
                item.Click += async (_, _) =>
                {
                    // Unlike the row menu, this check does not confirm the step still exists; it
                    // only compares the project's CreatedAt.
                    if (
                        TryGetCurrentProject(project, out var currentProject)
                        && currentProject.Manifest.CreatedAt == project.Manifest.CreatedAt
                    )
                    {
                        await EditProjectStepAsync(
                            stepId,
                            DocumentStepEdit.Move,
                            new ProjectStepMove(
                                new HashSet<Guid> { stepId },
                                order,
                                target,
                                afterTarget
                            ),
                            null
                        );
                    }
                };
            }
            menu.Items.Add(item);
        }

        // Example: for order [A, B, C] and stepId B (index 1), the first item moves B before A and
        // the second moves it after C. For C (index 2), 2 + 1 is not below 3, so "after next"
        // stays disabled.
        AddLocalizedItem(
            "ProjectStepMenuMoveBeforePrevious",
            index > 0 ? order[index - 1] : null,
            false
        );
        AddLocalizedItem(
            "ProjectStepMenuMoveAfterNext",
            index >= 0 && index + 1 < order.Length ? order[index + 1] : null,
            true
        );
        return menu;
    }

    private MenuFlyout CreateProjectSelectionMenu(
        OpenedProject project,
        IReadOnlySet<Guid> selection
    )
    {
        var menu = new MenuFlyout();

        // Item text is formatted with the selection count. The captured selection set is sent as
        // the edit's target set, and a click only proceeds while batch actions are in use and the
        // project is still current.
        void AddBatchAction(string key, DocumentStepEdit edit)
        {
            var item = new MenuFlyoutItem
            {
                Text = LicenseText(key, selection.Count),
                IsEnabled = CanEditProjectSteps(),
            };
            item.Click += async (_, _) =>
            {
                if (
                    !UsingProjectStepBatchActions
                    || !TryGetCurrentProject(project, out _)
                )
                    return;
                await EditProjectStepAsync(null, edit, null, selection);
            };
            menu.Items.Add(item);
        }

        AddBatchAction("ProjectStepMenuRotateSelection", DocumentStepEdit.RotateScreenshot);
        AddBatchAction("ProjectStepMenuHideSelection", DocumentStepEdit.Skip);
        AddBatchAction("ProjectStepMenuIncludeSelection", DocumentStepEdit.Restore);
        AddBatchAction("ProjectStepMenuDeleteSelection", DocumentStepEdit.Delete);
        AddBatchAction("ProjectStepMenuPixelateSelection", DocumentStepEdit.AdjustPixelate);
        AddBatchAction("ProjectStepMenuRaysSelection", DocumentStepEdit.AdjustRay);
        AddBatchAction("ProjectStepMenuRemoveFacesSelection", DocumentStepEdit.RedactFaceRegions);
        AddBatchAction("ProjectStepMenuEnhanceSelection", DocumentStepEdit.EnhanceSelection);
        return menu;
    }

    private async Task<AppPreferences> ImportBrandPresetAsync(
        string source,
        CancellationToken cancellationToken
    )
    {
        // The team brand check runs before any file access and is also passed to
        // ApplySharedBrandAsync, which receives it as a callback.
        RequireTeamBrandPreset();
        // A null version read throws ProjectFileContentChangedException before any size check.
        var version =
            ProjectMediaVersion.Read(source)
            ?? throw new ProjectFileContentChangedException();
        if (version.Length <= 0 || version.Length > MaxBrandPresetBytes)
            throw new InvalidDataException("The brand preset file size is unsupported.");
        // The fingerprint is taken from the version just measured, and the stream is opened
        // through it. ConfigureAwait(false) means the rest of the method may continue off the UI
        // thread.
        var fingerprint = await ProjectFileFingerprint
            .CaptureAsync(source, version, cancellationToken)
            .ConfigureAwait(false);
        // The stream is disposed when the method returns, after the preset has been read and
        // applied.
        await using var stream = await fingerprint
            .OpenVerifiedAsync(source, cancellationToken)
            .ConfigureAwait(false);
        var preset = await SharedBrandPreset
            .ReadAsync(stream, cancellationToken)
            .ConfigureAwait(false);
        // The result is the preferences returned by the coordinator after it applies the preset.
        return await _settingsCommitCoordinator
            .ApplySharedBrandAsync(preset, cancellationToken, RequireTeamBrandPreset)
            .ConfigureAwait(false);
    }
}
