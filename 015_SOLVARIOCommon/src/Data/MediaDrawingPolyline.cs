/*
 * Polyline drawing through a point array kept as given, so null or a shared array is possible;
 * Params is narrowed by cast.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class MediaDrawingPolyline : MediaDrawingLineBase
    {
        public MediaDrawingPolyline(Guid id, MediaPoint[] points, MediaDrawingPolylineParams @params)
            : base(id, @params)
        {
            Points = points;
        }

        public MediaPoint[] Points { get; set; }

        public new MediaDrawingPolylineParams Params
        {
            get { return (MediaDrawingPolylineParams)base.Params; }
        }
    }
}
