/*
 * Drawing parameters for a blur, carrying only a font that can be replaced.
 */
namespace SOLVARIO.Common.Data
{
    public class MediaDrawingBlurParams : MediaDrawingParams
    {
        public MediaDrawingBlurParams(MediaFont font)
        {
            Font = font;
        }

        public MediaFont Font { get; set; }
    }
}
