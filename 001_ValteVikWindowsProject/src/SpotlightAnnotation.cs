/*
 * Spotlight opacities, with a corner radius of one tenth of the shorter side, so 200 by 80 gives
 * 8.
 */
namespace ValteVik.Windows.Project;

public static class SpotlightAnnotation
{
    public const double ShadeOpacity = 0.25;

    public const double OutlineOpacity = 0.9;

    public static double CornerRadius(double width, double height) =>
        Math.Min(width, height) * 0.1;
}
