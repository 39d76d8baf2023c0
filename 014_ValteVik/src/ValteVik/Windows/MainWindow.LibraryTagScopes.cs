/*
 * Builds and maintains the library sidebar, the tag menus on project rows, the switch between grid
 * and list views, and the lookup of localized text. The project list in `_librarySnapshot` feeds
 * the per-mode counts and the tag section of `LibraryScopeList`. Tag actions call
 * `_projectLibrary`, and tag deletion then reloads the library. `_libraryTags`,
 * `_libraryTagScopeItems` and `_libraryTagFilter` together record which tag rows exist and which
 * one is selected. `LicenseText` formats the localized strings used throughout; tag names
 * themselves are shown as stored.
 */
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Text;
using Microsoft.UI.Dispatching;
using Microsoft.Windows.ApplicationModel.Resources;
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using AppWindow = Microsoft.UI.Windowing.AppWindow;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System;
using WinRT.Interop;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Update;
using MediaBrush = Microsoft.UI.Xaml.Media.Brush;
using MediaPoint = Windows.Foundation.Point;
using MediaRect = Windows.Foundation.Rect;
using UiText = Microsoft.UI.Text;
using XamlRect = Windows.Foundation.Rect;
using DrawingColor = System.Drawing.Color;
using DrawingPoint = System.Drawing.Point;
using DrawingRectangle = System.Drawing.Rectangle;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Handles the library search shortcut. When settings input is available it always claims the
    /// key and focuses the settings search, unless a settings reset or exit is in progress.
    /// Otherwise it marks the key handled only if the project search box really took focus, so the
    /// key can still reach other handlers.
    /// </summary>
    private void FocusLibrarySearch_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs e)
    {
        if (SettingsInputAvailable)
        {
            // Set before checking the reset and exit flags, so the key never falls through to the
            // library while settings own the input.
            e.Handled = true;
            if (!_resettingSettingsPage && !_resolvingSettingsExit)
                SettingsSearchBox.Focus(FocusState.Keyboard);
            return;
        }
        if (LibraryPanel.Visibility == Visibility.Visible && ProjectSearchBox.Focus(FocusState.Keyboard))
        {
            ProjectSearchBox.SelectAll();
            e.Handled = true;
        }
    }

    /// <summary>
    /// Registers the row's count block under its mode in `_captureScopeCounts`; `Dictionary.Add`
    /// throws on a duplicate mode, so each mode can be added once. The automation id becomes, for
    /// example, `LibraryBrowserScope`.
    /// </summary>
    private void AddCaptureScope(CaptureMode mode, string labelKey, string glyph)
    {
        var count = new TextBlock { Text = "0" };
        _captureScopeCounts.Add(mode, count);
        var item = CreateLibraryScopeRow(LicenseText(labelKey), glyph, mode, count);
        AutomationProperties.SetAutomationId(item, $"Library{mode}Scope");
        LibraryScopeList.Items.Add(item);
    }

    private void RefreshCaptureScopeCounts()
    {
        // Modes that have no projects are missing from the dictionary, and `GetValueOrDefault`
        // gives 0 for them. With two action-driven projects and one browser project, the
        // screen-recording row shows 0.
        var counts = _librarySnapshot.Projects.GroupBy(project => project.Mode)
            .ToDictionary(group => group.Key, group => group.Count());
        foreach (var (mode, count) in _captureScopeCounts)
            count.Text = counts.GetValueOrDefault(mode).ToString();
    }

    /// <summary>
    /// Disabled so the heading cannot be selected or invoked like a scope row; it is also shorter
    /// (28 against 34).
    /// </summary>
    private ListViewItem CreateLibraryScopeHeading(string labelKey) => new()
    {
        IsEnabled = false,
        Height = 28,
        Content = new TextBlock
        {
            Text = LicenseText(labelKey),
            FontSize = 11,
            FontWeight = FontWeights.SemiBold
        }
    };

    /// <summary>
    /// The two concentric circles with the even-odd rule leave only a ring between radius 5.6 and 7
    /// filled. The hand polygon lies inside the inner circle, where it covers three shapes, so it
    /// is filled too.
    /// </summary>
    private static IconElement CreateLibraryHistoryIcon()
    {
        var combined = new GeometryGroup { FillRule = FillRule.EvenOdd };
        combined.Children.Add(new EllipseGeometry
        {
            Center = new Point(8, 8),
            RadiusX = 7,
            RadiusY = 7
        });
        combined.Children.Add(new EllipseGeometry
        {
            Center = new Point(8, 8),
            RadiusX = 5.6,
            RadiusY = 5.6
        });
        var hand = new PathFigure { StartPoint = new Point(7.25, 3.8), IsClosed = true };
        hand.Segments.Add(new PolyLineSegment
        {
            Points = new PointCollection
            {
                new Point(8.75, 3.8),
                new Point(8.75, 7.6),
                new Point(11.5, 9.25),
                new Point(10.75, 10.55),
                new Point(7.25, 8.45)
            }
        });
        var path = new PathGeometry();
        path.Figures.Add(hand);
        combined.Children.Add(path);
        return new PathIcon
        {
            Data = combined,
            Width = 16,
            Height = 16,
            VerticalAlignment = VerticalAlignment.Center
        };
    }

    /// <summary>
    /// Glyph overload: tag rows use a 10-point glyph because it sits in an 18-pixel badge; other
    /// rows use 14.
    /// </summary>
    private static ListViewItem CreateLibraryScopeRow(
        string label,
        string glyph,
        object scope,
        TextBlock? count = null)
    {
        return CreateLibraryScopeRow(
            label,
            new FontIcon { Glyph = glyph, FontSize = scope is string ? 10 : 14 },
            scope,
            count);
    }

    /// <summary>
    /// Lays out the row as icon, stretching label and optional count. The scope object is kept in
    /// the item's `Tag`, where `RefreshLibraryTagScopes` and `FindLibraryTagScope` read it back. A
    /// string scope means a tag, and its icon is wrapped in a badge coloured from that tag.
    /// </summary>
    private static ListViewItem CreateLibraryScopeRow(
        string label,
        IconElement icon,
        object scope,
        TextBlock? count = null)
    {
        var grid = new Grid { ColumnSpacing = 8 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        if (scope is string tag)
        {
            var badge = LibraryTagBadge.Create(tag);
            // The glyph takes the badge's foreground so it contrasts with the badge background.
            icon.Foreground = badge.Foreground;
            grid.Children.Add(new Border
            {
                Width = 18,
                Height = 18,
                CornerRadius = new CornerRadius(5),
                BorderThickness = new Thickness(1),
                Background = badge.Background,
                BorderBrush = badge.Border,
                Child = icon
            });
        }
        else
        {
            grid.Children.Add(icon);
        }
        var text = new TextBlock
        {
            Text = label,
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(text, 1);
        grid.Children.Add(text);
        if (count is not null)
        {
            count.FontSize = 11;
            count.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(count, 2);
            grid.Children.Add(count);
        }
        return new ListViewItem
        {
            Tag = scope,
            Content = grid,
            Height = 34,
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        };
    }

    /// <summary>
    /// Rebuilds the tag section only when the computed tag list differs from `_libraryTags` under
    /// `SequenceEqual`, so unchanged refreshes keep the existing rows, focus and selection.
    /// `_rebuildingLibraryTagScopes` stays raised while rows are swapped and is cleared in
    /// `finally`, even on the early return inside `try`.
    /// </summary>
    private void RefreshLibraryTagScopes()
    {
        var tags = ProjectLibraryQuery.Tags(_librarySnapshot.Projects);
        if (_libraryTags.SequenceEqual(tags)) return;
        // Before the window content has a `XamlRoot`, nothing is focused and no focus is restored
        // afterwards.
        var focusedElement = RootLayout.XamlRoot is { } xamlRoot ? FocusManager.GetFocusedElement(xamlRoot) : null;
        // Non-null only when focus was inside a tag row, because mode rows carry a `CaptureMode`
        // in `Tag`, not a string.
        var restoredTag = (LibraryContainerFromSource(LibraryScopeList, focusedElement) as FrameworkElement)?.Tag as string;
        _rebuildingLibraryTagScopes = true;
        try
        {
            // Only the previously created tag items are removed. Appending the new ones puts the
            // tag section after all the other rows.
            foreach (var item in _libraryTagScopeItems)
                LibraryScopeList.Items.Remove(item);
            _libraryTagScopeItems.Clear();
            _libraryTags = tags;
            // The heading is added only when at least one tag exists, so a library without tags
            // shows no empty section.
            if (tags.Count > 0)
                _libraryTagScopeItems.Add(CreateLibraryScopeHeading("LibraryTagsSection"));
            foreach (var tag in tags)
                _libraryTagScopeItems.Add(CreateLibraryTagScope(tag));
            foreach (var item in _libraryTagScopeItems)
                LibraryScopeList.Items.Add(item);
            // With no tag filter active there is nothing to reselect; the `return` still passes
            // through `finally`.
            if (_libraryTagFilter is not { } filterTag)
                return;
            // The row is found with `ProjectTags.Matches`, and the filter is then rewritten to the
            // row's own string, so the filter and the title use the tag as stored.
            if (FindLibraryTagScope(filterTag) is { } selectedScope)
            {
                LibraryScopeList.SelectedItem = selectedScope;
                _libraryTagFilter = (string?)selectedScope.Tag;
                LibraryTitleText.Text = _libraryTagFilter!;
            }
            else
            {
                // The filtered tag no longer exists, so every filter, editing state and result
                // selection is reset to the all-projects scope.
                LibraryScopeList.SelectedItem = _allProjectsScope;
                ExitLibraryEditing();
                LibraryResultsView.SelectedItem = null;
                _libraryModeFilter = null;
                _libraryTagFilter = null;
                LibraryTitleText.Text = LicenseText("LibraryAllProjects");
            }
        }
        finally
        {
            _rebuildingLibraryTagScopes = false;
            // Focus is restored only if a tag row had focus and the panel is visible. If that tag
            // disappeared, focus moves to the all-projects row.
            if (restoredTag is not null &&
                LibraryPanel.Visibility == Visibility.Visible)
            {
                (FindLibraryTagScope(restoredTag) as UIElement ?? _allProjectsScope)
                    .Focus(FocusState.Programmatic);
            }
        }
    }

    /// <summary>
    /// Returns the first matching tag row, or null when there is none.
    /// </summary>
    private ListViewItem? FindLibraryTagScope(string tag) => _libraryTagScopeItems
        .FirstOrDefault(item => item.Tag is string existing &&
            ProjectTags.Matches(existing, tag));

    /// <summary>
    /// The tag name is both the label and the scope, so the badge colours come from the name. The
    /// count shows `ProjectCount` as computed when the row was built.
    /// </summary>
    private ListViewItem CreateLibraryTagScope(ProjectLibraryTag tag)
    {
        var count = new TextBlock { Text = tag.ProjectCount.ToString() };
        var item = CreateLibraryScopeRow(
            tag.Name,
            "\uE8EC",
            tag.Name,
            count);
        AutomationProperties.SetName(item, tag.Name);
        var flyout = new MenuFlyout();
        var remove = new MenuFlyoutItem { Text = LicenseText("LibraryDeleteTag") };
        // `RemoveLibraryTagEverywhereAsync` catches every exception itself, so the event lambda
        // never rethrows.
        remove.Click += async (_, _) => await RemoveLibraryTagEverywhereAsync(tag.Name);
        // The enabled state is recomputed each time the menu opens, because permission to manage
        // projects can change after the row was built.
        flyout.Opening += (_, _) => remove.IsEnabled = CanManageLibraryProjects();
        flyout.Items.Add(remove);
        item.ContextFlyout = flyout;
        return item;
    }

    private async Task RemoveLibraryTagEverywhereAsync(string tag)
    {
        // Checked again because the menu item's enabled state was evaluated only when the menu
        // opened.
        if (!CanManageLibraryProjects()) return;
        // Stays raised across both the removal and the library reload; it is cleared in `finally`.
        _updatingLibraryProject = true;
        try
        {
            // Busy project ids are passed in. The result counts cleared, busy, failed and
            // unreadable projects separately.
            var result = await _projectLibrary.RemoveTagEverywhereAsync(
                tag,
                BusyLibraryProjectIds(),
                _lifetimeCancellation.Token);
            // The window may close during the await; from then on no UI is touched.
            if (_windowClosed) return;
            await RefreshProjectLibraryAsync();
            // A status message appears only when some projects could not be cleared; full success
            // leaves the status text unchanged.
            if (!_windowClosed && (result.BusyCount > 0 || result.FailedCount > 0 ||
                result.UnreadableCount > 0))
            {
                StatusText.Text = LicenseText(
                    "LibraryTagRemovalIncomplete",
                    tag,
                    result.ClearedCount,
                    result.BusyCount,
                    result.FailedCount,
                    result.UnreadableCount);
            }
        }
        catch (OperationCanceledException)
            when (_lifetimeCancellation.IsCancellationRequested)
        {
        }
        catch (Exception exception)
        {
            // Reached for any exception except a cancellation caused by the window's lifetime
            // token, including cancellations from other sources. Those lifetime cancellations are
            // ignored silently by the clause above.
            if (!_windowClosed) StatusText.Text = LicenseText("LibraryTagSaveFailed", exception.Message);
        }
        finally
        {
            _updatingLibraryProject = false;
        }
    }

    /// <summary>
    /// Adds an entry that prompts for a new tag, then an apply submenu and a remove submenu, each
    /// built from tag lists taken when the menu is created.
    /// </summary>
    private void AddLibraryTagMenuItems(MenuFlyout menu, ProjectLibraryRow row)
    {
        var add = new MenuFlyoutItem { Text = LicenseText("LibraryTagAddMenu") };
        AutomationProperties.SetAutomationId(add, "LibraryAddTagAction");
        add.Click += async (_, _) => await AddNewLibraryTagAsync(row);
        menu.Items.Add(add);
        // Re-evaluated on every opening, and also disabled while the license dialog is open.
        menu.Opening += (_, _) => add.IsEnabled = CanUpdateLibraryProject(row) && !_licenseDialogOpen;

        // Offers only known tags that the project does not already carry, according to
        // `ProjectTags.Contains`.
        var available = _libraryTags.Select(tag => tag.Name)
            .Where(tag => !ProjectTags.Contains(row.Project.Tags, tag)).ToArray();
        AddLibraryTagSubMenu(menu, row, available, "LibraryTagApply", true);
        // Trims tags, drops null or blank ones, and drops case-insensitive duplicates, keeping the
        // first. For example, " Demo", "demo" and "" become just "Demo".
        var applied = row.Project.Tags
            .Select(tag => tag?.Trim())
            .OfType<string>()
            .Where(tag => tag.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        AddLibraryTagSubMenu(menu, row, applied, "LibraryTagRemove", false);
    }

    private void AddLibraryTagSubMenu(
        MenuFlyout menu,
        ProjectLibraryRow row,
        IReadOnlyList<string> tags,
        string titleKey,
        bool included)
    {
        // An empty list adds no submenu at all rather than an empty one.
        if (tags.Count == 0) return;
        var submenu = new MenuFlyoutSubItem { Text = LicenseText(titleKey) };
        foreach (var tag in tags)
        {
            var item = new MenuFlyoutItem { Text = tag };
            item.Click += async (_, _) => await SetLibraryTagAsync(row, tag, included);
            submenu.Items.Add(item);
        }
        menu.Items.Add(submenu);
        // Each submenu adds its own opening handler, so enabled state is checked per submenu every
        // time the menu opens.
        menu.Opening += (_, _) => submenu.IsEnabled = CanUpdateLibraryProject(row);
    }

    private Task AddNewLibraryTagAsync(ProjectLibraryRow row)
    {
        // Returns at once while the license dialog is open, before any prompt is shown.
        if (_licenseDialogOpen) return Task.CompletedTask;
        return RunLibraryProjectActionAsync(row, "LibraryTagSaveFailed", async () =>
        {
            var tag = await PromptForLibraryTextAsync(
                "LibraryTagAddTitle",
                "LibraryTagName",
                "LibraryTagAddConfirm",
                string.Empty,
                "LibraryTagHint");
            // A null answer from the prompt yields false and nothing is saved; otherwise the tag
            // is added and the action yields true.
            if (tag is null) return false;
            await _projectLibrary.SetTagAsync(row.Project, tag, true, _lifetimeCancellation.Token);
            return true;
        });
    }

    private Task SetLibraryTagAsync(ProjectLibraryRow row, string tag, bool included) =>
        RunLibraryProjectActionAsync(row, "LibraryTagSaveFailed", async () =>
        {
            await _projectLibrary.SetTagAsync(row.Project, tag, included, _lifetimeCancellation.Token);
            return true;
        });

    /// <summary>
    /// The screenshot grid wins whenever screenshots are shown. Otherwise this picks whichever
    /// project view `ApplyLibraryViewMode` made visible.
    /// </summary>
    private ListViewBase LibraryResultsView => ShowingScreenshotLibrary ? ScreenshotCards
        : ProjectLibraryCards.Visibility == Visibility.Visible ? ProjectLibraryCards
        : ProjectLibraryList;

    private void InitializeLibraryView()
    {
        var gridLabel = LicenseText("LibraryViewGrid");
        var listLabel = LicenseText("LibraryViewList");
        AutomationProperties.SetName(LibraryGridButton, gridLabel);
        AutomationProperties.SetName(LibraryListButton, listLabel);
        ToolTipService.SetToolTip(LibraryGridButton, gridLabel);
        ToolTipService.SetToolTip(LibraryListButton, listLabel);
        ToolTipService.SetToolTip(LibraryEditButton, LicenseText("LibraryEditHelp"));
        // The saved view mode is applied before search navigation is set up.
        ApplyLibraryViewMode(_libraryViewPreference.Load());
        InitializeLibrarySearchNavigation();
    }

    /// <summary>
    /// Keeps exactly one project view visible and the two toggle buttons in step with it, so
    /// `LibraryResultsView` resolves to one view.
    /// </summary>
    private void ApplyLibraryViewMode(LibraryViewMode mode)
    {
        var grid = mode == LibraryViewMode.Grid;
        LibraryGridButton.IsChecked = grid;
        LibraryListButton.IsChecked = !grid;
        ProjectLibraryCards.Visibility = grid ? Visibility.Visible : Visibility.Collapsed;
        ProjectLibraryList.Visibility = grid ? Visibility.Collapsed : Visibility.Visible;
    }

    private void LibraryViewMode_Click(object sender, RoutedEventArgs e)
    {
        // Selection and scroll position are read from the current view first, because
        // `LibraryResultsView` changes once the mode is applied.
        var previous = LibraryResultsView;
        var selected = ReadLibrarySelection(previous);
        var position = ReadLibraryPosition(previous);
        var mode = ReferenceEquals(sender, LibraryGridButton)
            ? LibraryViewMode.Grid
            : LibraryViewMode.List;
        ApplyLibraryViewMode(mode);
        // When the resolved view did not change, because the current mode was clicked again or
        // screenshots are showing, nothing is refilled and the preference is not saved.
        if (ReferenceEquals(previous, LibraryResultsView)) return;
        // The old view is emptied, and the new one is filled with the saved selection and position
        // restored.
        previous.ItemsSource = null;
        ApplyLibraryFilter(selected, true, position);
        // I/O and access failures only produce a status message; the new mode is already applied
        // on screen.
        try { _libraryViewPreference.Save(mode); }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        { StatusText.Text = LicenseText("LibraryViewSaveFailed", exception.Message); }
    }

    private void LibraryCards_Loaded(object sender, RoutedEventArgs e)
        => UpdateLibraryCardWidth((GridView)sender);

    private void LibraryCards_SizeChanged(object sender, SizeChangedEventArgs e)
        => UpdateLibraryCardWidth((GridView)sender);

    /// <summary>
    /// Fits as many columns as the minimum width allows, capped at 300 plus padding. For project
    /// cards 900 wide: available 884, columns floor(884/224)=3, width min(316, floor(884/3))=294.
    /// It skips views not using `ItemsWrapGrid` and widths no larger than the padding, such as
    /// before layout.
    /// </summary>
    private void UpdateLibraryCardWidth(GridView cards)
    {
        var screenshotCards = ReferenceEquals(cards, ScreenshotCards);
        var horizontalPadding = screenshotCards ? 14 : 16;
        var minimumCardWidth = screenshotCards ? 200 : 208;
        if (cards.ItemsPanelRoot is not ItemsWrapGrid grid || cards.ActualWidth <= horizontalPadding) return;
        var available = cards.ActualWidth - horizontalPadding;
        var columns = Math.Max(1, Math.Floor(available / (minimumCardWidth + horizontalPadding)));
        grid.ItemWidth = Math.Min(300 + horizontalPadding, Math.Floor(available / columns));
    }

    private ProjectLibraryRow CreateLibraryRow(
        ProjectLibraryItem project,
        bool isNewest = false)
    {
        // Unknown modes fall back to a generic project label, and unknown targets to full screen.
        var modeKey = project.Mode switch
        {
            CaptureMode.ActionDriven => "LibraryModeActionDriven",
            CaptureMode.ScreenRecording => "LibraryModeScreenRecording",
            CaptureMode.Browser => "LibraryBrowser",
            _ => "LibraryProject"
        };
        var mode = LicenseText(modeKey);
        var targetKey = project.Target switch
        {
            CaptureTarget.ActiveWindow => "LibraryTargetActiveWindow",
            CaptureTarget.Region => "LibraryTargetRegion",
            _ => "LibraryTargetFullScreen"
        };
        var target = LicenseText(targetKey);
        // The singular template is used only for exactly one step; zero uses the plural form.
        var steps = LicenseText(
            project.CaptureStepCount == 1 ? "LibraryStepCountOne" : "LibraryStepCount",
            project.CaptureStepCount);
        // Month and day in the current culture's pattern, followed by a 24-hour time; both
        // timestamps are converted to local time.
        var format = CultureInfo.CurrentCulture.DateTimeFormat.MonthDayPattern + " HH:mm";
        // An interrupted draft gets a status text, and that status also suppresses the newest
        // marker.
        var status = IsInterruptedDraft(project) ? LicenseText("LibraryDraftUnfinished") : null;
        return new ProjectLibraryRow(
            project,
            $"{mode} · {target}",
            steps,
            project.CreatedAt.ToLocalTime().ToString(format, CultureInfo.CurrentCulture),
            project.UpdatedAt.ToLocalTime().ToString(format, CultureInfo.CurrentCulture),
            LicenseText(project.IsPinned ? "LibraryUnpin" : "LibraryPin"),
            status,
            _editingLibrary,
            isNewest && status is null) { Library = _projectLibrary };
    }

    private string ReadLocalizedTemplate(string key)
    {
        // The resource loader is created on the first lookup and reused through
        // `_licenseResources`.
        var resources = _licenseResources ??= new ResourceLoader();
        return resources.GetString(key);
    }

    /// <summary>
    /// Every template goes through `string.Format`, even with no arguments, so literal braces must
    /// be escaped. A placeholder with no matching argument throws `FormatException`.
    /// </summary>
    private string LicenseText(string key, params object?[] arguments)
        => string.Format(CultureInfo.CurrentCulture, ReadLocalizedTemplate(key), arguments);

    /// <summary>
    /// Derives the export entitlement from the license manager's current state.
    /// </summary>
    private ExportEntitlement CurrentExportEntitlement()
        => ExportAccess(_licenseManager.Current);
}
