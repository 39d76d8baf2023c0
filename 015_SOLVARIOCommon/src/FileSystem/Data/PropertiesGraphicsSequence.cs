/*
 * A numbered sequence marker annotation drawn between a start and an end point, with a width,
 * color and shadow.
 */
using System.Windows;
using System.Windows.Media;

namespace SOLVARIO.Common.FileSystem.Data
{
    public class PropertiesGraphicsSequence : PropertiesGraphicsBase
    {
        private Point start;
        private Point end;
        private double lineWidth;
        private int sequenceId;
        private Color objectColor;
        private ShadowStyle shadowStyle;

        public Point Start
        {
            get { return start; }
            set { start = value; }
        }
        public Point End
        {
            get { return end; }
            set { end = value; }
        }
        public double LineWidth
        {
            get { return lineWidth; }
            set { lineWidth = value; }
        }
        public Color ObjectColor
        {
            get { return objectColor; }
            set { objectColor = value; }
        }

        public ShadowStyle ShadowStyle
        {
            get { return shadowStyle; }
            set { shadowStyle = value; }
        }

        /// <summary>
        /// The integer SequenceId is passed unchanged into the media drawing by the conversion.
        /// </summary>
        public int SequenceId
        {
            get { return sequenceId; }
            set { sequenceId = value; }
        }
    }
}
