/*
 * Classifies a pointer position for drag auto-scroll: true inside a 25-unit band at the top, false
 * inside one at the bottom, null elsewhere.
 */
using System.Windows;
using System.Windows.Controls;

namespace SOLVARIO.UI
{
    public class PDListBoxDraggingHelper
    {
        public static bool? IsMousePointerAtTop(ItemsControl itemsControl, Point pt)
        {
            if (pt.Y > 0 && pt.Y < 25)
            {
                return true;
            }
            // For a height of 300, y = 290 gives false; y = 150 gives null, as does exactly 0 or
            // 300.
            if (pt.Y > itemsControl.ActualHeight - 25 && pt.Y < itemsControl.ActualHeight)
            {
                return false;
            }
            return null;
        }
    }
}
