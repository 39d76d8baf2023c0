/*
 * Immutable snapshot of one mouse event: screen position, monotonic timestamp and injected flag.
 */
namespace ValteVik.Core.Models;

public sealed record RawMouseEvent(
    ScreenPoint Position,
    long MonotonicTimestamp,
    bool IsInjected);
