namespace ValteVik.Windows.Services;

/// <summary>The top-level window that had the foreground when a hotkey or tray command came in.</summary>
public readonly record struct ForegroundCaptureWindow(nint Handle, CaptureWindowIdentity Identity)
{
    public uint Process => Identity.ProcessID;

    /// <summary>The same window in a list of recordable windows, checked by handle and process.</summary>
    public RecordableWindowInfo? FindIn(IEnumerable<RecordableWindowInfo> windows)
    {
        var (handle, identity) = (Handle, Identity);
        return handle == 0 ? null
            : windows.FirstOrDefault(window => window.Handle == handle && (!identity.IsKnown || window.Identity == identity));
    }
}

/// <summary>Reads a window's thread and process, as user32's GetWindowThreadProcessId does.</summary>
public delegate uint WindowThreadProcessReader(nint window, out uint processID);

/// <summary>The processes whose windows a capture leaves out; None means they could not be read.</summary>
public sealed class WindowCaptureProcessTreeTargets(IReadOnlySet<uint> processIDs, string channel)
{
    public static WindowCaptureProcessTreeTargets None { get; } = new(new HashSet<uint>(), string.Empty);
    public IReadOnlySet<uint> ProcessIDs { get; } = processIDs;
    public string Channel { get; } = channel;
    public bool Contains(uint processID) => ProcessIDs.Contains(processID);
}

public static partial class WindowCaptureProtection
{
    public static ForegroundCaptureWindow ReadForegroundCaptureWindow()
    {
        var root = RootOf(GetForegroundWindow());
        return root == 0 ? default : new(root, ReadIdentity(root));
    }

    /// <summary>Resolves the process of a window (and this process) into the tree a capture excludes.</summary>
    public static Func<nint, WindowCaptureProcessTreeTargets> CreateExcludedProcessTreeTargetResolver(
        WindowThreadProcessReader readProcess, string trustedChannel) => window =>
    {
        if (window == 0 || readProcess(window, out var processID) == 0 || processID == 0)
            return WindowCaptureProcessTreeTargets.None;
        return new(new HashSet<uint> { processID, (uint)Environment.ProcessId }, trustedChannel);
    };
}
