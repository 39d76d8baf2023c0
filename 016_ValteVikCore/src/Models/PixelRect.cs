/*
 * Integer rectangle value with a validity check and a point hit test.
 */
namespace ValteVik.Core.Models;

public readonly record struct PixelRect(int X, int Y, int Width, int Height)
{
    public bool IsValid => Width > 0 && Height > 0;

    /// <summary>
    /// Half-open bounds: points at X + Width or Y + Height fall outside.
    /// </summary>
    public bool Contains(ScreenPoint point) =>
        point.X >= X && point.X < X + Width && point.Y >= Y && point.Y < Y + Height;
}
