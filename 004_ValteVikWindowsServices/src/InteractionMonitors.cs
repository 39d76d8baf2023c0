using System.Diagnostics;
using System.Runtime.InteropServices;
using ValteVik.Contracts;
using Timer = System.Threading.Timer;

namespace ValteVik.Windows.Services;

/// <summary>Turns global mouse input into observed interactions: clicks, double and right clicks,
/// drags, scroll bursts and deliberate pauses (dwells). Input on ValteVik's own windows is ignored.</summary>
public sealed class MouseInteractionMonitor : IAsyncDisposable
{
    private const double DragDistance = 8, DoubleClickDistance = 4, ScrollBurstSeconds = 1.5;
    private readonly object _gate = new();
    private readonly RecordingDwellDetector _dwell = new();
    private readonly InteractionQueue _queue = new();
    private LowLevelHook? _hook;
    private Timer? _dwellTimer;
    private Func<double> _clock = () => 0;
    private Func<ObservedInteraction, Task>? _record;
    private Action<LogicalPoint, bool>? _pointer;
    private nint _excluded, _pointerWindow;
    private volatile bool _paused, _stopped;
    private LogicalPoint? _down;
    private (LogicalPoint Point, double Time)? _lastClick;
    private double _lastScrollAt = double.NegativeInfinity;

    public void Start(nint excludedWindow, Func<double> clock, Func<ObservedInteraction, Task> record)
    {
        (_excluded, _clock, _record) = (excludedWindow, clock, record);
        StartHook();
        _dwellTimer = new Timer(_ => CheckDwell(), null, 250, 250);
    }

    /// <summary>Reports pointer moves and presses over one window, in its client pixels.</summary>
    public void StartWindowPointer(nint window, Action<LogicalPoint, bool> pointer)
    {
        (_pointerWindow, _pointer) = (window, pointer);
        StartHook();
    }

    private void StartHook()
    {
        if (_hook is not null) throw new InvalidOperationException("The mouse monitor is already running.");
        var hook = new LowLevelHook(LowLevelHook.Mouse, OnMouse);
        hook.Start();
        _hook = hook;
    }

    public void Pause()
    {
        _paused = true;
        lock (_gate) { _down = null; _dwell.Reset(); }
    }

    public void Resume() => _paused = false;

    public void NoteActivity() { lock (_gate) _dwell.NoteAction(_clock()); }

    public void ResetDwell() { lock (_gate) _dwell.Reset(); }

    public Task FlushAsync() => _queue.Drain();

    public async Task StopAsync()
    {
        _stopped = true;
        _dwellTimer?.Dispose();
        _dwellTimer = null;
        Interlocked.Exchange(ref _hook, null)?.Dispose();
        await _queue.Drain().ConfigureAwait(false);
    }

    public async ValueTask DisposeAsync() => await StopAsync().ConfigureAwait(false);

    private void OnMouse(nint message, nint data)
    {
        if (_paused || _stopped) return;
        var info = Marshal.PtrToStructure<MouseData>(data);
        var point = new LogicalPoint(info.X, info.Y);
        var id = (int)message;
        if (_pointer is { } pointer)
        {
            if (id is 0x200 or 0x201 or 0x202 &&
                WindowCaptureProtection.RootOf(WindowCaptureProtection.WindowAt(point)) == _pointerWindow)
            {
                var client = new WindowCaptureProtection.Point { X = info.X, Y = info.Y };
                ScreenToClient(_pointerWindow, ref client);
                pointer(new LogicalPoint(client.X, client.Y), id == 0x201 || id == 0x200 && GetAsyncKeyState(0x01) < 0);
            }
            return;
        }
        var time = _clock();
        lock (_gate)
        {
            switch (id)
            {
                case 0x200:
                    _dwell.RecordMove(point, time);
                    break;
                case 0x201:
                    _down = IsExcluded(point) ? null : point;
                    break;
                case 0x202 when _down is { } down:
                    _down = null;
                    _dwell.NoteAction(time);
                    if (Distance(down, point) > DragDistance)
                    {
                        Queue(ActionKind.Drag, time, down, point);
                    }
                    else if (_lastClick is { } last && time - last.Time <= GetDoubleClickTime() / 1000.0 &&
                             Distance(last.Point, point) <= DoubleClickDistance)
                    {
                        _lastClick = null;
                        Queue(ActionKind.DoubleClick, time, point);
                    }
                    else
                    {
                        _lastClick = (point, time);
                        Queue(ActionKind.Click, time, point);
                    }
                    break;
                case 0x205 when !IsExcluded(point):
                    _dwell.NoteAction(time);
                    Queue(ActionKind.RightClick, time, point);
                    break;
                case 0x20A or 0x20E when !IsExcluded(point):
                    _dwell.NoteAction(time);
                    if (time - _lastScrollAt > ScrollBurstSeconds) Queue(ActionKind.Scroll, time, point);
                    _lastScrollAt = time;
                    break;
            }
        }
    }

