/*
 * Compares before and after readings of desktop controls to judge whether an action took effect.
 * Each check refuses secure controls and readings without a known window and process. Timing
 * checks use Stopwatch timestamps.
 */
using ValteVik.Contracts;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ValteVik.Intelligence;

/// <summary>Structured before/after values read from one known desktop window.</summary>
public sealed record DesktopControlReading(
    IntPtr Window, int ProcessId, IReadOnlyList<int> RuntimeId, string Role,
    string? AppName, string? WindowTitle, bool? IsEnabled,
    bool? IsSelected, bool? IsExpanded, bool IsSecure);

public static class DesktopControlEvidence
{
    /// <summary>
    /// The sample must exist, be non-zero and not postdate the action, and be at most maximumAge
    /// older.
    /// </summary>
    public static bool IsFresh(
        long sampledAt, long actionAt, TimeSpan maximumAge) =>
        sampledAt > 0 && actionAt >= sampledAt
            && Stopwatch.GetElapsedTime(sampledAt, actionAt) <= maximumAge;

    /// <summary>
    /// The input counter must not have moved since completion, so a later input cannot be credited
    /// to this action.
    /// </summary>
    public static bool BelongsToAction(
        long completedAt, long observedAt, long inputAtCompletion,
        long currentInput, TimeSpan maximumDelay) =>
        inputAtCompletion == currentInput && IsFresh(completedAt, observedAt, maximumDelay);

    /// <summary>
    /// Identity needs the same window, positive process id, role and a non-empty,
    /// element-by-element equal runtime id.
    /// </summary>
    public static bool SameControl(
        DesktopControlReading before, DesktopControlReading after) =>
        !before.IsSecure && !after.IsSecure && before.Window != 0
        && before.Window == after.Window && before.ProcessId > 0
        && before.ProcessId == after.ProcessId && before.Role == after.Role
        && before.RuntimeId is { Count: > 0 } first && after.RuntimeId is { Count: > 0 }
        && first.SequenceEqual(after.RuntimeId);

    /// <summary>
    /// A flip counts only when both values are known, for example IsSelected false then true.
    /// </summary>
    public static bool ChangedState(
        DesktopControlReading before, DesktopControlReading after) =>
        (DifferentState(before.IsSelected, after.IsSelected)
        || DifferentState(before.IsExpanded, after.IsExpanded)) && SameControl(before, after);

    /// <summary>
    /// A move counts when the process changed and both app names are known and differ, or when the
    /// window is the same or the after reading is a window and both titles are known and differ.
    /// </summary>
    public static bool ChangedDestination(
        DesktopControlReading before, DesktopControlReading after) =>
        !before.IsSecure && !after.IsSecure && before.Window != 0 && after.Window != 0
        && before.ProcessId > 0 && after.ProcessId > 0
        && ((before.ProcessId != after.ProcessId
            && DifferentKnownValue(before.AppName, after.AppName))
        || ((before.Window == after.Window || after.Role == "window")
            && DifferentKnownValue(before.WindowTitle, after.WindowTitle)));

    /// <summary>
    /// Covers a left click on an enabled checkbox, or on an already selected radio button or tab
    /// item, where selection, expansion and title stayed the same on the same control.
    /// </summary>
    public static bool NeedsSelectionConfirmation(
        ActionKind kind, DesktopControlReading before, DesktopControlReading after) =>
        kind == ActionKind.LeftClick && before.IsEnabled == true && after.IsEnabled == true
        && (before.Role == "checkbox"
            || (before.Role is "radiobutton" or "tabitem" && before.IsSelected == true))
        && before.IsSelected is { } opening && after.IsSelected == opening
        && before.IsExpanded == after.IsExpanded
        && before.WindowTitle == after.WindowTitle && SameControl(before, after);

    /// <summary>
    /// A repeated reading must match the original one the same way as the first after reading did.
    /// </summary>
    public static bool ConfirmedSelection(
        ActionKind kind, DesktopControlReading before,
        DesktopControlReading after, DesktopControlReading repeated) =>
        NeedsSelectionConfirmation(kind, before, after)
        && NeedsSelectionConfirmation(kind, before, repeated);

    private static bool DifferentState(bool? before, bool? after) =>
        before is not null && after is not null && before != after;

    /// <summary>
    /// Null or whitespace counts as unknown, never as a change.
    /// </summary>
    private static bool DifferentKnownValue(string? before, string? after) =>
        !string.IsNullOrWhiteSpace(before) && !string.IsNullOrWhiteSpace(after) && before != after;
}
