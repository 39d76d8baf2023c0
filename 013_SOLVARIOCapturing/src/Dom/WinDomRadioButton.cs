/*
 * Marks a radio button target; the humanizer always gives it the Checked text.
 */
using System.Windows.Automation;

namespace SOLVARIO.Capturing.Dom
{
    public class WinDomRadioButton : WinDomElement
    {
        public WinDomRadioButton(AutomationElement element) : base(element)
        {
        }
    }
}
