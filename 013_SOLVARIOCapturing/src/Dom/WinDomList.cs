/*
 * Marks a list container; list items and groups keep a reference to it.
 */
using System.Windows.Automation;

namespace SOLVARIO.Capturing.Dom
{
    public class WinDomList : WinDomElement
    {
        public WinDomList(AutomationElement element) : base(element)
        {
        }
    }
}
