/*
 * Drawing tools in the editor. None comes first and Max comes last.
 */
namespace SOLVARIO.UI.Drawing
{
    public enum DrawingTool
    {
        None,
        Pointer,
        Rectangle,
        RoundedRectangle,
        Ellipse,
        Line,
        PolyLine,
        Text,
        Sequence,
        Crop,
        Arrow,
        Highlight,
        Blur,
        Max
    }
}
