using System.Windows.Automation;

namespace SOLVARIO.Capturing.Dom
{
    public class WinDomButton : WinDomElement
    {
        public WinDomButton(AutomationElement element) : base(element)
        {
        }
    }

    /// <summary>Check state read at construction: true, false, or null when indeterminate.</summary>
    public class WinDomCheckbox : WinDomElement
    {
        public WinDomCheckbox(AutomationElement element) : base(element)
        {
            var state = element.GetTogglePattern();
            // Any state other than On or Off maps to null. The state is read once, so later
            // toggles are not reflected.
            Checked = state == ToggleState.On ? true : state == ToggleState.Off ? (bool?)false : null;
        }

        public bool? Checked { get; set; }
    }

    public class WinDomComboBox : WinDomElement
    {
        public WinDomComboBox(AutomationElement element) : base(element)
        {
            // The value is read once at construction and is not refreshed.
            Value = element.GetValuePattern();
        }

        public string Value { get; set; }
    }

    /// <summary>Entry of a combo box drop-down; keeps its combo box and list.</summary>
    public class WinDomComboBoxItem : WinDomElement
    {
        public WinDomComboBoxItem(AutomationElement element, WinDomComboBox comboBox, WinDomList list) : base(element)
        {
            // Both references are stored as given, without checks.
            ComboBox = comboBox;
            List = list;
        }

        public WinDomComboBox ComboBox { get; protected set; }
        public WinDomList List { get; protected set; }
    }

    public class WinDomDialog : WinDomElement, IWinDomChildrenHash
    {
        public WinDomDialog(AutomationElement element, string childrenHash) : base(element)
        {
            ChildrenHash = childrenHash;
        }

        public string ChildrenHash { get; protected set; }
    }
}
