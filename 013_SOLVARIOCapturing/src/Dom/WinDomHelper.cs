/*
 * Turns the UI Automation element under a screen point into a typed WinDom snapshot, and supplies
 * the raw-view tree walks that snapshot needs. FromPoint picks a wrapper by control type,
 * sometimes looking one or two ancestors up for the list, combo box, tab or button that owns the
 * hit element. It then attaches ClosestRoot (nearest window, dialog or tab item) and Root (nearest
 * window). The ancestor searches use TreeWalker.RawViewWalker and stop at
 * AutomationElement.RootElement, the desktop. Several helpers catch failures: FromPoint returns
 * null, the pattern readers fall back to defaults, and GetChildrenHash returns whatever it built
 * before the error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Automation;

namespace SOLVARIO.Capturing.Dom
{
    public static class WinDomHelper
    {
        /// <summary>
        /// Any exception from the automation calls, including one thrown while building a wrapper,
        /// is swallowed and yields null; a null hit element also yields null.
        /// </summary>
        public static WinDomElement FromPoint(Point point)
        {
            try
            {
                var element = AutomationElement.FromPoint(point);
                if (element == null)
                {
                    return null;
                }
                WinDomElement result = null;

                var controlType = element.Current.ControlType;

                if (Equals(controlType, ControlType.Button))
                {
                    var parent = element.Parent();
                    if (Equals(parent.Current.ControlType, ControlType.CheckBox))
                    {
                        result = new WinDomComboBox(parent);
                    }
                    else
                    {
                        result = new WinDomButton(element);
                    }
                }
                else if (Equals(controlType, ControlType.ComboBox))
                {
                    result = new WinDomComboBox(element);
                }
                else if (Equals(controlType, ControlType.ListItem))
                {
                    // A list item is classified by its two nearest ancestors: a ComboBox
                    // grandparent makes it a combo box item whose parent is the drop-down list; a
                    // Group parent makes it a grouped item whose list is the grandparent;
                    // otherwise the parent is taken as the list.
                    var parent = element.Parent();
                    var gparent = parent.Parent();
                    if (Equals(gparent.Current.ControlType, ControlType.ComboBox))
                    {
                        result = new WinDomComboBoxItem(element, new WinDomComboBox(gparent), new WinDomList(parent));
                    }
                    else if (Equals(parent.Current.ControlType, ControlType.Group))
                    {
                        var list = new WinDomList(gparent);
                        result = new WinDomListItem(element, list, new WinDomListGroup(parent, list));
                    }
                    else
                    {
                        result = new WinDomListItem(element, new WinDomList(parent), null);
                    }

                }
                else if (Equals(controlType, ControlType.Image))
                {
                    // An image inside a button resolves to the button; any other image falls
                    // through to a plain WinDomElement below.
                    var parent = element.Parent();
                    if (Equals(parent.Current.ControlType, ControlType.Button))
                    {
                        result = new WinDomButton(parent);
                    }
                }
                else if (Equals(controlType, ControlType.MenuItem))
                {
                    // A menu item gets its chain of ancestor items and its owning menu from
                    // BuildWinDomMenu.
                    result = element.BuildWinDomMenu();
                }
                else if (Equals(controlType, ControlType.CheckBox))
                {
                    result = new WinDomCheckbox(element);
                }
                else if (Equals(controlType, ControlType.Hyperlink))
                {
                    result = new WinDomHyperlink(element);
                }
                else if (Equals(controlType, ControlType.TabItem))
                {
                    // The owning tab control is the nearest Tab ancestor, which need not be the
                    // direct parent.
                    var parent = element.Parent(ControlType.Tab);
                    result = new WinDomTabItem(element, new WinDomTab(parent));
                }
                else if (Equals(controlType, ControlType.RadioButton))
                {
                    result = new WinDomRadioButton(element);
                }
                else if (Equals(controlType, ControlType.Text))
                {
                    result = new WinDomText(element);
                }

                // Control types not matched above, and images outside buttons, become a plain
                // WinDomElement.
                if (result == null)
                {
                    result = new WinDomElement(element);
                }

                // ClosestRoot and Root are resolved in separate try blocks, so a failure in one
                // leaves only that property null and the snapshot is still returned.
                try
                {
                    result.ClosestRoot = element.ClosestRoot();
                }
                catch (Exception)
                {

                }

                try
                {
                    result.Root = element.Root();
                }
                catch (Exception) { }

                return result;
            }
            catch (Exception) { }
            return null;
        }

        [Conditional("DEBUG")]
        public static void DumpFullTree(this AutomationElement element)
        {
            var walker = TreeWalker.RawViewWalker;
            var parents = new List<AutomationElement>();

            var parent = element;
            parents.Add(parent);
            while ((parent = walker.GetParent(parent)) != null)
            {
                parents.Add(parent);
            }

            int i = 0;
            parents.Reverse();
            foreach (var automationElement in parents)
            {
                i++;
            }
        }

        /// <summary>
        /// Reads the control type through the property value rather than Current, then compares it
        /// with the given type using Equals.
        /// </summary>
        public static bool Is(this AutomationElement element, ControlType controlType)
        {
            return Equals((ControlType)element.GetCurrentPropertyValue(AutomationElement.ControlTypeProperty), controlType);
        }

        /// <summary>
        /// Walks up the raw view starting from the element's parent and returns the first ancestor
        /// of the requested type. The desktop root itself is tested before the loop ends. Returns
        /// null if the walk runs out of parents or reaches the root without a match.
        /// </summary>
        public static AutomationElement Parent(this AutomationElement element, ControlType controlType)
        {
            var walker = TreeWalker.RawViewWalker;
            var parent = element;
            do
            {
                parent = walker.GetParent(parent);
                if (parent == null)
                {
                    return null;
                }

                if (parent.Is(controlType))
                {
                    return parent;
                }
            }
            while (parent != AutomationElement.RootElement);

            return null;
        }

        /// <summary>
        /// A single step up the raw view; null when the element has no parent.
        /// </summary>
        public static AutomationElement Parent(this AutomationElement element)
        {
            return TreeWalker.RawViewWalker.GetParent(element);
        }

        /// <summary>
        /// Returns the ValuePattern value. If the element lacks the pattern (the as-cast yields
        /// null, so reading Current throws) or the read fails, it logs a warning and falls back to
        /// the element name, and then to an empty string if that read also fails.
        /// </summary>
        public static string GetValuePattern(this AutomationElement element)
        {
            try
            {
                ValuePattern pattern = element.GetCurrentPattern(ValuePattern.Pattern) as ValuePattern;
                return pattern.Current.Value;
            }
            catch (Exception ex)
            {
                Common.PDLog.Warn(ex);

                try
                {
                    return element.Current.Name;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Returns the toggle state, or ToggleState.Off after logging a warning when the element
        /// has no TogglePattern or the read fails, so a real Off and a failure look the same to
        /// callers.
        /// </summary>
        public static ToggleState GetTogglePattern(this AutomationElement element)
        {
            try
            {
                TogglePattern pattern = element.GetCurrentPattern(TogglePattern.Pattern) as TogglePattern;
                return pattern.Current.ToggleState;
            }
            catch (Exception ex)
            {
                Common.PDLog.Warn(ex);
                return ToggleState.Off;
            }
        }

        /// <summary>
        /// Climbs from the element itself to the first container a recorded action happened in: a
        /// Window, a Pane whose localized type is exactly "Dialog", or a TabItem. Returns null if a
        /// parent lookup yields null or the walk reaches the desktop root; the root is not
        /// examined, because the loop condition is checked before the next pass.
        /// </summary>
        public static WinDomElement ClosestRoot(this AutomationElement element)
        {
            var walker = TreeWalker.RawViewWalker;

            var parent = element;
            do
            {
                if (parent == null)
                {
                    return null;
                }

                var information = parent.Current;
                var parentControlType = information.ControlType;

                if (Equals(parentControlType, ControlType.Window))
                {
                    return new WinDomWindow(parent, GetChildrenHash(parent));
                }

                if (Equals(parentControlType, ControlType.Pane) && information.LocalizedControlType == "Dialog")
                {
                    // A dialog pane is reported through its parent in two cases. If the parent is
                    // a Pane of localized type "pane" sitting directly under a Window, the result
                    // is that window, but carrying the dialog's children hash. If the parent is a
                    // TabItem, the result is that tab item. Otherwise the dialog itself is
                    // returned.
                    var paneGrandGrandParrent = walker.GetParent(parent);
                    var paneGrandGrandParentInformation = paneGrandGrandParrent.Current;

                    if (Equals(paneGrandGrandParentInformation.ControlType, ControlType.Pane) && paneGrandGrandParentInformation.LocalizedControlType == "pane")
                    {
                        var windowParent = walker.GetParent(paneGrandGrandParrent);
                        if (Equals(windowParent.Current.ControlType, ControlType.Window))
                        {
                            return new WinDomWindow(windowParent, GetChildrenHash(parent));
                        }
                    }
                    else if (Equals(paneGrandGrandParentInformation.ControlType, ControlType.TabItem))
                    {
                        var tab = paneGrandGrandParrent.Parent(ControlType.Tab);
                        return new WinDomTabItem(paneGrandGrandParrent, new WinDomTab(tab));
                    }

                    // Also reached when the pane's parent is a "pane" Pane whose own parent is not
                    // a Window.
                    return new WinDomDialog(parent, GetChildrenHash(parent));
                }

                if (Equals(parentControlType, ControlType.TabItem))
                {
                    var tab = parent.Parent(ControlType.Tab);
                    return new WinDomTabItem(parent, new WinDomTab(tab));
                }

                parent = walker.GetParent(parent);
            }
            while (parent != AutomationElement.RootElement);

            return null;
        }

        /// <summary>
        /// Finds the nearest Window at or above the element and wraps it with an empty children
        /// hash. If the walk reaches the desktop root without finding one, the root is wrapped as a
        /// plain WinDomElement; if a parent lookup returns null first, the result is null.
        /// </summary>
        public static WinDomElement Root(this AutomationElement element)
        {
            var walker = TreeWalker.RawViewWalker;

            var parent = element;
            do
            {
                if (parent == null)
                {
                    return null;
                }

                if (Equals(parent.Current.ControlType, ControlType.Window))
                {
                    return new WinDomWindow(parent);
                }

                parent = walker.GetParent(parent);
            }
            while (parent != AutomationElement.RootElement);

            return new WinDomElement(parent);
        }

        /// <summary>
        /// Builds a signature of the element's direct children by joining their localized control
        /// types with "-"; children of type button, button and edit give "button-button-edit". With
        /// no children the first child is null, so the read throws, a warning is logged and the
        /// result is empty. A failure midway returns the prefix built so far.
        /// </summary>
        public static string GetChildrenHash(this AutomationElement element)
        {
            var sb = new StringBuilder();

            try
            {
                var walker = TreeWalker.RawViewWalker;

                var child = walker.GetFirstChild(element);
                sb.Append(child.Current.LocalizedControlType);
                while ((child = walker.GetNextSibling(child)) != null)
                {
                    sb.Append("-");
                    sb.Append(child.Current.LocalizedControlType);
                }
            }
            catch (Exception ex)
            {
                Common.PDLog.Warn(ex);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Rebuilds the chain of menu items from the element up to its menu container and throws
        /// ArgumentException when the element is not a MenuItem. Returns the element's own
        /// WinDomMenuItem; its Parent links lead up to the outermost item, and all items in the
        /// chain share one Menu.
        /// </summary>
        public static WinDomMenuItem BuildWinDomMenu(this AutomationElement element)
        {
            var information = element.Current;
            if(!Equals(information.ControlType, ControlType.MenuItem))
            {
                throw new ArgumentException("AutomationElement is not MenuItem", "element");
            }

            var walker = TreeWalker.RawViewWalker;

            var parent = walker.GetParent(element);
            information = parent.Current;
            // A top-level item directly under a MenuBar has no parent item, and the item itself is
            // wrapped as its menu.
            if(Equals(information.ControlType, ControlType.MenuBar))
            {
                var winDomMenu = new WinDomMenu(element);
                return new WinDomMenuItem(element, null, winDomMenu);
            }
            else
            {
                // parents collects the element, then each MenuItem ancestor; non-item ancestors
                // such as a popup menu are stepped over. When the climb meets a MenuBar or Pane
                // parent, the child just below it is appended again, this time to serve as the
                // container.
                var parents = new List<AutomationElement>();

                var currentElement = element;
                parents.Add(currentElement);
                while (true)
                {
                    parent = walker.GetParent(currentElement);
                    var parentInformation = parent.Current;
                    if (Equals(parentInformation.ControlType, ControlType.MenuItem))
                    {
                        parents.Add(parent);
                    }
                    else if(Equals(parentInformation.ControlType, ControlType.MenuBar))
                    {
                        parents.Add(currentElement);
                        break;
                    }
                    else if(Equals(parentInformation.ControlType, ControlType.Pane))
                    {
                        parents.Add(currentElement);
                        break;
                    }
                    else if (parent == AutomationElement.RootElement)
                    {
                        // Reaching the desktop root without meeting a MenuBar or Pane means no
                        // menu container exists, so null is returned; this test runs only after
                        // the type checks above.
                        return null;
                    }

                    currentElement = parent;
                    continue;
                }

                // The last entry becomes the menu, and the rest are linked from the second-to-last
                // entry downwards. For item E under item A under a MenuBar, parents is [E, A, A]:
                // A becomes the menu, A is built with no parent, then E is built with parent A,
                // and E is returned.
                var winDomMenu = new WinDomMenu(parents[parents.Count - 1]);

                WinDomMenuItem winDomMenuItem = null;
                for (int i = parents.Count - 2; i >= 0; i--)
                {
                    winDomMenuItem = new WinDomMenuItem(parents[i], winDomMenuItem, winDomMenu);
                }

                return winDomMenuItem;
            }
        }
    }
}
