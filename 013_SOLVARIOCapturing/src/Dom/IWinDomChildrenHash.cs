/*
 * Exposes a string summarizing an element's direct children, which WinDomWindow provides.
 */
namespace SOLVARIO.Capturing.Dom
{
    public interface IWinDomChildrenHash
    {
        string ChildrenHash { get; }
    }
}
