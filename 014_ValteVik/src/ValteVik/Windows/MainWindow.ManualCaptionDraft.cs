using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;

namespace ValteVik.Windows;

/// <summary>Error dialog helper for code that holds only a XamlRoot.</summary>
internal static class WinUiHelpers
{
    /// <summary>Shows the message with one close button; nothing is shown without a XamlRoot.</summary>
    public static async void ShowError(XamlRoot? root, string message, string title)
    {
        if (root is null) return;
        await new ContentDialog { XamlRoot = root, Title = title, Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap },
            CloseButtonText = "OK" }.ShowAsync();
    }
}

public sealed partial class MainWindow
{
    private static string UiLanguage => ApplicationLanguage.ResourceLanguage(App.LaunchInterfaceLanguage);

    /// <summary>Locks the library while the status tells what runs.</summary>
    private void SetBusy(bool busy, string status)
    {
        SetBusy(busy);
        StatusText.Text = status;
    }

    /// <summary>
    /// The caption draft dialog: one caption (Manual) or a pasted script with one caption a line
    /// (Paste). The seconds callback gives the time each line is shown, for the help text.
    /// </summary>
    private sealed class ManualCaptionWindow(RecordingCaptionDraftMode mode, Func<double> seconds)
    {
        private string _language = "en-US";
        public required MainWindow Owner { get; init; }
        /// <summary>True unless the dialog closed with its primary button.</summary>
        public bool Cancelled { get; private set; } = true;
        /// <summary>The non-empty trimmed lines; in Manual mode the whole text is one line.</summary>
        public IReadOnlyList<string> Lines { get; private set; } = [];

        public void SetRuntimeLanguage(string language) => _language = language;

        public async Task ShowDialog(MainWindow owner)
        {
            var paste = mode == RecordingCaptionDraftMode.Paste;
            var text = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Height = paste ? 228 : 110, Language = _language };
            owner.SetAccessibleLabel(text, "VideoManualCaptionText");
            var panel = new StackPanel { Spacing = 12, MaxWidth = 475 };
            panel.Children.Add(new TextBlock { TextWrapping = TextWrapping.Wrap,
                Text = owner.LicenseText(paste ? "VideoPasteCaptionScriptHelp" : "VideoAddCaptionHelp", $"{seconds():0.#} s") });
            panel.Children.Add(text);
            var dialog = new ContentDialog
            {
                XamlRoot = owner.RootLayout.XamlRoot, Content = panel, DefaultButton = ContentDialogButton.Primary,
                Title = owner.LicenseText(paste ? "VideoPasteCaptionScript" : "VideoAddCaption"),
                PrimaryButtonText = owner.LicenseText(paste ? "VideoSplitAndAddCaptions" : "VideoAddCaption"),
                CloseButtonText = owner.LicenseText("LibraryCancel"),
            };
            Cancelled = await dialog.ShowAsync() != ContentDialogResult.Primary;
            var lines = paste ? text.Text.ReplaceLineEndings("\n").Split('\n') : [text.Text];
            Lines = lines.Select(line => line.Trim()).Where(line => line.Length > 0).ToArray();
        }
    }
}
