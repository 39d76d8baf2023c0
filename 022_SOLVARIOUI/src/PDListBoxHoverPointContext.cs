using System;
using System.Windows;
using System.Windows.Controls;

namespace SOLVARIO.UI
{
    /// <summary>
    /// Describes context under point for hover operation.
    /// </summary>
    public class PDListBoxHoverPointContext
    {
    }

    /// <summary>
    /// Describes context under point for hover operation over item.
    /// </summary>
    public class PDListBoxItemHoverPointContext : PDListBoxHoverPointContext
    {
        /// <summary>
        /// Context for a hover over a data item, with the selection as it stands at that moment.
        /// </summary>
        public PDListBoxItemHoverPointContext(object[] selected, object clickedDataItem)
        {
            Selected = selected;
            ClickedDataItem = clickedDataItem;
        }

        public Object[] Selected
        {
            get; protected set;
        }

        public object ClickedDataItem { get; protected set; }
    }

    /// <summary>
    /// Describes context under point for hover operation over group item.
    /// </summary>
    public class PDListBoxGroupItemHoverPointContext : PDListBoxHoverPointContext
    {
        /// <summary>
        /// Context for a hover over a group; the clicked group data is whatever the caller passes,
        /// such as a group name.
        /// </summary>
        public PDListBoxGroupItemHoverPointContext(object[] selected, object clickedGroupDataItem)
        {
            Selected = selected;
            ClickedGroupDataItem = clickedGroupDataItem;
        }

        public Object[] Selected
        {
            get; protected set;
        }

        public object ClickedGroupDataItem
        {
            get;
            protected set;
        }
    }

    /// <summary>
    /// Describes closes context under point which may be data item, data group or no item at all.
    /// </summary>
    public class PDListBoxGlobalHoverPointContext : PDListBoxHoverPointContext
    {
        /// <summary>
        /// With no arguments, every value stays null and both positions take the enum default.
        /// </summary>
        public PDListBoxGlobalHoverPointContext()
        {
            
        }

        /// <summary>
        /// Note the parameter order: the group data comes before the group position.
        /// </summary>
        public PDListBoxGlobalHoverPointContext(object closestDataItem, PDListBoxPointRelativePositions closestItemPosition, object closestGroupDataItem, PDListBoxPointRelativePositions closestGroupItemPosition)
        {
            ClosestDataItem = closestDataItem;
            ClosestItemPosition = closestItemPosition;
            ClosestGroupItemPosition = closestGroupItemPosition;
            ClosestGroupDataItem = closestGroupDataItem;
        }

        public object ClosestDataItem
        {
            get;
            protected set;
        }

        public PDListBoxPointRelativePositions ClosestItemPosition
        {
            get;
            protected set;
        }

        public object ClosestGroupDataItem
        {
            get;
            protected set;
        }

        public PDListBoxPointRelativePositions ClosestGroupItemPosition
        {
            get;
            protected set;
        }
    }
}
