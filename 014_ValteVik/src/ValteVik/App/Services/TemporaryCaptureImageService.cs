using ValteVik.Core.Models;
using ValteVik.Core.Services;

namespace ValteVik.App.Services;

/// <summary>
/// Writes a capture, with or without its click marker, to a temporary PNG for opening and copying;
/// the stored screenshot is never handed out or changed.
/// </summary>
public sealed class TemporaryCaptureImageService
{
    private readonly IMarkerImageRenderer _renderer;

    public TemporaryCaptureImageService(IMarkerImageRenderer renderer)
    {
        _renderer = renderer;
    }

    public async Task<string> GetImagePathAsync(CaptureAsset asset, bool showMarker)
    {
        var marker = MarkerRenderSettings.NormalizeClickCoordinates(asset.PixelWidth, asset.PixelHeight, asset.ClickX, asset.ClickY);
        // Rendered on the calling thread: the renderer uses WPF imaging.
        var png = _renderer.RenderPng(new MarkerImageRenderRequest(
            asset.FilePath, marker?.X ?? -1, marker?.Y ?? -1, showMarker, CropRegion.Full))
            ?? throw new InvalidOperationException("The capture image could not be rendered.");
        var directory = Path.Combine(Path.GetTempPath(), "ValteVik", "captures");
        Directory.CreateDirectory(directory);
        var path = Path.Combine(directory, $"{asset.Id:N}{(showMarker ? "-marker" : string.Empty)}.png");
        await File.WriteAllBytesAsync(path, png);
        return path;
    }
}
