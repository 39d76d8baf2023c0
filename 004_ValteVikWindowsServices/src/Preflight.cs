/*
 * Decides whether a recording may start on this machine. RecordingEnvironmentProbe gathers live
 * facts into one RecordingEnvironmentFacts value: the OS build read through ntdll, process
 * bitness, whether the session is interactive or remote, whether the target is still valid,
 * capture-exclusion support and a storage verdict. RecordingEnvironmentEvaluator then grades those
 * facts into a report of issues, each a Blocker or a Warning. The evaluator never probes anything
 * itself, so it can be fed hand-made facts. The report splits its issues by severity, and
 * recording is allowed only when no blocker remains.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ValteVik.Windows.Services;

public sealed record RecordingEnvironmentFacts(
    Version WindowsVersion,
    bool Is64BitProcess,
    bool IsUserInteractive,
    bool IsRemoteSession,
    bool IsTargetValid,
    bool IsCaptureExclusionSupported,
    RecordingStorageDecision Storage);

public sealed record RecordingEnvironmentReport(
    IReadOnlyList<RecordingEnvironmentIssue> Issues,
    RecordingStorageDecision Storage)
{
    /// <summary>
    /// Blockers and Warnings build a fresh filtered array on every access, so CanRecord filters the
    /// list again each time it is read.
    /// </summary>
    public IReadOnlyList<RecordingEnvironmentIssue> Blockers =>
        Issues.Where(issue => issue.Severity == RecordingEnvironmentSeverity.Blocker).ToArray();

    public IReadOnlyList<RecordingEnvironmentIssue> Warnings =>
        Issues.Where(issue => issue.Severity == RecordingEnvironmentSeverity.Warning).ToArray();

    public bool CanRecord => Blockers.Count == 0;
}

public static class RecordingEnvironmentEvaluator
{
    /// <summary>
    /// Version compares major, then minor, then build: 10.0.19044 falls below this minimum and is
    /// blocked, while 10.0.22000 passes.
    /// </summary>
    private static readonly Version MinimumWindowsVersion = new(10, 0, 19045);

    public static RecordingEnvironmentReport Evaluate(RecordingEnvironmentFacts facts)
    {
        // Each check below runs independently, so one report can carry several blockers, listed in
        // this fixed order; RecordingEnvironmentException joins their messages in the same order.
        var issues = new List<RecordingEnvironmentIssue>();
        if (facts.WindowsVersion < MinimumWindowsVersion)
        {
            issues.Add(new RecordingEnvironmentIssue(
                "unsupportedWindowsVersion",
                RecordingEnvironmentSeverity.Blocker,
                "需要 Windows 10 22H2 或 Windows 11。"));
        }

        if (!facts.Is64BitProcess)
        {
            issues.Add(new RecordingEnvironmentIssue(
                "unsupportedArchitecture",
                RecordingEnvironmentSeverity.Blocker,
                "录制器需要 64 位进程。"));
        }

        if (!facts.IsUserInteractive)
        {
            issues.Add(new RecordingEnvironmentIssue(
                "nonInteractiveSession",
                RecordingEnvironmentSeverity.Blocker,
                "当前会话无法访问交互式桌面。"));
        }

        if (!facts.IsTargetValid)
        {
            issues.Add(new RecordingEnvironmentIssue(
                "invalidCaptureTarget",
                RecordingEnvironmentSeverity.Blocker,
                "录制目标已关闭或不再可用，请重新选择。"));
        }

        // Insufficient and CapacityUnavailable are separate kinds; any other storage kind adds no
        // issue at all.
        if (facts.Storage.Kind == RecordingStorageDecisionKind.Insufficient)
        {
            issues.Add(new RecordingEnvironmentIssue(
                "insufficientStorage",
                RecordingEnvironmentSeverity.Blocker,
                "磁盘空间不足，无法安全开始录制。"));
        }

        // An unreadable free-space figure is only a warning, so recording still proceeds and may
        // stop later for lack of space.
        if (facts.Storage.Kind == RecordingStorageDecisionKind.CapacityUnavailable)
        {
            issues.Add(new RecordingEnvironmentIssue(
                "storageCapacityUnavailable",
                RecordingEnvironmentSeverity.Warning,
                "无法读取磁盘余量；录制可以继续，但可能因空间不足中断。"));
        }

        if (facts.IsRemoteSession)
        {
            issues.Add(new RecordingEnvironmentIssue(
                "remoteDesktopSession",
                RecordingEnvironmentSeverity.Warning,
                "当前为远程桌面会话，受保护内容或断开连接后的画面可能无法录制。"));
        }

        if (!facts.IsCaptureExclusionSupported)
        {
            issues.Add(new RecordingEnvironmentIssue(
                "captureExclusionUnavailable",
                RecordingEnvironmentSeverity.Warning,
                "系统无法自动隐藏 ValteVik 窗口；开始后请让主窗口保持最小化。"));
        }

        return new RecordingEnvironmentReport(issues, facts.Storage);
    }
}

public static class RecordingEnvironmentProbe
{
    public static RecordingEnvironmentReport Check(
        RecordingRequest request,
        string storageRoot,
        bool? isCaptureExclusionSupported = null)
    {
        // A null isCaptureExclusionSupported counts as supported; only an explicit false produces
        // the capture-exclusion warning.
        var facts = new RecordingEnvironmentFacts(
            ReadWindowsVersion(),
            Environment.Is64BitProcess,
            Environment.UserInteractive,
            SystemInformation.TerminalServerSession,
            IsTargetValid(request),
            isCaptureExclusionSupported != false,
            RecordingStoragePolicy.EvaluateVolume(
                storageRoot,
                request.Options.RecordsCamera,
                WindowsVideoRecorder.VideoBitrateForTarget(request)));
        return RecordingEnvironmentEvaluator.Evaluate(facts);
    }

    /// <summary>
    /// A Region request with no region is invalid, and every kind other than Window and Region
    /// passes.
    /// </summary>
    private static bool IsTargetValid(RecordingRequest request) => request.Kind switch
    {
        RecordingSourceKind.Window => WindowCaptureProtection.IsWindowAvailable(
            request.WindowHandle,
            request.WindowIdentity),
        RecordingSourceKind.Region => request.Region is { } region &&
            WindowsVideoRecorder.IsRegionAvailable(region, null),
        _ => true
    };

    [System.Runtime.InteropServices.DllImport("ntdll.dll")]
    private static extern int RtlGetVersion(ref RtlOsVersionInfo versionInfo);

    private static Version ReadWindowsVersion()
    {
        // Size has to hold the struct's marshalled byte size before the call, because the native
        // function reads it to tell which structure layout it was given.
        var versionInfo = new RtlOsVersionInfo
        {
            Size = Marshal.SizeOf<RtlOsVersionInfo>()
        };

        // A zero status means success; any other status falls back to Environment.OSVersion rather
        // than failing the check.
        return RtlGetVersion(ref versionInfo) == 0
            ? new Version(versionInfo.Major, versionInfo.Minor, versionInfo.Build)
            : Environment.OSVersion.Version;
    }

    /// <summary>
    /// Sequential layout with the Unicode charset lays fields out in declared order and marshals
    /// ServicePack inline as 128 UTF-16 characters.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(
        System.Runtime.InteropServices.LayoutKind.Sequential,
        CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    private struct RtlOsVersionInfo
    {
        public int Size;
        public int Major;
        public int Minor;
        public int Build;
        public int PlatformId;

        [System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.ByValTStr,
            SizeConst = 128)]
        public string ServicePack;
    }
}
