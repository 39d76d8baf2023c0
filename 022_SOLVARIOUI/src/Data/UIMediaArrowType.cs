/*
 * Line-end styles for media arrows, with None = -1 meaning no arrow.
 */
namespace SOLVARIO.UI.Data
{
    public enum UIMediaArrowType
    {
        None = -1,
        FlatFlat = 0,
        FlatArrow = 1,
        ArrowFlat = 2,
        ArrowArrow = 3,
        FlatTriangle = 4,
        TriangleFlat = 5,
        TriangleTriangle = 6,
        RoundTriangle = 7,
        RoundRound = 8
    }
}
