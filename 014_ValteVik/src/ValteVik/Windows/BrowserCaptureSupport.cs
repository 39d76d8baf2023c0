using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.Json;
using ScreenRecorderLib;
using ValteVik.Contracts;
using ValteVik.Windows.Project;
using Windows.Media.MediaProperties;
using Windows.Media.Transcoding;
using Windows.Storage;

namespace ValteVik.Windows;

/// <summary>What a browser capture is saved as.</summary>
public enum BrowserCaptureOutput { Guide, GuideRecording = Guide, GuideWithoutRecording, OriginalRecording, VideoTutorial }

/// <summary>Browser window client size in logical pixels and its place as a share of the free space.</summary>
public sealed record BrowserWindowPreference(double Width, double Height,
    double HorizontalPosition, double VerticalPosition);

/// <summary>Keeps the browser window preference in a small JSON file (the app data folder when no path is given).</summary>
public sealed class BrowserWindowPreferenceStore(string? path)
{
    /// <summary>
    /// With no path given, the file is "browser-window.json" in the ValteVik folder under local app
    /// data.
    /// </summary>
    private readonly string _path = path ?? System.IO.Path.Combine(Environment.GetFolderPath(
        Environment.SpecialFolder.LocalApplicationData), "ValteVik", "browser-window.json");

    public BrowserWindowPreference? Load()
    {
        try
        {
            // A missing file is an IOException, so it loads as no preference; JSON "null" fails
            // the check below the same way.
            var saved = JsonSerializer.Deserialize<BrowserWindowPreference>(File.ReadAllText(_path));
            // NaN fails "> 0" but +∞ passes it, hence the finite checks; positions are clamped,
            // e.g. 1.4 becomes 1 and -0.2 becomes 0.
            return saved is { Width: > 0, Height: > 0 } && double.IsFinite(saved.Width) && double.IsFinite(saved.Height)
                ? saved with { HorizontalPosition = Math.Clamp(saved.HorizontalPosition, 0, 1),
                               VerticalPosition = Math.Clamp(saved.VerticalPosition, 0, 1) } : null;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or JsonException) { return null; }
    }

    public void Save(BrowserWindowPreference preference)
    {
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_path)!);
        // Writing to a ".tmp" file and then moving it over the target keeps a failed write from
        // leaving partial JSON at _path.
        var temporary = _path + ".tmp";
        File.WriteAllText(temporary, JsonSerializer.Serialize(preference));
        File.Move(temporary, _path, true);
    }
}

public sealed class BrowserRecordingSourceChangedException(string message) : IOException(message);

/// <summary>
/// Speak's catch excludes this type, so a voice error is never wrapped twice.
/// </summary>
public sealed class BrowserTutorialVoiceUnavailableException(string message, Exception? inner = null)
    : InvalidOperationException(message, inner);

internal static class BrowserTabIdentityPolicy
{
    /// <summary>
    /// A tab gets its own profile only when it is new (no navigation and no bound profile yet) and was
    /// opened from another page, so that page's session is not shared with it.
    /// </summary>
    public static bool ShouldUseIsolatedIdentity(bool hasActiveNavigations, bool hasProfile,
        string? profileId, string? defaultProfileId, string? openerIdentity) =>
        !hasActiveNavigations && !string.IsNullOrEmpty(openerIdentity) &&
        (!hasProfile || string.Equals(profileId, defaultProfileId, StringComparison.Ordinal));
}

internal static class BrowserCaptureOriginWildcardPolicy
{
    /// <summary>Origins the host object is exported to: the opener's origin (and its subdomains), or none.</summary>
    public static string[] NarrowedExportOrigins(string? origin, bool recursive)
    {
        // Null, relative and non-http(s) origins, including the opaque "null", get no export
        // origins.
        if (origin is null || !Uri.TryCreate(origin, UriKind.Absolute, out var uri) ||
            uri.Scheme is not ("http" or "https")) return [];
        var exact = uri.GetLeftPart(UriPartial.Authority);
        // Subdomain wildcards apply only to DNS hosts, since an IP address has no subdomains.
        return recursive && uri.HostNameType == UriHostNameType.Dns
            ? [exact, $"{uri.Scheme}://*.{uri.Authority}"] : [exact];
    }
}

internal static class BrowserProductIdentity
{
    /// <summary>Appends the product token to the runtime's user agent, once.</summary>
    public static string VisibleUserAgent(string? userAgent)
    {
        var token = "ValteVik/" + (typeof(BrowserProductIdentity).Assembly.GetName().Version?.ToString(2) ?? "1.0");
        var agent = (userAgent ?? string.Empty).Trim();
        // An agent that already has the token is returned unchanged, so repeated calls do not grow
        // it; an empty agent yields just the token.
        return agent.Contains("ValteVik/", StringComparison.Ordinal) ? agent : (agent + " " + token).Trim();
    }
}

