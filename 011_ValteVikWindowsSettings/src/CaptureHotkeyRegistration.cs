/*
 * Keeps a committed set of registered capture hotkeys and replaces it in two phases. TryPrepare
 * registers whatever new combinations a request needs and stages the result. Commit then adopts
 * that set and unregisters IDs that dropped out, while Cancel unregisters only the IDs the staged
 * set added. A binding that is already registered is carried over under its existing ID, so an
 * unchanged shortcut is not unregistered and registered again. Only one update may be staged at a
 * time, and _desired keeps the requested bindings even when some could not be registered, which is
 * what Unavailable reports.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Settings;

/// <summary>Stages all actions before committing, preserving the active shortcuts when registration fails.</summary>
public sealed class CaptureHotkeyRegistration(Func<int, ScreenshotShortcut, bool> register, Action<int> unregister) : IDisposable
{
    /// <summary>
    /// New registration IDs are numbered upward from here, skipping any already in use.
    /// </summary>
    const int FirstId = 0x53A0;

    IReadOnlyList<RegisteredCaptureHotkey> _active = Array.Empty<RegisteredCaptureHotkey>();
    IReadOnlyList<RegisteredCaptureHotkey>? _staged;
    /// <summary>
    /// The last committed request, including actions whose registration failed; TryPrepare consults
    /// it so a failure that is already known does not reject the whole request.
    /// </summary>
    IReadOnlyDictionary<CaptureHotkeyAction, ScreenshotShortcut> _desired = new Dictionary<CaptureHotkeyAction, ScreenshotShortcut>();
    IReadOnlyDictionary<CaptureHotkeyAction, ScreenshotShortcut>? _stagedDesired;
    bool _disposed;

    /// <summary>Requested actions whose shortcut is not currently registered; they are retained in settings.</summary>
    public IReadOnlyList<CaptureHotkeyAction> Unavailable => _desired.Keys
        .Where(action => !_active.Any(hotkey => hotkey.Action == action))
        .ToArray();

    public void Initialize(IReadOnlyDictionary<CaptureHotkeyAction, ScreenshotShortcut> requested)
    {
        // Stored before preparing so that every requested key matches its own previous binding. A
        // register failure is then skipped as unavailable instead of rejected, and only an invalid
        // or duplicate shortcut makes TryPrepare return false, which leaves nothing committed.
        _desired = new Dictionary<CaptureHotkeyAction, ScreenshotShortcut>(requested);
        if (TryPrepare(requested, out _))
        {
            Commit();
        }
    }

    /// <summary>Stages every requested combination; omitted defaults remain reserved for later availability.</summary>
    public bool TryPrepare(IReadOnlyDictionary<CaptureHotkeyAction, ScreenshotShortcut> requested, out CaptureHotkeyAction rejected)
    {
        if (_disposed || _staged is not null)
        {
            throw new InvalidOperationException("A shortcut update cannot be started.");
        }

        // This first pass rejects the first invalid or repeated shortcut before any register call,
        // so a bad request makes no registrations.
        HashSet<ScreenshotShortcut> seen = [];
        foreach ((CaptureHotkeyAction action, ScreenshotShortcut key) in requested)
        {
            if (key.Validate() is not ScreenshotShortcutIssue.None || !seen.Add(key))
            {
                rejected = action;
                return false;
            }
        }

        // Seeded with the committed IDs so a new registration cannot collide with one still live,
        // and each new ID is added as it is taken. Example: active IDs 0x53A0 and 0x53A1 give the
        // next two new keys 0x53A2 and 0x53A3.
        HashSet<int> usedIds = _active.Select(hotkey => hotkey.Id).ToHashSet();
        List<RegisteredCaptureHotkey> staged = new(requested.Count);
        foreach ((CaptureHotkeyAction action, ScreenshotShortcut key) in requested)
        {
            RegisteredCaptureHotkey current = _active.FirstOrDefault(hotkey => hotkey.Binding == key);
            // An Id of 0 means no committed hotkey has this binding. Otherwise the live
            // registration is reused and only its action is retargeted.
            if (current.Id is not 0)
            {
                staged.Add(current with { Action = action });
                continue;
            }

            int id = FirstId;
            while (!usedIds.Add(id))
            {
                id++;
            }

            if (register(id, key))
            {
                staged.Add(new RegisteredCaptureHotkey(id, action, key));
            }
            else if (!_desired.TryGetValue(action, out ScreenshotShortcut previous) || previous != key)
            {
                // Reached when the action is newly requested or its key changed. Registrations
                // made so far in this call, whose IDs are absent from _active, are unregistered
                // before rejecting. A failure on an unchanged desired key is skipped instead,
                // leaving the action out of the staged set so Unavailable lists it.
                ReleaseUnused(staged, _active);
                rejected = action;
                return false;
            }
        }

        _staged = staged;
        _stagedDesired = new Dictionary<CaptureHotkeyAction, ScreenshotShortcut>(requested);
        // Callers should read rejected only when the method returns false.
        rejected = CaptureHotkeyAction.ToggleCapture;
        return true;
    }

    public void Commit()
    {
        if (_staged is null)
        {
            return;
        }

        IReadOnlyList<RegisteredCaptureHotkey> previous = _active;
        _active = _staged;
        _desired = _stagedDesired!;
        _staged = null;
        _stagedDesired = null;
        // Runs after the swap, so IDs carried into the new set survive and only dropped ones are
        // unregistered.
        ReleaseUnused(previous, _active);
    }

    public void Cancel()
    {
        if (_staged is not null)
        {
            // Unregisters only the IDs the staged set added, because reused IDs still belong to
            // _active.
            ReleaseUnused(_staged, _active);
        }

        _staged = null;
        _stagedDesired = null;
    }

    public RegisteredCaptureHotkey? FindActiveMessage(nuint id, nuint keys)
    {
        foreach (RegisteredCaptureHotkey hotkey in _active)
        {
            // keys holds the modifiers in its low four bits and the key code in bits 16 to 31. For
            // example, 0x00350003 matches a binding with modifiers 3 and key 0x35.
            if (hotkey.Id == (nint)id &&
                (int)(keys & 0xF) == (int)hotkey.Binding.Modifiers &&
                (int)((keys >> 16) & 0xFFFF) == hotkey.Binding.Key)
            {
                return hotkey;
            }
        }

        return null;
    }

    /// <summary>Checks whether the message target still belongs to the committed configuration.</summary>
    public bool IsActive(RegisteredCaptureHotkey hotkey) => _active.Contains(hotkey);

    public IReadOnlySet<ScreenshotShortcut> SnapshotKeys() => _active.Select(hotkey => hotkey.Binding).ToHashSet();

    public void Dispose()
    {
        Cancel();
        // Cancel runs first so staged registrations are released. Then every committed ID is
        // unregistered, because the keep list is empty.
        ReleaseUnused(_active, Array.Empty<RegisteredCaptureHotkey>());
        _active = Array.Empty<RegisteredCaptureHotkey>();
        _disposed = true;
    }

    /// <summary>A candidate and its committed predecessor intentionally share one registration ID; release only removed IDs.</summary>
    void ReleaseUnused(IEnumerable<RegisteredCaptureHotkey> previous, IReadOnlyList<RegisteredCaptureHotkey> keep)
    {
        foreach (RegisteredCaptureHotkey hotkey in previous)
        {
            // Matching is by Id alone, since a staged entry may carry a different action than the
            // committed entry that shares its ID.
            if (!keep.Any(item => item.Id == hotkey.Id))
            {
                unregister(hotkey.Id);
            }
        }
    }
}
