/*
 * Rectangle drawing built on MediaDrawingShape, whose Params property narrows the stored
 * parameters to rectangle parameters by cast.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class MediaDrawingRectangle : MediaDrawingShape
    {
        public MediaDrawingRectangle(Guid id, MediaRect rect, String text, MediaDrawingRectangleParams @params)
            : base(id, rect, text, @params)
        {
        }

        public new MediaDrawingRectangleParams Params
        {
            get { return (MediaDrawingRectangleParams)base.Params; }
        }
    }
}
