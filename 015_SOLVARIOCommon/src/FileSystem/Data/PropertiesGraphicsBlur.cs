/*
 * Blur region shape with no members of its own beyond the rectangle base.
 */
namespace SOLVARIO.Common.FileSystem.Data
{
    public class PropertiesGraphicsBlur: PropertiesGraphicsRectangleBase
    {
    }
}
