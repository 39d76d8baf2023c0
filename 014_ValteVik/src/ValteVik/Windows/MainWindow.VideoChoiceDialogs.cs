/*
 * Builds the dialogs and pickers that let the user set a custom video canvas size, choose an image
 * background, choose export settings and pick an export file for a recording. Each method returns
 * null when the user cancels. The export methods also return null when the opened project stops
 * being the current export project. They recheck export access, and mostly the source's currency,
 * after awaits, because state can change while a dialog or picker is open. The export settings
 * dialog shares an access refresher through _refreshVideoExportAccess, and that refresher can
 * close the dialog while it is showing.
 */
using ValteVik.Windows.Licensing;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.Windows.Storage.Pickers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices.WindowsRuntime;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Timers;
using WinRT;
using Windows.ApplicationModel.DataTransfer;
using Windows.Media.Playback;
using ValteVik.Intelligence;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Update;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Shows a width and height dialog seeded from the current canvas. Returns a copy of current
    /// with a new CustomSize, but only when Apply was accepted; otherwise it returns null.
    /// </summary>
    private async Task<RecordingCanvas?> ChooseCustomVideoCanvasAsync(
        RecordingCanvas current)
    {
        MediaPlaybackSession playback = _playbackSession;
        // With no playback session, the natural video size is taken as 0 by 0.
        RecordingCanvasSize size = current.Resolve(
            playback?.NaturalVideoWidth ?? 0,
            playback?.NaturalVideoHeight ?? 0);
        // If the resolved size is not custom, the fields start from the 16:9 preset resolved at
        // zero video size instead.
        if (!size.IsCustomSize)
            size = new RecordingCanvas(RecordingAspect.R16x9).Resolve(0, 0);
        var width = new NumberBox
        {
            Header = LicenseText("VideoCanvasWidth"),
            Value = size.Width
        };
        var height = new NumberBox
        {
            Header = LicenseText("VideoCanvasHeight"),
            Value = size.Height
        };
        var note = new TextBlock
        {
            Text = LicenseText("VideoCanvasConstraints"),
            TextWrapping = TextWrapping.Wrap
        };
        var content = new StackPanel { Spacing = 8 };
        content.Children.Add(width);
        content.Children.Add(height);
        content.Children.Add(note);
        var dialog = new ContentDialog
        {
            XamlRoot = ProjectPanel.XamlRoot,
            Title = LicenseText("VideoCanvasCustomTitle"),
            PrimaryButtonText = LicenseText("VideoCanvasApply"),
            CloseButtonText = LicenseText("LibraryCancel"),
            DefaultButton = ContentDialogButton.Primary,
            Content = content
        };
        RecordingCanvas? choice = null;
        // Validation runs inside the click handler so that setting args.Cancel keeps the dialog
        // open for correction instead of closing it.
        dialog.PrimaryButtonClick += (_, args) =>
        {
            var deferral = args.GetDeferral();
            try
            {
                // Rounds halves away from zero, so 1919.5 becomes 1920. In a checked context,
                // values beyond the int range and NaN (an emptied NumberBox) throw
                // OverflowException, which is caught below.
                int requestedWidth = checked((int)
                    Math.Round(width.Value, MidpointRounding.AwayFromZero));
                int requestedHeight = checked((int)
                    Math.Round(height.Value, MidpointRounding.AwayFromZero));
                // Unsupported dimensions reject the click and leave choice unchanged.
                if (!RecordingCanvasSize.IsSupported(requestedWidth, requestedHeight))
                {
                    args.Cancel = true;
                    return;
                }
                // The with expression copies every other property of current and replaces only
                // CustomSize.
                choice = current with
                {
                    CustomSize = RecordingCanvasSize.Make(
                        requestedWidth, requestedHeight)
                };
            }
            catch (ArgumentException)
            {
                // An ArgumentException here also keeps the dialog open rather than ending it.
                args.Cancel = true;
            }
            catch (OverflowException)
            {
                args.Cancel = true;
            }
            finally
            {
                // Completing the deferral in finally releases the dialog on every path through the
                // handler.
                deferral.Complete();
            }
        };
        ContentDialogResult result = await dialog.ShowAsync();
        return result == ContentDialogResult.Primary ? choice : null;
    }

    /// <summary>
    /// Lets the user pick an image and returns current with an Image background that holds the JPEG
    /// bytes as base64.
    /// </summary>
    private async Task<RecordingCanvas?> ChooseImageVideoBackgroundAsync(
        RecordingCanvas current)
    {
        var picker = new global::Windows.Storage.Pickers.FileOpenPicker
        {
            SuggestedStartLocation =
                global::Windows.Storage.Pickers.PickerLocationId.PicturesLibrary
        };
        foreach (string extension in LocalImageFile.FileExtensions())
            picker.FileTypeFilter.Add(extension);
        // In a desktop app, the WinRT picker must be tied to the window handle before it can be
        // shown.
        WinRT.Interop.InitializeWithWindow.Initialize(picker, _windowHandle);
        global::Windows.Storage.StorageFile? file = await picker.PickSingleFileAsync();
        // Access is checked only after the picker returns. A cancelled pick, a closed window or
        // denied access returns null before any file is read.
        if (file == null || _windowClosed || !await RequireVideoEditingAccessAsync())
            return null;
        try
        {
            var token = _lifetimeCancellation.Token;
            byte[] jpeg = await VideoBackgroundImage.ReadJpegAsync(file, token);
            // Validation runs on the thread pool. Both the read and the validation observe the
            // window's lifetime token.
            await Task.Run(() => VideoBackgroundImage.Validate(jpeg), token);
            return current.WithBackground(
                RecordingCanvasBackground.Image,
                Convert.ToBase64String(jpeg));
        }
        catch (Exception error) when (IsVideoEditError(error))
        {
            // Errors that IsVideoEditError does not match propagate. Matched errors report status
            // only while the window is still open.
            if (!_windowClosed)
                StatusText.Text = LicenseText("VideoCanvasImageFailed");
            return null;
        }
    }

    /// <summary>
    /// Shows the format, resolution and frame-rate dialog, prefilled from draft when one is given.
    /// </summary>
    private async Task<RecordingVideoExportSettings?>
        ChooseVideoExportSettingsAsync(
            RecordingExportSource source,
            OpenedProject project,
            bool original,
            RecordingVideoExportSettings? draft,
            Action<RecordingVideoExportSettings>? preserveSelection)
    {
        string? recording = project.RecordingPath;
        if (recording == null)
            return null;
        XamlRoot? root = RootLayout.XamlRoot;
        if (root == null || !IsCurrentRecordingExportProject(project))
            return null;
        RequireRecordingExportAccess(original);
        var token = _lifetimeCancellation.Token;
        // The recording's canvas size is read off the UI thread and is used only to label the
        // resolution choices.
        RecordingCanvasSize size = await Task.Run(
            () => ReadRecordingCanvasSizeAsync(recording, token),
            token);
        // The project, access and source are rechecked because they may have changed during the
        // read.
        if (!IsCurrentRecordingExportProject(project))
            return null;
        RequireRecordingExportAccess(original);
        source.RequireCurrent();
        // An original export only offers MP4, so the format list below is disabled.
        RecordingVideoExportFormat[] formats = original
            ? [RecordingVideoExportFormat.Mp4]
            : Enum.GetValues<RecordingVideoExportFormat>();
        RecordingVideoExportResolution[] resolutions =
            Enum.GetValues<RecordingVideoExportResolution>();
        int[] rates = RecordingVideoExportSettings.FrameRates
            .ToArray();
        // Without a draft, the dialog starts at MP4, Native and 30 fps.
        RecordingVideoExportSettings initial = draft
            ?? new RecordingVideoExportSettings(
                RecordingVideoExportFormat.Mp4,
                RecordingVideoExportResolution.Native,
                30);
        // Math.Max(0, …) falls back to the first entry when the draft's value is absent from the
        // list, for example a non-MP4 draft during an original export.
        var format = ExportChoice("VideoExportFormat",
            formats.Select(value => value.ToString().ToUpperInvariant()),
            Math.Max(0, Array.IndexOf(formats, initial.Format)));
        format.IsEnabled = formats.Length > 1;
        var resolution = ExportChoice("VideoExportResolution",
            resolutions.Select(value => ResolutionLabel(value, size)),
            Math.Max(0, Array.IndexOf(resolutions, initial.Resolution)));
        var rate = ExportChoice("VideoExportFrameRate",
            rates.Select(fps => $"{fps} fps"),
            Array.IndexOf(rates, initial.FrameRate));
        var content = new StackPanel { Spacing = 10 };
        if (original)
        {
            content.Children.Add(new TextBlock
            {
                Text = LicenseText("ExportOriginalVideoDetail"),
                TextWrapping = TextWrapping.Wrap
            });
        }
        content.Children.Add(format);
        content.Children.Add(resolution);
        content.Children.Add(rate);
        string title = LicenseText(original
            ? "ExportOriginalVideo"
            : "ExportEditedVideo");
        var dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = title,
            PrimaryButtonText = LicenseText("VideoExportContinue"),
            CloseButtonText = LicenseText("LibraryCancel"),
            DefaultButton = ContentDialogButton.Primary,
            Content = content
        };
        AutomationProperties.SetName(dialog, title);
        AutomationProperties.SetAutomationId(
            dialog,
            "RecordingExportSettingsDialog");
        // The access check always tests edited-export access. On ExportEntitlementChangedException
        // it sets a flag and hides the dialog, so the hide is later treated as lost access rather
        // than a cancel.
        bool accessLost = false;
        void RefreshAccess()
        {
            try
            {
                RequireRecordingExportAccess(false);
            }
            catch (ExportEntitlementChangedException)
            {
                accessLost = true;
                dialog.Hide();
            }
        }
        if (!original)
        {
            // Only edited exports publish the refresher, so it can be re-run while the dialog is
            // open. It also runs once when the dialog opens.
            _refreshVideoExportAccess = RefreshAccess;
            dialog.Opened += (_, _) => RefreshAccess();
        }
        ContentDialogResult result;
        try
        {
            result = await dialog.ShowAsync();
        }
        finally
        {
            // The field is cleared in finally so a closure over a closed dialog is not kept after
            // ShowAsync ends or throws.
            _refreshVideoExportAccess = null;
        }
        // A project switch is checked before lost access, so it yields null instead of an
        // exception.
        if (!IsCurrentRecordingExportProject(project))
            return null;
        if (accessLost)
            throw new ExportEntitlementChangedException();
        if (result != ContentDialogResult.Primary)
            return null;
        // The selected indices map back into the same arrays that produced the choice labels.
        RecordingVideoExportSettings selected =
            new(formats[format.SelectedIndex],
                resolutions[resolution.SelectedIndex],
                rates[rate.SelectedIndex]);
        // The selection is handed back before the final checks, so it is preserved even if those
        // checks throw.
        preserveSelection?.Invoke(selected);
        RequireRecordingExportAccess(original);
        source.RequireCurrent();
        return selected;
    }

    /// <summary>
    /// Asks for a save location and returns a captured export target. It returns null on cancel or
    /// when the project changes.
    /// </summary>
    private async Task<RecordingExportTarget?> ChooseRecordingExportTargetAsync(
        RecordingExportSource source,
        OpenedProject project,
        string extension,
        bool original)
    {
        if (!IsCurrentRecordingExportProject(project))
            return null;
        RequireRecordingExportAccess(original);
        source.RequireCurrent();
        var picker = new FileSavePicker(AppWindow.Id)
        {
            SuggestedStartLocation = PickerLocationId.VideosLibrary,
            SuggestedFileName = source.SuggestedName(
                SafeExportName(project.Manifest.Name), original),
            DefaultFileExtension = extension,
        };
        // extension[1..] drops the first character, so ".mp4" gives the label "MP4".
        picker.FileTypeChoices.Add(
            extension[1..].ToUpperInvariant(),
            new List<string> { extension });
        string? path = (await picker.PickSaveFileAsync())?.Path;
        if (path == null || !IsCurrentRecordingExportProject(project))
            return null;
        RequireRecordingExportAccess(original);
        // The target is captured under the window's lifetime token.
        RecordingExportTarget target = await RecordingExportTarget.CaptureAsync(
            source,
            path,
            extension,
            _lifetimeCancellation.Token);
        // The captured target is discarded if the project changed during the capture.
        return IsCurrentRecordingExportProject(project) ? target : null;
    }
}
