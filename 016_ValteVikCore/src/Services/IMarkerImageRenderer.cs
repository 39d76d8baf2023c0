/*
 * Renders a marker image request synchronously into PNG bytes.
 */
using ValteVik.Core.Models;

namespace ValteVik.Core.Services;

public interface IMarkerImageRenderer
{
    byte[] RenderPng(MarkerImageRenderRequest request);
}
