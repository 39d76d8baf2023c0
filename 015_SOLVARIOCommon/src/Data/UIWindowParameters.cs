/*
 * One window's saved state: a nullable location, a size and a WindowState.
 */
using System.Windows;

namespace SOLVARIO.Common.Data
{
    public class UIWindowParameters
    {
        public UIWindowParameters(MediaPoint? location, MediaSize size, WindowState windowState)
        {
            Size = size;
            WindowState = windowState;
            Location = location;
        }

        public MediaPoint? Location { get; set; }

        public MediaSize Size { get; set; }

        public WindowState WindowState { get; set; }
    }
}
