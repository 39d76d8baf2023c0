using System.Globalization;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private const double UnscaledLicenseDialogWidth = 460, UnscaledActivationDialogWidth = 548, UnscaledMaxLicenseWidth = 500;
    private const double UnscaledLicenseDialogHeight = 640, UnscaledLicenseWithOfferHeight = 820;
    private const double UnscaledWideLicenseDialogHeight = 760, UnscaledWideLicenseWithOfferHeight = 900;
    private const double LicenseScaleFactor = 1, LicenseRasterScaleFactor = 1;

    /// <summary>No store purchase is held in this build, so the store link stays collapsed outside the tree.</summary>
    private readonly Button LicenseStoreLinkButton = new() { Visibility = Visibility.Collapsed };
    private bool _removalConfirmationPending;
    private bool _activationInFlight;
    private bool _windowRestoreLocked;
    private Action<double>? _refreshDialogSurface;

    private FlowDirection FlowDirection => RootLayout.FlowDirection;

    /// <summary>The space the window gives a dialog, in view pixels.</summary>
    private global::Windows.Foundation.Size _minimumImageSize => RootLayout.XamlRoot?.Size ?? default;

    private double GetRenderedWindowScale() => RootLayout.XamlRoot?.RasterizationScale ?? 1;

    private Button MakeButton(string key) => SetLicenseActionText(new Button(), LicenseText(key));

    private HyperlinkButton ManageButton(string key) => SetLicenseActionText(new HyperlinkButton(), LicenseText(key));

    private static string RelativeDate(DateOnly date) => date.ToString("D", CultureInfo.CurrentCulture);

    private async Task OpenExternalUriAsync(Uri uri)
    {
        if (!await TryLaunchApplicationUriAsync(uri)) StatusText.Text = LicenseText("LicenseActivationLinkUnavailable");
    }

    /// <summary>
    /// Shows the dialog with its scroller capped to the window height less the dialog chrome; fit
    /// runs on opening and whenever the window or the dialog width changes.
    /// </summary>
    private async Task<ContentDialogResult> ShowScrollableDialogAsync(ContentDialog dialog, ScrollViewer scroll,
        double width, double chrome, Action<double>? fit = null)
    {
        void Fit(double dialogWidth)
        {
            dialog.MinWidth = Math.Min(dialogWidth, dialog.XamlRoot?.Size.Width ?? dialogWidth);
            if (dialog.XamlRoot?.Size.Height is > 0 and var height) scroll.MaxHeight = Math.Max(1, height - chrome);
            fit?.Invoke(dialogWidth);
        }
        void Changed(XamlRoot sender, XamlRootChangedEventArgs args) => Fit(width);
        dialog.Opened += (_, _) => Fit(width);
        var root = dialog.XamlRoot;
        if (root is not null) root.Changed += Changed;
        _refreshDialogSurface = dialogWidth => Fit(width = dialogWidth);
        try
        {
            return await dialog.ShowAsync();
        }
        finally
        {
            if (root is not null) root.Changed -= Changed;
            _refreshDialogSurface = null;
        }
    }
}
