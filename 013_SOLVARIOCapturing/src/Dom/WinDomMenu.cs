/*
 * Marks the container that every WinDomMenuItem in one menu chain shares.
 */
using System.Windows.Automation;

namespace SOLVARIO.Capturing.Dom
{
    public class WinDomMenu : WinDomElement
    {
        public WinDomMenu(AutomationElement element) : base(element)
        {
        }
    }
}
