/*
 * Ellipse drawing that passes rectangle, text and shape parameters straight to MediaDrawingShape
 * and adds nothing.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class MediaDrawingEllipse : MediaDrawingShape
    {
        public MediaDrawingEllipse(Guid id, MediaRect rect, string text, MediaDrawingShapeParams @params)
            : base(id, rect, text, @params)
        {
        }
    }
}
