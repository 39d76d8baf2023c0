/*
 * Provides extension methods that search the WPF visual tree and panel children for elements by
 * type, by ancestry or by position. The tree searches walk with VisualTreeHelper, downward
 * depth-first or upward through parents, and return null or false when nothing matches.
 * ClosestChild and IsUserVisible compare element bounds after mapping them into an ancestor's
 * coordinates.
 */
namespace SOLVARIO.Controls.Helpers
{
    using System;
    using System.Linq;

    using System.Windows;
    using System.Windows.Media;

    public static class XamlExtensions
    {
        public static TChild ChildByType<TChild>(this DependencyObject parent) where TChild : DependencyObject
        {
            // Depth-first and pre-order: each child is tested before its own descendants, so the
            // first match in that order is returned.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is TChild)
                {
                    return (TChild)child;
                }
                TChild result = child.ChildByType<TChild>();
                if (result != null)
                {
                    return result;
                }
            }
            // Null when no descendant has the type.
            return (TChild)((object)null);
        }

        public static TChild FirstOrDefaultChildByType<TChild>(this System.Windows.Controls.Panel panel)
        {
            // Looks only at the panel's direct Children collection, not the whole visual tree.
            return panel.Children.OfType<TChild>().FirstOrDefault();
        }

        public static TChild LastOrDefaultChildByType<TChild>(this System.Windows.Controls.Panel panel)
        {
            return panel.Children.OfType<TChild>().LastOrDefault();
        }

        public static TParent ParentByType<TParent>(this DependencyObject control) where TParent : DependencyObject
        {
            // Starts with the parent, so the control itself is never returned.
            DependencyObject parent = VisualTreeHelper.GetParent(control);

            // The type must match exactly; a parent whose type derives from TParent is passed
            // over.
            while (parent != null && parent.GetType() != typeof(TParent))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as TParent;
        }

        public static TChild ClosestChild<TChild>(this System.Windows.Controls.Panel panel, Point point)
            where TChild : System.Windows.UIElement
        {
            double closestDistanceX = 0;
            double closestDistanceY = 0;
            TChild closestChild = null;
        
            foreach (TChild child in panel.Children.OfType<TChild>())
            {
                // TransformToAncestor requires the child to be a visual descendant of the panel,
                // and throws otherwise.
                Rect childRect = child.TransformToAncestor(panel).TransformBounds(new Rect(child.RenderSize));
            
                if (!childRect.Contains(point))
                {
                    // Distance on each axis is to the nearer edge. A child replaces the current
                    // best when either its X or its Y distance is smaller, so the final pick
                    // depends on the order of the children.
                    double distanceX = Math.Min(Math.Abs(point.X - childRect.Right), Math.Abs(childRect.Left - point.X));
                    double distanceY = Math.Min(Math.Abs(point.Y - childRect.Bottom), Math.Abs(childRect.Top - point.Y));

                    if (closestChild == null || distanceX < closestDistanceX || distanceY < closestDistanceY)
                    {
                        closestChild = child;
                        closestDistanceX = distanceX;
                        closestDistanceY = distanceY;
                    }
                }
                else
                {
                    // The first child whose bounds contain the point is returned at once.
                    return child;
                }
            }

            return closestChild;
        }

        public static bool IsHasParent(this System.Windows.UIElement obj, System.Windows.UIElement find)
        {
            // The walk stops at the first parent that is not a UIElement.
            System.Windows.UIElement element = VisualTreeHelper.GetParent(obj) as System.Windows.UIElement;

            while (element != null && !Object.Equals(element, find))
            {
                element = VisualTreeHelper.GetParent(element) as System.Windows.UIElement;
            }

            // When find is null the walk runs to its end and the result is true.
            return Object.Equals(element, find);
        }

        public static System.Windows.Controls.ScrollViewer GetScrollViewer(this DependencyObject o)
        {
            // Return the DependencyObject if it is a ScrollViewer 
            if (o is System.Windows.Controls.ScrollViewer)
            { return (System.Windows.Controls.ScrollViewer)o; }

            // Searches depth-first, checking o itself first, and returns the first ScrollViewer
            // found.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                var child = VisualTreeHelper.GetChild(o, i);

                var result = child.GetScrollViewer();
                if (result != null)
                    return result;
            }
            return null;
        }

        public static bool IsUserVisible(FrameworkElement element, FrameworkElement container)
        {
            if (!element.IsVisible)
                return false;

            var bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));
            var rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
            // Only two corners are tested: the element counts as visible when its top-left or
            // bottom-right corner lies inside the container's area.
            return rect.Contains(bounds.TopLeft) || rect.Contains(bounds.BottomRight);

        }
    }
}
