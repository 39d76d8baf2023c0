/*
 * Covers three flows on the main window: loading a placement preview, saving the current canvas as
 * a named video style preset, and the upgrade prompt shown when exporting a recording needs more
 * access. A placement preview is either a muted video shown through a MediaPlayer or an image
 * decoded into a SoftwareBitmapSource. Every flow captures its project or preview first and checks
 * again after each await that it is still current, dropping the result otherwise. The preset name
 * draft, the dialog-open flag and the lifetime cancellation token are window state shared with
 * other MainWindow members.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using WinRT.Interop;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Web.WebView2.Core;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Media;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.System;
using Windows.UI.Popups;
using SkiaSharp;
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Project;
using ValteVik.Windows.Update;
using ValteVik.Windows.VideoCompositing;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Storage;

namespace ValteVik.Windows;

public sealed partial class MainWindow {
    /// <summary>
    /// Fills either the preview's Video or its Image element, whichever is set; a preview replaced
    /// while loading is never updated, even by late player events.
    /// </summary>
    private async Task ShowPlacementPreviewAsync(OpenedProject project, Guid id, PlacementPreview preview) {
        try {
            var file = await ReadVideoMediaFileAsync(preview.File);
            // Reading the file can take a while, so a preview that was superseded in the meantime
            // returns here without touching the UI.
            if (!IsCurrentPlacementPreview(project, id, preview))
                return;
            if (preview.Video is not null) {
                preview.Source = MediaSource.CreateFromStorageFile(file);
                // AutoPlay is off and the player is muted, so it only opens the media;
                // RefreshPlacementPreview is called once the media has opened.
                var player = new MediaPlayer { AutoPlay = false, IsMuted = true };
                preview.Player = player;
                player.MediaOpened += (_, _) => {
                    if (IsCurrentPlacementPreview(project, id, preview))
                        RefreshPlacementPreview(id);
                };
                player.MediaFailed += (_, _) => {
                    if (IsCurrentPlacementPreview(project, id, preview))
                        SetPlacementPreviewError(id, LicenseText("PlacementPreviewVideoError"));
                };
                // The player is bound and both handlers attached before Source is assigned, so
                // opening starts only after the events are wired.
                preview.Video.SetMediaPlayer(player);
                player.Source = preview.Source;
            } else if (preview.Image is not null) {
                // The decoded bitmap is disposed when this block ends, after SetBitmapAsync has
                // completed.
                using (var bitmap = await LocalImageFile.ReadBitmapAsync(
                    file,
                    2048,
                    BitmapAlphaMode.Premultiplied,
                    _lifetimeCancellation.Token)) {
                    if (!IsCurrentPlacementPreview(project, id, preview))
                        return;
                    var source = new SoftwareBitmapSource();
                    await source.SetBitmapAsync(bitmap);
                    // Checks the file again after the asynchronous bitmap handoff and before the
                    // image is shown.
                    preview.File.RequireCurrent();
                    if (IsCurrentPlacementPreview(project, id, preview))
                        preview.Image.Source = source;
                }
            }
        } catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested) {
        } catch (RecordingMediaChangedException) {
            // When the recording media changed under a still-current preview, the active recording
            // preview is verified again instead of reporting an error.
            if (IsCurrentPlacementPreview(project, id, preview) && _activeRecordingPreview is { } activePreview)
                VerifyPlaybackMedia(activePreview, true);
        } catch (Exception error) when (IsVideoEditError(error) || error is NotSupportedException) {
            // Only video-edit errors and NotSupportedException become a status message; any other
            // exception still propagates to the caller.
            if (IsCurrentPlacementPreview(project, id, preview))
                StatusText.Text = LicenseText("VideoMediaPreviewFailed");
        }
    }

    /// <summary>
    /// The project and trim state captured here are compared after the dialog closes, so a preset
    /// is saved only for the canvas that was open when the dialog started.
    /// </summary>
    internal async Task ShowVideoPresetDialogAsync() {
        if (!CanStartVideoStyleCommand || _openedProject is not { } project || _videoTrimState is not { } state || ProjectPanel.XamlRoot is not { } root)
            return;
        if (!await RequireVideoEditingAccessAsync())
            return;
        // The draft prefills the box, so a name from a cancelled or failed save reappears next
        // time.
        var name = new TextBox {
            Header = LicenseText("VideoStylePresetName"),
            Text = _videoPresetNameDraft
        };
        var dialog = new ContentDialog {
            XamlRoot = root,
            RequestedTheme = ElementTheme.Dark,
            Title = LicenseText("VideoStyleSavePreset"),
            Content = name,
            DefaultButton = ContentDialogButton.Primary,
            PrimaryButtonText = LicenseText("VideoStylePresetSave"),
            CloseButtonText = LicenseText("LibraryCancel"),
            IsPrimaryButtonEnabled = !string.IsNullOrWhiteSpace(name.Text)
        };
        // Save stays disabled for whitespace-only names; for example, typing "  " leaves the
        // button greyed out.
        name.TextChanged += (_, _) => dialog.IsPrimaryButtonEnabled = !string.IsNullOrWhiteSpace(name.Text);
        dialog.Opened += (_, _) => {
            name.Focus(FocusState.Programmatic);
            name.SelectAll();
        };
        // The flag is cleared in finally, so the inspector leaves its dialog-open state even when
        // ShowAsync throws.
        _videoPresetDialogOpen = true;
        UpdateVideoStyleInspector();
        ContentDialogResult result;
        try {
            result = await dialog.ShowAsync();
        } catch (Exception error) when (IsVideoEditError(error)) {
            if (!_windowClosed)
                ShowVideoStyleFeedback("VideoStylePresetsSaveFailed");
            return;
        } finally {
            _videoPresetDialogOpen = false;
            UpdateVideoStyleInspector();
        }
        if (result != ContentDialogResult.Primary ||
            !CanStartVideoStyleCommand ||
            !IsCurrentRecordingExportProject(project))
            return;
        // If the trim state was cleared or its canvas changed while the dialog was open, the save
        // is refused with feedback.
        if (_videoTrimState?.Canvas != state.Canvas) {
            ShowVideoStyleFeedback("VideoStylePresetSourceChanged");
            return;
        }
        // The name is kept as the draft before saving and cleared only when the update reports
        // success.
        _videoPresetNameDraft = name.Text;
        if (await UpdateVideoStylePresetsAsync(token =>
            _videoStylePresetStore.SaveAsync(name.Text, state.Canvas, () => !_windowClosed, token)))
            _videoPresetNameDraft = string.Empty;
    }

    /// <summary>
    /// Returns true only when the user chooses unlock, authorization yields an entitlement and the
    /// project is still current; choosing the original export or cancelling returns false.
    /// </summary>
    private async Task<bool> ConfirmEditedRecordingExportAsync(
        OpenedProject project,
        long navigation,
        RecordingOverlaySelection overlays,
        RecordingVideoExportSettings draft,
        bool hasEdits,
        bool subtitles) {
        OriginalCaptionInputs? originalCaptions = null;
        var detailKey = hasEdits ? "ExportEditedVideoProDetail" : "ExportVideoOptionsRequiresProDetail";
        if (subtitles) {
            try {
                originalCaptions = await ReadOriginalCaptionInputsAsync(project);
                // With subtitles requested but no original cues, the detail text changes and the
                // original-export button is hidden.
                if (!originalCaptions.HasCues)
                    detailKey = "ExportEditedCaptionsNoOriginalDetail";
            } catch (Exception error) when (error is IOException or InvalidDataException or UnauthorizedAccessException) {
                // On these read errors originalCaptions stays null, so canExportOriginal is false
                // when subtitles are requested.
                detailKey = "ExportEditedCaptionsOriginalUnavailableDetail";
            }
        }
        if (!CanContinueProjectExport(project, navigation) || !IsCurrentRecordingExportProject(project))
            return false;
        // Example: subtitles true and HasCues false gives false, so SecondaryButtonText is empty
        // and the dialog shows no secondary button.
        var canExportOriginal = !subtitles || originalCaptions?.HasCues == true;
        var title = LicenseText(hasEdits ? "ExportEditedVideoRequiresPro" : "ExportVideoOptionsRequiresPro");
        var detail = new TextBlock {
            Text = LicenseText(detailKey),
            TextWrapping = TextWrapping.Wrap
        };
        AutomationProperties.SetAutomationId(detail, "EditedRecordingUpgradeDetail");
        var dialog = new ContentDialog {
            XamlRoot = RootLayout.XamlRoot,
            Title = title,
            PrimaryButtonText = LicenseText("UnlockEditedVideoExport"),
            SecondaryButtonText = canExportOriginal
                ? LicenseText(subtitles ? "ExportOriginalSpeechCaptions" : "ExportOriginalVideo")
                : string.Empty,
            CloseButtonText = LicenseText("LibraryCancel"),
            Content = detail
        };
        AutomationProperties.SetName(dialog, title);
        AutomationProperties.SetAutomationId(dialog, "EditedRecordingUpgradeDialog");
        var result = await dialog.ShowAsync();
        // The dialog may stay open for a long time, so the export is checked again before acting
        // on the choice.
        if (!CanContinueProjectExport(project, navigation) || !IsCurrentRecordingExportProject(project))
            return false;
        if (result == ContentDialogResult.Primary) {
            var entitlement = await AuthorizeProjectExportAsync(project, navigation, title, ExportEntitlementPolicy.AllowsVideoEditing);
            return entitlement.HasValue && IsCurrentRecordingExportProject(project);
        }
        if (result == ContentDialogResult.Secondary) {
            // The secondary choice exports the original captions when cues exist, otherwise the
            // original video only when subtitles were not requested.
            if (originalCaptions is { HasCues: true })
                await ExportOriginalCaptionsAsync(project, originalCaptions);
            else if (!subtitles)
                await ExportOriginalVideoAsync(true, overlays, draft);
        }
        return false;
    }
}
