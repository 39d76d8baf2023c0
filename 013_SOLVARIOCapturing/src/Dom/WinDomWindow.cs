/*
 * A window snapshot carrying a children hash. The one-argument constructor sets an empty hash,
 * which is what Root uses, while ClosestRoot passes the output of GetChildrenHash.
 */
using System.Windows.Automation;

namespace SOLVARIO.Capturing.Dom
{
    public class WinDomWindow : WinDomElement, IWinDomChildrenHash
    {
        public WinDomWindow(AutomationElement element)
            : this(element, string.Empty)
        {
        }
        public WinDomWindow(AutomationElement element, string childrenHash)
            : base(element)
        {
            ChildrenHash = childrenHash;
        }
        public string ChildrenHash { get; protected set; }
    }
}
