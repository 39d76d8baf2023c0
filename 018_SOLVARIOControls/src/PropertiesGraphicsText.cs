using System.Windows;
using System.Windows.Media;

namespace SOLVARIO.Controls
{
    /// <summary>
    /// Saved form of a text box; its object colour is the text colour.
    /// </summary>
    public class PropertiesGraphicsText : PropertiesGraphicsRectangleBase
    {
        public PropertiesGraphicsText()
        {
        }

        public PropertiesGraphicsText(GraphicsText g)
            : base(g)
        {
        }

        /// <summary>
        /// The text colour is the object colour, so setting either changes the other.
        /// </summary>
        public override Color ObjectColor { get { return TextColor; } set { TextColor = value; } }

        public override GraphicsBase CreateGraphics()
        {
            // Rebuilt at scale 1 from the saved corners.
            return new GraphicsText(Text, new Point(Left, Top), new Point(Right, Bottom), BuildShapeOptions(), BuildFontOptions(), 1);
        }
    }

    /// <summary>
    /// Saved form of a step marker: its number, both points, width, colour and shadow.
    /// </summary>
    public class PropertiesGraphicsSequence : PropertiesGraphicsBase
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to read the saved form.
        /// </summary>
        public PropertiesGraphicsSequence()
        {
        }

        public PropertiesGraphicsSequence(GraphicsSequence g)
            : base(g)
        {
            Start = g.Start;
            End = g.End;
            SequenceId = g.SequenceId;
            // Outline weight, outline colour and shadow are the only options saved.
            LineWidth = g.ShapeOptions.OutlineWeight;
            ObjectColor = g.ShapeOptions.OutlineColor;
            ShadowStyle = g.ShapeOptions.EffectShadow;
        }

        public Point Start { get; set; }
        public Point End { get; set; }
        public double LineWidth { get; set; }
        public Color ObjectColor { get; set; }
        public SOLVARIO.Common.FileSystem.Data.ShadowStyle ShadowStyle { get; set; }
        public int SequenceId { get; set; }

        public override GraphicsBase CreateGraphics()
        {
            // The black colour and ArrowStyle.None are fixed here, not read from the saved file.
            return new GraphicsSequence(SequenceId, Start, End,
                new ShapeOptions(Colors.Black, ObjectColor, LineWidth, ShadowStyle, DashStyles.Solid, SOLVARIO.Common.FileSystem.Data.ArrowStyle.None), 1.0);
        }
    }
}
