/*
 * Holds the text, tooltip, command, command argument and shortcut text shown for one context menu
 * entry.
 */
using System.Windows.Input;

namespace SOLVARIO.UI
{
    public class ContextMenuItemViewModel
    {
        public string Header { get; set; }

        public string ToolTip { get; set; }

        public ICommand Command { get; set; }

        public object Argument { get; set; }

        public string InputGestureText { get; set; }
    }
}
