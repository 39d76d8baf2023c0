/*
 * Asynchronous loaders for the main window: they import a brand preset, decode the export logo and
 * onboarding artwork into bitmaps, and load replay overlays. After each await, every method checks
 * _windowClosed, and where it matters whether its own request is still the current one, before it
 * touches window state. A result that arrives after the window has closed, or after a newer
 * request, is dropped. Image bytes are copied into an InMemoryRandomAccessStream so that
 * BitmapImage.SetSourceAsync can decode them at a fixed pixel size.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using ValteVik.Contracts;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using WinRT.Interop;

namespace ValteVik.Windows;

/// <summary>ValteVik's native Windows 11 workspace.</summary>
public sealed partial class MainWindow
{
    private async Task PickBrandPresetAsync(CancellationToken cancellationToken)
    {
        FileOpenPicker picker = new()
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary
        };
        picker.FileTypeFilter.Add(".acbrand");
        // Desktop pickers need an owner window handle before they are shown.
        InitializeWithWindow.Initialize(picker, _windowHandle);
        StorageFile? file = await picker.PickSingleFileAsync();
        // A cancelled picker returns null, and closing the window while the dialog is open also
        // ends the import here.
        if (file is null || _windowClosed)
            return;
        string source = file.Path;
        // The import is verified, applied and saved by the settings coordinator, and resumes on the
        // UI thread for ApplyBrandPreferences.
        _preferences = await ImportBrandPresetAsync(source, cancellationToken);
        // If the window closed during the import, _preferences is already replaced but nothing is
        // applied to the UI.
        if (_windowClosed)
            return;
        ApplyBrandPreferences();
        ShowBrandPresetStatus(LicenseText("BrandPresetImported"));
    }

    private async Task UpdateExportLogoPreviewAsync(string encoded)
    {
        try
        {
            byte[] png = Convert.FromBase64String(encoded);
            // An unsupported decode size leaves the current preview unchanged.
            if (!BrandLogoPng.HasSupportedDecodeSize(png))
                return;
            using InMemoryRandomAccessStream stream = new();
            using DataWriter writer = new(stream);
            writer.WriteBytes(png);
            await writer.StoreAsync();
            // Detaching stops the writer's disposal from closing the stream. The rewind then lets
            // the bitmap read from the start instead of from the end of the written data.
            writer.DetachStream();
            stream.Seek(0);
            BitmapImage bitmap = new() { DecodePixelHeight = 56 };
            await bitmap.SetSourceAsync(stream);
            // A newer request wins. If the logo changes from A to B while A decodes,
            // _brandLogoPreviewValue is B, so A's bitmap is discarded.
            if (_windowClosed || _brandLogoPreviewValue != encoded)
                return;
            BrandLogoPreview.Source = bitmap;
            BrandLogoPreview.Visibility = Visibility.Visible;
            BrandLogoStatusText.Visibility = Visibility.Collapsed;
        }
        catch (Exception exception) when (IsBrandLogoError(exception))
        {
        }
    }

    private async Task<BitmapImage?> LoadOnboardingArtworkAsync(string locale, int step)
    {
        if (_onboardingArtwork.TryGetValue((locale, step), out BitmapImage? cached))
            return cached;
        using Stream source = ExampleProjectCatalog.OpenArtwork(locale, step);
        using MemoryStream buffer = new();
        // ConfigureAwait(true) keeps the continuation on the UI thread, which the BitmapImage and
        // the OnboardingPanel check below require.
        await source.CopyToAsync(buffer, _lifetimeCancellation.Token).ConfigureAwait(true);
        using InMemoryRandomAccessStream stream = new();
        using DataWriter writer = new(stream);
        writer.WriteBytes(buffer.ToArray());
        await writer.StoreAsync();
        writer.DetachStream();
        stream.Seek(0);
        BitmapImage bitmap = new() { DecodePixelWidth = 720 };
        await bitmap.SetSourceAsync(stream);
        // The bitmap is always returned, but it is cached only while onboarding is visible and not
        // on the Permissions page.
        if (!_windowClosed && OnboardingPanel.Visibility == Visibility.Visible &&
            _onboardingPage != OnboardingPage.Permissions)
        {
            _onboardingArtwork[(locale, step)] = bitmap;
        }
        return bitmap;
    }

    private async Task LoadReplayPendingEffectsAsync(
        CancellationTokenSource load)
    {
        try
        {
            CancellationToken token = load.Token;
            // Snapshot taken so the code can detect whether the caption source changed during the
            // load.
            int captionRevision = _captionSourceRevision;
            OpenedRecordingFile? recording = _editorRecording?.Original;
            if (recording is null)
                return;
            bool browser = _openedProject is not null &&
                _openedProject.Manifest.Mode == CaptureMode.Browser;
            // Input tracks are parsed on the thread pool while speech loads at the same time, and
            // both must finish before any result is applied.
            Task<RecordingInputPresentation> loadInputs = Task.Run(() =>
                RecordingInputTracks.Read(recording.File.Path, true, true, browser, token), token);
            Task<RecordingCaptions> loadSpeech = ReadPlaybackSpeechAsync(
                recording, token);
            await Task.WhenAll(loadInputs, loadSpeech);
            // Only the load still stored in _playbackOverlayLoad may apply its results.
            if (_windowClosed || token.IsCancellationRequested || !ReferenceEquals(
                _playbackOverlayLoad, load))
                return;
            RecordingInputPresentation inputs = await loadInputs;
            _playbackKeys = inputs.Keystrokes;
            _playbackCursor = inputs.Cursor;
            _playbackPointer = inputs.PointerActivity;
            // Input tracks are applied regardless, but captions are applied only if neither the
            // caption revision nor the recording changed meanwhile.
            if (captionRevision == _captionSourceRevision &&
                ReferenceEquals(_editorRecording?.Original, recording))
            {
                _playbackCaptions = await loadSpeech;
                if (_activeRecordingPreview?.Tutorial is null)
                    UpdateRecordingSpeech(true);
            }
            UpdatePlaybackOverlays();
        }
        catch (OperationCanceledException) when (load.IsCancellationRequested)
        {
            // A newer preview replacement cancelled this optional overlay load.
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            if (!_windowClosed && !load.IsCancellationRequested &&
                ReferenceEquals(_playbackOverlayLoad, load))
                InvalidateChangedRecordingPreview();
        }
        finally
        {
            // The field is cleared only if no replacement has taken its place. The token source is
            // disposed on every path, so callers must not reuse it.
            if (ReferenceEquals(_playbackOverlayLoad, load))
                _playbackOverlayLoad = null;
            load.Dispose();
        }
    }
}
