using System.Runtime.InteropServices;

namespace ValteVik.Windows;

internal enum ApplicationExitDecision { Proceed, Busy, Unavailable }

internal static class COMHelper
{
    /// <summary>
    /// Waits for the exit work that was started to settle, then lets the runtime release the COM
    /// wrappers it left behind, so a refused exit holds no stale WinRT objects.
    /// </summary>
    internal static async Task CleanupWinRTObjectsAsync(Task completed)
    {
        try { await completed.ConfigureAwait(true); }
        catch (Exception error) when (error is OperationCanceledException or COMException or InvalidOperationException) { }
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }
}

/// <summary>Runs the final exit work once; a later request joins the run already started.</summary>
internal sealed class ApplicationExitCoordinator
{
    private Task? _run;

    internal Task RunAsync(Func<Task> exit) => _run ??= exit();
}
