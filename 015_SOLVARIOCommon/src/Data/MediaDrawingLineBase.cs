/*
 * Non-abstract base for line and polyline drawings that only narrows Params to line-base
 * parameters by cast.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class MediaDrawingLineBase : MediaDrawingBase
    {
        public MediaDrawingLineBase(Guid id, MediaDrawingLineBaseParams @params) : base(id, @params)
        {
        }

        public new MediaDrawingLineBaseParams Params
        {
            get { return (MediaDrawingLineBaseParams)base.Params; }
        }
    }
}
