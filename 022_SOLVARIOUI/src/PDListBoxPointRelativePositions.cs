/*
 * Bit flags, so positions can combine, for example Left | Top = 5.
 */
using System;

namespace SOLVARIO.UI
{
    [Flags]
    public enum PDListBoxPointRelativePositions
    {
        None = 0,
        Left = 1,
        Right = 2,
        Top = 4,
        Bottom = 8,
        Inside = 16,
        Unknown = 32
    }
}
