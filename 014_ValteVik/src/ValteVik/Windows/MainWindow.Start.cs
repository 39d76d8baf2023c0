using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

// The window's start pieces: title and title bar, and the handlers ConnectLayoutEvents wires.
public sealed partial class MainWindow
{
    private HyperlinkButton LicenseStoreLinkButton;

    internal nint GetWindowHandle() => _windowHandle;

    private void SetMainWindowTitle(string title)
    {
        Title = title;
        ValteVikTitleBar.Title = title;
    }

    private void InitializeMainWindowTitleBar()
    {
        ExtendsContentIntoTitleBar = true;
        SetTitleBar(ValteVikTitleBar);
        UpdateMainWindowTitleBarVisibility();
    }

    /// <summary>Full-screen video hides the title bar.</summary>
    private void UpdateMainWindowTitleBarVisibility() =>
        ValteVikTitleBar.Visibility = VideoIsFullScreen ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>The raw screenshot's pixel size is known only once it has opened.</summary>
    private void SelectedStepImage_ImageOpened(object sender, RoutedEventArgs e) => LayoutRawProjectCanvas();

    /// <summary>Captures a screenshot and inserts it as a new step after the selected one.</summary>
    private async void AddProjectScreenshotButton_Click(object sender, RoutedEventArgs e)
    {
        if (!CanEditProjectSteps() || ProjectPanel.Visibility != Visibility.Visible || ShowingProjectVideo ||
            _openedProject is not { } project) return;
        var insertion = new ProjectScreenshotInsertion
        {
            window = this, project = project, insertion = PrimaryProjectStepRow()?.Id,
            token = _lifetimeCancellation.Token, title = string.Empty,
        };
        try
        {
            if (await PickScreenshotRegionAsync() is not { } capture || !insertion.CanContinue()) return;
            insertion.capture = capture;
            insertion.capturedAt = DateTimeOffset.Now;
            var saved = await insertion.InsertAsync();
            if (PresentProjectDocumentEdit(project, saved)) StatusText.Text = LicenseText("ProjectStepSaved");
        }
        catch (OperationCanceledException) when (insertion.token.IsCancellationRequested) { }
        catch (Exception exception)
        {
            if (!_windowClosed) StatusText.Text = LicenseText("ProjectStepSaveFailed", exception.Message);
        }
    }
}
