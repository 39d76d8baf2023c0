/*
 * Passes mouse-wheel input from a control up to its logical parent, so the surrounding element
 * receives the wheel instead of the control. The handler is static and works only from its sender.
 */
namespace BelreVia.Metro.Behaviors
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interactivity;

    public class SendMouseWheelToParentBehavior : Behavior<Control>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewMouseWheel += OnPreviewMouseWheel;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseWheel -= OnPreviewMouseWheel;
            base.OnDetaching();
        }

        private static void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var control = (Control)sender;
            // A new MouseWheel event is raised on the parent; the original preview event is marked
            // handled when it is forwarded.
            var args = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
                RoutedEvent = UIElement.MouseWheelEvent,
                Source = sender
            };
            // Parent is the logical parent. A control created by a template has none, so its wheel
            // input is left with it.
            var parent = control.Parent as UIElement;

            if ( parent != null )
            {
                // Marking the preview event handled stops the control's own MouseWheel handling,
                // so only the parent reacts.
                e.Handled = true;
                // The forwarded event names the control as its Source, so handlers on the parent
                // can tell where it came from.
                parent.RaiseEvent(args);                
            }
        }
    }
}
