using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace SOLVARIO.Common
{
    /// <summary>
    /// This helper assumes the following workflow
    /// 1. user starts the drag
    /// 2. we record the current state and wait as we have to calculate where the item will be later. (we need to know the exact change in state when the user releases the mouse button)
    /// 3. user drops the item
    /// 4. we take a snapshot of the state and calc teh difference
    /// 
    /// </summary>    
    public static class DataDragDropHelper
    {
        /// <summary>
        /// Builds the record of a drag-drop move so it can be replayed forward or backward later.
        /// Returns null when the drop index is -1, and throws when the index is past the end of
        /// items.
        /// </summary>
        public static DataDragDropMoveContext GetDragDropMoveContext<TGroupItem, TItem>(IList<TGroupItem> groupItems, IList<TItem> items, TItem[] itemsToMove, TGroupItem atGroup, int atItemIndex)
            where TGroupItem : IDraggableGroupItem
            where TItem : IDraggableItem
        {
            var moves = new List<DataDragDropMoveItem>();

            var pos = atItemIndex; // index where to put items

            // unable to find where to put or a trigger event is not a correct one
            if (pos == -1)  
                return null;

            if (pos <= items.Count)
            {
                var group = atGroup;

                // Dropped items are placed one after another starting at atItemIndex, in the order
                // of itemsToMove. For example, dropping three items at 4 gives new indexes 4, 5
                // and 6.
                foreach (var item in itemsToMove)
                {
                    // The original index is taken before any move is applied, so an undo can put
                    // the item back where it was.
                    var itemOriginalIndex = items.IndexOf(item);

                    // Items that don't support grouping record no old group, so an undo of such a
                    // move sets the group to null.
                    moves.Add(new DataDragDropMoveItem(item, item.SupportGrouping ? item.Group : null , group, itemOriginalIndex, pos++));
                }
            }
            else
            {
                throw new InvalidOperationException("this should not happen, need more investigation");
            }
          
            return new DataDragDropMoveContext(moves.ToArray());
        }

        /// <summary>
        /// Applies the moves in stored order. With reverse set, it restores the old group and index
        /// instead of the new ones. Returns the moved items in that same order.
        /// </summary>
        public static TItem[] ApplyDragDropMoveContext<TGroupItem, TItem>(DataDragDropMoveContext context, bool reverse, ObservableCollection<TGroupItem> groupItems,
                                                                             ObservableCollection<TItem> items)
            where TGroupItem : IDraggableGroupItem
            where TItem : IDraggableItem
        {
            var list = new List<TItem>();

            foreach (var moveItem in context.Moves)
            {
                var g = !reverse ? moveItem.NewGroupId : moveItem.OldGroupId;
                // A null group id maps to the default TGroupItem. Otherwise First throws if the
                // group is no longer in groupItems.
                var group = g == null ? default(TGroupItem) : groupItems.First(gg => gg.Id.Equals(g));
                // First throws if the item has been removed from items since the context was
                // recorded.
                var item = items.First(i => i.Id.Equals(moveItem.ItemId));

                // if we just change of  group...we don't need to perfom the Move 
                var actualVerIndex = items.IndexOf(item);
                var idx = !reverse ? moveItem.NewIndex : moveItem.OldIndex;
                if (actualVerIndex != idx)
                {
                    // The index is clamped to the last slot, because ObservableCollection.Move
                    // throws when the target index is out of range.
                    if (idx >= items.Count) //Sometimes move offered index greater than actual items count
                        idx = items.Count - 1;


                    items.Move(actualVerIndex, idx);
                }

                // The group is assigned even when no move was needed, since a drop may only change
                // the group.
                item.Group = group;

                list.Add(item);
            }

            return list.ToArray();
        }
    }

    public class DataDragDropMoveContext
    {
        public DataDragDropMoveContext(DataDragDropMoveItem[] moves)
        {
            Moves = moves;
        }

        public DataDragDropMoveItem[] Moves { get; protected set; }
    }

    /// <summary>
    /// Stores ids rather than object references, so the move can be applied again after the objects
    /// have been recreated.
    /// </summary>
    public class DataDragDropMoveItem
    {
        public DataDragDropMoveItem(IDraggableItem item, int oldIndex, int newIndex)
            : this(item, null, null, oldIndex, newIndex)
        {
        }

        public DataDragDropMoveItem(IDraggableItem item, IDraggableGroupItem oldGroup, IDraggableGroupItem newGroup, int oldIndex, int newIndex)
        {
            ItemId = item.Id;
            OldGroupId = oldGroup != null ? oldGroup.Id : null;
            NewGroupId = newGroup != null ? newGroup.Id : null;
            OldIndex = oldIndex;
            NewIndex = newIndex;
        }

        public object ItemId { get; protected set; }
        public object OldGroupId { get; protected set; }
        public object NewGroupId { get; protected set; }

        public int OldIndex { get; protected set; }
        public int NewIndex { get; protected set; }
    }


}
