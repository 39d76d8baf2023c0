/*
 * Snapshots a UI Automation element's name, control type id, localized type, enabled state and
 * bounds once, at construction, so later reads don't query the live element. The constructor
 * leaves ClosestRoot and Root null; WinDomHelper.FromPoint fills them in afterwards.
 * GetRootBoundingRect returns Rect.Empty while Root is still null.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;

namespace SOLVARIO.Capturing.Dom
{
    [DebuggerDisplay("{LocalizedControlType}: {Name}")]
    public class WinDomElement
    {
        public WinDomElement(AutomationElement element)
        {
            var information = element.Current;

            Name = information.Name;
            Id = information.ControlType.Id;
            LocalizedControlType = information.LocalizedControlType;
            IsEnabled = information.IsEnabled;
            BoudingRectangle = information.BoundingRectangle;
        }

        public int Id { get; protected set; }
        public string Name { get; set; }
        public string LocalizedControlType { get; set; }
        public bool IsEnabled { get; set; }
        public Rect BoudingRectangle { get; set; }
        public WinDomElement ClosestRoot { get; set; }
        public WinDomElement Root { get; set;}

        public virtual Rect GetRootBoundingRect()
        {
            if (Root == null)
            {
                return Rect.Empty;
            }
            return Root.BoudingRectangle;
        }
    }
}
