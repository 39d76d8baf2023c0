/*
 * A square-cornered rectangle shape whose data all comes from the rectangle base.
 */
namespace SOLVARIO.Common.FileSystem.Data
{
    public class PropertiesGraphicsRectangle : PropertiesGraphicsRectangleBase
    {
    }
}
