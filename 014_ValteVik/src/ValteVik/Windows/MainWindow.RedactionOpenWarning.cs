using Microsoft.UI.Xaml.Controls;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Before a project whose redactions still await privacy review opens, asks with the given
    /// text; declining cancels the open. Returns the first pending redaction and the manifest
    /// version the warning was taken against.
    /// </summary>
    private async Task<(RedactionReviewTarget? Range, DateTimeOffset Version)> TakeRecentProjectWarningAsync(
        OpenedProject project, string key)
    {
        var pending = RedactionReview.FindPending(project.Manifest.Steps);
        if (pending is not null && Content.XamlRoot is { } root)
        {
            _licenseDialogOpen = true;
            try
            {
                if (await new ContentDialog
                    {
                        XamlRoot = root,
                        Content = LicenseText(key),
                        PrimaryButtonText = LicenseText("LibraryOpenEditor"),
                        CloseButtonText = LicenseText("LicenseCancel"),
                        DefaultButton = ContentDialogButton.Close
                    }.ShowAsync() != ContentDialogResult.Primary)
                    throw new OperationCanceledException();
            }
            finally { _licenseDialogOpen = false; }
        }
        return (pending, project.Manifest.UpdatedAt);
    }
}
