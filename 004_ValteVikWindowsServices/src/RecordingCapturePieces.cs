using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using ScreenRecorderLib;
using ValteVik.Contracts;
using ValteVik.Windows.Project;
using Windows.Devices.Enumeration;
using Windows.Media.Capture;
using Windows.Media.Devices;
using Windows.Media.MediaProperties;
using Windows.Storage;

namespace ValteVik.Windows.Services;

/// <summary>Samples the pointer once per recorded frame, as a point normalized to the captured
/// frame (null while it is outside or hidden). Paused time is left out of the positions.</summary>
internal sealed class RecordingCursorCapture(Func<LogicalRect?> frame, Func<LogicalPoint?> pointer, Func<long> clock)
{
    private readonly object _gate = new();
    private readonly List<RecordingCursorSample> _samples = [];
    /// <summary>
    /// _origin is the clock reading at the first recorded frame, _pausedAt is set only while
    /// paused, and _paused sums the clock ticks spent paused after the origin.
    /// </summary>
    private long? _origin, _pausedAt;
    private long _paused;

    /// <summary>
    /// Returns a copy, so callers can enumerate while frames keep being recorded.
    /// </summary>
    public IReadOnlyList<RecordingCursorSample> Samples { get { lock (_gate) return _samples.ToArray(); } }

    public void RecordFrame()
    {
        // The callbacks are read before taking the lock, so the gate guards only the bookkeeping.
        var now = clock();
        var bounds = frame();
        var point = pointer();
        lock (_gate)
        {
            // Nothing is sampled while paused, and the list never grows past MaximumSamples.
            if (_pausedAt is not null || _samples.Count >= RecordingCursor.MaximumSamples) return;
            _origin ??= now;
            // The clock counts Stopwatch ticks: with a frequency of 10,000,000, an elapsed
            // 35,000,000 minus 5,000,000 paused gives 3 seconds.
            var position = TimeSpan.FromSeconds((now - _origin.Value - _paused) / (double)Stopwatch.Frequency);
            // Edges are inclusive, so a pointer on the right edge gives 1.0; a frame at X 100 and
            // 200 wide puts X 150 at 0.25. A zero-sized frame gives null instead of dividing by
            // zero.
            LogicalPoint? normalized = bounds is { Width: > 0, Height: > 0 } b && point is { } p &&
                p.X >= b.X && p.Y >= b.Y && p.X <= b.X + b.Width && p.Y <= b.Y + b.Height
                ? new LogicalPoint((p.X - b.X) / b.Width, (p.Y - b.Y) / b.Height) : null;
            // Positions stay non-decreasing; a frame whose clock was read before an already stored
            // later one is dropped.
            if (_samples.Count == 0 || _samples[^1].Position <= position) _samples.Add(new(position, normalized));
        }
    }

    /// <summary>
    /// Repeated calls keep the first pause start.
    /// </summary>
    public void Pause() { lock (_gate) _pausedAt ??= clock(); }

    public void Resume()
    {
        lock (_gate)
        {
            // A pause before the first frame is not subtracted, because the origin is only set
            // after it.
            if (_pausedAt is { } at && _origin is not null) _paused += clock() - at;
            _pausedAt = null;
        }
    }

    /// <summary>The physical cursor position, or null while the cursor is hidden or, for a window
    /// capture, over another application's window.</summary>
    public static LogicalPoint? ReadPhysicalPointer(nint window)
    {
        // GetCursorInfo needs Size set to the structure size.
        var info = new CursorInfo { Size = Marshal.SizeOf<CursorInfo>() };
        // Flag bit 1 marks a showing cursor; physical coordinates are used, not DPI-scaled ones.
        if (!GetCursorInfo(ref info) || (info.Flags & 1) == 0 || !GetPhysicalCursorPos(out var position)) return null;
        var point = new LogicalPoint(position.X, position.Y);
        // Window 0 means no window filter; otherwise top-level roots are compared, so the captured
        // window's child windows still count.
        return window == 0 || WindowCaptureProtection.RootOf(WindowCaptureProtection.WindowAt(point)) ==
            WindowCaptureProtection.RootOf(window) ? point : null;
    }

    /// <summary>
    /// Field order must match the native CURSORINFO layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct CursorInfo { public int Size; public int Flags; public nint Cursor; public WindowCaptureProtection.Point Position; }

    [DllImport("user32.dll")] private static extern bool GetCursorInfo(ref CursorInfo info);
    [DllImport("user32.dll")] private static extern bool GetPhysicalCursorPos(out WindowCaptureProtection.Point point);
}

/// <summary>The optional camera, recorded beside the screen into camera.mp4 through
/// Windows.Media.Capture and joined to the recording as a second video track afterwards.</summary>
internal sealed class WindowsCameraRecording : IDisposable
{
    private readonly MediaCapture _capture;
    private readonly LowLagMediaRecording _recording;
    /// <summary>
    /// Holds the first finalization, so later calls get its result, including a failure or
    /// cancellation.
    /// </summary>
    private Task<bool>? _finalization;
    private bool _started, _disposed;