internal static class BrowserIntegrationScripts
{
    /// <summary>Marks documents with an opaque origin so the page bridge stays off for them.</summary>
    public const string OpaqueOriginScript =
        "(() => { try { Object.defineProperty(window, 'valteVikOpaqueOrigin', { value: window.origin === 'null', configurable: false }); } catch (_) { } })();";
}

internal static class VideoTutorialRenderer
{
    /// <summary>
    /// The resource is read once per process and every caller shares the same task; a missing
    /// resource yields a comment-only script instead of an error.
    /// </summary>
    private static readonly Lazy<Task<string>> Script = new(async () =>
    {
        await using var stream = typeof(VideoTutorialRenderer).Assembly.GetManifestResourceStream("ValteVik.WindowsVideoTutorialRenderer.js");
        if (stream is null) return "/* video tutorial renderer unavailable */";
        using var reader = new StreamReader(stream);
        return await reader.ReadToEndAsync();
    });

    /// <summary>The document-created script the tutorial preview needs in every page.</summary>
    public static Task<string> PageScriptAsync() => Script.Value;
}

internal static class ValteVikTelemetry
{
    public static void RecordCompatibilityFallback(string area, Exception error, params (string Key, string Value)[] details) =>
        Trace.TraceWarning("Compatibility fallback {0}: {1} {2}", area, error.Message,
            string.Join(", ", details.Select(detail => detail.Key + "=" + detail.Value)));

    public static void RecordRecovered(string area, Exception error) =>
        Trace.TraceWarning("Recovered {0}: {1}", area, error.Message);
}

/// <summary>Narrates a browser recording with the installed Windows voice and encodes the audio as M4A.</summary>
internal static class WindowsBrowserTutorial
{
    /// <summary>
    /// Task.Run's token only stops speech that has not started yet; a running Speak call finishes.
    /// </summary>
    public static Task<BrowserTutorialAssets> GenerateAsync(BrowserRecordingFile recording,
        IReadOnlyList<CaptureStep> steps, string language, string audioTitle, bool includesMusic,
        IReadOnlySet<Guid> excludedSteps, CancellationToken token) =>
        BrowserTutorialAssets.GenerateAsync(recording, steps, language, audioTitle, includesMusic,
            (text, cancellation) => Task.Run(() => Speak(text, language), cancellation),
            EncodeM4aAsync, excludedSteps, token);

    private static short[] Speak(string text, string language)
    {
        try
        {
            using var synthesizer = new System.Speech.Synthesis.SpeechSynthesizer();
            // Only enabled voices count; with none, narration cannot run at all.
            var voices = synthesizer.GetInstalledVoices().Where(voice => voice.Enabled).ToArray();
            if (voices.Length == 0) throw new BrowserTutorialVoiceUnavailableException("No voice is installed.");
            // The voice is chosen in this order: a culture name starting with the language ("en"
            // matches "en-US"), then the same two-letter language ("en-GB" gives "en"), then the
            // first voice.
            var voice = voices.FirstOrDefault(v => v.VoiceInfo.Culture.Name.StartsWith(language, StringComparison.OrdinalIgnoreCase))
                ?? voices.FirstOrDefault(v => v.VoiceInfo.Culture.TwoLetterISOLanguageName ==
                    language.Split('-')[0]) ?? voices[0];
            synthesizer.SelectVoice(voice.VoiceInfo.Name);
            using var output = new MemoryStream();
            // This is 16-bit mono PCM at 44.1 kHz, so one second is 88,200 bytes, or 44,100
            // samples.
            synthesizer.SetOutputToAudioStream(output, new System.Speech.AudioFormat.SpeechAudioFormatInfo(
                44_100, System.Speech.AudioFormat.AudioBitsPerSample.Sixteen, System.Speech.AudioFormat.AudioChannel.Mono));
            synthesizer.Speak(text);
            // Detaches the stream from the synthesizer before its bytes are read.
            synthesizer.SetOutputToNull();
            var bytes = output.ToArray();
            // An odd trailing byte is dropped, because each sample takes two bytes.
            var samples = new short[bytes.Length / 2];
            Buffer.BlockCopy(bytes, 0, samples, 0, samples.Length * 2);
            return samples;
        }
        catch (Exception error) when (error is PlatformNotSupportedException or InvalidOperationException
            and not BrowserTutorialVoiceUnavailableException)
        {
            // Platform and invalid-operation failures are reported as an unavailable voice, and
            // the original error is kept as the inner exception.
            throw new BrowserTutorialVoiceUnavailableException(error.Message, error);
        }
    }

