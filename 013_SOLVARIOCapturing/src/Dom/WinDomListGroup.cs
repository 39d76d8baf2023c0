/*
 * A group inside a list, keeping a link to the WinDomList that contains it.
 */
using System.Windows.Automation;

namespace SOLVARIO.Capturing.Dom
{
    public class WinDomListGroup : WinDomElement
    {
        public WinDomListGroup(AutomationElement element, WinDomList list) : base(element)
        {
            List = list;
        }

        public WinDomList List { get; protected set; }
    }
}
