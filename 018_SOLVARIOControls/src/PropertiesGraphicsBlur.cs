/*
 * Serializable snapshot of a blur rectangle.
 */
namespace SOLVARIO.Controls
{
    public class PropertiesGraphicsBlur : PropertiesGraphicsRectangleBase
    {
        public PropertiesGraphicsBlur()
            : base()
        {
        }

        public PropertiesGraphicsBlur(GraphicsBlur g)
            : base(g)
        {
        }

        public override GraphicsBase CreateGraphics()
        {
            // The rebuilt blur gets a null image source and scale 1, not the canvas values that
            // ToolBlur passes.
            return new GraphicsBlur(new System.Windows.Point(Left, Top), new System.Windows.Point(Right, Bottom), BuildShapeOptions(), Text, BuildFontOptions(), null, 1);
        }
    }
}
