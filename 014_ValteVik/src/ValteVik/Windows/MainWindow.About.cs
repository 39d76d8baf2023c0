using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Windows.Storage.Pickers;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System;
using ValteVik.Intelligence;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Services;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Update;

namespace ValteVik.Windows;

public sealed partial class MainWindow {
    private async Task ShowApplicationMenuMessageAsync(string titleKey, string message) {
        // Nothing is shown once the window is closed or hidden, so no dialog opens over an
        // invisible window; the message text is selectable so it can be copied.
        if (_windowClosed || !AppWindow.IsVisible) return;
        await ShowApplicationMenuDialogAsync(LicenseText(titleKey), new TextBlock {
            Text = message, TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true
        });
    }

    private Task<ContentDialogResult> ShowApplicationMenuDialogAsync(string title, UIElement content,
        bool showTitle = true, string primaryButtonText = null, string automationId = null) {
        // showTitle goes last in the forwarded call, so the argument order differs from this
        // method's own parameter list.
        return ShowReferencedContentAsync(title, content, primaryButtonText, automationId, showTitle);
    }

    private async Task<bool> TryLaunchApplicationUriAsync(Uri uri) {
        // The result comes from ApplicationSupport.TryLaunchAsync, which is given the WinRT
        // launcher, the dispatcher's enqueue function and a static delegate that returns false.
        return await ApplicationSupport.TryLaunchAsync(uri, Launcher.LaunchUriAsync,
            DispatcherQueue.TryEnqueue, static () => false);
    }

    private async Task ShowAboutAsync() {
        var build = InstalledAppBuild.Current;
        var versionBuild = LicenseText("AboutVersionBuild", build.DisplayVersion, build.BuildNumber);
        // MaxWidth 350 keeps wrapped lines short; every child added below is stacked with 12
        // pixels between them.
        var panel = new StackPanel { MaxWidth = 350, Spacing = 12 };
        // The application mark leads the identity panel, so the product is visible before its details.
        var icon = new Image {
            Width = 78, Height = 78, HorizontalAlignment = HorizontalAlignment.Center
        };
        // Artwork is requested only once the Image is in the tree; a repeated Loaded event is
        // ignored by LoadApplicationArtworkAsync because the source is already set.
        icon.Loaded += async (_, _) => await LoadApplicationArtworkAsync(icon);
        panel.Children.Add(icon);
        panel.Children.Add(new TextBlock {
            Text = build.Name, FontSize = 24, FontWeight = FontWeights.SemiBold,
            TextAlignment = TextAlignment.Center
        });
        panel.Children.Add(AboutText(versionBuild));
        panel.Children.Add(AboutText(LicenseText("AboutIntroduction")));
        // Launch failures need a visible, ordinary-text alternative so address recovery cannot require a tooltip.
        var linkFailure = AboutText(string.Empty);
        linkFailure.Visibility = Visibility.Collapsed;
        linkFailure.IsTextSelectionEnabled = true;
        var links = new StackPanel { Margin = new Thickness(0, 8, 0, 0), Spacing = 4 };
        // Only the website link passes its host as visible detail; the privacy and terms links
        // show just the trailing glyph.
        links.Children.Add(AboutLink("AboutWebsite", "\uE774", ApplicationSupport.Website, linkFailure,
            ApplicationSupport.Website.Host));
        links.Children.Add(AboutLink("AboutPrivacy", "\uE72E", ApplicationSupport.Privacy, linkFailure));
        links.Children.Add(AboutLink("AboutTerms", "\uE8A5", ApplicationSupport.Terms, linkFailure));
        panel.Children.Add(links);
        // The failure line comes after the links so it appears directly below the button that
        // failed.
        panel.Children.Add(linkFailure);
        panel.Children.Add(AboutText(LicenseText("AboutCopyright"), 11));
        // showTitle is false because the panel already shows the name; the ScrollViewer lets the
        // panel scroll when it is taller than the dialog.
        await ShowApplicationMenuDialogAsync(LicenseText("ApplicationMenuAbout"),
            new ScrollViewer { Content = panel }, false);
    }

