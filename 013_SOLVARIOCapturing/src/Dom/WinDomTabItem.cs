/*
 * A tab page entry paired with the wrapper of the tab control found above it.
 */
using System.Windows.Automation;

namespace SOLVARIO.Capturing.Dom
{
    public class WinDomTabItem : WinDomElement
    {
        public WinDomTabItem(AutomationElement element, WinDomTab tab) : base(element)
        {
            Tab = tab;
        }

        public WinDomTab Tab { get; protected set; }
    }
}
