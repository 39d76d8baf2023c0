/*
 * Drives the library panel's selection and editing mode for the project and screenshot views. When
 * rows are replaced, items are reselected by manifest path. The panel switches between
 * single-select browsing and multi-select editing, and keeps the selection bar in step. A long
 * left-button hold on an item enters editing with that item selected. The pointer handlers share
 * _libraryPress, which a press creates and which movement, leaving the view, wheel, cancel or
 * capture loss clear. A qualifying release stores _releasedLibraryHold and queues
 * FinishLibraryHold, which acts only if that same hold is still pending. _replacingLibraryRows
 * mutes selection-bar updates while code changes selection itself. The file also saves and
 * restores the scroll anchor and focused project, and fills the scope sidebar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Win32;
using ValteVik.Contracts;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Returns the manifest paths of the selected items, compared case-insensitively. In Multiple
    /// mode it reads SelectedItems and drops items with no path. In any other mode it yields at
    /// most the single SelectedItem's path.
    /// </summary>
    private static IReadOnlySet<string> ReadLibrarySelection(ListViewBase view)
    {
        if (view.SelectionMode == ListViewSelectionMode.Multiple)
        {
            return view.SelectedItems.Select(LibraryManifestPath).OfType<string>()
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
        }

        var paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var selected = LibraryManifestPath(view.SelectedItem);
        if (selected is not null) paths.Add(selected);
        return paths;
    }

    /// <summary>
    /// Copies the selected projects into a new array, so later selection changes don't alter the
    /// result. Outside Multiple mode it returns one project or none. Items that are not
    /// ProjectLibraryRow, such as screenshot cards, are skipped.
    /// </summary>
    private IReadOnlyList<ProjectLibraryItem> CaptureSelectedLibraryProjects()
    {
        if (LibraryResultsView.SelectionMode != ListViewSelectionMode.Multiple)
        {
            return LibraryResultsView.SelectedItem is ProjectLibraryRow selected
                ? [selected.Project]
                : [];
        }

        return LibraryResultsView.SelectedItems.OfType<ProjectLibraryRow>()
            .Select(row => row.Project)
            .ToArray();
    }

    /// <summary>
    /// Matches by ProjectLibraryQuery.IsSameProject rather than by reference. This lets a row from
    /// an earlier ItemsSource map to its counterpart in the current rows, or to null if the project
    /// is no longer shown.
    /// </summary>
    private ProjectLibraryRow? VisibleLibraryProject(ProjectLibraryRow requested) =>
        LibraryResultsView.Items.OfType<ProjectLibraryRow>().FirstOrDefault(row =>
            ProjectLibraryQuery.IsSameProject(row.Project, requested.Project));

    /// <summary>
    /// Swaps ItemsSource, then reselects rows whose manifest path is in selectedPaths. In editing
    /// mode every match is selected, in Single mode only the first match, and in None mode nothing.
    /// </summary>
    private void ReplaceLibraryRows<TRow>(
        ListViewBase view,
        TRow[] rows,
        IReadOnlySet<string> selectedPaths)
        where TRow : class
    {
        // Drops any pending press or queued hold, so a hold begun on an old row cannot complete
        // against the new rows. The open context menu is hidden for the same reason.
        _libraryPress = null;
        _releasedLibraryHold = null;
        _libraryMenu?.Hide();
        // SelectionChanged fires while rows and selection are being reassigned. The flag stops
        // each of those events from updating the bar, and the bar is updated once after the
        // finally block resets it.
        _replacingLibraryRows = true;
        try
        {
            view.ItemsSource = rows;
            if (_editingLibrary)
            {
                // The selection is rebuilt from scratch. Example: with selectedPaths {A} and rows
                // for A and B, only A's row ends up selected.
                view.SelectedItems.Clear();
                foreach (TRow row in rows)
                {
                    var path = LibraryManifestPath(row);
                    if (path is not null && selectedPaths.Contains(path)) view.SelectedItems.Add(row);
                }
            }
            else if (view.SelectionMode == ListViewSelectionMode.Single)
            {
                view.SelectedItem = rows.FirstOrDefault(row =>
                {
                    var path = LibraryManifestPath(row);
                    return path is not null && selectedPaths.Contains(path);
                });
            }
        }
        finally
        {
            _replacingLibraryRows = false;
        }

        UpdateLibrarySelectionBar();
    }

    /// <summary>
    /// Editing is blocked while the window is closed, while any open, update, delete or trash
    /// operation runs, or while the library panel is hidden.
    /// </summary>
    private bool CanStartLibraryEditing() =>
        !_windowClosed && !_openingLibraryProject && !_openingProjectFromPicker &&
        !_updatingLibraryProject && !_deletingLibraryProjects &&
        !_trashingScreenshotReplies && LibraryPanel.Visibility == Visibility.Visible;

    private void LibraryEditButton_Click(object sender, RoutedEventArgs e)
    {
        // Leaving editing is always allowed. Entering it also needs at least one visible item, so
        // an empty list can't enter a mode with nothing to select.
        if (!_editingLibrary && (!CanStartLibraryEditing() ||
            LibraryResultsView.Items.Count == 0)) return;
        SetLibraryEditing(!_editingLibrary);
        // Reapplies the library filter after the mode change.
        ApplyLibraryFilter();
    }

    private void ExitLibraryEditing()
    {
        if (_editingLibrary) SetLibraryEditing(false);
    }

    /// <summary>
    /// Applies the same mode change to all three views, not just the visible one, so switching
    /// views later shows a consistent mode. Editing turns on checkboxes and Multiple mode. Outside
    /// editing, the project views use Single mode and ScreenshotCards uses None.
    /// </summary>
    private void SetLibraryEditing(bool editing)
    {
        _replacingLibraryRows = true;
        try
        {
            foreach (var view in new ListViewBase[] { ProjectLibraryList, ProjectLibraryCards, ScreenshotCards })
            {
                // The selection is cleared before SelectionMode changes, so nothing carries over
                // between modes.
                if (view.SelectionMode == ListViewSelectionMode.Multiple) view.SelectedItems.Clear();
                else view.SelectedItem = null;
                view.IsMultiSelectCheckBoxEnabled = editing;
                view.SelectionMode = editing
                    ? ListViewSelectionMode.Multiple
                    : view == ScreenshotCards
                        ? ListViewSelectionMode.None
                        : ListViewSelectionMode.Single;
            }

            // Screenshot cards open on click only outside editing mode.
            ScreenshotCards.IsItemClickEnabled = !editing;
            // The flag is set only after every view has been switched.
            _editingLibrary = editing;
        }
        finally
        {
            _replacingLibraryRows = false;
        }
    }

    /// <summary>
    /// The three views share this handler, but only the one currently showing results drives the
    /// bar.
    /// </summary>
    private void ProjectLibraryView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_replacingLibraryRows && sender == LibraryResultsView) UpdateLibrarySelectionBar();
    }

    /// <summary>
    /// Sets the edit button's label and the bar's visibility. In editing mode it also fills in the
    /// delete label, enabled states and selection count. Example: with 3 items and 3 selected, the
    /// toggle reads LibraryDeselectAll. With 0 items, select-all is disabled and keeps its
    /// LibrarySelectAll label.
    /// </summary>
    private void UpdateLibrarySelectionBar()
    {
        var view = LibraryResultsView;
        var total = view.Items.Count;
        LibraryEditButton.Content = LicenseText(_editingLibrary ? "LibraryEditDone" : "LibraryEdit");
        // While editing, the Done button stays enabled even if the list has become empty, so
        // editing can still be left.
        LibraryEditButton.IsEnabled = _editingLibrary || total > 0;
        LibrarySelectionBar.Visibility =
            _editingLibrary ? Visibility.Visible : Visibility.Collapsed;
        if (!_editingLibrary) return;

        var count = view.SelectedItems.Count;
        // In the screenshot library the delete action is labelled as a trash action. The
        // automation name is kept equal to the visible label.
        var deleteLabel = LicenseText(ShowingScreenshotLibrary ? "ScreenshotTrash" : "LibraryDelete");
        LibraryDeleteButtonText.Text = deleteLabel;
        AutomationProperties.SetName(LibraryDeleteButton, deleteLabel);
        // Delete is disabled when nothing is selected, or while a delete or trash operation is
        // already running.
        LibraryDeleteButton.IsEnabled = count > 0 && !_deletingLibraryProjects &&
            !_trashingScreenshotReplies;
        LibrarySelectionCount.Text = LicenseText("LibrarySelectedCount", count);
        LibrarySelectAllButton.IsEnabled = total > 0;
        LibrarySelectAllButton.Content = LicenseText(
            total > 0 && count == total ? "LibraryDeselectAll" : "LibrarySelectAll");
    }

    private void LibrarySelectAllButton_Click(object sender, RoutedEventArgs args)
    {
        if (!_editingLibrary) return;
        var view = LibraryResultsView;
        // Toggles the selection. If every item is selected it clears them, otherwise it selects
        // all. The resulting SelectionChanged events refresh the bar.
        if (view.SelectedItems.Count == view.Items.Count)
        {
            view.SelectedItems.Clear();
        }
        else
        {
            view.SelectAll();
        }
    }

    /// <summary>
    /// Wires the hold recognizer and the context menu onto one view. A wheel scroll cancels the
    /// pending press, because scrolling is not a hold. Losing pointer capture is handled the same
    /// way as a cancel.
    /// </summary>
    private void ConnectLibraryProjectInput(ListViewBase view)
    {
        // handledEventsToo so the hold recognizer also sees input the items already handled.
        view.AddHandler(
            UIElement.KeyDownEvent,
            new Microsoft.UI.Xaml.Input.KeyEventHandler(ProjectLibraryView_KeyDown),
            handledEventsToo: true);
        view.AddHandler(
            UIElement.PointerPressedEvent,
            new Microsoft.UI.Xaml.Input.PointerEventHandler(LibraryProject_PointerPressed),
            handledEventsToo: true);
        view.AddHandler(
            UIElement.PointerMovedEvent,
            new Microsoft.UI.Xaml.Input.PointerEventHandler(LibraryProject_PointerMoved),
            handledEventsToo: true);
        view.AddHandler(
            UIElement.PointerWheelChangedEvent,
            new Microsoft.UI.Xaml.Input.PointerEventHandler((_, _) => _libraryPress = null),
            handledEventsToo: true);
        view.AddHandler(
            UIElement.PointerReleasedEvent,
            new Microsoft.UI.Xaml.Input.PointerEventHandler(LibraryProject_PointerReleased),
            handledEventsToo: true);
        view.AddHandler(
            UIElement.PointerExitedEvent,
            new Microsoft.UI.Xaml.Input.PointerEventHandler(LibraryProject_PointerExited),
            handledEventsToo: true);
        view.AddHandler(
            UIElement.PointerCanceledEvent,
            new Microsoft.UI.Xaml.Input.PointerEventHandler(LibraryProject_PointerCanceled),
            handledEventsToo: true);
        view.AddHandler(
            UIElement.PointerCaptureLostEvent,
            new Microsoft.UI.Xaml.Input.PointerEventHandler(LibraryProject_PointerCanceled),
            handledEventsToo: true);
        view.ContextRequested += LibraryProject_ContextRequested;
        view.ContextCanceled += (_, _) => _libraryMenu?.Hide();
        view.SelectionChanged += ProjectLibraryView_SelectionChanged;
    }

    /// <summary>
    /// Every press first clears both pending states. That alone turns any already-queued
    /// FinishLibraryHold into a no-op, because its reference check fails.
    /// </summary>
    private void LibraryProject_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        _libraryPress = null;
        _releasedLibraryHold = null;
        if (!CanStartLibraryEditing()) return;

        if (sender is not ListViewBase view || view != LibraryResultsView) return;
        // Presses that start on a row's own buttons never begin a hold.
        if ((e.OriginalSource as DependencyObject) is not { } source ||
            OriginatesFromRowButton(source)) return;

        var selector = LibraryContainerFromSource(view, source);
        // Only a press on an item container whose content has a manifest path can become a hold.
        if (LibraryManifestPath(((ContentControl?)selector)?.Content) is not { } itemPath) return;
        var point = e.GetCurrentPoint(view);
        if (!point.Properties.IsPrimary || !point.Properties.IsLeftButtonPressed) return;

        // Records the pointer id, start position and timestamp. The later handlers match on the
        // pointer id and measure distance and elapsed time from the start values.
        _libraryPress = new LibraryPress(view, itemPath, e.Pointer.PointerId, point.Position,
            point.Timestamp);
    }

    private void LibraryProject_PointerMoved(object sender, PointerRoutedEventArgs e)
    {
        var press = _libraryPress;
        if (press is null || press.PointerId != e.Pointer.PointerId) return;
        // press.Contains decides whether the current position still counts as the same press. Once
        // the pointer leaves that area, the hold is abandoned.
        if (!press.Contains(e.GetCurrentPoint(press.View).Position)) _libraryPress = null;
    }

    private void LibraryProject_PointerExited(object sender, PointerRoutedEventArgs e)
    {
        var press = _libraryPress;
        if (press is null || press.PointerId != e.Pointer.PointerId) return;
        var position = e.GetCurrentPoint(press.View).Position;
        // Exited events from within the view can arrive while the pointer is still inside its
        // bounds. The press is dropped only when the position falls outside 0..ActualWidth by
        // 0..ActualHeight.
        if (position.X < 0 || position.Y < 0 ||
            position.X >= press.View.ActualWidth || position.Y >= press.View.ActualHeight)
            _libraryPress = null;
    }

    private void LibraryProject_PointerCanceled(object sender, PointerRoutedEventArgs e)
    {
        // Only the pointer that started the press can cancel it.
        if (_libraryPress?.PointerId == e.Pointer.PointerId) _libraryPress = null;
    }

    private void LibraryProject_PointerReleased(object sender, PointerRoutedEventArgs e)
    {
        var press = _libraryPress;
        if (press is null || press.PointerId != e.Pointer.PointerId) return;
        // The press is consumed on every matching release, whether or not it qualifies as a hold.
        _libraryPress = null;
        var release = e.GetCurrentPoint(press.View);
        // A release counts as a hold only if it stays within the press area and its timestamp is
        // not earlier than the start. The elapsed time must also reach
        // ListHoldDurationMicroseconds. Example: start 1,000,000 and release 1,300,000 gives
        // 300,000 µs, which is compared against that constant.
        if (!press.Contains(release.Position) || release.Timestamp < press.StartedAt ||
            release.Timestamp - press.StartedAt < ListHoldDurationMicroseconds) return;
        // Marks the release handled, so handlers that skip handled events ignore it.
        e.Handled = true;

        // In editing mode the held item is added to the current selection. Outside editing it
        // becomes the only item selected. ToHashSet copies the set so it can be added to.
        var paths = _editingLibrary
            ? ReadLibrarySelection(press.View).ToHashSet(StringComparer.OrdinalIgnoreCase)
            : new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        paths.Add(press.ManifestPath);
        // Setting _releasedLibraryHold before queuing makes ContextRequested swallow any menu
        // request the hold raises. If queuing fails, the field is cleared so menus are not
        // suppressed forever.
        _releasedLibraryHold = press;
        if (!DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low,
            () => FinishLibraryHold(press, paths))) _releasedLibraryHold = null;
    }

    private void FinishLibraryHold(LibraryPress press, IReadOnlySet<string> paths)
    {
        // Acts only if no later press or row replacement has cleared or replaced this hold.
        if (!ReferenceEquals(_releasedLibraryHold, press)) return;
        _releasedLibraryHold = null;
        // Conditions are checked again because the window, panel or visible view may have changed
        // while the callback waited in the queue.
        if (!CanStartLibraryEditing() || !ReferenceEquals(press.View, LibraryResultsView)) return;
        if (!_editingLibrary) SetLibraryEditing(true);
        ApplyLibraryFilter(paths);
    }

    /// <summary>
    /// Pointer requests are ignored while a press or hold is pending. Keyboard requests carry no
    /// position, so they fall back to the selected item's container. The menu is chosen by the
    /// item's content type, and any previous menu is hidden first.
    /// </summary>
    private void LibraryProject_ContextRequested(UIElement sender, ContextRequestedEventArgs e)
    {
        if (sender is not ListViewBase view || view != LibraryResultsView) return;
        var hasPosition = e.TryGetPosition(view, out var point);
        if (hasPosition && (_libraryPress is not null || _releasedLibraryHold is not null))
        {
            // A long left-button hold is interaction, not an "open menu" gesture.
            e.Handled = true;
            return;
        }
        // For a positional request that hits no item container, selector is null and no menu
        // opens.
        var selector = LibraryContainerFromSource(view, e.OriginalSource) ??
            (!hasPosition ? view.ContainerFromItem(view.SelectedItem) as SelectorItem : null);
        MenuFlyout? menu = ((ContentControl?)selector)?.Content switch
        {
            ScreenshotLibraryCard screenshot => CreateScreenshotLibraryMenu(screenshot),
            ProjectLibraryRow row => CreateLibraryProjectMenu(row),
            _ => null
        };
        if (menu is null) return;

        e.Handled = true;
        _libraryMenu?.Hide();
        _libraryMenu = menu;
        // The field is cleared only if it still holds this menu. Otherwise a late Closed event
        // from an old menu would null the reference to a newer one.
        menu.Closed += (_, _) =>
        {
            if (ReferenceEquals(_libraryMenu, menu)) _libraryMenu = null;
        };
        // The positional overload places the menu at the pointer. Otherwise it is anchored to the
        // container, which is not null here because a menu exists only when a container's content
        // matched.
        if (hasPosition) menu.ShowAt(view, point);
        else menu.ShowAt(selector!);
    }

    private static SelectorItem? LibraryContainerFromSource(ListViewBase view, object? source)
    {
        // Walks up the visual tree from the source, stopping at the view itself. It returns the
        // first SelectorItem that this view owns, so nested item containers from other lists are
        // skipped. It returns null for non-UIElement sources.
        for (UIElement? element = source as UIElement; element is not null && element != view;
            element = VisualTreeHelper.GetParent(element) as UIElement)
        {
            if (element is SelectorItem item && view.IndexFromContainer(item) >= 0) return item;
        }
        return null;
    }

    /// <summary>
    /// Example: dx 5 and dy 6 give 61, which is within 64. dx 6 and dy 6 give 72, which is outside.
    /// </summary>
    private static bool IsWithinListHoldMovement(global::Windows.Foundation.Point origin,
        global::Windows.Foundation.Point position)
    {
        // Squared distance against an 8-pixel slop.
        var dx = position.X - origin.X;
        var dy = position.Y - origin.Y;
        return dx * dx + dy * dy <= 64D;
    }

    /// <summary>
    /// Captures the selected scope's tag and the search text together, as one library context.
    /// </summary>
    private LibraryContext CurrentLibraryContext() => new(
        (LibraryScopeList.SelectedItem as ListViewItem)?.Tag,
        ProjectSearchBox.Text);

    private void InitializeLibrarySearchNavigation()
    {
        // handledEventsToo lets LibraryPanel_KeyDown see keys the text box has already handled.
        ProjectSearchBox.AddHandler(
            UIElement.KeyDownEvent,
            new Microsoft.UI.Xaml.Input.KeyEventHandler(LibraryPanel_KeyDown),
            handledEventsToo: true);
        // The composition helper is bound to the search box created here.
        _librarySearchComposition = new SearchTextComposition(ProjectSearchBox);
    }

    /// <summary>
    /// Captures the first visible row and the keyboard-focused row as projects rather than rows, so
    /// the position survives a row rebuild. Panels other than ItemsStackPanel or ItemsWrapGrid give
    /// index -1, and so no anchor.
    /// </summary>
    private LibraryPosition ReadLibraryPosition(ListViewBase view)
    {
        var firstVisibleIndex = view.ItemsPanelRoot switch
        {
            ItemsStackPanel stack => stack.FirstVisibleIndex,
            ItemsWrapGrid wrap => wrap.FirstVisibleIndex,
            _ => -1
        };
        var anchor = firstVisibleIndex >= 0 && firstVisibleIndex < view.Items.Count
            ? view.Items[firstVisibleIndex] as ProjectLibraryRow
            : null;
        var xaml = ((UIElement)RootLayout).XamlRoot;
        // Focus is read from the window's XamlRoot. When there is no root, no focused row is
        // recorded.
        var focused = xaml is null ? null : FocusManager.GetFocusedElement(xaml) as DependencyObject;
        var keyboard = LibraryContainerFromSource(view, focused)?.Content as ProjectLibraryRow;
        return new(anchor?.Project, keyboard?.Project);
    }

    private static ProjectLibraryRow? FindLibraryProject(ListViewBase view, ProjectLibraryItem? project) =>
        project is null
            ? null
            : view.Items.OfType<ProjectLibraryRow>()
                .FirstOrDefault(row => ProjectLibraryQuery.IsSameProject(row.Project, project));

    /// <summary>
    /// Does nothing for a default snapshot, a hidden panel, or when neither project is present in
    /// the current rows. The ItemsSource reference is kept so that the queued callback can tell
    /// whether the rows have been replaced since.
    /// </summary>
    private void RestoreLibraryPosition(ListViewBase view, LibraryPosition position)
    {
        if (position == default || LibraryPanel.Visibility != Visibility.Visible) return;
        var items = view.ItemsSource;
        var anchor = FindLibraryProject(view, position.FirstVisible);
        var focused = FindLibraryProject(view, position.Focused);
        if (anchor is null && focused is null) return;

        DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
        {
            // Only apply to the presentation that was current when the snapshot was taken.
            if (!ReferenceEquals(view.ItemsSource, items) ||
                LibraryPanel.Visibility != Visibility.Visible) return;
            // An existing selection is kept. The focused project only fills an empty selection.
            if (!ReferenceEquals(view.SelectedItem, focused))
                view.SelectedItem ??= focused;
            if (anchor is null) return;
            // UpdateLayout makes the anchor's container exist before it is looked up. The anchor
            // is then brought to the top edge without animation.
            view.UpdateLayout();
            (view.ContainerFromItem(anchor) as FrameworkElement)?.StartBringIntoView(
                new()
                {
                    VerticalAlignmentRatio = 0,
                    AnimationDesired = false
                });
        });
    }

    /// <summary>
    /// True only when the selected sidebar row's tag is the VideoEditor fixed scope.
    /// </summary>
    private bool ShowingVideoEditorLibrary =>
        (LibraryScopeList.SelectedItem as ListViewItem)?.Tag is
        LibraryFixedScope.VideoEditor;

    /// <summary>
    /// Builds the sidebar in display order: the capture heading and three capture scopes, then the
    /// library heading and four fixed scopes. All projects starts out selected. The video editor,
    /// history and screenshot rows also get automation names and ids.
    /// </summary>
    private void InitializeLibrarySidebar()
    {
        LibraryScopeList.Items.Add(CreateLibraryScopeHeading("LibraryCaptureSection"));
        AddCaptureScope(CaptureMode.ActionDriven, "LibraryActionDriven", "\uE962");
        AddCaptureScope(CaptureMode.Screen, "LibraryScreenRecording", "\uE714");
        AddCaptureScope(CaptureMode.BrowserExtension, "LibraryBrowser", "\uE774");

        LibraryScopeList.Items.Add(CreateLibraryScopeHeading("LibrarySection"));
        // The All projects row is kept in a field so it can be selected by reference, both here
        // and elsewhere in the class.
        _allProjectsScope = CreateLibraryScopeRow(
            LicenseText("LibraryAllProjectsSidebar"), "\uE838", LibraryFixedScope.All);
        LibraryScopeList.Items.Add(_allProjectsScope);
        var videoEditorLabel = LicenseText("LibraryVideoEditor");
        var videoEditorScope = CreateLibraryScopeRow(
            videoEditorLabel, "\uE714", LibraryFixedScope.VideoEditor);
        AutomationProperties.SetName(videoEditorScope, videoEditorLabel);
        AutomationProperties.SetAutomationId(videoEditorScope, "LibraryVideoEditorScope");
        LibraryScopeList.Items.Add(videoEditorScope);
        var historyLabel = LicenseText("LibraryHistory");
        var historyScope = CreateLibraryScopeRow(
            historyLabel, CreateLibraryHistoryIcon(), LibraryFixedScope.History);
        AutomationProperties.SetName(historyScope, historyLabel);
        AutomationProperties.SetAutomationId(historyScope, "LibraryHistoryScope");
        LibraryScopeList.Items.Add(historyScope);
        var screenshotLabel = LicenseText("ScreenshotSidebar");
        var screenshotScope = CreateLibraryScopeRow(
            screenshotLabel, "\uEB9F", LibraryFixedScope.Screenshots);
        AutomationProperties.SetName(screenshotScope, screenshotLabel);
        AutomationProperties.SetAutomationId(screenshotScope, "LibraryScreenshotScope");
        LibraryScopeList.Items.Add(screenshotScope);
        LibraryScopeList.SelectedItem = _allProjectsScope;
    }
}
