/*
 * Lets a DrawingContext paint a container visual, through an unstretched VisualBrush, within that
 * visual's content bounds.
 */
using System.Windows.Media;

namespace SOLVARIO.UI.Drawing
{
    public static class DrawingExtensions
    {
        public static void DrawVisual(this DrawingContext context, ContainerVisual visual)
        {
            context.DrawRectangle(new VisualBrush(visual){Stretch=Stretch.None}, null, visual.ContentBounds);
        }
    }
}