    private void CheckDwell()
    {
        if (_paused || _stopped || _record is null) return;
        lock (_gate)
        {
            var time = _clock();
            if (_dwell.TryResolve(time) is { } point && !IsExcluded(point)) Queue(ActionKind.Dwell, time, point);
        }
    }

    private void Queue(ActionKind kind, double time, LogicalPoint point, LogicalPoint? dragEnd = null)
    {
        var record = _record;
        if (record is null) return;
        var capturedAt = DateTimeOffset.UtcNow;
        _queue.Add(async () => await record(
            await Task.Run(() => AccessibleElementReader.AtPoint(kind, capturedAt, time, point, dragEnd)).ConfigureAwait(false))
            .ConfigureAwait(false));
    }

    private bool IsExcluded(LogicalPoint point) =>
        WindowCaptureProtection.IsExcludedInputWindow(WindowCaptureProtection.WindowAt(point), _excluded);

    private static double Distance(LogicalPoint first, LogicalPoint second) =>
        Math.Sqrt(Math.Pow(first.X - second.X, 2) + Math.Pow(first.Y - second.Y, 2));

    [StructLayout(LayoutKind.Sequential)]
    private struct MouseData { public int X, Y; public uint Data, Flags, Time; public nint Extra; }

    [DllImport("user32.dll")] private static extern bool ScreenToClient(nint window, ref WindowCaptureProtection.Point point);
    [DllImport("user32.dll")] private static extern short GetAsyncKeyState(int key);
    [DllImport("user32.dll")] private static extern uint GetDoubleClickTime();
}

/// <summary>Turns global keyboard input into shortcut and typing interactions. Typed characters
/// are never kept: a typing burst becomes one text-entry step on the focused field.</summary>
public sealed class KeyboardInteractionMonitor : IAsyncDisposable
{
    private const double TypingIdleSeconds = 1.5;
    private const int Alt = 1, Control = 2, Shift = 4, Windows = 8;
    private readonly object _gate = new();
    private readonly InteractionQueue _queue = new();
    private LowLevelHook? _hook;
    private Timer? _typingTimer;
    private Func<double> _clock = () => 0;
    private Func<ObservedInteraction, Task>? _record;
    private Action? _noteActivity;
    private Action<RecordingKeyHint>? _showHint;
    private Func<int, int, bool>? _isCaptureControlKey;
    private bool _mergesTyping;
    private nint _excluded;
    private volatile bool _paused, _stopped;
    private RecordingKeyHint? _hint;
    private (nint Window, double Time, DateTimeOffset At, TypingIntent Intent)? _typing;

    public void Start(nint excludedWindow, Func<double> clock, Func<ObservedInteraction, Task> record,
        Action? noteActivity = null, bool mergesTyping = true, Action<RecordingKeyHint>? showHint = null,
        Func<int, int, bool>? isCaptureControlKey = null)
    {
        (_excluded, _clock, _record, _noteActivity) = (excludedWindow, clock, record, noteActivity);
        (_mergesTyping, _showHint, _isCaptureControlKey) = (mergesTyping, showHint, isCaptureControlKey);
        _typingTimer = new Timer(_ => { lock (_gate) EndTyping(); });
        var hook = new LowLevelHook(LowLevelHook.Keyboard, OnKey);
        hook.Start();
        _hook = hook;
    }

    public bool IsKeyHintCurrent(RecordingKeyHint hint) =>
        !_paused && !_stopped && ReferenceEquals(Volatile.Read(ref _hint), hint) && hint.Remaining > TimeSpan.Zero;

    public static ObservedInteraction InspectFocused(ActionKind kind, DateTimeOffset capturedAt, double recordingTime) =>
        AccessibleElementReader.Focused(kind, capturedAt, recordingTime);

    public void Pause()
    {
        _paused = true;
        lock (_gate) EndTyping();
        Volatile.Write(ref _hint, null);
    }

    public void Resume() => _paused = false;

    public Task FlushAsync()
    {
        lock (_gate) EndTyping();
        return _queue.Drain();
    }

    public async Task StopAsync()
    {
        _stopped = true;
        Interlocked.Exchange(ref _hook, null)?.Dispose();
        _typingTimer?.Dispose();
        await FlushAsync().ConfigureAwait(false);
    }

    public async ValueTask DisposeAsync() => await StopAsync().ConfigureAwait(false);

