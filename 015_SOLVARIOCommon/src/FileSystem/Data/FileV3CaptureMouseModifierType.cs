/*
 * Mouse capture modes; CaptureAlways is zero, so it is the default.
 */
namespace SOLVARIO.Common.FileSystem.Data
{
    public enum FileV3CaptureMouseModifierType
    {
        CaptureAlways = 0,

        CaptureWhenKeyPressed = 1,

        NotCaptureWhenKeyPressed = 2
    }
}
