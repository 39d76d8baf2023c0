/*
 * Window derived from SurfaceWindow, configured through the base constructor, with private
 * handlers for key presses, mouse movement and wheel scrolling.
 */
using System.Windows.Input;
using Se7enRedLines.UI;

namespace SOLVARIO.Capturing
{
    public class RectangleRegionWindow:SurfaceWindow
    {
        public RectangleRegionWindow(SurfaceConfig config) : base(config)
        {
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.C:
                    break;
                case Key.I:
                    break;
                default:

                    break;
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Positive Delta means the wheel turned away from the user, negative toward; zero
            // matches neither.
            if (e.Delta > 0)
            {
                KeyboardHelper.IsCtrlKeyDown();
            }
            else if (e.Delta < 0)
            {
                KeyboardHelper.IsCtrlKeyDown();
            }
        }
    }
}
