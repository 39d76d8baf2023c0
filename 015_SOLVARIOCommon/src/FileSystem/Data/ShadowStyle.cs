/*
 * Shadow styles matching MediaShadowType; OuterBottomRight reuses DownRight's value 1, so the two
 * cannot be told apart.
 */
namespace SOLVARIO.Common.FileSystem.Data
{
    public enum ShadowStyle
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
