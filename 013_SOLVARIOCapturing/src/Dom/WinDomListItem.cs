/*
 * Wraps a list entry with its containing list and, when the entry sits in a group, with that
 * group. Value is read once at construction through GetValuePattern, falling back to the element's
 * name.
 */
using System.Windows.Automation;

namespace SOLVARIO.Capturing.Dom
{
    public class WinDomListItem : WinDomElement
    {
        public WinDomListItem(AutomationElement element, WinDomList list, WinDomListGroup group) : base(element)
        {
            List = list;
            Group = group;

            var value = element.GetValuePattern();
            Value = value;
        }
        public WinDomList List { get; protected set; }
        public WinDomListGroup Group { get; protected set; }
        public string Value { get; set; }
    }
}
