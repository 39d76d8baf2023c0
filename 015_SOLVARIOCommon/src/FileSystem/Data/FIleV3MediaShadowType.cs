/*
 * Serializable shadow placements for file data; OuterBottomRight reuses DownRight's value 1, so
 * the two read back identically.
 */
using System;

namespace SOLVARIO.Common.FileSystem.Data
{
    [Serializable]
    public enum FIleV3MediaShadowType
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
