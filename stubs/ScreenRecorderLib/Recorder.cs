// Stand-in for ScreenRecorderLib's Recorder (a native screen-capture engine, not served here). It captures and
// encodes nothing (no video file is written): while recording, a timer raises OnFrameRecorded at the options'
// frame rate; Pause/Resume stop and restart the frames; Stop raises OnRecordingComplete. Only the window list is
// read from Windows.
using System.Runtime.InteropServices;
using System.Text;

namespace ScreenRecorderLib;

public enum RecorderStatus { Idle, Recording, Paused, Finishing }

public sealed class RecordingCompleteEventArgs(string filePath) : EventArgs { public string FilePath { get; } = filePath; }

public sealed class RecordingFailedEventArgs(string error, string filePath) : EventArgs
{
    public string Error { get; } = error;
    public string FilePath { get; } = filePath;
}

public sealed class FrameRecordedEventArgs(int frameNumber, long timestamp) : EventArgs
{
    public int FrameNumber { get; } = frameNumber;
    public long Timestamp { get; } = timestamp;
}

public sealed class RecordableWindow(nint handle, string title)
{
    public nint Handle { get; } = handle;
    public string Title { get; } = title;
    public bool IsValidWindow() => IsWindow(Handle) && IsWindowVisible(Handle) && !IsIconic(Handle);

    [DllImport("user32.dll")] private static extern bool IsWindow(nint window);
    [DllImport("user32.dll")] private static extern bool IsWindowVisible(nint window);
    [DllImport("user32.dll")] private static extern bool IsIconic(nint window);
}

public sealed class Recorder : IDisposable
{
    private readonly RecorderOptions _options;
    private readonly object _gate = new();
    private Timer? _frames;
    private int _frameNumber;
    private string? _path;

    private Recorder(RecorderOptions options) => _options = options;

    public RecorderStatus Status { get; private set; } = RecorderStatus.Idle;
    public event EventHandler<RecordingCompleteEventArgs>? OnRecordingComplete;
    /// <summary>
    /// Never raised here.
    /// </summary>
    public event EventHandler<RecordingFailedEventArgs>? OnRecordingFailed;
    public event EventHandler<FrameRecordedEventArgs>? OnFrameRecorded;

    public static Recorder CreateRecorder(RecorderOptions options) => new(options ?? throw new ArgumentNullException(nameof(options)));

    public static List<RecordableWindow> GetWindows()
    {
        var windows = new List<RecordableWindow>();
        EnumWindows((handle, _) =>
        {
            var title = new StringBuilder(GetWindowTextLength(handle) + 1);
            if (GetWindowText(handle, title, title.Capacity) > 0) windows.Add(new(handle, title.ToString()));
            return true;
        }, 0);
        return windows;
    }

    public void Record(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        _path = path;
        Status = RecorderStatus.Recording;
        var period = TimeSpan.FromSeconds(1.0 / Math.Max(1, _options.VideoEncoderOptions.Framerate));
        lock (_gate) _frames = new Timer(_ => RaiseFrame(), null, TimeSpan.Zero, period);
    }

    public void Pause() { if (Status == RecorderStatus.Recording) Status = RecorderStatus.Paused; }

    public void Resume() { if (Status == RecorderStatus.Paused) Status = RecorderStatus.Recording; }

    public void Stop()
    {
        if (Status is RecorderStatus.Idle) return;
        StopFrames();
        Status = RecorderStatus.Idle;
        // Status goes straight to Idle and the event fires on the caller's thread. In
        // ScreenRecorderLib, Stop passes through Finishing and OnRecordingComplete follows once
        // the file is written.
        OnRecordingComplete?.Invoke(this, new(_path ?? string.Empty));
    }

    private void RaiseFrame()
    {
        if (Status != RecorderStatus.Recording) return;
        OnFrameRecorded?.Invoke(this, new(Interlocked.Increment(ref _frameNumber), DateTime.UtcNow.Ticks));
    }

    private void StopFrames()
    {
        lock (_gate)
        {
            _frames?.Dispose();
            _frames = null;
        }
    }

    /// <summary>The stand-in's frames hold no pixels, so no snapshot is written.</summary>
    public bool TakeSnapshot(string path) => false;

    public void Dispose()
    {
        StopFrames();
        Status = RecorderStatus.Idle;
        OnRecordingComplete = null;
        OnRecordingFailed = null;
        OnFrameRecorded = null;
    }

    private delegate bool EnumWindowsProc(nint window, nint parameter);
    [DllImport("user32.dll")] private static extern bool EnumWindows(EnumWindowsProc callback, nint parameter);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern int GetWindowText(nint window, StringBuilder text, int count);
    [DllImport("user32.dll")] private static extern int GetWindowTextLength(nint window);
}
