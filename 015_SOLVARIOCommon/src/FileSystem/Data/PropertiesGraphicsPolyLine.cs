/*
 * A free-form line annotation made of an array of points, a width, a color and a shadow.
 */
using System.Windows;
using System.Windows.Media;

namespace SOLVARIO.Common.FileSystem.Data
{
    public class PropertiesGraphicsPolyLine : PropertiesGraphicsBase
    {
        private Point[] _points;
        private double _lineWidth;
        private Color _objectColor;

        /// <summary>
        /// The conversion maps the points in order, so Points must not be null when a polyline is
        /// converted.
        /// </summary>
        public Point[] Points
        {
            get { return _points; }
            set { _points = value; }
        }
        public double LineWidth
        {
            get { return _lineWidth; }
            set { _lineWidth = value; }
        }
        public Color ObjectColor
        {
            get { return _objectColor; }
            set { _objectColor = value; }
        }
        public ShadowStyle ShadowStyle { get; set; }
    }
}
