/*
 * Ellipse shape that takes all of its bounds, colors and text from the rectangle base.
 */
namespace SOLVARIO.Common.FileSystem.Data
{
    public class PropertiesGraphicsEllipse: PropertiesGraphicsRectangleBase
    {
    }
}
