namespace ValteVik.Windows;

internal sealed partial class ScreenshotReplyWindow
{
}