    private static async Task EncodeM4aAsync(string wave, string destination, CancellationToken token)
    {
        var source = await StorageFile.GetFileFromPathAsync(wave);
        var folder = await StorageFolder.GetFolderFromPathAsync(System.IO.Path.GetDirectoryName(destination)!);
        // ReplaceExisting overwrites any earlier file at the destination.
        var target = await folder.CreateFileAsync(System.IO.Path.GetFileName(destination), CreationCollisionOption.ReplaceExisting);
        var prepared = await new MediaTranscoder().PrepareFileTranscodeAsync(source, target,
            MediaEncodingProfile.CreateM4a(AudioEncodingQuality.High)).AsTask(token);
        // When the profile cannot be applied, nothing is written, and the transcoder's reason goes
        // into the exception.
        if (!prepared.CanTranscode)
            throw new InvalidDataException("The narration could not be encoded: " + prepared.FailureReason);
        await prepared.TranscodeAsync().AsTask(token);
    }
}

/// <summary>
/// Films the browser pane of the app's own window (a crop of the window) into an MP4 through the
/// screen recorder the services use, with the pointer track the tutorial reads.
/// </summary>
internal sealed class BrowserWindowRecorder : IDisposable
{
    private readonly nint _window;
    private readonly BrowserRecordingCrop _crop;
    private readonly string _workspace;
    private readonly Recorder _recorder;
    private readonly Stopwatch _clock = new();
    private readonly List<RecordingPointerEvent> _pointer = [];
    /// <summary>
    /// Continuations run asynchronously, so code awaiting Completion does not run inside the
    /// recorder's callback.
    /// </summary>
    private readonly TaskCompletionSource _completion = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Dispose deletes the workspace unless it is saved or preserved.
    /// </summary>
    private bool _saved, _preserved, _disposed;

    private BrowserWindowRecorder(nint window, BrowserRecordingCrop crop, string workspace)
    {
        (_window, _crop, _workspace) = (window, crop, workspace);
        var bounds = WindowBounds(window);
        // The rectangle is in screen coordinates: the window's corner plus the crop offset, e.g.
        // window (100,50) and crop (8,40) give (108,90).
        var source = new DisplayRecordingSource(@"\\.\DISPLAY1")
        { SourceRect = new ScreenRect(bounds.X + crop.X, bounds.Y + crop.Y, crop.Width, crop.Height) };
        var options = new RecorderOptions();
        options.SourceOptions.RecordingSources.Add(source);
        options.OutputOptions.RecorderMode = ScreenRecorderLib.RecorderMode.Video;
        options.VideoEncoderOptions.IsFragmentedMp4Enabled = false;
        // The pointer is not drawn into the video; RecordPointer keeps its own track instead.
        options.MouseOptions.IsMousePointerEnabled = false;
        _recorder = Recorder.CreateRecorder(options);
        // Both outcomes use TrySet, because Dispose may already have settled Completion.
        _recorder.OnRecordingComplete += (_, _) => _completion.TrySetResult();
        _recorder.OnRecordingFailed += (_, args) => _completion.TrySetException(new IOException(args.Error));
    }

    public string VideoPath => System.IO.Path.Combine(_workspace, "recording.mp4");
    public Task Completion => _completion.Task;
    public bool FinishRequested { get; private set; }
    public bool RecoveredAfterStopError { get; private set; }
    /// <summary>The crop size when it had to be made smaller than the pane, else null.</summary>
    public (int Width, int Height)? ReducedSize { get; private set; }
    /// <summary>
    /// Null unless recording; the clock stops while paused, so action times leave out paused spans.
    /// </summary>
    public double? CurrentActionTime => _recorder.Status == RecorderStatus.Recording ? _clock.Elapsed.TotalSeconds : null;

    public static BrowserRecordingCrop? ReadCrop(nint window, LogicalRect pane, double scale)
    {
        var bounds = WindowBounds(window);
        var origin = new Point();
        // Returns no crop when the client origin cannot be read.
        if (!ClientToScreen(window, ref origin)) return null;
        return BrowserRecordingCrop.Resolve(bounds, new LogicalPoint(origin.X, origin.Y), pane, scale);
    }

    public static async Task<BrowserWindowRecorder> StartAsync(nint window, BrowserRecordingCrop crop, CancellationToken token)
    {
        // Each recording gets its own temporary folder, so sessions never share files.
        var workspace = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ValteVik", "browser-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(workspace);
        var recorder = new BrowserWindowRecorder(window, crop, workspace);
        // Even sizes up to 4K keep the encoder's limits; a larger pane is filmed scaled down.
        if (crop.Width > 3840 || crop.Height > 2160)
            recorder.ReducedSize = (Math.Min(crop.Width, 3840) & ~1, Math.Min(crop.Height, 2160) & ~1);
        // For an oversized pane, each side is capped and its low bit cleared, e.g. 4000×1081
        // becomes 3840×1080. The clock starts right after Record, so pointer times count from the
        // start of the recording.
        recorder._recorder.Record(recorder.VideoPath);
        recorder._clock.Start();
        // The 50 ms wait lets an immediate recorder failure surface here; a later failure only
        // faults Completion.
        await Task.Delay(50, token);
        if (recorder._completion.Task.IsFaulted)
        {
            var error = recorder._completion.Task.Exception!.InnerException!;
            // The workspace is deleted before the error is rethrown.
            await recorder.DiscardAsync();
            throw new InvalidOperationException(error.Message, error);
        }
        return recorder;
    }

