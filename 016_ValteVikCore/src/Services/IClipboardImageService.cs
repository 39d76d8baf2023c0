/*
 * Copies the image at a file path to the clipboard, asynchronously.
 */
namespace ValteVik.Core.Services;

public interface IClipboardImageService
{
    Task CopyImageAsync(string path, CancellationToken cancellationToken = default);
}
