/*
 * Marks a text element; FromPoint creates one for the Text control type.
 */
using System.Windows.Automation;

namespace SOLVARIO.Capturing.Dom
{
    public class WinDomText : WinDomElement
    {
        public WinDomText(AutomationElement element) : base(element)
        {
        }
    }
}
