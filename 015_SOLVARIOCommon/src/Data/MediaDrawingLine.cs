/*
 * Straight line drawing from Start to End, with line parameters reached through a typed Params.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class MediaDrawingLine : MediaDrawingLineBase
    {
        public MediaDrawingLine(Guid id, MediaPoint start, MediaPoint end, MediaDrawingLineParams @params)
            : base(id, @params)
        {
            Start = start;
            End = end;
        }

        public MediaPoint Start { get; set; }

        public MediaPoint End { get; set; }

        /// <summary>
        /// Hides MediaDrawingLineBase.Params; which one a caller sees depends on the static type of
        /// the reference.
        /// </summary>
        public new MediaDrawingLineParams Params
        {
            get { return (MediaDrawingLineParams)base.Params; }
        }
    }
}
