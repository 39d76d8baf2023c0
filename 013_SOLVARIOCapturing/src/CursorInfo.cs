/*
 * Captures the current mouse cursor's image and position for WPF. GetCursorInfo queries the native
 * cursor, copies its icon handle, draws the icon into a 32-bit ARGB bitmap and turns that into a
 * frozen ImageSource. It pairs the image with the position from GetCursorPosition, which can be
 * offset by a rectangle. Failures are logged and yield null.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SOLVARIO.Common;
using Point = System.Windows.Point;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace SOLVARIO.Capturing
{
    public class CursorInfo
    {
        #region Prop

        public ImageSource ImageSource { get; protected set; }

        public Point Position { get; protected set; }

        public MouseButton ChangedButton { get; set; }
        #endregion

        public CursorInfo(ImageSource imageSource, Point position)
        {
            ImageSource = imageSource;
            Position = position;
            // Defaults to Left, and the public setter lets callers change it later.
            ChangedButton = MouseButton.Left;
        }

        #region Static
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        public static Point GetCursorPosition(Rect relativeTo)
        {
            var position = System.Windows.Forms.Cursor.Position.ToWpf();
            if (!relativeTo.IsEmpty)
            {
                // An empty Rect leaves screen coordinates unchanged. For example, a cursor at
                // (500,300) with relativeTo at (100,50) gives (400,250).
                position = new Point(position.X - relativeTo.X, position.Y - relativeTo.Y);
            }
            return position;
        }

        public void SetPositionRelativeTo(Rect relativeTo)
        {
            if (!relativeTo.IsEmpty)
            {
                // Each call subtracts the offset again, so two calls shift the position twice.
                Position = new Point(Position.X - relativeTo.X, Position.Y - relativeTo.Y);
            }
        }

        public static CursorInfo GetCursorInfo(Rect relativeTo)
        {
            try
            {
                var cursorInfo = new SOLVARIO.Common.CursorInfo();
                cursorInfo.cbSize = Marshal.SizeOf(cursorInfo);
                if (NativeMethods.GetCursorInfo(out cursorInfo))
                {
                    // A flags value other than 1, the Win32 "cursor showing" flag, means the
                    // cursor is hidden, so no info is returned.
                    if (cursorInfo.flags != 1) return null;

                    // The copied handle is owned here and released in the finally block even when
                    // drawing throws.
                    var cursorHandle = NativeMethods.CopyIcon(cursorInfo.hCursor);
                    try
                    {
                    IconInfo iconInfo;
                    if (NativeMethods.GetIconInfo(cursorHandle, out iconInfo))
                    {
                        // GetIconInfo creates mask and color bitmaps that the caller must delete.
                        // They are freed at once because drawing uses only the icon handle.
                        if (iconInfo.hbmMask != IntPtr.Zero)
                            NativeMethods.DeleteObject(iconInfo.hbmMask);
                        if (iconInfo.hbmColor != IntPtr.Zero)
                            NativeMethods.DeleteObject(iconInfo.hbmColor);
                        using (var icon = System.Drawing.Icon.FromHandle(cursorHandle))
                        {
                            using (var iconBitmap = new Bitmap(icon.Width, icon.Height, PixelFormat.Format32bppArgb))
                            {
                                using (var graphics = Graphics.FromImage(iconBitmap))
                                {
                                    graphics.DrawIcon(icon, 0, 0);
                                    var position = GetCursorPosition(relativeTo);
                                    var imageSource = iconBitmap.ToImageSource();
                                    // Freezing lets the image be used from threads other than the
                                    // capturing one.
                                    imageSource.Freeze();
                                    return new CursorInfo(imageSource, position);
                                }
                            }
                        }
                    }
                    }
                    finally
                    {
                        // The copied icon handle is not owned by the Icon wrapper.
                        DestroyIcon(cursorHandle);
                    }
                }
            }
            catch (Exception ex)
            {
                PDLog.Warn("Cursor info couldn't be obtained", ex);
            }

            // Also reached when GetCursorInfo or GetIconInfo returns false.
            return null;
        }

        #endregion

    }
}
