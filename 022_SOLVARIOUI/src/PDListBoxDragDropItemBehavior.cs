/*
 * Adds drag-and-drop of selected items to a PDListBox. A left press on an item arms a drag, and
 * moving 2 units starts a blocking DoDragDrop from the root window carrying a
 * PDListBoxDragDropContext built from the selection. While it runs, entering a list hides the
 * dragged containers and shows an adorner that root-level DragOver moves with the pointer.
 * DragOver on a list opens a gap by widening one element's margin and auto-scrolls near the edges,
 * and a drop on a list raises Drop. Cleanup then undoes the hiding, adorner, gap and paused
 * auto-scroll, using state kept in fields shared by these handlers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;
using SOLVARIO.Common;
using SOLVARIO.UI;

namespace SOLVARIO.UI
{
    public class PDListBoxDragDropItemBehavior : Behavior<PDListBox>
    {
        #region Fields

        /// <summary>
        /// Key under which the context is stored in the drag data; every handler checks for it so
        /// that drags of other data are ignored.
        /// </summary>
        protected readonly Type DragDropContextType = typeof(PDListBoxDragDropContext);

        private bool _isMouseDown;
        private Point _dragStartPosition;
        private bool _isDragging;
        private bool _isDraggingInsideListBox;
        private PDListBoxDragAdorner _dragAdorner;
        private bool _isSelectionHandled;
        private ListBoxItem _itemClicked;
        private Point _itemPosition;
        private Point _beginPosition;
        private PDListBoxDragDropMoveContext _moveContext;
        private UIElement _topMostParent;
        private bool _isTopMostSubscribed;

        #endregion

        #region Properties

        public DataTemplate DataTemplate { get; set; }

        #endregion

        #region Events

        public event EventHandler<PDListBoxDropEventArgs> Drop;

        #endregion

        /// <summary>
        /// Falls back to the application's main window when no window was set or it was set to
        /// null.
        /// </summary>
        protected UIElement TopMostParent
        {
            get { return _topMostParent ?? (_topMostParent = Application.Current.MainWindow); }
            set { _topMostParent = value; }
        }

        #region Overrides

        protected override void OnAttached()
        {
            // The root window is the DoDragDrop source, and its drag events move the adorner, so
            // it has to be known before the first drag.
            TopMostParent = PDRuntimeContext.Current.Window;
            AssociatedObject.AllowDrop = true;

            Subscribe();
        }

        protected override void OnDetaching()
        {
            Unsubscribe();
        }

        #endregion

        #region Private methods

        private void Subscribe()
        {
            AssociatedObject.GiveFeedback += OnGiveFeedback;
            AssociatedObject.PreviewQueryContinueDrag += OnPreviewQueryContinueDrag;

            AssociatedObject.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            AssociatedObject.PreviewMouseMove += OnPreviewMouseMove;
            AssociatedObject.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;

            AssociatedObject.PreviewDragEnter += OnPreviewDragEnter;
            AssociatedObject.PreviewDragOver += OnPreviewDragOver;
            AssociatedObject.PreviewDragLeave += OnPreviewDragLeave;
            AssociatedObject.DragLeave += OnDragLeave;

            AssociatedObject.Drop += OnPreviewDrop;

            TrySubscribeTopMostParent();
        }

        private void TrySubscribeTopMostParent()
        {
            if (TopMostParent == null)
                return;

            // The flag keeps handlers from being added twice when this is retried on press and at
            // drag start.
            if (_isTopMostSubscribed)
                return;

            _isTopMostSubscribed = true;

            TopMostParent.AllowDrop = true;
            TopMostParent.PreviewDragOver += OnRootPreviewDragOver;
            TopMostParent.DragOver += OnRootDragOver;
            TopMostParent.Drop += OnPreviewDrop;
        }

        private void Unsubscribe()
        {
            AssociatedObject.GiveFeedback -= OnGiveFeedback;
            AssociatedObject.PreviewQueryContinueDrag -= OnPreviewQueryContinueDrag;

            AssociatedObject.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
            AssociatedObject.PreviewMouseMove -= OnPreviewMouseMove;
            AssociatedObject.PreviewMouseLeftButtonUp -= OnPreviewMouseLeftButtonUp;

            AssociatedObject.PreviewDragEnter -= OnPreviewDragEnter;
            AssociatedObject.PreviewDragOver -= OnPreviewDragOver;
            AssociatedObject.PreviewDragLeave -= OnPreviewDragLeave;
            AssociatedObject.DragLeave -= OnDragLeave;

            AssociatedObject.Drop -= OnPreviewDrop;

            UnsubscribeTopMostParent();
        }

        private void UnsubscribeTopMostParent()
        {
            TopMostParent.PreviewDragOver -= OnRootPreviewDragOver;
            TopMostParent.DragOver -= OnRootDragOver;
            TopMostParent.Drop -= OnPreviewDrop;
        }

        #region Drag cicle handlers

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var itemsControl = sender as PDListBox;
            try
            {
                // A press inside a Button ancestor named buttonMenuContext is left to that button;
                // any exception from this lookup is ignored, and the press is handled as usual.
                if (((DependencyObject)e.OriginalSource).ParentByType<Button>().Name == "buttonMenuContext")
                    return;
            }
            catch
            {
            }
            if (itemsControl != null && e.ClickCount == 1)
            {
                // Auto-scrolling is paused during a possible drag so selection changes do not move
                // the list under the pointer; it is turned back on in Cleanup.
                itemsControl.ScrollToSelectedItem = false;

                var point = e.GetPosition(itemsControl);
                _itemClicked = itemsControl.GetItemContainerFromPoint(point) as ListBoxItem;

                // A press on empty space arms no drag, and auto-scroll stays off until the
                // mouse-up Cleanup.
                if (_itemClicked == null)
                    return;

                _isMouseDown = true;
                _dragStartPosition = point;

                TrySubscribeTopMostParent();
                // Start point relative to the root window; UpdateDragAdorner measures pointer
                // movement from it.
                _beginPosition = e.GetPosition(TopMostParent);

                _isSelectionHandled = false;

                // Pressing an already selected item in a multi-select list without Ctrl or Shift
                // is marked handled so the ListBox does not shrink the selection to that item,
                // letting the whole selection be dragged; if no drag follows, the mouse-up handler
                // applies the single selection.
                if ((itemsControl.SelectionMode == SelectionMode.Extended ||
                     itemsControl.SelectionMode == SelectionMode.Multiple) && _itemClicked.IsSelected &&
                    !Se7enRedLines.UI.KeyboardHelper.IsCtrlKeyDown() && !Se7enRedLines.UI.KeyboardHelper.IsShiftKeyDown())
                {
                    _isSelectionHandled = true;
                    e.Handled = true;
                    itemsControl.Focus();
                }
            }
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_isMouseDown)
            {
                var listbox = sender as ListBox;
                if (listbox != null)
                {
                    var point = e.GetPosition(listbox);
                    // Starts the drag once the pointer is 2 or more units from the press point on
                    // either axis.
                    if (!_isDragging &&
                        Math.Abs(point.X - _dragStartPosition.X) >= 2 || Math.Abs(point.Y - _dragStartPosition.Y) >= 2)
                    {
                        DragStarted(listbox);
                    }
                }
            }
        }

        private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var itemsControl = sender as PDListBox;
            if (itemsControl != null)
            {
                // A plain click on a selected item that did not become a drag now selects just
                // that item, which is the selection change held back on press.
                if (!_isDragging && _isSelectionHandled &&
                    !Se7enRedLines.UI.KeyboardHelper.IsCtrlKeyDown() && !Se7enRedLines.UI.KeyboardHelper.IsShiftKeyDown())
                {
                    var point = e.GetPosition(itemsControl);
                    var serverManagerListBoxItem = itemsControl.GetItemContainerFromPoint(point) as ListBoxItem;
                    if (serverManagerListBoxItem != null)
                    {
                        itemsControl.SetSelectedItems(new[] { serverManagerListBoxItem.DataContext }, false);
                    }
                    itemsControl.ScrollToSelectedItem = true;
                }

                // Cleanup without a context leaves item visibility alone; after a real drag,
                // DragStarted has already restored it.
                Cleanup(null);
            }
        }

        private void OnPreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Escape cancels the drag; DoDragDrop then returns None, and DragStarted's Cleanup
            // restores the hidden items.
            if (e.EscapePressed)
            {
                e.Action = DragAction.Cancel;
                Cleanup(null);
                e.Handled = true;
            }
        }

        private void DragStarted(ListBox listbox)
        {
            var dragDropContext = BuildDragDropContext(listbox);

            // The adorner starts at the clicked container's top-left corner in list coordinates,
            // shifted by a fixed 21 and 7 units.
            _itemPosition = _itemClicked.TransformToAncestor(listbox).Transform(new Point(0, 0));
            _itemPosition = new Point(_itemPosition.X + 21, _itemPosition.Y + 7);

            _isDragging = true;

            TrySubscribeTopMostParent();

            // DoDragDrop blocks until the drop finishes or is cancelled, so every drag handler
            // below runs during this call and Cleanup restores state afterwards. A None result
            // means nothing accepted the drop, which includes an Escape cancel.
            var result = DragDrop.DoDragDrop(TopMostParent, dragDropContext, DragDropEffects.Move);
            if (result == DragDropEffects.None)
                OnDragCanceling(listbox, dragDropContext);

            Cleanup(dragDropContext);
        }

        private PDListBoxDragDropContext BuildDragDropContext(ListBox listbox)
        {
            // Selection order is kept. Elements holds one ContentPresenter per item container and
            // can be shorter than Data if one is not found, so the indexes of the two arrays need
            // not match.
            object[] objects = listbox.SelectedItems.OfType<object>().ToArray();

            FrameworkElement[] elements = objects.Select(data => listbox.ItemContainerGenerator.ContainerFromItem(data))
                .Select(el => el.ChildByType<ContentPresenter>())
                .OfType<FrameworkElement>()
                .ToArray();
            object startedData = _itemClicked.DataContext;
            
            var dragDropContext = new PDListBoxDragDropContext(_itemClicked, startedData, elements, objects);

            return dragDropContext;
        }

        private void OnPreviewDragEnter(object sender, DragEventArgs e)
        {
            try
            {
                var listbox = sender as ListBox;
                if (listbox != null)
                {
                    if (e.Data.GetDataPresent(DragDropContextType))
                    {
                        var dragDropContext = (PDListBoxDragDropContext)e.Data.GetData(DragDropContextType);

                        // Only the first entry of a drag builds the adorner and hides items;
                        // re-entering, or entering another list with the same context, does
                        // nothing.
                        if (dragDropContext.HasEntered)
                            return;

                        dragDropContext.HasEntered = true;

                        InitDragAdorner(listbox, dragDropContext, _itemPosition);

                        foreach (FrameworkElement element in dragDropContext.Elements)
                        {
                            // Hidden keeps the containers' layout space, so the list does not
                            // reflow while dragging.
                            element.ParentByType<PDListBoxItem>().Visibility = Visibility.Hidden;
                        }
                    }
                    // Set even when the data is not a list drag, so any drag entering the list
                    // stops here.
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                PDLog.Warn(ex);
            }
        }

        private void OnPreviewDragOver(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(DragDropContextType))
                {
                    var listbox = sender as PDListBox;
                    if (listbox != null)
                    {
                        _isDraggingInsideListBox = true;

                        PDListBoxDragDropContext dragDropContext = (PDListBoxDragDropContext)e.Data.GetData(DragDropContextType);
                        var pointContext = listbox.GetRawPointContext(e);

                        // The previous gap is removed before a new one opens on each DragOver, so
                        // at most one element carries the extra margin.
                        CleanupLastMoveContext();
                        ApplyPointContext(pointContext.ToRawDropPointContext(listbox), dragDropContext);

                        HandleDragScrolling(listbox, e);
                        // Marking the preview handled also marks the paired bubbling DragOver, so
                        // OnRootDragOver runs only while the pointer is outside a list.
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                PDLog.Warn(ex);
            }
        }

        private void OnRootPreviewDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DragDropContextType))
            {
                // Root PreviewDragOver tunnels before the list's handlers, so the adorner follows
                // the pointer both inside and outside lists.
                Point currentPosition = e.GetPosition(TopMostParent);
                UpdateDragAdorner(currentPosition);
            }
        }

        private void OnRootDragOver(object sender, DragEventArgs e)
        {
            if (_isDraggingInsideListBox)
            {
                _isDraggingInsideListBox = false;
            }
        }

        private void OnPreviewDragLeave(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DragDropContextType))
            {
            }
        }

        private void OnPreviewDrop(object sender, DragEventArgs e)
        {
            try
            {
                // The adorner goes whatever the drop target is; the gap and hidden items stay
                // until Cleanup runs after DoDragDrop returns, so Drop subscribers still see them.
                CleanupAdorners();

                var listbox = sender as PDListBox;
                if (listbox != null)
                {
                    if (e.Data.GetDataPresent(DragDropContextType))
                    {
                        var dragDropContext = (PDListBoxDragDropContext)e.Data.GetData(DragDropContextType);

                        if (Drop != null)
                        {
                            var pointerContext = listbox.GetRawPointContext(e);
                            var rawPointContext = pointerContext.ToRawDropPointContext(listbox);

                            // Subscribers receive both the dragged items and where on the list
                            // they were dropped; the list's own order is not changed here.
                            Drop.Invoke(this, new PDListBoxDropEventArgs(dragDropContext, rawPointContext));
                        }
                    }
                    else
                    {
                        // Other data dropped on the list is refused.
                        e.Effects = DragDropEffects.None;
                    }
                    // Handling stops the drop from bubbling on to the root window's handler, so a
                    // drop on the list is not also taken as a drop outside it.
                    e.Handled = true;
                }
                else if (e.Data.GetDataPresent(DragDropContextType))
                {
                    // Reached through the root window's Drop when a list drag lands outside any
                    // list.
                    var dragDropContext = (PDListBoxDragDropContext)e.Data.GetData(DragDropContextType);
                    OnDragCanceling(AssociatedObject, dragDropContext);
                }
            }
            catch (Exception ex)
            {
                PDLog.Warn(ex);
            }
        }

        private void HandleDragScrolling(ItemsControl itemsControl, DragEventArgs e)
        {
            // The band test uses the pointer position relative to the list being dragged over.
            var top = PDListBoxDraggingHelper.IsMousePointerAtTop(itemsControl, e.GetPosition(itemsControl));
            if (top != null)
            {
                var scrollViewer = itemsControl.GetScrollViewer();

                if (scrollViewer != null &&
                    scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                {
                    if (top.Value)
                    {
                        // Each DragOver inside a band scrolls 10 units, so holding the pointer
                        // there keeps scrolling at the rate DragOver events arrive.
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - 10);
                    }
                    else
                    {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + 10);
                    }
                    e.Effects = DragDropEffects.Scroll;
                }
            }
        }

        private void OnDragCanceling(ListBox listbox, PDListBoxDragDropContext context)
        {
        }

        private void OnDragLeave(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }

        private void OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
        }

        #endregion

        protected void Cleanup(PDListBoxDragDropContext dragDropContext)
        {
            // Shared end point for mouse-up, Escape and the end of DoDragDrop, so it can run more
            // than once per drag; the adorner and gap steps do nothing when their state is already
            // cleared.
            _isMouseDown = false;
            _isDragging = false;
            AssociatedObject.ScrollToSelectedItem = true;

            if (dragDropContext != null)
            {
                foreach (FrameworkElement element in dragDropContext.Elements)
                {
                    element.ParentByType<PDListBoxItem>().Visibility = Visibility.Visible;
                }
            }

            CleanupAdorners();
            CleanupLastMoveContext();
        }
        
        private void InitDragAdorner(ItemsControl itemsControl, PDListBoxDragDropContext dragData, Point startPosition)
        {
            // No adorner is shown without a DataTemplate, and an existing one is kept rather than
            // replaced.
            if (DataTemplate != null && _dragAdorner == null)
            {
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(itemsControl);
                _dragAdorner = new PDListBoxDragAdorner(dragData, DataTemplate, itemsControl, adornerLayer);

                _dragAdorner.UpdatePosition(startPosition.X, startPosition.Y);
            }
        }

        private void UpdateDragAdorner(Point currentPosition)
        {
            if (_dragAdorner != null)
            {
                // Moves the adorner by the pointer's travel since the press: with _beginPosition
                // (100, 200) and the pointer at (130, 260) in root coordinates, the adorner goes
                // to _itemPosition plus (30, 60).
                var deltaX = currentPosition.X - _beginPosition.X;
                var deltaY = currentPosition.Y - _beginPosition.Y;

                _dragAdorner.UpdatePosition(_itemPosition.X + deltaX, _itemPosition.Y + deltaY);
            }
        }

        private void CleanupAdorners()
        {
            if (_dragAdorner != null)
            {
                _dragAdorner.Destroy();
                _dragAdorner = null;
            }
        }

        private void ApplyPointContext(PDListBoxRawDropPointContext context, PDListBoxDragDropContext dragDropContext)
        {
            var element = context.DropElement;
            var relativePosition = context.DropPosition;

            double offset = 0;
            // A pointer over a group or over the list's own background opens the gap above that
            // group's or list's items presenter instead.
            if (element is GroupItem)
            {
                element = element.ChildByType<ItemsPresenter>();
                relativePosition = PDListBoxPointRelativePositions.Top;
            }
            else if (element is ListBox)
            {
                element = element.ChildByType<ItemsPresenter>();
                relativePosition = PDListBoxPointRelativePositions.Top;
            }

            if (element == null)
                return;

            // The gap is as tall as the pressed item at drag start, however many items are
            // dragged.
            offset = dragDropContext.ClickedElementSize.Height;

            // Any change of element, side or height removes the old gap first; when called from
            // OnPreviewDragOver the old gap is already gone, so a fresh one always opens there.
            if (_moveContext != null)
            {
                if (!Equals(_moveContext.Element, element))
                {
                    CleanupLastMoveContext();
                }
                else if (_moveContext.RelativePosition != relativePosition)
                {
                    CleanupLastMoveContext();
                }
                else if (_moveContext.Offset != offset)
                {
                    CleanupLastMoveContext();
                }
            }

            if (_moveContext == null)
            {
                _moveContext = new PDListBoxDragDropMoveContext(element, offset, relativePosition);

                // For example, a 30-unit item over the Bottom of an element with Margin.Bottom 4
                // gives 34; a position other than Top or Bottom records the context but changes no
                // margin.
                var margin = element.Margin;
                if (relativePosition == PDListBoxPointRelativePositions.Top)
                {
                    margin.Top += _moveContext.Offset;
                }
                else if (relativePosition == PDListBoxPointRelativePositions.Bottom)
                {
                    margin.Bottom += _moveContext.Offset;
                }
                element.Margin = margin;
            }
        }

        private void CleanupLastMoveContext()
        {
            if (_moveContext != null)
            {
                // Subtracts exactly what ApplyPointContext added, which returns the margin to its
                // earlier value as long as nothing else changed it in between.
                Thickness margin = _moveContext.Element.Margin;
                PDListBoxPointRelativePositions relativePosition = _moveContext.RelativePosition;

                if (relativePosition == PDListBoxPointRelativePositions.Top)
                {
                    margin.Top -= _moveContext.Offset;
                }
                else if (relativePosition == PDListBoxPointRelativePositions.Bottom)
                {
                    margin.Bottom -= _moveContext.Offset;
                }
                _moveContext.Element.Margin = margin;
                _moveContext = null;
            }
        }

        #endregion
    }
}
