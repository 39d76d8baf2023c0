/*
 * Tests whether a point lies near any of a rectangle's four corners, with separate horizontal and
 * vertical tolerances instead of a radial distance.
 */
using System.Windows;

namespace SOLVARIO.Capturing
{
    public static class RectHelper
    {
        public static bool IsCloseToCorner(this Rect rect, Point point, double dx, double dy)
        {
            return rect.TopLeft.IsAround(point, dx, dy) || rect.TopRight.IsAround(point, dx, dy) || rect.BottomLeft.IsAround(point, dx, dy) || rect.BottomRight.IsAround(point, dx, dy);
        }

        public static bool IsAround(this Point point, Point value, double dx, double dy)
        {
            var distanceX = System.Math.Abs(point.X - value.X);
            var distanceY = System.Math.Abs(point.Y - value.Y);

            // Strict bounds: with dx 5, a gap of exactly 5 fails.
            return distanceX < dx && distanceY < dy;
        }
    }
}
