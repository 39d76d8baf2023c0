using ValteVik.Windows.Capture;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Both are created with the window and are never replaced, because the fields are readonly.
    /// </summary>
    private readonly CaptureCompositor _captureCompositor = new();
    private readonly DisplayCaptureService _displayStreamService = new();
}
