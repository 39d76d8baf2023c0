/*
 * Image drawing parameters; adds nothing to the abstract MediaDrawingParams base.
 */
namespace SOLVARIO.Common.Data
{
    public class MediaDrawingImageParams : MediaDrawingParams
    {
    }
}
