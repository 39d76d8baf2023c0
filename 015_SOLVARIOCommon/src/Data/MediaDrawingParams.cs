/*
 * Empty abstract root for drawing parameters; only subclasses can be created.
 */
namespace SOLVARIO.Common.Data
{
    public abstract class MediaDrawingParams
    {
        protected MediaDrawingParams()
        {
        }
    }
}
