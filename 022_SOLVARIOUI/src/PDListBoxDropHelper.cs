using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SOLVARIO.UI
{
    /// <summary>
    /// The element a drop lands on (an item, a group or the listbox) and on which side.
    /// </summary>
    public class PDListBoxRawDropPointContext
    {
        public PDListBoxRawDropPointContext(FrameworkElement dropElement, object dropData, PDListBoxPointRelativePositions dropPosition)
        {
            DropElement = dropElement;
            DropData = dropData;
            DropPosition = dropPosition;
        }

        public FrameworkElement DropElement { get; protected set; }
        public object DropData { get; protected set; }
        public PDListBoxPointRelativePositions DropPosition { get; protected set; }
    }

    /// <summary>
    /// A drop point in data terms: before (Top) or after (Bottom) ItemData, or at the start of
    /// group GroupData when ItemData is null; with neither, the end of the list.
    /// </summary>
    public class PDListBoxDropPointContext
    {
        public PDListBoxDropPointContext(object itemData, object groupData, PDListBoxPointRelativePositions position)
        {
            ItemData = itemData;
            GroupData = groupData;
            Position = position;
        }

        public object ItemData { get; protected set; }
        public object GroupData { get; protected set; }
        public PDListBoxPointRelativePositions Position { get; protected set; }
    }

    public class PDListBoxDropEventArgs : EventArgs
    {
        public PDListBoxDropEventArgs(PDListBoxDragDropContext dragDropContext, PDListBoxRawDropPointContext rawDropPointContext)
        {
            DragDropContext = dragDropContext;
            RawDropPointContext = rawDropPointContext;
        }

        public PDListBoxDragDropContext DragDropContext { get; protected set; }
        public PDListBoxRawDropPointContext RawDropPointContext { get; protected set; }
    }

    /// <summary>
    /// Turns point contexts of a PDListBox into drop and hover contexts, and drop contexts into
    /// insert positions (item index in view order, group index in GroupItemsSource or -1).
    /// </summary>
    public static class PDListBoxDropHelper
    {
        private static PDListBoxPointRelativePositions Side(PDListBoxPointRelativePositions position)
        {
            return (position & (PDListBoxPointRelativePositions.Top | PDListBoxPointRelativePositions.Left)) != 0
                       ? PDListBoxPointRelativePositions.Top
                       : PDListBoxPointRelativePositions.Bottom;
        }

        public static PDListBoxRawDropPointContext ToRawDropPointContext(this PDListBoxRawPointContext context, PDListBox listbox)
        {
            // Over empty space the closest item or group takes the drop.
            if ((context.ElementUnderPoint == null || Equals(context.ElementUnderPoint, listbox)) && context.ClosestElementUnderPoint != null)
                return new PDListBoxRawDropPointContext(context.ClosestElementUnderPoint, context.ClosestDataUnderPoint, Side(context.ClosestRelativePosition));
            if (context.ElementUnderPoint is GroupItem)
                return new PDListBoxRawDropPointContext(context.ElementUnderPoint, context.DataUnderPoint, PDListBoxPointRelativePositions.Top);
            return new PDListBoxRawDropPointContext(context.ElementUnderPoint ?? listbox, context.DataUnderPoint, Side(context.RelativePosition));
        }

        public static PDListBoxDropPointContext ToDropPointContext(this PDListBoxRawDropPointContext context, PDListBox listbox)
        {
            if (context.DropElement is PDListBoxItem)
                return new PDListBoxDropPointContext(context.DropData, GroupOf(listbox, context.DropData), context.DropPosition);
            if (context.DropElement is GroupItem)
                return new PDListBoxDropPointContext(null, context.DropData, PDListBoxPointRelativePositions.Top);
            return new PDListBoxDropPointContext(null, null, PDListBoxPointRelativePositions.Bottom);
        }

        public static PDListBoxHoverPointContext ToHoverPointContext(this PDListBoxRawPointContext context, PDListBox listbox)
        {
            if (context.ElementUnderPoint is PDListBoxItem)
            {
                // A click on a selected item acts on the whole selection.
                var selected = listbox.SelectedItems.Contains(context.DataUnderPoint)
                                   ? listbox.SelectedItems.Cast<object>().ToArray()
                                   : new[] { context.DataUnderPoint };
                return new PDListBoxItemHoverPointContext(selected, context.DataUnderPoint);
            }
            if (context.ElementUnderPoint is GroupItem)
            {
                var group = context.ElementUnderPoint.DataContext as CollectionViewGroup;
                var items = group == null ? new object[0] : group.Items.Cast<object>().ToArray();
                return new PDListBoxGroupItemHoverPointContext(items, context.DataUnderPoint);
            }
            if (context.ClosestElementUnderPoint is GroupItem)
                return new PDListBoxGlobalHoverPointContext(null, PDListBoxPointRelativePositions.None, context.ClosestDataUnderPoint, context.ClosestRelativePosition);
            return new PDListBoxGlobalHoverPointContext(context.ClosestDataUnderPoint, context.ClosestRelativePosition, null, PDListBoxPointRelativePositions.None);
        }

        /// <summary>
        /// Where items land: index among the list's items once the dragged ones are taken out,
        /// and the index of the target group in GroupItemsSource (-1 outside any listed group).
        /// </summary>
        public static void GetItemInsertContext(this PDListBox listbox, PDListBoxDropPointContext context, object[] dragged, out int index, out int groupIndex)
        {
            var skip = new HashSet<object>(dragged ?? new object[0]);
            var groups = GetGroups(listbox);
            var items = groups.SelectMany(g => g.Value).ToList();
            int position;
            if (context.ItemData != null && items.Contains(context.ItemData))
                position = items.IndexOf(context.ItemData) + (context.Position == PDListBoxPointRelativePositions.Bottom ? 1 : 0);
            else if (context.GroupData != null && groups.Any(g => Equals(g.Key, context.GroupData)))
                position = groups.TakeWhile(g => !Equals(g.Key, context.GroupData)).Sum(g => g.Value.Count);
            else
                position = items.Count;
            index = items.Take(position).Count(i => !skip.Contains(i));
            groupIndex = GroupIndex(listbox, context.GroupData);
        }

        /// <summary>
        /// Where a new group starts: the item index of the drop point, and its index among the
        /// listed groups (after the group it splits).
        /// </summary>
        public static void GetGroupInsertContext(this PDListBox listbox, PDListBoxDropPointContext context, out int index, out int groupIndex)
        {
            int unused;
            GetItemInsertContext(listbox, context, null, out index, out unused);
            int start = 0, count = 0;
            foreach (var group in GetGroups(listbox))
            {
                if (start < index && GroupIndex(listbox, group.Key) >= 0)
                    count++;
                start += group.Value.Count;
            }
            groupIndex = count;
        }

        private static List<KeyValuePair<object, List<object>>> GetGroups(PDListBox listbox)
        {
            var view = listbox.GetCollectionView();
            if (view.Groups == null || view.Groups.Count == 0)
                return new List<KeyValuePair<object, List<object>>> { new KeyValuePair<object, List<object>>(null, view.Cast<object>().ToList()) };
            return view.Groups.OfType<CollectionViewGroup>()
                       .Select(g => new KeyValuePair<object, List<object>>(g.Name, g.Items.Cast<object>().ToList())).ToList();
        }

        private static object GroupOf(PDListBox listbox, object item)
        {
            return GetGroups(listbox).Where(g => g.Value.Contains(item)).Select(g => g.Key).FirstOrDefault();
        }

        private static int GroupIndex(PDListBox listbox, object groupData)
        {
            if (groupData == null || listbox.GroupItemsSource == null)
                return -1;
            return listbox.GroupItemsSource.Cast<object>().ToList().IndexOf(groupData);
        }
    }
}
