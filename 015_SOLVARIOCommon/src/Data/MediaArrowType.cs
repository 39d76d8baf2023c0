/*
 * Lists the end styles of a drawn line, each pairing a start cap with an end cap.
 */
namespace SOLVARIO.Common.Data
{
    public enum MediaArrowType
    {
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
