/*
 * Stateless WPF helpers for walking visual trees and doing geometry on elements. They find
 * descendants and ancestors by type, test points against child bounds, and find the nearest child
 * along with which side of it a point lies on. Other helpers check visibility inside a container,
 * locate ScrollViewers, and map a point to an item container. Bounds are mapped to a common
 * ancestor with TransformToAncestor before points are compared.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Point = System.Windows.Point;

namespace SOLVARIO.UI
{
    public static class XamlExtensions
    {
        /// <summary>
        /// Searches depth-first in visual-tree order and returns the first TChild found, or null.
        /// Each child is tested before its own descendants, and the parent itself is never tested.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public static TChild ChildByType<TChild>(this DependencyObject parent)
            where TChild : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var match = child as TChild;
                if (match != null)
                {
                    return match;
                }

                // A child's whole subtree is searched before the next sibling, so a deep match
                // under child 0 is returned ahead of a direct TChild at child 1.
                var deeperMatch = ChildByType<TChild>(child);
                if (deeperMatch != null)
                {
                    return deeperMatch;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the first tree level, searched depth-first, that holds a TChild and returns that
        /// child together with the siblings after it, or an empty array when nothing matches.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public static TChild[] ChildrenByTypeOnSameLevel<TChild>(this DependencyObject parent)
           where TChild : class
        {
            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var match = child as TChild;
                if (match != null)
                {
                    // Every sibling after the first match is appended through an as cast, and
                    // siblings before it are left out.
                    var matches = new List<TChild> { match as TChild };
                    for (int j = i + 1; j < childrenCount; j++)
                    {
                        matches.Add(VisualTreeHelper.GetChild(parent, j) as TChild);
                    }
                    return matches.ToArray();
                }

                // An empty array from the subtree means the scan continues with the next sibling;
                // a non-empty one ends the search.
                var deeperMatches = ChildrenByTypeOnSameLevel<TChild>(child);
                if (deeperMatches.Length > 0)
                {
                    return deeperMatches;
                }
            }

            return new TChild[] { };
        }

        /// <summary>
        /// Looks only at the panel's direct Children collection, not the visual tree.
        /// LastOrDefaultChildByType below returns the final match in the same order.
        /// </summary>
        public static TChild FirstOrDefaultChildByType<TChild>(this Panel parent)
        {
            return parent.Children.OfType<TChild>().FirstOrDefault();
        }

        public static TChild LastOrDefaultChildByType<TChild>(this Panel parent)
        {
            return parent.Children.OfType<TChild>().LastOrDefault();
        }

        /// <summary>
        /// Walks up visual parents starting above the child and returns null at the root. The match
        /// is by exact runtime type, so an ancestor whose type derives from TParent is passed over.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public static TParent ParentByType<TParent>(this DependencyObject child)
            where TParent : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(child);

            while (parent != null && parent.GetType() != typeof(TParent))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as TParent;
        }

        /// <summary>
        /// Returns the first child whose transformed bounds contain the point. Otherwise it returns
        /// the child judged nearest by the gaps below, or default when the panel has no TChild.
        /// </summary>
        public static TChild ClosestChild<TChild>(this Panel parent, Point point)
            where TChild : UIElement
        {
            double minDistance = 0;
            double minLengthY = 0;
            TChild closest = default(TChild);
            foreach (TChild item in parent.Children.OfType<TChild>())
            {
                // The child's render size is transformed into parent coordinates, so Contains
                // tests the child's whole area.
                var bounds = item.TransformToAncestor(parent).TransformBounds(new Rect(item.RenderSize));
                if (bounds.Contains(point))
                {
                    return item;
                }
                else
                {
                    // Example: bounds Left 10 and Right 30 with point X 50 give leftDist 20 and
                    // rightDist 40, so horizontalDistance is 20. A point within the horizontal
                    // span still uses the smaller edge distance, not zero.
                    var leftDist = Math.Abs(point.X - bounds.Right);
                    var rightDist = Math.Abs(bounds.Left - point.X);

                    var bottomDist = Math.Abs(point.Y - bounds.Bottom);
                    var topDist = Math.Abs(bounds.Top - point.Y);

                    double horizontalDistance = Math.Min(leftDist, rightDist);
                    double verticalDistance = Math.Min(bottomDist, topDist);

                    // A child replaces the current choice when either axis is nearer, so the
                    // result can depend on the order of Children.
                    if (closest == null || horizontalDistance < minDistance || verticalDistance < minLengthY)
                    {
                        closest = item;
                        minDistance = horizontalDistance;
                        minLengthY = verticalDistance;
                    }
                }
            }

            return closest;
        }

        /// <summary>
        /// Walks visual parents upward while they are UIElements and returns true only when
        /// parentToFind is met. The element does not count as its own parent.
        /// </summary>
        public static bool HasParent(this UIElement children, UIElement parentToFind)
        {
            var parent = VisualTreeHelper.GetParent(children) as UIElement;

            while (parent != null && parent.Equals(parentToFind) == false)
            {
                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }

            return Equals(parent, parentToFind);
        }

        /// <summary>
        /// Depth-first search that also tests the starting object, returning it when it is already
        /// a ScrollViewer. A call with an ItemsControl binds to the more specific overload further
        /// down instead.
        /// </summary>
        public static ScrollViewer GetScrollViewer(this DependencyObject o)
        {
            if (o is ScrollViewer)
            { return o as ScrollViewer; }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                var child = VisualTreeHelper.GetChild(o, i);

                var result = child.GetScrollViewer();
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        public static bool IsUserVisible(this FrameworkElement element, FrameworkElement container)
        {
            if (!element.IsVisible)
                return false;

            // Maps the element's bounds into container coordinates. TransformToAncestor throws
            // when container is not an ancestor of element.
            var bounds = element.TransformToAncestor(container).TransformBounds(
                new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));
            var rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
            // Only two corners are tested: the element counts as visible when its top-left or its
            // bottom-right corner lies inside the container's area.
            return rect.Contains(bounds.TopLeft) || rect.Contains(bounds.BottomRight);
        }

        /// <summary>
        /// Returns a child that contains the point, with both flags null. Otherwise it returns the
        /// nearest child, with isLeft and isTop telling which side of it the point lies on, or null
        /// with null flags for an empty sequence.
        /// </summary>
        public static FrameworkElement FindClosestChildToPoint(this FrameworkElement parent, IEnumerable<FrameworkElement> childrenRelativeToParent, Point relativeToParent, out bool? isLeft, out bool? isTop)
        {
            double horizontalDistance = 0;
            double verticalDistance = 0;
            UIElement nearest = null;
            isLeft = null;
            isTop = null;

            foreach (FrameworkElement child in childrenRelativeToParent)
            {
                // Only the child's origin is transformed; the size comes from ActualWidth and
                // ActualHeight, so a scale between child and parent does not change the bounds
                // size.
                Rect bounds = child.TransformToAncestor(parent).TransformBounds(new Rect(0, 0, 0, 0));
                bounds = new Rect(bounds.X, bounds.Y, child.ActualWidth, child.ActualHeight);
                if (!bounds.Contains(relativeToParent))
                {
                    double horizontal = bounds.DistanceX(relativeToParent);
                    double vertical = bounds.DistanceY(relativeToParent);

                    // The first child is always taken because nearest is null. After that, either
                    // axis being nearer is enough to switch.
                    if (nearest == null || horizontal < horizontalDistance || vertical < verticalDistance)
                    {
                        nearest = child;
                        horizontalDistance = horizontal;
                        verticalDistance = vertical;

                        // isLeft is true when the point lies left of the child, false when it lies
                        // right of it, and null when X falls within the child's span. isTop
                        // follows the same rule vertically.
                        if (relativeToParent.X < bounds.Left)
                        {
                            isLeft = true;
                        }
                        else if (relativeToParent.X > bounds.Right)
                        {
                            isLeft = false;
                        }
                        else
                        {
                            isLeft = null;
                        }


                        if (relativeToParent.Y < bounds.Top)
                        {
                            isTop = true;
                        }
                        else if (relativeToParent.Y > bounds.Bottom)
                        {
                            isTop = false;
                        }
                        else
                        {
                            isTop = null;
                        }
                    }
                }
                else
                {
                    isTop = null;
                    isLeft = null;
                    return child;
                }
            }

            return nearest as FrameworkElement;
        }

        /// <summary>
        /// Same search as FindClosestChildToPoint, except that the vertical distance is measured to
        /// the top edge only.
        /// </summary>
        [Obsolete]
        public static UIElement FindClosestLowerChildToPoint(this UIElement panel, IEnumerable<FrameworkElement> elements, Point point, out bool? isLeft, out bool? isTop)
        {
            double horizontalDistance = 0;
            double verticalDistance = 0;
            UIElement nearest = null;
            isLeft = null;
            isTop = null;

            foreach (FrameworkElement child in elements)
            {
                Rect bounds = child.TransformToAncestor(panel).TransformBounds(new Rect(0, 0, 0, 0));
                bounds = new Rect(bounds.X, bounds.Y, child.ActualWidth, child.ActualHeight);
                if (!bounds.Contains(point))
                {
                    var leftDist = Math.Abs(point.X - bounds.Right);
                    var rightDist = Math.Abs(bounds.Left - point.X);

                    var topDist = Math.Abs(bounds.Top - point.Y);

                    double horizontal = Math.Min(leftDist, rightDist);
                    double vertical = topDist; // -> bottomDist 를 사용하면 Parent 의 경계를 넘어서서 까지 증가하기 때문에 Top 으로 고정한다.

                    if (nearest == null || horizontal < horizontalDistance || vertical < verticalDistance)
                    {
                        nearest = child;
                        horizontalDistance = horizontal;
                        verticalDistance = vertical;

                        if (point.X < bounds.Left)
                        {
                            isLeft = true;
                        }
                        else if (point.X > bounds.Right)
                        {
                            isLeft = false;
                        }
                        else
                        {
                            isLeft = null;
                        }


                        if (point.Y < bounds.Top)
                        {
                            isTop = true;
                        }
                        else if (point.Y > bounds.Bottom)
                        {
                            isTop = false;
                        }
                        else
                        {
                            isTop = null;
                        }
                    }
                }
                else
                {
                    isTop = null;
                    isLeft = null;
                    return child;
                }
            }

            return nearest;
        }

        public static bool IsInElement(this FrameworkElement child, FrameworkElement parent, Point point)
        {
            // The rect covers the child's actual size, so this tests its whole area.
            var bounds = child.TransformToAncestor(parent).TransformBounds(new Rect(0, 0, child.ActualWidth, child.ActualHeight));
            var value = bounds.Contains(point);
            return value;
        }

        #region debug
        /// <summary>
        /// Because of Conditional, calls to this method are removed from builds where DEBUG is not
        /// defined.
        /// </summary>
        [Conditional("DEBUG")]
        public static void XamlDump(this DependencyObject root, string offset = "")
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                if (child == null)
                {
                    return;
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the default view of ItemsSource. The explicit cast throws InvalidCastException
        /// when that view is not a CollectionView.
        /// </summary>
        public static CollectionView GetCollectionView(this ItemsControl itemsControl)
        {
            var view = CollectionViewSource.GetDefaultView(itemsControl.ItemsSource);
            return (CollectionView)view;
        }

        public static bool? IsPointInTopHalf(this FrameworkElement child, FrameworkElement parent, Point point)
        {
            // Converts the point from parent coordinates to the child's own before the half test.
            point = parent.TranslatePoint(point, child);
            // Only the upper limits are checked. Example: with ActualHeight 40, Y 15 gives true, Y
            // 25 gives false and Y 50 gives null.
            if (point.X <= child.ActualWidth && point.Y <= child.ActualHeight)
            {
                return point.Y < (child.ActualHeight / 2);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same test as the overload above, for a point already in the element's coordinates.
        /// </summary>
        public static bool? IsPointInTopHalf(this FrameworkElement element, Point positionRelativeToElement)
        {
            Point position = positionRelativeToElement;
            if (position.X <= element.ActualWidth && position.Y <= element.ActualHeight)
            {
                return position.Y < (element.ActualHeight / 2);
            }
            else
            {
                return null;
            }
        }

        public static UIElement GetItemContainerFromPoint(this ItemsControl itemsControl, Point p)
        {
            // Hit-tests the point, then climbs visual parents until one is a container the
            // generator maps to an item. ItemFromContainer yields UnsetValue for anything else.
            var v = itemsControl.InputHitTest(p) as UIElement;
            while (v != null)
            {
                // Reaching the ItemsControl itself means the point is not over any item container.
                if (v.Equals(itemsControl))
                {
                    return null;
                }
                else
                {
                    if (itemsControl.ItemContainerGenerator.ItemFromContainer(v) != DependencyProperty.UnsetValue)
                    {
                        return v;
                    }
                    else
                    {
                        v = VisualTreeHelper.GetParent(v) as UIElement;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Follows only the first visual child at each level and does not test the control itself.
        /// It stops at the first ScrollViewer, at an element without children, or at a child that
        /// is not a UIElement.
        /// </summary>
        public static ScrollViewer GetScrollViewer(this ItemsControl itemsControl)
        {
            UIElement element = itemsControl;

            while (element != null)
            {
                if (VisualTreeHelper.GetChildrenCount(element) == 0)
                {
                    element = null;
                }
                else
                {
                    element = VisualTreeHelper.GetChild(element, 0) as UIElement;
                    if (element is ScrollViewer)
                    {
                        return element as ScrollViewer;
                    }
                }
            }
            return null;
        }

    }
}
