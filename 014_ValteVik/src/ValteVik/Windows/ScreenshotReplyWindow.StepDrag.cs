/*
 * Lets the user reorder reply steps by dragging a row in the step list, tracking the drag in the
 * shared `_stepDrag` state. While a drag is active, `ScrollDuringStepDrag` nudges the list near
 * its edges and `RefreshStepInsertionLine` redraws a marker at the gap where the step would land.
 * Both use `StepInsertionAt`, which measures the visible rows and hands them to
 * `ScreenshotReplyStepInsertion.Find`. On release, pending reply edits are saved first, then the
 * library moves the step. `ClearStepDrag` is the single teardown path for release, cancel and
 * window close.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using ValteVik.Windows.Project;
using Windows.Foundation;

namespace ValteVik.Windows;

internal sealed partial class ScreenshotReplyWindow
{
    private static readonly TimeSpan StepScrollInterval = TimeSpan.FromMilliseconds(100);

    /// <summary>
    /// Only the pointer that started the drag can finish it. The insertion gap is worked out before
    /// `ClearStepDrag` wipes the drag state, and it stays null when the drag never became active,
    /// the window is busy, or the pointer ended more than 8 px outside the list.
    /// </summary>
    private async void ReleaseStepPointer(object sender, PointerRoutedEventArgs args)
    {
        StepDrag? drag = _stepDrag;
        if (drag is null || drag.Pointer != args.Pointer.PointerId)
        {
            return;
        }
        args.Handled = true;
        Point position = args.GetCurrentPoint(_stepListHost).Position;
        ScreenshotReplyStepInsertion? insertion = drag.Active && !_busy && IsInStepList(position, 8)
            ? StepInsertionAt(position.Y)
            : null;
        ClearStepDrag();
        // Nothing moves unless the gap changes the order, the reply edits save, and the window is
        // still open after that await.
        if (insertion is not { } point || !ChangesStepOrder(drag, point.Index)
            || !await SaveReplyEditsAsync() || _closed)
        {
            return;
        }
        Guid? selected = _selectedId;
        // `drag.Order` is the order captured when the drag began, and the step that was selected
        // before the move is chosen again afterwards.
        bool moved = await MutateAsync(
            token => _library.MoveScreenshotReplyStepToAsync(
                _item, drag.Id, point.Index, drag.Order, token),
            _ => selected);
        // The rows are rebuilt by the move, so the moved step's row is found again by its `Guid`
        // tag before scrolling to it.
        if (moved && !_closed && _steps.Items.OfType<ListViewItem>()
            .FirstOrDefault(row => row.Tag is Guid id && id == drag.Id) is { } row)
        {
            _steps.ScrollIntoView(row);
        }
    }

    private void CancelStepPointer(object sender, PointerRoutedEventArgs args)
    {
        if (_stepDrag?.Pointer == args.Pointer.PointerId)
        {
            ClearStepDrag();
        }
    }

    /// <summary>
    /// The null check makes repeat calls harmless. The row's opacity, the timer, the marker and
    /// pointer capture are all restored in one place.
    /// </summary>
    private void ClearStepDrag()
    {
        StepDrag? drag = _stepDrag;
        if (drag is null)
        {
            return;
        }
        _stepDrag = null;
        drag.Row.Opacity = 1;
        _stepScrollTimer.Stop();
        _stepInsertionLine.Visibility = Visibility.Collapsed;
        _stepListHost.ReleasePointerCaptures();
    }

    /// <summary>
    /// The tolerance widens the host's bounds on every side. With 8, x is accepted from -8 up to
    /// `ActualWidth` + 8.
    /// </summary>
    private bool IsInStepList(Point point, double tolerance) =>
        point.X >= -tolerance && point.X <= _stepListHost.ActualWidth + tolerance
        && point.Y >= -tolerance && point.Y <= _stepListHost.ActualHeight + tolerance;

    private void ScrollDuringStepDrag()
    {
        if (_stepDrag is not { Active: true } drag || _stepListScroll is not { } scroll
            || !IsInStepList(drag.Location, 0))
        {
            return;
        }
        // Within `StepScrollEdge` of the top the list scrolls up 32 px, and within it of the
        // bottom it scrolls down 32 px. The offset is clamped to 0…`ScrollableHeight`.
        double delta = drag.Location.Y < StepScrollEdge ? -32
            : drag.Location.Y > _stepListHost.ActualHeight - StepScrollEdge ? 32
            : 0;
        if (delta != 0)
        {
            scroll.ChangeView(null, Math.Clamp(scroll.VerticalOffset + delta, 0, scroll.ScrollableHeight),
                null, disableAnimation: true);
            // Scrolling moves the rows under a stationary pointer, so the marker is recomputed.
            RefreshStepInsertionLine();
        }
    }

    private void RefreshStepInsertionLine()
    {
        // The marker is hidden first so every early return leaves it hidden.
        _stepInsertionLine.Visibility = Visibility.Collapsed;
        if (_stepDrag is not { Active: true } drag || !IsInStepList(drag.Location, 8)
            || StepInsertionAt(drag.Location.Y) is not { } insertion
            || !ChangesStepOrder(drag, insertion.Index))
        {
            return;
        }
        _stepInsertionLine.Width = Math.Max(0, _stepListHost.ActualWidth - 16);
        Canvas.SetLeft(_stepInsertionLine, 8);
        Canvas.SetTop(_stepInsertionLine, Math.Clamp(
            insertion.Line - 1, 0, Math.Max(0, _stepListHost.ActualHeight - 2)));
        _stepInsertionLine.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Gaps are numbered before rows. For order [A, B, C] with B at index 1, gaps 1 and 2 sit on
    /// either side of B and leave it in place, while 0 and 3 move it. A step missing from the order
    /// never counts as a change.
    /// </summary>
    private static bool ChangesStepOrder(StepDrag drag, int insertion)
    {
        int current = Array.IndexOf(drag.Order, drag.Id);
        return current >= 0 && insertion != current && insertion != current + 1;
    }

    private ScreenshotReplyStepInsertion? StepInsertionAt(double y)
    {
        List<ScreenshotReplyStepRow> rows = [];
        ItemsStackPanel? stack = _steps.ItemsPanelRoot as ItemsStackPanel;
        int lo = Math.Max(0, stack?.FirstVisibleIndex ?? 0);
        int hi = Math.Min(_steps.Items.Count - 1, stack?.LastVisibleIndex ?? _steps.Items.Count - 1);
        for (int index = lo; index <= hi; index++)
        {
            // Containers that are unrealized, have zero height or are detached from the visual
            // tree have no usable bounds, so they are skipped.
            if (_steps.ContainerFromIndex(index) is not ListViewItem row || row.ActualHeight <= 0
                || VisualTreeHelper.GetParent(row) is null)
            {
                continue;
            }
            Rect bounds = row.TransformToVisual(_stepListHost).TransformBounds(
                new Rect(0, 0, row.ActualWidth, row.ActualHeight));
            // Only rows overlapping the host vertically are kept, with their top and bottom in
            // host coordinates.
            if (bounds.Bottom > 0 && bounds.Top < _stepListHost.ActualHeight)
            {
                rows.Add(new ScreenshotReplyStepRow(index, bounds.Top, bounds.Bottom));
            }
        }
        return ScreenshotReplyStepInsertion.Find(y, rows);
    }

    /// <summary>
    /// Searches depth first in child order and returns the first `ScrollViewer` below `root`;
    /// `root` itself is not tested.
    /// </summary>
    private static ScrollViewer? FindStepScrollViewer(DependencyObject root)
    {
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(root, i);
            if (child is ScrollViewer scroll)
            {
                return scroll;
            }
            if (FindStepScrollViewer(child) is { } nested)
            {
                return nested;
            }
        }
        return null;
    }
}
