/*
 * Inspects the UI element at a screen point, bounded by a timeout the caller gives and
 * cancellable.
 */
using ValteVik.Core.Models;

namespace ValteVik.Core.Services;

public interface IUiElementInspector
{
    Task<UiElementMetadata> InspectAsync(
        ScreenPoint position,
        TimeSpan timeout,
        CancellationToken cancellationToken = default);
}
