/*
 * Shadow placements for media drawings, with None equal to zero.
 */
namespace SOLVARIO.UI.Data
{
    public enum UIMediaShadowType
    {
        None = 0,
        DownRight = 1,

        OuterBottomLeft = 2,
        OuterBottom = 3,

        /// <summary>
        /// This shares DownRight's value of 1, so the two names compare equal.
        /// </summary>
        OuterBottomRight = 1,
        OuterLeft = 5,
        OuterCenter = 6,
        OuterRight = 7,
        OuterTopLeft = 8,
        OuterTop = 9,
        OuterTopRight = 10
    }
}
