/*
 * Four shared colors as public static fields; they are not readonly, so reassigning one changes it
 * for every user.
 */
namespace SOLVARIO.Common.Data
{
    public static class MediaColors
    {
        public static MediaColor Red = new MediaColor(255, 0, 0, 255);
        public static MediaColor Green = new MediaColor(0, 255, 0, 255);
        public static MediaColor Blue = new MediaColor(0, 0, 255, 255);
        public static MediaColor Black = new MediaColor(0, 0, 0, 255);
    }
}
