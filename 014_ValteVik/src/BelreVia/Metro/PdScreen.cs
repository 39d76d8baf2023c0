using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BelreVia.Metro
{
    /// <summary>A display's working area in WPF coordinates, used to check that a saved window position is on screen.</summary>
    public class PdScreen
    {
        public Rect WorkingArea { get; private set; }

        public static IEnumerable<PdScreen> AllScreens()
        {
            return System.Windows.Forms.Screen.AllScreens.Select(s => new PdScreen
            {
                WorkingArea = new Rect(s.WorkingArea.X, s.WorkingArea.Y, s.WorkingArea.Width, s.WorkingArea.Height)
            }).ToArray();
        }
    }
}
