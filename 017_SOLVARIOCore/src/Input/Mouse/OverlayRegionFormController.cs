/*
 * Shows an overlay form that marks a region around the mouse cursor and keeps that region inside
 * either the window under the cursor or the cursor's monitor. StartMouseFollowing reads the
 * capture settings, then creates and shows the form, and it must run before TranslatePosition.
 * TranslatePosition clamps the size, centres the region on a cursor point, shifts it into bounds,
 * stores it in LastRectangle and moves the form. GetHotRegion picks the bounding rectangle, using
 * Win32 calls to find the root window under the point, and Hide closes the form.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SOLVARIO.Core.PDSettings;
using Bobasoft;
using SOLVARIO.Core.Capture.Screen;

namespace SOLVARIO.Core.Input.Mouse
{
    class OverlayRegionFormController
    {
        private const int _minRegionSize = 100;
        public const int ExtensionRectangleSide = 1; 

        private OverlayRegionForm _form;

        private int _rectWidth;
        private int _rectHeight;

        private AppSettings.Capturing _imageProcessingSettings;

        /// <summary>
        /// Last saved rectangle of the special region around the cursor
        /// </summary>
        public Rectangle LastRectangle { get; private set;}

        [DllImport("user32.dll")]
        public static extern IntPtr WindowFromPoint(Point Point); 

        public void StartMouseFollowing()
        {
            _imageProcessingSettings = IoC.Resolve<ISettingsManager>().Get<AppSettings.Capturing>();
            // With default settings (width 800, height 200, ActiveWindowSize checked at 10) the
            // region is 810 by 210.
            _rectWidth = _imageProcessingSettings.RegionAroundCursorWidth + (_imageProcessingSettings.ActiveWindowSize.IsChecked ? _imageProcessingSettings.ActiveWindowSize.Value : 0);
            _rectHeight = _imageProcessingSettings.RegionAroundCursorHeight + (_imageProcessingSettings.ActiveWindowSize.IsChecked ? _imageProcessingSettings.ActiveWindowSize.Value : 0);

            // The form is created at (-1000, -1000) and placed at the cursor right after by
            // TranslatePosition.
            _form = new OverlayRegionForm(new Rectangle(0, 0, _rectWidth, _rectHeight), new Point(-1000, -1000));
            _form.Show();
            TranslatePosition(Cursor.Position);
            
        }

        public void TranslatePosition(Point currentPosition)
        {
            Rectangle hotRectangle = GetHotRegion(currentPosition);

            int width = _rectWidth, height = _rectHeight;
           
                // Height is capped by the bounding rectangle and then raised to at least 100, so a
                // bound shorter than 100 still gets a region 100 high. Width is capped only when
                // the bound itself is wider than 100.
                if (height > hotRectangle.Height)
                    height = hotRectangle.Height;
                if (height < _minRegionSize)
                    height = _minRegionSize;
            
                if ((width > hotRectangle.Width) && (hotRectangle.Width > _minRegionSize))
                    width = hotRectangle.Width;
                if (width < _minRegionSize)
                    width = _minRegionSize;
            

            // The region is centred on the cursor, then shifted inside the bound, and the left and
            // top edges win: the right or bottom correction is skipped once the left or top one
            // has applied. Example: cursor (50, 300), monitor (0, 0, 1920, 1080) and size 810 by
            // 210 give (-355, 195), which is shifted to (0, 195).
            Point pos = currentPosition - new Size(width / 2, height / 2);

            bool isBigger = false;
            if (pos.X < hotRectangle.X)
            {
                pos.X = hotRectangle.X;
                isBigger = true;
            }

            bool isBiggerY = false;
            if (pos.Y < hotRectangle.Y)
            {
                pos.Y = hotRectangle.Y;
                isBiggerY = true;
            }

            if ((pos.X + width > hotRectangle.X + hotRectangle.Width) && !isBigger)
                pos.X = (hotRectangle.X + hotRectangle.Width) - width;
            if ((pos.Y + height > hotRectangle.Y + hotRectangle.Height) && !isBiggerY)
                pos.Y = (hotRectangle.Y + hotRectangle.Height) - height;

            LastRectangle = new Rectangle(pos.X, pos.Y, width, height);

            _form.ChangeLocation( LastRectangle );
        }

        private Rectangle GetHotRegion(Point currentPosition)
        {
            // The monitor under the mouse is the fallback when binding is off or no window is
            // found at the point.
            if (_imageProcessingSettings.BindRegionToForegroundWindow)
            {
                var rectangle = getForegroundWindowRectangle(currentPosition);
                if (rectangle != Rectangle.Empty)
                    return rectangle;
            }

            return MultiMonitorsHelper.GetMonitorWithMouseOver().Bounds;
        }

        /// <summary>
        /// Closes the form
        /// </summary>
        public void Hide()
        {
            _form.Close();
        }

        internal enum GetAncestor_Flags
        {
            GetParent = 0x0001,
            GetRoot = 0x0002,
            GetRootOwner = 0x0003
        }

        private struct Rect
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
        static private extern bool getWindowRect(IntPtr hWnd, ref Rect rect);

        [DllImport("user32.dll", EntryPoint = "IsZoomed")]
        private static extern bool isZoomed(IntPtr hWnd);

        [DllImport("user32.dll", ExactSpelling = true)]
        internal static extern IntPtr GetAncestor(IntPtr hwnd, GetAncestor_Flags gaFlags);

        private Rectangle getForegroundWindowRectangle(Point location)
        {
            var screenRect = MultiMonitorsHelper.GetAllScreensUnifiedBounds();
            var windowRect = new Rect();
            var hWnd = WindowFromPoint(location);
            if ( hWnd == IntPtr.Zero )
                return Rectangle.Empty;
            // GetRoot climbs from a child control to its top-level window, so the region follows
            // the whole window and not just the control under the cursor.
            hWnd = GetAncestor(hWnd, GetAncestor_Flags.GetRoot);
            getWindowRect(hWnd, ref windowRect);

            int cfgSz = 0;
            // A maximized window extends past the screen by its border width. That overhang, measured
            // past the left or top edge of its monitor, is trimmed from every side.
            if (isZoomed(hWnd))
            {
                var monitorRect = Screen.FromHandle(hWnd).Bounds;
                cfgSz = Math.Abs(windowRect.left < monitorRect.Left ? windowRect.left - monitorRect.Left : windowRect.top - monitorRect.Top);
            }

            //Adjust rectangle relative to border size
            int rp = windowRect.left <= screenRect.Left ? screenRect.Left : windowRect.left + cfgSz;
            int tp = windowRect.top <= screenRect.Top ? screenRect.Top : windowRect.top + cfgSz;
            // Each edge is clipped to the combined bounds of all screens, and an edge at or past
            // that bound takes the screen edge without the cfgSz offset. Example: a normal window
            // (100, 50, 900, 650) on one 1920 by 1080 screen gives cfgSz 0 and the region (100,
            // 50, 800, 600).
            int rw = (windowRect.right > screenRect.Right ? screenRect.Right : windowRect.right) - rp - cfgSz;
            int rh = (windowRect.bottom > screenRect.Bottom ? screenRect.Bottom : windowRect.bottom) - tp - cfgSz;

            var selectedRegion = new Rectangle(rp, tp, rw, rh);
            return selectedRegion;
        }

    }
}
