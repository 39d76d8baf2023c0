/*
 * Extends ListBox with optional grouping, a selection-driven auto-scroll switch, and a per-item
 * height proportion passed to its PDListBoxItem containers. RefreshGrouping rebuilds the grouping
 * whenever ItemsSource, GroupItemsSource, that collection's contents or GroupPath change, and it
 * replaces the collection view's group descriptions with a single PropertyGroupDescription. Each
 * selection change scrolls the selected item into view while ScrollToSelectedItem is true, and the
 * drag-and-drop behavior turns that flag off during a press. SetSelectedItems can defer a
 * top-aligned scroll until the dispatcher reaches Loaded priority.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Se7enRedLines.UI;

namespace SOLVARIO.UI
{
    public class PDListBox : ListBox
    {
        public PDListBox()
        {
            SelectionChanged += OnSelectionChanged;
        }

        [System.ComponentModel.Category("Common")]
        public IEnumerable GroupItemsSource
        {
            get { return (IEnumerable)GetValue(GroupItemsSourceProperty); }
            set { SetValue(GroupItemsSourceProperty, value); }
        }
        /// <summary>
        /// Changing this moves the CollectionChanged subscription from the old collection to the
        /// new one, so adding or removing group names in an observable source also rebuilds the
        /// grouping.
        /// </summary>
        public static readonly DependencyProperty GroupItemsSourceProperty =
            DependencyProperty.Register
                ("GroupItemsSource", typeof(IEnumerable), typeof(PDListBox),
                new PropertyMetadata(null,
                    (o, args) => ((PDListBox)o).OnGroupItemsSourceChanged(
                            (IEnumerable)args.OldValue,
                            (IEnumerable)args.NewValue)));

        [System.ComponentModel.Category("Common")]
        public string GroupPath
        {
            get { return (string)GetValue(GroupPathProperty); }
            set { SetValue(GroupPathProperty, value); }
        }
        public static readonly DependencyProperty GroupPathProperty =
            DependencyProperty.Register
                ("GroupPath", typeof(string), typeof(PDListBox),
                new PropertyMetadata(null, (o, args) => ((PDListBox)o).OnGroupPathChanged((string)args.OldValue, (string)args.NewValue)));

        [System.ComponentModel.Category("Common")]
        public bool ScrollToSelectedItem
        {
            get { return (bool)GetValue(ScrollToSelectedItemProperty); }
            set { SetValue(ScrollToSelectedItemProperty, value); }
        }
        /// <summary>
        /// Defaults to true, and switching it back to true scrolls to the current selection at
        /// once.
        /// </summary>
        public static readonly DependencyProperty ScrollToSelectedItemProperty =
            DependencyProperty.Register
                ("ScrollToSelectedItem", typeof(bool), typeof(PDListBox),
                new PropertyMetadata(true,
                    (o, args) => ((PDListBox)o).OnScrollToSelectedItemChanged(
                                                     (bool)args.OldValue,
                                                     (bool)args.NewValue)));

        public double? ItemProportionalHeight
        {
            get { return (double?)GetValue(ItemProportionalHeightProperty); }
            set { SetValue(ItemProportionalHeightProperty, value); }
        }
        /// <summary>
        /// On change, the value is pushed to HeightProportion of every existing container, and
        /// GetContainerForItemOverride sets it on each new container.
        /// </summary>
        public static readonly DependencyProperty ItemProportionalHeightProperty =
            DependencyProperty.Register
                ("ItemProportionalHeight", typeof(double?), typeof(PDListBox),
                new PropertyMetadata(null,
                    (o, args) => ((PDListBox)o).OnItemProportionalHeightChanged(
                                                     (double?)args.OldValue,
                                                     (double?)args.NewValue)));

        /// <summary>
        /// Scrolls though item to top of the viewer.
        /// </summary>
        /// <param name="item">Item to make visible. Item should be in the list.</param>
        public void ScrollIntoViewToTop(object item)
        {
            // A null item does nothing.
            if (item == null)
                return;

            bool scrolled = false;
            ListBoxItem selectedListBoxItem = ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
            // Only an item whose container has been generated and is not visible gets the top
            // alignment; otherwise a plain ScrollIntoView runs, which may leave a visible item
            // where it is.
            if (selectedListBoxItem != null && !selectedListBoxItem.IsUserVisible(this))
            {
                ScrollViewer scrollViewer = this.ChildByType<ScrollViewer>();

                // Jumping to the bottom first places the target above the viewport, so the
                // following ScrollIntoView moves up just far enough to show it, leaving it at the
                // top edge.
                if (scrollViewer != null)
                    scrollViewer.ScrollToBottom();

                ScrollIntoView(item);
                scrolled = true;
            }


            if (!scrolled)
            {
                ScrollIntoView(item);
            }
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that already are PDListBoxItem instances are shown as they are, without a
            // generated wrapper.
            return item is PDListBoxItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new PDListBoxItem
            {
                HeightProportion = ItemProportionalHeight
            };
        }

        private void OnGroupItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // Unhooking the old collection keeps it from rebuilding this list's grouping after it
            // has been replaced.
            if (oldValue is INotifyCollectionChanged)
                ((INotifyCollectionChanged)oldValue).CollectionChanged -= OnGroupItemsSourceChanged;

            if (newValue is INotifyCollectionChanged)
                ((INotifyCollectionChanged)newValue).CollectionChanged += OnGroupItemsSourceChanged;

            RefreshGrouping();
        }

        private void OnGroupItemsSourceChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            RefreshGrouping();
        }

        private void RefreshGrouping()
        {
            // Without ItemsSource there is no collection view to group, so nothing changes;
            // OnItemsSourceChanged calls back in once a source is set.
            if (ItemsSource == null)
                return;

            var collectionView = this.GetCollectionView();

            // GroupItemsSource must implement ICollection, because it is cast to read Count; a
            // null or empty source removes all grouping.
            if (GroupItemsSource == null || ((ICollection)GroupItemsSource).Count == 0)
            {
                collectionView.GroupDescriptions.Clear();
                return;
            }

            PropertyGroupDescription groupDescription = new PropertyGroupDescription(GroupPath);
            // Names are added in enumeration order, so groups appear in that order, and each named
            // group exists even when no item falls into it.
            foreach (var groupName in GroupItemsSource)
            {
                groupDescription.GroupNames.Add(groupName);
            }
            // Clearing before adding keeps exactly one group description on the view, however many
            // times this runs.
            collectionView.GroupDescriptions.Clear();
            collectionView.GroupDescriptions.Add(groupDescription);
        }

        private void OnGroupPathChanged(string oldValue, string newValue)
        {
            RefreshGrouping();
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            RefreshGrouping();
        }

        private void OnItemProportionalHeightChanged(double? oldValue, double? newValue)
        {
            // Existing containers, generated or items that are their own containers, are updated
            // here; containers not yet generated pick the value up when they are created.
            foreach (object item in this.Items)
            {
                PDListBoxItem container = ItemContainerGenerator.ContainerFromItem(item) as PDListBoxItem ?? item as PDListBoxItem;
                if (container != null)
                    container.HeightProportion = newValue;
            }
            // Forces an immediate layout pass so the new heights take effect before the next
            // render.
            this.UpdateLayout();
        }

        private void OnScrollToSelectedItemChanged(bool oldValue, bool newValue)
        {
            if (newValue)
            {
                this.ScrollIntoView(SelectedItem);
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The drag behavior sets this false on a press so that selecting does not scroll the
            // list under the pointer.
            if (this.ScrollToSelectedItem)
            {
                this.ScrollIntoView(SelectedItem);
            }
        }

        public void SetSelectedItems(IEnumerable selectedItems, bool scollIntoView = false)
        {
            base.SetSelectedItems(selectedItems);

            if (scollIntoView)
            {
                // Deferred to Loaded priority so the containers for the new selection exist before
                // ScrollIntoViewToTop looks them up; the item scrolled to is SelectedItem, the
                // first selected one.
                Dispatcher.BeginInvoke(new Action(() => ScrollIntoViewToTop(SelectedItem)), DispatcherPriority.Loaded);
            }
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            base.OnContextMenuOpening(e);
        }
    }
}
