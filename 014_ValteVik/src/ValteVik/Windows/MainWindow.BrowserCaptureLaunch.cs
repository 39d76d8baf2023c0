using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>Opens the browser capture window, or brings the open one forward.</summary>
    private void ShowCaptureBrowser(OpenedProject? tutorialOriginal)
    {
        // Only one browser capture window exists at a time. A second call brings the open one
        // forward instead of building another.
        if (_browserCaptureWindow is { } open)
        {
            open.Activate();
            return;
        }
        var window = new BrowserCaptureWindow(this, (k, a) => LicenseText(k, a),
            ApplicationLanguage.ResourceLanguage(App.LaunchInterfaceLanguage), SaveBrowserCaptureAsync,
            OpenSavedBrowserProjectFrom(_projectNavigationRevision, tutorialOriginal));
        window.Closed += BrowserCaptureWindowClosed;
        // Remembered here so the check above finds this window on the next call.
        _browserCaptureWindow = window;
        window.Activate();
    }
}
