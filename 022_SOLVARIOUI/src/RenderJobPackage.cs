/*
 * Carries a job's RenderedImage as its JobPackage result, set in the constructor.
 */
using SOLVARIO.Common.Job;
using SOLVARIO.UI;

namespace SOLVARIO.UI
{
    public class RenderJobPackage : JobPackage
    {
        public RenderJobPackage(RenderedImage render)
        {
            this.Render = render;
        }

        public RenderedImage Render { get; protected set; }
    }
}
