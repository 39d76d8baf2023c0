/*
 * Holds a keyboard shortcut made of a key plus Ctrl, Alt and Shift flags, with display text and
 * value equality over those four fields.
 */
using System.Windows.Forms;

namespace SOLVARIO.Core.Input.Hotkeys
{
    [System.Serializable]
    public class HotkeyCombo
    {
        /// <summary>
        /// This constructor sets only the operation name; the key stays Keys.None and every
        /// modifier false until the public fields are assigned.
        /// </summary>
        public HotkeyCombo(string operationName)
        {
            OperationName = operationName;
        }
        public HotkeyCombo(bool ctrl, bool alt, bool shift, Keys key)
        {
            Key = key;
            Ctrl = ctrl;
            Shift = shift;
            Alt = alt;
        }

        public string OperationName { get; private set; }
        public bool RegisteredSuccessfully { get; set; }

        public Keys Key;
        public bool Ctrl;
        public bool Shift;
        public bool Alt;

        /// <summary>
        /// Modifiers always appear in Ctrl, Alt, Shift order; for example Ctrl and Shift with
        /// Keys.S give "Ctrl+Shift+S".
        /// </summary>
        public override string ToString()
        {
            string res = string.Empty;
            if (Ctrl) res += "Ctrl+";
            if (Alt) res += "Alt+";
            if (Shift) res += "Shift+";

            return res + Key.ToString();
        }
        /// <summary>
        /// OperationName and RegisteredSuccessfully are ignored, so two combos for different
        /// operations compare equal when their keys and modifiers match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var shobj = obj as HotkeyCombo;

            if (shobj == null)
                return false;

            return (Key == shobj.Key && Ctrl == shobj.Ctrl && Shift == shobj.Shift && Alt == shobj.Alt);
        }
        /// <summary>
        /// Every instance returns the same hash, which stays consistent with Equals whatever the
        /// field values.
        /// </summary>
        public override int GetHashCode()
        {
            return string.Empty.GetHashCode();
        }
    }
}
