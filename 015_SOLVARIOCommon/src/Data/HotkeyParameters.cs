/*
 * Maps each hotkey type to its description and key gesture; the caller's dictionary is kept, not
 * copied.
 */
using System.Collections.Generic;
using Se7enRedLines.UI;

namespace SOLVARIO.Common.Data
{
    public class HotkeyParameters
    {
        public HotkeyParameters(Dictionary<PdHotkeyType, HotkeyInfo> hotkeys)
        {
            Hotkeys = hotkeys;
        }

        public Dictionary<PdHotkeyType, HotkeyInfo> Hotkeys { get; protected set; }
    }
}
