/*
 * Rectangular text shape that paints its bounding rectangle with the fill colour, outline colour
 * and dash style, then lets GraphicsRectangleBase draw on top. The constructor forces an outline
 * weight of 2.0 and left alignment over whatever options were passed, and hit testing uses the
 * plain rectangle.
 */
using System;
using System.Windows;
using System.Windows.Media;
using SOLVARIO.Controls.Properties;

namespace SOLVARIO.Controls
{
    public class GraphicsText : GraphicsRectangleBase
    {
        #region Constructors
        public GraphicsText(string text, Point topLeft, Point bottomRight, ShapeOptions shapeOptions, FontOptions fontOptions, double actualScale) 
            : base(topLeft, bottomRight, shapeOptions, text, fontOptions, actualScale)
        {
            // The results of SetOutlineWeight and SetTextAlignment are assigned back, so the
            // caller's values for these two settings are always overridden.
            _shapeOptions = _shapeOptions.SetOutlineWeight(2.0);
            _fontOptions = _fontOptions.SetTextAlignment(TextAlignment.Left);
        }

        public GraphicsText()
            : this(Settings.Default.UnknownText, new Point(0, 0), new Point(0, 0), ShapeOptions.Default, FontOptions.Default, 1.0)
        {
        }

        #endregion Constructors

        public override void Draw(DrawingContext drawingContext)
        {
            if (drawingContext == null)
                throw new ArgumentNullException("drawingContext");

            DrawRectangleGeometry(drawingContext, this.Rectangle, this.ShapeOptions.OutlineColor, this.ShapeOptions.FillColor);
            
            base.Draw(drawingContext);
        }

        public override bool Contains(Point point)
        {
            // Containment includes the interior, not just the border, so a point anywhere inside
            // the box hits the text.
            return Rectangle.Contains(point);
        }

        public override PropertiesGraphicsBase CreateSerializedObject()
        {
            return new PropertiesGraphicsText(this);
        }

        private void DrawRectangleGeometry(DrawingContext drawingContext, Rect rectangle, Color outline, Color fill)
        {
            var penColor = new SolidColorBrush(outline);
            // Pen width comes from ActualLineWidth rather than straight from the outline weight.
            drawingContext.DrawRectangle(
                new SolidColorBrush(fill),
                new Pen(penColor, ActualLineWidth) {DashStyle = this.ShapeOptions.DashStyle},
                rectangle);
        }
    }
}
