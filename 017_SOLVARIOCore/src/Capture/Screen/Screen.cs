using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SOLVARIO.Core.Capture.Screen
{
    public enum RecorderState
    {
        Stopped,
        Recording,
        Paused
    }

    public static class MultiMonitorsHelper
    {
        public static System.Windows.Forms.Screen GetMonitorWithMouseOver()
        {
            return System.Windows.Forms.Screen.FromPoint(Cursor.Position);
        }

        /// <summary>The rectangle that holds every monitor.</summary>
        public static Rectangle GetAllScreensUnifiedBounds()
        {
            // The union also covers gaps between unequal monitors. For example, 1920x1080 at (0,0)
            // plus 1280x1024 at (1920,0) gives 3200x1080.
            return System.Windows.Forms.Screen.AllScreens.Select(s => s.Bounds).Aggregate(Rectangle.Union);
        }
    }

    /// <summary>
    /// Topmost frame around a screen region: only its border is part of the window, so the inside
    /// stays visible and clickable.
    /// </summary>
    public class OverlayRegionForm : Form
    {
        private const int Border = 2;

        public OverlayRegionForm(Rectangle region, Point location)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            BackColor = Color.FromArgb(234, 111, 15);
            // Only the size of region is used. The window is placed at location.
            ChangeLocation(new Rectangle(location, region.Size));
        }

        protected override bool ShowWithoutActivation { get { return true; } }

        public void ChangeLocation(Rectangle bounds)
        {
            var sizeChanged = bounds.Size != Size;
            Bounds = bounds;
            // The frame depends on size alone, so a pure move keeps the current region. It is
            // rebuilt on the first call or on resize.
            if (!sizeChanged && Region != null) return;
            var region = new Region(new Rectangle(Point.Empty, bounds.Size));
            // The hole leaves a 2-pixel frame: 100x50 gives a 96x46 hole at (2,2). Math.Max stops
            // the hole going negative on tiny windows.
            region.Exclude(new Rectangle(Border, Border, Math.Max(0, bounds.Width - Border * 2), Math.Max(0, bounds.Height - Border * 2)));
            Region = region;
        }
    }
}
