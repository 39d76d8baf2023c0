/*
 * Marks a hyperlink target so the humanizer picks hyperlink texts.
 */
using System.Windows.Automation;

namespace SOLVARIO.Capturing.Dom
{
    public class WinDomHyperlink : WinDomElement
    {
        public WinDomHyperlink(AutomationElement element) : base(element)
        {
        }
    }
}
