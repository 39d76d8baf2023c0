/*
 * Lists shadow placements for media; OuterBottomRight reuses DownRight's value 1, so a stored
 * value cannot tell the two apart.
 */
namespace SOLVARIO.Common.Data
{
    public enum MediaShadowType
    {
        None = 0,

        DownRight = 1,

        OuterBottomLeft = 2,

        OuterBottom = 3,

        OuterBottomRight = DownRight,

        OuterLeft = 5,

        OuterCenter = 6,

        OuterRight = 7,

        OuterTopLeft = 8,

        OuterTop = 9,

        OuterTopRight = 10
    }
}
