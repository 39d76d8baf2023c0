/*
 * Hides a WPF Image's picture while the Image lies outside the window from
 * PDRuntimeContext.Current.Window, and brings it back when the Image becomes visible again.
 * OnAttached stores the Source binding once and hooks the layout events. Each OnLayoutUpdated run
 * then either clears Source or re-applies the stored binding, at most once per 100 ms. OnDetaching
 * unhooks the handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;
using SOLVARIO.Common;

namespace SOLVARIO.UI.Benaviors
{
    public class VirtualizeImageBehavior : Behavior<Image>
    {
        private BindingExpression _binding;
        private DateTime? _lastCall;
        private TimeSpan _timeout;

        protected override void OnAttached()
        {
            _timeout = TimeSpan.FromMilliseconds( 100 );

            base.OnAttached();

            // This is read once, at attach time. If Source is not bound at that point, _binding
            // stays null and the behavior never touches Source. Setting Source to null later
            // replaces the binding, which is why the binding has to be captured here first.
            _binding = AssociatedObject.GetBindingExpression( Image.SourceProperty );

            AssociatedObject.Loaded += OnLoaded;
            AssociatedObject.Unloaded += OnUnloaded;
            AssociatedObject.LayoutUpdated += OnLayoutUpdated;
        }

        private void OnLayoutUpdated( object sender, EventArgs e )
        {
            // Does nothing until the binding has produced a Source, so no check runs and no
            // throttle time is recorded yet.
            if( !_lastCall.HasValue && AssociatedObject.Source == null )
                return;
            // Throttle: after a check at t=0, calls at 50 ms and 100 ms return early, and a call
            // at 150 ms runs.
            if( _lastCall.HasValue && (DateTime.Now - _lastCall.Value) <= _timeout )
                return;

            if( !IsUserVisible( AssociatedObject, PDRuntimeContext.Current.Window ) )
            {
                if( AssociatedObject.Source != null && _binding != null )
                    AssociatedObject.Source = null;
            }
            else if( AssociatedObject.Source == null && _binding != null )
            {
                AssociatedObject.SetBinding( Image.SourceProperty, _binding.ParentBinding );
            }

            _lastCall = DateTime.Now;
        }

        private void OnLoaded( object sender, RoutedEventArgs e )
        {
        }

        private void OnUnloaded( object sender, RoutedEventArgs e )
        {
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.Loaded -= OnLoaded;
            AssociatedObject.Unloaded -= OnUnloaded;
            AssociatedObject.LayoutUpdated -= OnLayoutUpdated;
        }

        private bool IsUserVisible( FrameworkElement element, FrameworkElement container )
        {
            if( !element.IsVisible )
                return false;

            // Maps the element's own box into the container's coordinates. This needs the
            // container to be an ancestor of the element.
            Rect rect = element.TransformToAncestor( container ).TransformBounds( new Rect( 0.0, 0.0, element.ActualWidth, element.ActualHeight ) );
            Rect containerBounds = new Rect( 0.0, 0.0, container.ActualWidth, container.ActualHeight );

            // Check if any part of the element lies within the container's bounds
            return containerBounds.IntersectsWith( rect );
        }
    }
}
