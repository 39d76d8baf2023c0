/*
 * Opens the associated element's ContextMenu when the trigger fires. Nothing happens if there is
 * no element or no menu.
 */
namespace BelreVia.Metro.Behaviors
{
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interactivity;
    using System.Windows.Controls;

    public class OpenContextMenuAction : TriggerAction<FrameworkElement>
    {
        protected override void Invoke(object parameter)
        {
            if ( AssociatedObject != null && AssociatedObject.ContextMenu != null )
            {
                // The placement is set only when the menu has no target yet: it opens at the mouse
                // over this element. Placement set elsewhere is kept.
                if ( AssociatedObject.ContextMenu.PlacementTarget == null )
                {
                    AssociatedObject.ContextMenu.Placement = PlacementMode.MousePoint;
                    AssociatedObject.ContextMenu.PlacementTarget = AssociatedObject;
                }

                AssociatedObject.ContextMenu.IsOpen = true; 
            }
        }
    }
}
