/*
 * A straight line annotation with start and end points, width, color, shadow, dash and arrow
 * styles, and start and end caps. Each value is a plain read-write property over its own field,
 * which is what XmlSerializer reads and writes.
 */
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    public class PropertiesGraphicsLine : PropertiesGraphicsBase
    {
        private Point _start;
        private Point _end;
        private double _lineWidth;
        private Color _objectColor;
        private ShadowStyle _shadowStyle;
        private DashStyle _dashStyle;
        private ArrowStyle _arrowStyle;
        private PenLineCap startCap;
        private PenLineCap endCap;

        public Point Start
        {
            get { return _start; }
            set { _start = value; }
        }
        public Point End
        {
            get { return _end; }
            set { _end = value; }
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
        public ShadowStyle ShadowStyle
        {
            get { return _shadowStyle; }
            set { _shadowStyle = value; }
        }
        public DashStyle DashStyle
        {
            get { return _dashStyle; }
            set { _dashStyle = value; }
        }
        public ArrowStyle ArrowStyle
        {
            get { return _arrowStyle; }
            set { _arrowStyle = value; }
        }
        /// <summary>
        /// The conversion to a media line reads the points, width, color, shadow, dash and arrow
        /// styles; StartCap and EndCap are not read there.
        /// </summary>
        public PenLineCap StartCap
        {
            get { return startCap; }
            set { startCap = value; }
        }
        public PenLineCap EndCap
        {
            get { return endCap; }
            set { endCap = value; }
        }
    }
}
