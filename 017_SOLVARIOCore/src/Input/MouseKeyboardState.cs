using System;
using System.Runtime.InteropServices;
using System.Windows.Input;

namespace SOLVARIO.Core.Input
{
    /// <summary>
    /// Reads key state through the Win32 GetKeyState call, which reports the state as of the last
    /// input message read by the calling thread rather than the live hardware state.
    /// </summary>
    public static class MouseKeyboardState
    {
        [Flags]
        private enum KeyStates
        {
            None = 0,
            Down = 1,
            Toggled = 2
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern short GetKeyState(int keyCode);

        /// <summary>
        /// Splits the 16-bit result into flags: the sign bit (0x8000) means the key is down, and
        /// bit 0 means the key is toggled, as with Caps Lock.
        /// </summary>
        private static KeyStates GetKeyState(System.Windows.Forms.Keys key)
        {
            KeyStates state = KeyStates.None;

            short retVal = GetKeyState((int)key);

            //If the high-order bit is 1, the key is down
            //otherwise, it is up.
            if ((retVal & 0x8000) == 0x8000)
                state |= KeyStates.Down;

            //If the low-order bit is 1, the key is toggled.
            if ((retVal & 1) == 1)
                state |= KeyStates.Toggled;

            return state;
        }

        /// <summary>
        /// Determines whether the specified key is up or down.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        /// 	<c>true</c> if the specified key is down; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsKeyDown(Key key)
        {
            // The WPF Key is first turned into a Win32 virtual-key code, because GetKeyState only
            // takes virtual-key codes.
            return KeyStates.Down == (GetKeyState((System.Windows.Forms.Keys)System.Windows.Input.KeyInterop.VirtualKeyFromKey(key)) & KeyStates.Down);
        }

        /// <summary>
        /// Determines whether the specified key is toggled.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        /// 	<c>true</c> if the specified key is toggled; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsKeyToggled(Key key)
        {
            // Toggled is set independently of Down, so a toggle key such as Num Lock can report
            // toggled while it is up.
            return KeyStates.Toggled == (GetKeyState((System.Windows.Forms.Keys)KeyInterop.VirtualKeyFromKey(key)) & KeyStates.Toggled);
        }
    }
}
