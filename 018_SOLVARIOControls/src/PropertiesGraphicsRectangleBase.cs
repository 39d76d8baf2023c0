/*
 * Flat, serializable record of a rectangle-style graphic. The constructor copies the corners,
 * text, outline, fill, dash, arrow, shadow and font settings out of a live graphic, and subclasses
 * rebuild the graphic through BuildShapeOptions and BuildFontOptions. Font style, weight, stretch
 * and decorations are kept as strings via FontConversions, and the dash pattern is kept as a plain
 * array.
 */
using System.Windows.Media;
using System.Linq;
using SOLVARIO.Common.FileSystem.Data;
using SOLVARIO.UI;

namespace SOLVARIO.Controls
{
    public abstract class PropertiesGraphicsRectangleBase : PropertiesGraphicsBase
    {
        /// <summary>
        /// Parameterless so that the serializer can create an empty instance and then fill the
        /// properties.
        /// </summary>
        protected PropertiesGraphicsRectangleBase()
            : base()
        {
        }

        protected PropertiesGraphicsRectangleBase(GraphicsRectangleBase g)
            : base(g)
        {
            // The base constructor runs first, so a null graphic fails there with
            // ArgumentNullException before any member is read.
            Text = g.Text;
            Left = g.TopLeft.X;
            Top = g.TopLeft.Y;
            Right = g.BottomRight.X;
            Bottom = g.BottomRight.Y;
            LineWidth = g.ShapeOptions.OutlineWeight;
            FillColor = g.ShapeOptions.FillColor;
            OutlineColor = g.ShapeOptions.OutlineColor;
            // ToArray copies the dash pattern into a new array for storage.
            OutlineDashes = g.ShapeOptions.DashStyle.Dashes.ToArray();
            OutlineDashOffest = g.ShapeOptions.DashStyle.Offset;
            ArrowStyle = g.ShapeOptions.ArrowStyle;
            TextColor = g.FontOptions.Color;
            TextFontSize = g.FontOptions.Size;
            TextFontFamilyName = g.FontOptions.FontFamily;
            TextFontStyle = FontConversions.ToString(g.FontOptions.Style);
            TextFontWeight = FontConversions.ToString(g.FontOptions.Weight);
            TextFontStretch = FontConversions.ToString(g.FontOptions.Stretch);
            TextDecoration = FontConversions.ToString(g.FontOptions.TextDecorations);
            TextAlignment = g.FontOptions.TextAlignment;
            ShadowStyle = g.ShapeOptions.EffectShadow;
        }

        public string Text { get; set; }

        public double Left { get; set; }

        public double Top { get; set; }

        public double Right { get; set; }

        public double Bottom { get; set; }

        /// <summary>
        /// ObjectColor and ObjectFillColor are aliases that read and write OutlineColor and
        /// FillColor, so setting either name changes the same value.
        /// </summary>
        public virtual Color ObjectColor { get { return OutlineColor; } set { OutlineColor = value; } }

        public Color ObjectFillColor { get { return FillColor; } set { FillColor = value; } }

        public double LineWidth { get; set; }

        public Color FillColor { get; set; }

        public Color OutlineColor { get; set; }

        public double[] OutlineDashes { get; set; }

        public double OutlineDashOffest { get; set; }

        public ArrowStyle ArrowStyle { get; set; }

        public Color TextColor { get; set; }
        public double TextFontSize { get; set; }

        public string TextFontFamilyName { get; set; }

        public string TextFontStyle { get; set; }

        public string TextFontWeight { get; set; }

        public string TextFontStretch { get; set; }

        public string TextDecoration { get; set; }

        public System.Windows.TextAlignment TextAlignment { get; set; }

        public ShadowStyle ShadowStyle { get; set; }

        protected ShapeOptions BuildShapeOptions()
        {
            // ShadowStyle feeds both these shape options and the font options built below.
            return new ShapeOptions(FillColor, OutlineColor, LineWidth, ShadowStyle, new DashStyle(OutlineDashes, OutlineDashOffest), ArrowStyle);
        }

        protected FontOptions BuildFontOptions()
        {
            return new FontOptions(TextFontSize, TextFontFamilyName, TextFontStyle, TextFontWeight, TextDecoration, TextAlignment, TextFontStretch, TextColor, ShadowStyle);
        }
    }
}