    private static TextBlock AboutText(string text, double fontSize = 13) => new() {
        Text = text, FontSize = fontSize, TextAlignment = TextAlignment.Center,
        TextWrapping = TextWrapping.Wrap
    };

    private Button AboutLink(string labelKey, string glyph, Uri destination, TextBlock failure,
        string? detail = null) {
        var label = LicenseText(labelKey);
        // Three columns: the leading icon in auto column 0, the label in star column 1 so it takes
        // the spare width and wraps, and the optional detail plus a fixed trailing glyph in auto
        // column 2.
        var content = new Grid { ColumnSpacing = 10 };
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var text = new TextBlock {
            Text = label, VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap
        };
        var links = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        if (detail is not null) links.Children.Add(AboutText(detail, 12));
        links.Children.Add(new FontIcon { Glyph = "\uE8A7", FontSize = 12 });
        Grid.SetColumn(text, 1);
        Grid.SetColumn(links, 2);
        // The leading icon gets no Grid.SetColumn call, so it stays in column 0.
        content.Children.Add(new FontIcon { Glyph = glyph, FontSize = 16 });
        content.Children.Add(text);
        content.Children.Add(links);
        var button = new Button {
            Content = content, MinHeight = 42, HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        };
        // Screen readers get only the label, while the tooltip carries the full absolute URI.
        AutomationProperties.SetName(button, label);
        ToolTipService.SetToolTip(button, destination.AbsoluteUri);
        button.Click += async (_, _) => {
            // Disabling the button during the launch stops repeated clicks from starting
            // overlapping launches; the finally block re-enables it even if the launch throws.
            button.IsEnabled = false;
            try {
                // A failure left from an earlier click is hidden before each new attempt.
                failure.Visibility = Visibility.Collapsed;
                // The failure is written only while the menu dialog is still open, so a launch
                // that reports false after the dialog has closed leaves the detached panel alone.
                if (!await TryLaunchApplicationUriAsync(destination) && _applicationMenuDialogOpen) {
                    failure.Text = LicenseText("ApplicationLinkUnavailable", destination);
                    failure.Visibility = Visibility.Visible;
                    // Scrolls the enclosing ScrollViewer so the failure line at the bottom of the
                    // panel becomes visible.
                    failure.StartBringIntoView();
                }
            } finally {
                button.IsEnabled = true;
            }
        };
        return button;
    }

    private Task<BitmapImage> GetApplicationArtworkAsync()
        => _applicationArtwork ??= ReadApplicationArtworkAsync();

    private async Task LoadApplicationArtworkAsync(Image icon) {
        // Returns early when the Image already has a source, for example when Loaded fires again
        // after re-entering the tree.
        if (icon.Source is not null) return;
        var source = await GetApplicationArtworkAsync();
        // A null result means the asset is missing or unreadable, so the image is collapsed
        // instead of leaving an empty 78-pixel gap.
        if (source is not null) icon.Source = source;
        else icon.Visibility = Visibility.Collapsed;
    }

    [SuppressMessage("Reliability", "CA2007", Justification = "One shared 32-pixel decode is awaited on every window context; artwork remains optional.")]
    private static async Task<BitmapImage?> ReadApplicationArtworkAsync() {
        var path = Path.Combine(AppContext.BaseDirectory, "Assets", "Square44x44Logo.scale-200.png");
        // A missing asset returns null without raising any exception.
        if (!File.Exists(path)) return null;
        try {
            var stream = await StorageFile.GetFileFromPathAsync(path);
            using var random = await stream.OpenReadAsync();
            var source = new BitmapImage();
            // Decoding into the BitmapImage finishes before the stream's using scope ends.
            await source.SetSourceAsync(random);
            return source;
        } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
                                         or COMException) {
            Trace.TraceWarning("Application artwork could not be loaded: {0}", ex.Message);
            return null;
        }
    }
}