    private WindowsCameraRecording(MediaCapture capture, LowLagMediaRecording recording, string path) =>
        (_capture, _recording, Path) = (capture, recording, path);

    public string Path { get; }

    public static async Task<WindowsCameraRecording> PrepareAsync(string directory, string? deviceID, CancellationToken token)
    {
        var capture = new MediaCapture();
        try
        {
            await capture.InitializeAsync(new MediaCaptureInitializationSettings
            {
                VideoDeviceId = deviceID ?? string.Empty,
                StreamingCaptureMode = StreamingCaptureMode.Video
            }).AsTask(token).ConfigureAwait(false);
            var folder = await StorageFolder.GetFolderFromPathAsync(directory).AsTask(token).ConfigureAwait(false);
            // An existing camera.mp4 in the directory is never overwritten; creation fails
            // instead.
            var file = await folder.CreateFileAsync("camera.mp4", CreationCollisionOption.FailIfExists).AsTask(token).ConfigureAwait(false);
            var profile = MediaEncodingProfile.CreateMp4(VideoEncodingQuality.HD720p);
            // The camera file is video only.
            profile.Audio = null;
            profile.Video.Bitrate = RecordingStoragePolicy.CameraBitrate;
            var recording = await capture.PrepareLowLagRecordToStorageFileAsync(profile, file).AsTask(token).ConfigureAwait(false);
            return new WindowsCameraRecording(capture, recording, file.Path);
        }
        catch
        {
            // On any failure or cancellation the capture is not returned, so it is disposed here.
            capture.Dispose();
            throw;
        }
    }

    public async Task StartAsync(CancellationToken token)
    {
        await _recording.StartAsync().AsTask(token).ConfigureAwait(false);
        // Set only after a successful start, so finalizing a never-started recording returns false
        // without stopping it.
        _started = true;
    }

    public Task SetPausedAsync(bool paused, CancellationToken token) => paused
        ? _recording.PauseAsync(global::Windows.Media.Devices.MediaCapturePauseBehavior.RetainHardwareResources).AsTask(token)
        : _recording.ResumeAsync().AsTask(token);

    /// <summary>Stops and closes the camera file once; true when a non-empty file was written.</summary>
    public Task<bool> FinalizeAsync(CancellationToken token) => _finalization ??= FinishAsync(token);

    private async Task<bool> FinishAsync(CancellationToken token)
    {
        // Disposed or never-started recordings report no file.
        if (_disposed || !_started) return false;
        try
        {
            await _recording.StopAsync().AsTask(token).ConfigureAwait(false);
            await _recording.FinishAsync().AsTask(token).ConfigureAwait(false);
        }
        finally
        {
            // The capture is disposed even when stopping fails or is cancelled; the exception
            // still propagates.
            Dispose();
        }
        // An empty file counts as no camera recording.
        return File.Exists(Path) && new FileInfo(Path).Length > 0;
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _capture.Dispose();
    }
}

/// <summary>Microphone endpoints, as Windows lists them, and the recorder's audio settings.</summary>
public static class RecordingMicrophone
{
    /// <summary>
    /// The Windows privacy consent key for the microphone.
    /// </summary>
    private const string ConsentStore = @"Software\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\microphone";

    public static RecordingMicrophones ReadDevices()
    {
        // Blocks on the device query. Disabled endpoints are left out, and IDs are reduced to
        // endpoint IDs so they compare with the default ID.
        var devices = DeviceInformation.FindAllAsync(DeviceClass.AudioCapture).AsTask().GetAwaiter().GetResult()
            .Where(device => device.IsEnabled)
            .Select(device => new RecordingMicrophoneDevice(EndpointID(device.Id), device.Name))
            .ToArray();
        var defaultID = ReadDefaultDeviceID();
        var defaultDevice = devices.FirstOrDefault(device => string.Equals(device.ID, defaultID, StringComparison.OrdinalIgnoreCase));
        // When the default endpoint is not among the enabled devices, the flag is false and the
        // name is empty.
        return new RecordingMicrophones(devices, defaultDevice is not null, defaultDevice?.Name ?? string.Empty);
    }

    public static string? ReadDefaultDeviceID() =>
        MediaDevice.GetDefaultAudioCaptureId(AudioDeviceRole.Default) is { Length: > 0 } id ? EndpointID(id) : null;

    /// <summary>A device interface path (\\?\SWD#MMDEVAPI#{endpoint}#{class}) names the endpoint it wraps.</summary>
    public static bool MatchesDeviceInterface(string deviceInterface, string endpointID) =>
        !string.IsNullOrEmpty(endpointID) && string.Equals(EndpointID(deviceInterface), endpointID, StringComparison.OrdinalIgnoreCase);

