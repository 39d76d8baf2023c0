/*
 * A rounded rectangle shape that differs from the plain rectangle only when it is converted.
 */
namespace SOLVARIO.Common.FileSystem.Data
{
    public class PropertiesGraphicsRoundedRectangle : PropertiesGraphicsRectangleBase
    {
    }
}