    public void RecordPointer(LogicalPoint point, bool down)
    {
        // Pointer events are dropped unless recording, and also once the cap is reached.
        if (_recorder.Status != RecorderStatus.Recording || _pointer.Count >= RecordingPointerActivity.MaximumRecordingEvents) return;
        var bounds = WindowBounds(_window);
        var client = new Point();
        ClientToScreen(_window, ref client);
        // The point is client-relative; it is moved to screen coordinates and then made relative
        // to the window before normalizing. A null result is skipped, and events are added under
        // the lock FinishAsync copies under.
        var screen = new LogicalPoint(client.X + point.X, client.Y + point.Y);
        if (_crop.NormalizePointer(new LogicalRect(0, 0, bounds.Width, bounds.Height),
            new LogicalPoint(screen.X - bounds.X, screen.Y - bounds.Y), down) is { } normalized)
            lock (_pointer) _pointer.Add(new(_clock.Elapsed.TotalSeconds, down, normalized));
    }

    public bool Pause()
    {
        // Returns true when already paused and false in any other non-recording state.
        if (_recorder.Status != RecorderStatus.Recording) return _recorder.Status == RecorderStatus.Paused;
        _recorder.Pause();
        _clock.Stop();
        return true;
    }

    public bool Resume()
    {
        if (_recorder.Status != RecorderStatus.Paused) return _recorder.Status == RecorderStatus.Recording;
        _recorder.Resume();
        _clock.Start();
        return true;
    }

    public async Task<BrowserRecordingFile> FinishAsync()
    {
        FinishRequested = true;
        _clock.Stop();
        _recorder.Stop();
        // A stop error is accepted when the video file still exists, and RecoveredAfterStopError
        // records that.
        try { await Completion.ConfigureAwait(false); }
        catch (IOException) when (File.Exists(VideoPath)) { RecoveredAfterStopError = true; }
        var recording = await BrowserRecordingFile.ConfirmAsync(VideoPath).ConfigureAwait(false);
        RecordingPointerEvent[] events;
        lock (_pointer) events = [.. _pointer];
        // The file is confirmed again after the pointer track is appended, because appending
        // rewrites it.
        if (events.Length > 0)
        {
            await RecordingPointerActivity.AppendToRecordingAsync(VideoPath, events, recording.Duration).ConfigureAwait(false);
            recording = await BrowserRecordingFile.ConfirmAsync(VideoPath).ConfigureAwait(false);
        }
        return recording;
    }

    /// <summary>Keeps the workspace after a failed finish so the user can retry; returns its folder.</summary>
    public string? PreserveWorkspace()
    {
        // A folder that is already gone cannot be preserved.
        if (!Directory.Exists(_workspace)) return null;
        _preserved = true;
        return _workspace;
    }

    public void MarkWorkspaceSaved() => _saved = true;

    public async Task DiscardAsync()
    {
        FinishRequested = true;
        if (_recorder.Status != RecorderStatus.Idle) _recorder.Stop();
        // Waits at most 2 s for the recorder, then disposes either way.
        await Task.WhenAny(Completion, Task.Delay(2000)).ConfigureAwait(false);
        // Discarding overrides an earlier PreserveWorkspace; only a saved workspace survives.
        _preserved = false;
        Dispose();
    }

    public void Dispose()
    {
        // Repeated calls do nothing.
        if (_disposed) return;
        _disposed = true;
        _recorder.Dispose();
        // Settles Completion, so code awaiting it cannot hang after disposal.
        _completion.TrySetResult();
        if (!_saved && !_preserved)
            try { Directory.Delete(_workspace, true); }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException) { }
    }

    /// <summary>
    /// These are screen pixels; a closed or invalid window throws.
    /// </summary>
    private static LogicalRect WindowBounds(nint window) =>
        GetWindowRect(window, out var rect)
            ? new LogicalRect(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top)
            : throw new InvalidOperationException("The browser window is not available.");

    /// <summary>
    /// Field order matches the Win32 POINT and RECT layouts that user32 fills.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)] private struct Point { public int X, Y; }
    [StructLayout(LayoutKind.Sequential)] private struct Rect { public int Left, Top, Right, Bottom; }
    [DllImport("user32.dll")] private static extern bool GetWindowRect(nint window, out Rect rect);
    [DllImport("user32.dll")] private static extern bool ClientToScreen(nint window, ref Point point);
}
