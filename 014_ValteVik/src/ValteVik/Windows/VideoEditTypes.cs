using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

/// <summary>One video edit to save: the recording, its duration, the state it replaces and the new state.</summary>
internal sealed record RecordingComposition(string RecordingPath, double Duration, RecordingTrimState Expected,
    RecordingTrimState Updated, Func<bool> CanEdit)
{
    /// <summary>
    /// Saves the edit beside the recording. When published content (captions, music) changes, the
    /// opened recording must still be current at the moment the save is committed.
    /// </summary>
    public static Task UpdateAsync(RecordingComposition composition, OpenedRecordingFile recording,
        CancellationToken token, string? stagedMusic, IReadOnlyDictionary<Guid, string>? stagedAssets,
        bool updatePublished, Action? authorizePublish)
    {
        recording.RequireCurrent();
        var authorize = updatePublished ? () => { recording.RequireCurrent(); authorizePublish?.Invoke(); } : authorizePublish;
        return RecordingTrimStore.SaveStateAsync(composition.RecordingPath, composition.Duration, composition.Expected,
            composition.Updated, composition.CanEdit, token, stagedMusic, stagedAssets, authorize);
    }

    public static string? CaptionText(RecordingManualCaptions? captions, RecordingCaptionCorrections? corrections) =>
        captions is null && corrections is null ? null
            : JsonSerializer.Serialize(captions?.Items) + "\n" + corrections?.Text;

    public static string? MusicText(RecordingBackgroundAudio? music) => music?.Text;
}

/// <summary>A video scale chosen for the canvas; null is automatic.</summary>
internal sealed record RecordingCanvasScaleDecision(double? ProvenScale);

/// <summary>
/// The canvas size for the recording and the largest scale at which its picture still shows at
/// least one source pixel per output pixel.
/// </summary>
internal sealed record TutorialVideoCanvasSizing(RecordingCanvasSize Size, double ProvenScale)
{
    public static TutorialVideoCanvasSizing For(RecordingCanvas canvas, uint sourceWidth, uint sourceHeight)
    {
        var size = canvas.Resolve(sourceWidth, sourceHeight);
        var proven = RecordingCanvas.DefaultVideoScale;
        if (sourceWidth > 0 && sourceHeight > 0
            && (canvas with { VideoScale = 1 }).Place(size.Width, size.Height, sourceWidth, sourceHeight) is { } layout
            && layout.Screen.Width > 0)
            proven = sourceWidth / layout.Screen.Width;
        return new(size, Math.Clamp(proven, RecordingCanvas.MinimumVideoScale, RecordingCanvas.MaximumVideoScale));
    }
}

/// <summary>Asks for the canvas video scale (a percentage, or automatic) and applies it.</summary>
internal static class TutorialVideoCanvasScaleDialog
{
    public static async Task ShowAsync(Window owner, XamlRoot xamlRoot, double currentScale, string title,
        Style style1080p, Style style4K, string message, string autoLabel, string provenSizeFormat,
        string cancelLabel, string doneLabel, string validationMessage, string tooLargeMessage, Func<bool> isCurrent,
        double? suggestedScale, RecordingCanvasSize recommendedSize, double provenScale,
        Func<Task<bool>> ensureCanDiscardUnsavedChanges, Func<double?, Task> applyScale)
    {
        var auto = new CheckBox { Content = autoLabel };
        var box = new NumberBox
        {
            Style = recommendedSize.Width > 1920 || recommendedSize.Height > 1920 ? style4K : style1080p,
            Minimum = RecordingCanvas.MinimumVideoScale * 100, Maximum = RecordingCanvas.MaximumVideoScale * 100,
            Value = Math.Round((suggestedScale ?? currentScale) * 100), SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Inline,
        };
        var feedback = new TextBlock { TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };
        var panel = new StackPanel { Spacing = 8 };
        panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(auto);
        panel.Children.Add(box);
        panel.Children.Add(new TextBlock { Text = string.Format(provenSizeFormat, recommendedSize.Width, recommendedSize.Height, Math.Round(provenScale * 100)), TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(feedback);
        auto.Checked += (_, _) => box.IsEnabled = false;
        auto.Unchecked += (_, _) => box.IsEnabled = true;
        var dialog = new ContentDialog
        {
            XamlRoot = xamlRoot, Title = title, Content = panel, PrimaryButtonText = doneLabel,
            CloseButtonText = cancelLabel, DefaultButton = ContentDialogButton.Primary,
        };
        double? chosen = null;
        dialog.PrimaryButtonClick += (_, args) =>
        {
            if (auto.IsChecked == true) { chosen = null; return; }
            var value = box.Value / 100;
            // An empty or out-of-range entry keeps the dialog open with a message.
            var error = !double.IsFinite(value) || value < RecordingCanvas.MinimumVideoScale ? validationMessage
                : value > Math.Min(provenScale, RecordingCanvas.MaximumVideoScale) + 1e-9 ? tooLargeMessage : null;
            if (error is not null) { feedback.Text = error; feedback.Visibility = Visibility.Visible; args.Cancel = true; }
            else chosen = value;
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary || !isCurrent()
            || !await ensureCanDiscardUnsavedChanges() || !isCurrent()) return;
        await applyScale(chosen);
    }
}
