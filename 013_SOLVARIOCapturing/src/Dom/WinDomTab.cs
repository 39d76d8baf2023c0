/*
 * Marks a tab control; each WinDomTabItem holds its enclosing tab's wrapper.
 */
using System.Windows.Automation;

namespace SOLVARIO.Capturing.Dom
{
    public class WinDomTab : WinDomElement
    {
        public WinDomTab(AutomationElement element) : base(element)
        {
        }
    }
}
