using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SOLVARIO.UI
{
    /// <summary>
    /// Provides extensions for extracting extra information from PDListBox. It can be context of the item by which point it's overlapped and relative position
    /// against this element.
    /// </summary>
    public static class PDListBoxExtensions
    {
        /// <summary>
        /// Extracts raw point context from a DragEventArgs based on listbox metrics. Use this method when you need to extract raw point context from a drag-and-drop operation.
        /// </summary>
        public static PDListBoxRawPointContext GetRawPointContext(this PDListBox listbox, DragEventArgs e)
        {
            // The position is taken relative to the listbox, so the shared overload receives it
            // already in listbox coordinates.
            var translatedPoint = e.GetPosition(listbox);
            return listbox.GetRawPointContext((FrameworkElement)e.OriginalSource, translatedPoint);
        }

        /// <summary>
        /// Extracts raw point context from a ContextMenuEventArgs based on listbox metrics. Use this method when you need to extract raw point context from a context menu operation.
        /// </summary>
        public static PDListBoxRawPointContext GetRawPointContext(this PDListBox listbox, ContextMenuEventArgs e)
        {
            // CursorLeft/CursorTop are relative to the original source, so they still need
            // translating into listbox coordinates.
            return listbox.GetTranslatedRawPointContext(new Point(e.CursorLeft, e.CursorTop), (FrameworkElement)e.OriginalSource);
        }

        /// <summary>
        /// Extracts raw point context from a point with listbox with an already translated to listbox coordinate system point.
        /// </summary>
        public static PDListBoxRawPointContext GetTranslatedRawPointContext(this PDListBox listbox, Point point, FrameworkElement originalSource)
        {
            // translate point first
            point = originalSource.TranslatePoint(point, listbox);
            return listbox.GetRawPointContext(originalSource, point);
        }

        /// <summary>
        /// Works out what lies under a point given in listbox coordinates: an item, a group header,
        /// an empty group, or else the closest item or group.
        /// </summary>
        public static PDListBoxRawPointContext GetRawPointContext(this PDListBox listbox,
            FrameworkElement originalSource, Point point)
        {
            // The nearest item wins over the nearest group, and the listbox itself is the
            // fallback, so the result is never null.
            FrameworkElement originalElementNotNull = (originalSource as PDListBoxItem) ??
                                                      originalSource.ParentByType<PDListBoxItem>() ??
                                                      ((FrameworkElement) (originalSource as GroupItem)) ??
                                                      originalSource.ParentByType<GroupItem>() ?? (FrameworkElement)listbox;

            // A null from the half test maps to Unknown; true maps to Top and false to Bottom.
            Func<bool?, PDListBoxPointRelativePositions> getPosition = topPos => topPos == null
                                                                            ? PDListBoxPointRelativePositions.Unknown
                                                                            : (topPos.Value
                                                                                   ? PDListBoxPointRelativePositions.Top
                                                                                   : PDListBoxPointRelativePositions.Bottom);

            if (originalElementNotNull is PDListBoxItem)
            {
                var item = originalElementNotNull as PDListBoxItem;
                var topPos = item.IsPointInTopHalf(listbox, point);
                var position = getPosition(topPos);
                // A direct hit on an item fills only the first three fields; the closest fields
                // stay empty with position None.
                return new PDListBoxRawPointContext(item, item.DataContext, position, null, null, PDListBoxPointRelativePositions.None);
            }

            if (originalElementNotNull is GroupItem)
            {
                var expander = (originalElementNotNull as GroupItem).ChildByType<Expander>();
                if (expander == null)
                {
                    // Group items are only handled when their template contains an Expander, since
                    // the header is read from it.
                    throw new NotSupportedException(String.Format("Only Expander element as GroupItem supported"));
                }

                var headerVisual = expander.Header as FrameworkElement;
                bool isHeader = originalSource.HasParent(headerVisual);
                var position = headerVisual.IsPointInTopHalf(listbox, point);
                // The header counts as hit if the source lies inside it or the point is in its top
                // half. A point below the header that is not in it falls through to the checks
                // below.
                if (isHeader || (position != null && position.Value))
                {
                    // if the point is on the header region or in the top half of the header -
                    // we found it. Otherwise - fall to the closest element per parent logic.
                    PDListBoxPointRelativePositions pos = getPosition(position);
                    return new PDListBoxRawPointContext(originalElementNotNull, ((CollectionViewGroup)originalElementNotNull.DataContext).Name, pos, null, null, PDListBoxPointRelativePositions.None);
                }

                // A group is treated as empty when it has no items, or when all of its item
                // containers are collapsed.
                if (((CollectionViewGroup)originalElementNotNull.DataContext).ItemCount == 0
                    ||
                    originalElementNotNull.ChildrenByTypeOnSameLevel<PDListBoxItem>().Where(i => i.Visibility != Visibility.Collapsed).Count() == 0)
                {
                    // we are not in the top half. Although, it's the empty group - so we need to find the 
                    // bottom half or it.
                    var bottomPos = originalElementNotNull.IsPointInTopHalf(listbox, point);
                    var pos = getPosition(bottomPos);
                    return new PDListBoxRawPointContext(originalElementNotNull, ((CollectionViewGroup)originalElementNotNull.DataContext).Name, pos, null, null, PDListBoxPointRelativePositions.None);
                }

                // if we're here - it means that we're attempting to drag either before header or after all group items (or in between).
                return FindClosestItemRelativeToParent(listbox, originalElementNotNull, point);
            }

            // The point is over the listbox background or padding, not over an item or a group.
            return FindClosestItemRelativeToParent(listbox, originalElementNotNull, point);
        }

        /// <summary>
        /// Finds the closest item or group item to the point related to parent (listbox or group) and returns it's context with relative position.
        /// </summary>
        static PDListBoxRawPointContext FindClosestItemRelativeToParent(PDListBox listbox, FrameworkElement originalSource, Point point)
        {
            // An empty view returns at once with position Unknown and no closest element. The
            // nested check below only ever returns for Count == 0.
            var collectionView = listbox.GetCollectionView();
            bool haveGroups = collectionView.Groups != null && collectionView.Groups.Count > 0;

            if (collectionView.Count == 0 || !haveGroups)
            {
                if (collectionView.Count == 0)
                {
                    return new PDListBoxRawPointContext(listbox, null, PDListBoxPointRelativePositions.Unknown, null, null, PDListBoxPointRelativePositions.None);
                }
            }

            // Note the parameter order is (left, top), but the callers pass (isTop, isLeft), so
            // the first value given is treated as the left flag. The first non-null flag decides;
            // Left/Right takes precedence.
            Func<bool?, bool?, PDListBoxPointRelativePositions> getPosition = (left, top) =>
                {
                    PDListBoxPointRelativePositions pos = PDListBoxPointRelativePositions.None;
                    if (left == null && top == null)
                    {
                        pos = PDListBoxPointRelativePositions.Unknown;
                    }
                    else if (left != null)
                    {
                        pos |= left.Value ? PDListBoxPointRelativePositions.Left : PDListBoxPointRelativePositions.Right;
                    }
                    else
                    {
                        pos |= top.Value ? PDListBoxPointRelativePositions.Top : PDListBoxPointRelativePositions.Bottom;
                    }

                    return pos;
                };

            // if previous location attempt failed, and we don't have closest groups - attempt to look for the closest item relative to listbox itself 
            // with all children instances independently of groups.
            if (!object.Equals(originalSource, listbox) || !haveGroups)
            {
                // if we're here - it means that we're attempting to drag either before header or after all group items (or in between).
                var parent = originalSource;
                // The distance is measured to each item's ContentPresenter rather than the whole
                // container, so item margins are ignored.
                List<FrameworkElement> elements = new List<FrameworkElement>(originalSource.ChildrenByTypeOnSameLevel<PDListBoxItem>().Where(i => i.Visibility != Visibility.Collapsed).Select(i => i.ChildByType<ContentPresenter>()).ToList());
                if (elements.Count > 0)
                {
                    bool? isLeftInLastItem, isTopInLastItem;
                    var translatedPoint = listbox.TranslatePoint(point, parent);
                    var closest = parent.FindClosestChildToPoint(elements, translatedPoint, out isTopInLastItem, out isLeftInLastItem);
                    if (closest != null)
                    {
                        var pos = getPosition(isTopInLastItem, isLeftInLastItem);
                        // The content presenter is mapped back to its PDListBoxItem so that its
                        // data context is the item's data.
                        closest = closest.ParentByType<PDListBoxItem>();
                        return new PDListBoxRawPointContext(listbox, null, PDListBoxPointRelativePositions.Unknown, closest, closest.DataContext, pos);
                    }
                    else
                    {
                        // FindClosestChildToPoint is expected to return an element whenever the
                        // list is non-empty.
                        throw new InvalidOperationException("BUG: we definitely need to return closest element at this point.");
                    }
                }
            }

            var items = new List<FrameworkElement>();
            // Only groups are reached here: the source is the grouped listbox, or a group with no
            // visible items.
            items.AddRange(originalSource.ChildrenByTypeOnSameLevel<GroupItem>().Where(i => i.Visibility != Visibility.Collapsed));

            bool? isLeft, isTop;
            var translated = listbox.TranslatePoint(point, originalSource);
            var closestGroup = originalSource.FindClosestChildToPoint(items, translated, out isTop, out isLeft) as GroupItem;
            if (closestGroup != null)
            {
                var parentGroupData = (CollectionViewGroup)closestGroup.DataContext;
                var pos = getPosition(isTop, isLeft);
                // For the closest group, the data reported is the CollectionViewGroup name, not
                // the group object.
                return new PDListBoxRawPointContext(listbox, null, PDListBoxPointRelativePositions.Unknown, closestGroup, parentGroupData.Name, pos);
            }

            // Reached when no group is visible; the result holds no element and no position.
            return new PDListBoxRawPointContext(listbox, null, PDListBoxPointRelativePositions.Unknown, null, null, PDListBoxPointRelativePositions.None);
        }
    }
}
