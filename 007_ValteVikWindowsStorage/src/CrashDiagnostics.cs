/*
 * Keeps a launch marker file on disk while the app runs, so a marker still present at the next
 * start reveals an unexpected termination, and writes crash reports for unhandled exceptions next
 * to it. BeginLaunch turns any leftover marker into a report and then writes a fresh one. Update
 * rewrites the marker as the phase changes, and FinishLaunch or PrepareForRestart delete it. Every
 * state-changing public method runs under one lock, every file is written to a temp file and then
 * moved into place, and the directory is pruned to the newest twenty reports.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ValteVik.Windows.Storage;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LaunchPhase { Launching, Idle, Capturing, Paused, Finalizing, Terminating }

/// <summary>
/// Launch holds the marker that was current when the crash happened, or null when no launch is
/// active.
/// </summary>
public sealed record CrashDiagnosticReport(DateTimeOffset RecordedAt, string Source, string ExceptionType, int HResult, IReadOnlyList<string> Frames, LaunchMarker? Launch);

public sealed class LaunchIncidentTracker
{
    private const int MaximumRetainedReports = 20;
    private const int MaximumFrames = 64;
    /// <summary>
    /// Shared by every read and write: property and enum names are camelCase, and integer enum
    /// values are still accepted when reading.
    /// </summary>
    private readonly static JsonSerializerOptions JsonOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, WriteIndented = true, Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true) } };
    private readonly string _root;
    private readonly Func<DateTimeOffset> _now;
    private readonly object _gate = new();
    /// <summary>
    /// In-memory copy of the marker. It is null before BeginLaunch and after FinishLaunch, and it
    /// is kept through PrepareForRestart so a failed restart can write it back.
    /// </summary>
    private LaunchMarker? _marker;

    public LaunchIncidentTracker(string? root = null, Func<DateTimeOffset>? now = null)
    {
        _root = root ?? Path.Combine(AppStoragePaths.Root, "Diagnostics", "Crashes");
        _now = now ?? (() => DateTimeOffset.UtcNow);
    }

    public string Root => _root;

    public UnexpectedTerminationReport? BeginLaunch(string appVersion, string buildNumber, string? operatingSystem = null)
    {
        lock (_gate)
        {
            Directory.CreateDirectory(_root);
            UnexpectedTerminationReport? report = null;
            // A marker still on disk means the previous launch never reached FinishLaunch or
            // PrepareForRestart. It is reported before the write below overwrites it.
            if (ReadMarker() is { } previous)
            {
                report = new UnexpectedTerminationReport(_now(), previous);
                WriteReport($"unexpected-termination-{FileTimestamp(report.DetectedAt)}-{previous.LaunchID:N}.json", report);
            }
            var now = _now();
            // Version and build are cut to 64 characters and the OS string to 256. The created and
            // updated times start out equal.
            _marker = new LaunchMarker(Guid.NewGuid(), now, now, Limited(appVersion, MaximumFrames), Limited(buildNumber, MaximumFrames), Limited(operatingSystem ?? Environment.OSVersion.VersionString, 256), LaunchPhase.Launching);
            // Unlike in Update, a failed write here propagates to the caller.
            WriteAtomic(MarkerPath, _marker);
            PruneReports();
            return report;
        }
    }

    public void Update(LaunchPhase phase, Guid? activeSessionID = null)
    {
        lock (_gate)
        {
            // Calls made before BeginLaunch or after FinishLaunch are ignored.
            if (_marker is null) return;
            // Leaving out activeSessionID clears any session recorded earlier.
            _marker = _marker with { UpdatedAt = _now(), Phase = phase, ActiveSessionID = activeSessionID };
            // Write errors are swallowed so phase changes never throw. The in-memory marker is
            // updated either way.
            TryWriteAtomic(MarkerPath, _marker);
        }
    }

    public CrashDiagnosticReport? RecordUnhandledException(Exception exception, string source)
    {
        lock (_gate)
        {
            try
            {
                Directory.CreateDirectory(_root);
                // The current marker is attached so the crash can be tied to its launch phase and
                // session.
                var report = new CrashDiagnosticReport(_now(), Limited(source, MaximumFrames), Limited(exception.GetType().FullName ?? exception.GetType().Name, 256), exception.HResult, SanitizedFrames(exception), _marker);
                WriteReport($"crash-{FileTimestamp(report.RecordedAt)}-{Guid.NewGuid():N}.json", report);
                PruneReports();
                return report;
            }
            catch (Exception)
            {
                // Any failure, including in serialization, returns null, so a crash handler
                // calling this never throws a second time.
                return null;
            }
        }
    }

    // Removes the marker as part of clean normal-exit cleanup. Must complete (or be suppressed only by
    // an IOException/UnauthorizedAccessException) before the process closes; otherwise the next launch
    // will misreport a clean exit as an unexpected termination.
    public void FinishLaunch()
    {
        lock (_gate)
        {
            _marker = null;
            RemoveLaunchMarker();
        }
    }

    // An orderly restart deliberately terminates this process. Removing the current-launch marker
    // prevents that intentional operation from being reported as an unexpected termination.
    public void PrepareForRestart()
    {
        lock (_gate) RemoveLaunchMarker();
    }

    public void ResumeAfterFailedRestart()
    {
        lock (_gate)
        {
            // Writes back the marker that PrepareForRestart removed, so this launch is tracked
            // again.
            if (_marker is not null) TryWriteAtomic(MarkerPath, _marker);
        }
    }

    private void RemoveLaunchMarker()
    {
        try
        {
            File.Delete(MarkerPath);
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    public IReadOnlyList<UnexpectedTerminationReport> UnexpectedTerminationReports() => ReadReports<UnexpectedTerminationReport>("unexpected-termination-*.json").OrderByDescending(report => report.DetectedAt).ToArray();
    public IReadOnlyList<CrashDiagnosticReport> CrashReports() => ReadReports<CrashDiagnosticReport>("crash-*.json").OrderByDescending(report => report.RecordedAt).ToArray();
    private string MarkerPath => Path.Combine(_root, "active-launch.json");

    private LaunchMarker? ReadMarker()
    {
        // A missing, locked or malformed marker reads as null, which is treated as a clean
        // previous exit.
        try { return JsonSerializer.Deserialize<LaunchMarker>(File.ReadAllBytes(MarkerPath), JsonOptions); }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException) { return null; }
    }

    private IReadOnlyList<T> ReadReports<T>(string pattern)
    {
        if (!Directory.Exists(_root)) return Array.Empty<T>();
        var values = new List<T>();
        foreach (var path in Directory.EnumerateFiles(_root, pattern))
        {
            try
            {
                // Unreadable or malformed reports are skipped instead of failing the whole list.
                if (JsonSerializer.Deserialize<T>(File.ReadAllBytes(path), JsonOptions) is { } value) values.Add(value);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException) { }
        }
        return values;
    }

    private static IReadOnlyList<string> SanitizedFrames(Exception exception)
    {
        var frames = new List<string>();
        // Walks the exception and its inner exceptions against one shared 64-frame budget. For
        // example, an outer trace of 50 frames and an inner trace of 30 give all 50 outer frames
        // plus the first 14 inner ones.
        for (Exception? current = exception; current is not null && frames.Count < MaximumFrames; current = current.InnerException)
        {
            // Passing false leaves out file and line information, so only type and method names
            // remain.
            foreach (var frame in new StackTrace(current, false).GetFrames() ?? Array.Empty<StackFrame>())
            {
                var method = frame.GetMethod();
                if (method is null) continue;
                var declaringType = method.DeclaringType?.FullName;
                // Each entry is Type.Method, or just the method name when the declaring type is
                // unknown, cut to 512 characters.
                frames.Add(Limited(string.IsNullOrWhiteSpace(declaringType) ? method.Name : declaringType + "." + method.Name, 512));
                if (frames.Count == MaximumFrames) break;
            }
        }
        return frames;
    }

    private void WriteReport<T>(string name, T report) => WriteAtomic(Path.Combine(_root, name), report);

    private static void WriteAtomic<T>(string destination, T value)
    {
        // The temp file sits in the destination's directory with a leading dot and a .tmp suffix.
        // This keeps the move within one folder, and the *.json pattern in PruneReports never
        // matches it.
        var temp = Path.Combine(Path.GetDirectoryName(destination)!, $".{Path.GetFileName(destination)}.{Guid.NewGuid():N}.tmp");
        try
        {
            File.WriteAllBytes(temp, JsonSerializer.SerializeToUtf8Bytes(value, JsonOptions));
            // The overwriting move puts the finished file in place in one step, so readers never
            // see a half-written report.
            File.Move(temp, destination, true);
        }
        finally
        {
            // The temp file only remains here if the write or the move failed; the original
            // exception still propagates.
            if (File.Exists(temp)) File.Delete(temp);
        }
    }

    private static void TryWriteAtomic<T>(string destination, T value)
    {
        try { WriteAtomic(destination, value); }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    private void PruneReports()
    {
        // Crash and unexpected-termination reports share one budget. Every JSON file except the
        // marker is sorted newest first by write time, and everything after the twentieth is
        // deleted.
        foreach (var file in Directory.EnumerateFiles(_root, "*.json").Where(path => !string.Equals(path, MarkerPath, StringComparison.OrdinalIgnoreCase)).Select(path => new FileInfo(path)).OrderByDescending(info => info.LastWriteTimeUtc).ToArray().Skip(MaximumRetainedReports))
        {
            try { file.Delete(); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }

    private static string FileTimestamp(DateTimeOffset value)
    {
        // Uses UTC to the millisecond with no colons, so the name is valid on Windows and sorts in
        // time order as text.
        return value.UtcDateTime.ToString("yyyyMMddTHHmmssfffZ");
    }

    private static string Limited(string value, int maximumLength)
    {
        // Strings at or under the limit are returned unchanged.
        return value.Length <= maximumLength ? value : value[..maximumLength];
    }
}
