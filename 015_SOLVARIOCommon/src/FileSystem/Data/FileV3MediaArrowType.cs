/*
 * Arrow end-cap pairs for file data, whose names and values match MediaArrowType one for one.
 */
namespace SOLVARIO.Common.FileSystem.Data
{
    public enum FileV3MediaArrowType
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