    private void OnKey(nint message, nint data)
    {
        if (_paused || _stopped || (int)message is not (0x100 or 0x104)) return;
        var key = Marshal.ReadInt32(data);
        if (key is 0x10 or 0x11 or 0x12 or 0x5B or 0x5C or >= 0xA0 and <= 0xA5) return;
        var modifiers = (Down(0x12) ? Alt : 0) | (Down(0x11) ? Control : 0) | (Down(0x10) ? Shift : 0) |
                        (Down(0x5B) || Down(0x5C) ? Windows : 0);
        if (_isCaptureControlKey?.Invoke(key, modifiers) == true) return;
        var foreground = GetForegroundWindow();
        if (WindowCaptureProtection.IsExcludedInputWindow(foreground, _excluded)) return;
        var time = _clock();
        _noteActivity?.Invoke();
        lock (_gate)
        {
            if ((modifiers & (Alt | Control | Windows)) != 0 || key is 0x0D or 0x09 or 0x1B)
            {
                EndTyping();
                var label = Label(key, modifiers);
                QueueFocused(ActionKind.Hotkey, time, DateTimeOffset.UtcNow, null, label);
                if (_showHint is { } show)
                {
                    var hint = new RecordingKeyHint(TimeSpan.FromSeconds(time), label, foreground,
                        WindowCaptureProtection.ReadIdentity(foreground), DateTimeOffset.UtcNow + RecordingKeyHint.Lifetime);
                    Volatile.Write(ref _hint, hint);
                    _ = Task.Run(() => show(hint));
                }
                return;
            }
            var intent = key is 0x08 or 0x2E ? TypingIntent.Deletion : TypingIntent.Text;
            if (_typing is { } typing && (typing.Window != foreground || !_mergesTyping && key == 0x20)) EndTyping();
            _typing = _typing is { } open
                ? open with { Intent = open.Intent == TypingIntent.Text ? open.Intent : intent }
                : (foreground, time, DateTimeOffset.UtcNow, intent);
            _typingTimer?.Change(TimeSpan.FromSeconds(TypingIdleSeconds), Timeout.InfiniteTimeSpan);
        }
    }

    private void EndTyping()
    {
        if (_typing is not { } typing) return;
        _typing = null;
        QueueFocused(ActionKind.TextEntry, typing.Time, typing.At, typing.Intent, null);
    }

    private void QueueFocused(ActionKind kind, double time, DateTimeOffset at, TypingIntent? intent, string? shortcut)
    {
        var record = _record;
        if (record is null) return;
        _queue.Add(async () => await record(
            await Task.Run(() => AccessibleElementReader.Focused(kind, at, time, intent, shortcut)).ConfigureAwait(false))
            .ConfigureAwait(false));
    }

    private static string Label(int key, int modifiers)
    {
        var name = key switch
        {
            >= 0x30 and <= 0x39 or >= 0x41 and <= 0x5A => ((char)key).ToString(),
            >= 0x70 and <= 0x87 => $"F{key - 0x6F}",
            0x0D => "Enter", 0x09 => "Tab", 0x1B => "Esc", 0x20 => "Space", 0x08 => "Backspace", 0x2E => "Delete",
            0x25 => "Left", 0x26 => "Up", 0x27 => "Right", 0x28 => "Down",
            0x24 => "Home", 0x23 => "End", 0x21 => "PageUp", 0x22 => "PageDown", 0x2D => "Insert",
            _ => KeyName(key)
        };
        return string.Concat((modifiers & Control) != 0 ? "Ctrl+" : "", (modifiers & Alt) != 0 ? "Alt+" : "",
            (modifiers & Shift) != 0 ? "Shift+" : "", (modifiers & Windows) != 0 ? "Win+" : "", name);
    }

    private static string KeyName(int key)
    {
        var buffer = new char[32];
        var length = GetKeyNameText((int)(MapVirtualKey((uint)key, 0) << 16), buffer, buffer.Length);
        return length > 0 ? new string(buffer, 0, length) : $"#{key}";
    }

    private static bool Down(int key) => GetAsyncKeyState(key) < 0;

    [DllImport("user32.dll")] private static extern short GetAsyncKeyState(int key);
    [DllImport("user32.dll")] private static extern nint GetForegroundWindow();
    [DllImport("user32.dll")] private static extern uint MapVirtualKey(uint code, uint type);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern int GetKeyNameText(int lParam, [Out] char[] text, int size);
}

/// <summary>Runs recorded interactions one after another, in the order they happened.</summary>
internal sealed class InteractionQueue
{
    private readonly object _gate = new();
    private Task _tail = Task.CompletedTask;

    public void Add(Func<Task> work)
    {
        lock (_gate)
        {
            _tail = _tail.ContinueWith(async _ =>
            {
                try { await work().ConfigureAwait(false); }
                catch (Exception error) { Trace.TraceWarning("Could not record an interaction: {0}", error.Message); }
            }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default).Unwrap();
        }
    }

    public Task Drain() { lock (_gate) return _tail; }
}
