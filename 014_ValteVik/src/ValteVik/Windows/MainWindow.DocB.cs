using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

// Document, library and settings members the window's parts call and no part declared.
public sealed partial class MainWindow
{
    private bool _brandLogoEditInProgress;
    private bool _settingsAreDirty;

    /// <summary>Fills the click highlight inspector from the stored step; a step without a screenshot disables it.</summary>
    private void PopulateClickHighlightEditor(Guid stepId)
    {
        var step = _openedProject?.Manifest.Steps.FirstOrDefault(item => item.Id == stepId);
        var editable = step?.ScreenshotFile is not null && ProjectClickHighlight.CanShow(step);
        ClickHighlightVisibilityToggle.Visibility = editable ? Visibility.Visible : Visibility.Collapsed;
        SetClickHighlightControlsEnabled(editable && CanEditProjectSteps());
        if (!editable)
        {
            ClickHighlightSummaryText.Text = string.Empty;
            return;
        }
        ClickHighlightVisibilityToggle.IsChecked = step!.ShowsClickHighlight;
        // The limits are the ones ProjectClickHighlight.Update accepts; unset sizes show the renderer's defaults.
        var scale = Math.Max(step.ScaleFactor, 0.01);
        ClickHighlightRadiusEditor.Minimum = 6 * scale;
        ClickHighlightRadiusEditor.Maximum = 60 * scale;
        ClickHighlightLineWidthEditor.Minimum = scale;
        ClickHighlightLineWidthEditor.Maximum = 12 * scale;
        var point = ProjectClickHighlight.EffectivePoint(step)!.Value;
        ClickHighlightXEditor.Value = point.X;
        ClickHighlightYEditor.Value = point.Y;
        ClickHighlightRadiusEditor.Value = step.ClickHighlightRadius ?? 12 * scale;
        ClickHighlightLineWidthEditor.Value = step.ClickHighlightLineWidth ?? 2.25 * scale;
        var rgb = step.ClickHighlightColorHex;
        ClickHighlightColorPicker.Color = global::Windows.UI.Color.FromArgb(255, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
        ClickHighlightSummaryText.Text = LicenseText("ProjectClickHighlightMoveHelp");
    }

    /// <summary>
    /// Saves pending step text (and tags when asked) before the editor is left. A failed save asks
    /// to retry, discard or stay; true means the caller may leave.
    /// </summary>
    private async Task<bool> ResolveDocumentTextExitAsync(bool includeTags)
    {
        if (!HasProjectEditsForNavigation(includeTags)) return true;
        if (_resolvingDocumentTextExit || _windowClosed || _openedProject is not { } project) return false;
        _resolvingDocumentTextExit = true;
        _documentTextTimer.Stop();
        try
        {
            while (true)
            {
                if (includeTags) await SavePendingProjectEditsAsync(project);
                else await SaveSelectedStepAsync();
                if (_windowClosed) return false;
                if (!HasProjectEditsForNavigation(includeTags)) return true;
                if (RootLayout.XamlRoot is not { } xamlRoot) return false;
                var dialog = new ContentDialog
                {
                    XamlRoot = xamlRoot,
                    RequestedTheme = ElementTheme.Dark,
                    Title = LicenseText("ProjectDocumentTextFailedTitle"),
                    Content = new TextBlock
                    {
                        Text = LicenseText("ProjectDocumentTextFailedDetail", project.Manifest.Name, _documentTextSaveError ?? string.Empty),
                        TextWrapping = TextWrapping.Wrap
                    },
                    PrimaryButtonText = LicenseText("ProjectDocumentTextRetry"),
                    SecondaryButtonText = LicenseText("ProjectDocumentTextDiscard"),
                    CloseButtonText = LicenseText("LibraryCancel"),
                    DefaultButton = ContentDialogButton.Primary
                };
                var choice = await dialog.ShowAsync();
                if (_windowClosed || choice == ContentDialogResult.None) return false;
                if (choice == ContentDialogResult.Secondary)
                {
                    // Discard drops the typed text and puts the saved text and tags back in the editors.
                    _documentTextDrafts.Clear();
                    _documentTextSaveError = null;
                    if (_openedProject is { } current)
                        ProjectTagsEditor.Text = string.Join(", ", current.Manifest.Tags);
                    ShowDocumentStepText(UsingProjectStepBatchActions ? null : PrimaryProjectStepRow());
                    UpdateDocumentTextStatus();
                    return true;
                }
                if (!TryGetCurrentProject(project, out var latest)) return false;
                project = latest;
            }
        }
        finally
        {
            _resolvingDocumentTextExit = false;
            if (!_windowClosed && _documentTextDrafts.Count > 0) _documentTextTimer.Start();
        }
    }

    /// <summary>Reads the licence again (or checks in with the server when forced) and applies the result.</summary>
    private async Task<ExportEntitlement> LoadExportEntitlementAsync(bool forceRefresh)
    {
        try
        {
            await _licenseManager.InitializeAsync(_lifetimeCancellation.Token);
            if (forceRefresh && !_windowClosed) await _licenseManager.CheckInIfDueAsync(_lifetimeCancellation.Token);
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
        }
        if (!_windowClosed) ApplyLicensePresentation();
        return CurrentExportEntitlement();
    }

    /// <summary>A passive open stays valid only while no navigation happened since it started.</summary>
    private bool EnsurePassiveProjectRevision(long revision) =>
        !_windowClosed && revision == _projectNavigationRevision;

    /// <summary>
    /// Rebuilds the visible library rows from the last snapshot, the search text and the chosen
    /// scope, keeping the given selection and, when asked, the scroll position.
    /// </summary>
    private void ApplyLibraryFilter(IReadOnlySet<string>? selectedPaths = null, bool preservePosition = false, LibraryPosition? position = null)
    {
        if (ShowingScreenshotLibrary)
        {
            ApplyScreenshotLibraryFilter(selectedPaths);
            return;
        }
        var view = LibraryResultsView;
        var restore = position ?? (preservePosition ? ReadLibraryPosition(view) : default);
        var all = _librarySnapshot.Projects;
        var history = (LibraryScopeList.SelectedItem as ListViewItem)?.Tag is LibraryFixedScope.History;
        IEnumerable<ProjectLibraryItem> matches = ProjectLibraryQuery.Filter(all, ProjectSearchBox.Text,
            _libraryModeFilter, _libraryTagFilter, ShowingVideoEditorLibrary, _activeSessionID);
        // History lists by last change only; the other scopes keep the snapshot's pinned-first order.
        if (history) matches = matches.OrderByDescending(project => project.UpdatedAt);
        var newest = history ? null : all.Where(project => !project.IsPinned).MaxBy(project => project.CreatedAt);
        var rows = matches.Select(project => CreateLibraryRow(project, ReferenceEquals(project, newest))).ToArray();
        if (all.Count == 0) ExitLibraryEditing();
        ReplaceLibraryRows(view, rows, selectedPaths ?? ReadLibrarySelection(view));
        EmptyLibraryView.Visibility = rows.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        EmptyLibraryTitle.Text = LicenseText(all.Count == 0 ? "LibraryNewCapture" : "LibraryNoMatchTitle");
        EmptyLibraryDetail.Text = all.Count == 0 ? string.Empty : LicenseText("LibraryNoMatchMessage");
        EmptyLibraryGlyph.Glyph = all.Count == 0 ? "\uE8F1" : "\uE721";
        EmptyNewCaptureButton.Visibility = all.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        OpenExampleProjectButton.Visibility = all.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        LibraryEditButton.Visibility = all.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        LibrarySummaryText.Text = _librarySnapshot.UnreadableProjectCount > 0
            ? LicenseText("LibraryUnreadable", _librarySnapshot.UnreadableProjectCount)
            : string.Empty;
        UpdateInterruptedDraftNotice();
        RestoreLibraryPosition(view, restore);
    }
}
