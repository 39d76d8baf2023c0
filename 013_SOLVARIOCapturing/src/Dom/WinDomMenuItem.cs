/*
 * One menu entry, linked to the entry above it (null at the top level) and to the menu shared by
 * the whole chain, as BuildWinDomMenu builds it.
 */
using System.Windows.Automation;

namespace SOLVARIO.Capturing.Dom
{
    public class WinDomMenuItem : WinDomElement
    {
        public WinDomMenuItem(AutomationElement element, WinDomMenuItem parent, WinDomMenu menu) : base(element)
        {
            Parent = parent;
            Menu = menu;
        }

        public WinDomMenuItem Parent { get; protected set; }
        public WinDomMenu Menu { get; protected set; }
    }
}