    internal static AudioOptions CreateAudioOptions(RecordingCaptureOptions options)
    {
        // Consent is checked only when the microphone is wanted; either the global setting or the
        // desktop-app setting can deny it.
        if (options.RecordsMicrophone && IsDenied()) throw new RecordingMicrophoneUnavailableException();
        return new AudioOptions
        {
            IsAudioEnabled = options.RecordsMicrophone,
            IsInputDeviceEnabled = options.RecordsMicrophone,
            IsOutputDeviceEnabled = false,
            AudioInputDevice = options.RecordsMicrophone ? options.MicrophoneDeviceID : null
        };
    }

    /// <summary>
    /// "SWD#MMDEVAPI#abc#def" gives "abc"; without the marker the whole ID is returned, and without
    /// a closing '#' the rest is taken.
    /// </summary>
    private static string EndpointID(string id)
    {
        const string marker = "MMDEVAPI#";
        var start = id.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
        if (start < 0) return id;
        start += marker.Length;
        var end = id.IndexOf('#', start);
        return end < 0 ? id[start..] : id[start..end];
    }

    private static bool IsDenied()
    {
        using var store = Registry.CurrentUser.OpenSubKey(ConsentStore);
        using var desktop = store?.OpenSubKey("NonPackaged");
        // Missing keys or values do not count as denied.
        return string.Equals(store?.GetValue("Value") as string, "Deny", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(desktop?.GetValue("Value") as string, "Deny", StringComparison.OrdinalIgnoreCase);
    }
}

/// <summary>Caption cues from one recognized phrase, placed by the audio it was heard in.</summary>
internal static class SpeechCaptions
{
    public static IEnumerable<RecordingCaption> Candidates(System.Speech.Recognition.RecognitionResult result, double duration)
    {
        if (result.Audio is not { } audio || string.IsNullOrWhiteSpace(result.Text)) yield break;
        // Times are clamped to the recording: with duration 10, a phrase at 9.5 lasting 1 s
        // becomes 9.5–10. A phrase starting at or after the end collapses to zero length and is
        // skipped below.
        var start = Math.Clamp(audio.AudioPosition.TotalSeconds, 0, duration);
        var end = Math.Clamp(audio.AudioPosition.TotalSeconds + audio.Duration.TotalSeconds, 0, duration);
        if (end > start) yield return new RecordingCaption(start, end, result.Text.Trim());
    }
}

/// <summary>Step screenshots in the project's images folder, one file per step.</summary>
internal static class RecordingStepScreenshots
{
    /// <summary>
    /// The name depends only on the step ID, which is what DeleteOwnedFile uses to recognize the
    /// step's own file.
    /// </summary>
    public static string FileName(Guid stepID) => $"step-{stepID:N}.png";

    /// <summary>
    /// Right and bottom edges are excluded here, unlike the cursor normalization.
    /// </summary>
    public static bool ContainsPoint(LogicalRect frame, LogicalPoint point) =>
        point.X >= frame.X && point.Y >= frame.Y && point.X < frame.X + frame.Width && point.Y < frame.Y + frame.Height;

    /// <summary>Writes through the recorder's snapshot into a temporary file, kept only when the
    /// capture confirms it and the file is non-empty.</summary>
    public static RecordingStepScreenshot? TrySave(string directory, Guid stepID, LogicalRect frame, Func<string, bool> capture)
    {
        var images = Path.Combine(directory, "images");
        var destination = Path.Combine(images, FileName(stepID));
        // Writing to a temporary file first keeps a partial image from ever appearing under the
        // final name.
        var temporary = destination + ".tmp";
        try
        {
            Directory.CreateDirectory(images);
            if (!capture(temporary) || !File.Exists(temporary) || new FileInfo(temporary).Length == 0) return null;
            // An existing screenshot for the step makes the move throw IOException, which gives
            // null.
            File.Move(temporary, destination, overwrite: false);
            return new RecordingStepScreenshot(FileName(stepID), frame);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            Trace.TraceWarning("Could not save the recording step screenshot: {0}", error.Message);
            return null;
        }
        finally
        {
            // Always runs; after a successful move the temporary file is already gone.
            try { File.Delete(temporary); } catch (Exception error) when (error is IOException or UnauthorizedAccessException) { }
        }
    }

    /// <summary>Deletes the step's screenshot only when it is the file this step owns.</summary>
    public static void DeleteOwnedFile(string directory, Guid stepID, string? file)
    {
        // Any other name, including null, is left alone, so files the step does not own are never
        // removed.
        if (file != FileName(stepID)) return;
        try { File.Delete(Path.Combine(directory, "images", file)); }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            Trace.TraceWarning("Could not remove the undone step screenshot: {0}", error.Message);
        }
    }
}
