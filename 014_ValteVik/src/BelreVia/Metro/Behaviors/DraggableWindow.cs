/*
 * Lets the user move a WindowBase window by pressing the left mouse button anywhere on it. The
 * mouse handler is hooked on attach and unhooked on detach, and it calls DragMove while the button
 * is held.
 */
namespace BelreVia.Metro.Behaviors
{
    using System;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    using Se7enRedLines.UI.MVVM;

    public class DraggableWindow : Behavior<WindowBase>
    {
        protected override void OnAttached()
        {
            AssociatedObject.MouseLeftButtonDown += OnDragMove;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseLeftButtonDown -= OnDragMove;
        }

        private void OnDragMove(object sender, MouseButtonEventArgs args)
        {
            try
            {
                // Only a pressed button starts a drag, and any exception DragMove throws is caught
                // and dropped below.
                if (args.ButtonState == MouseButtonState.Pressed)
                {
                    AssociatedObject.DragMove();
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
