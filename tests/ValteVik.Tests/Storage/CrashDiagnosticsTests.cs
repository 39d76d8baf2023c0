using ValteVik.Windows.Storage;

namespace ValteVik.Tests.Storage;

public sealed class CrashDiagnosticsTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "vv-crash-" + Guid.NewGuid().ToString("N"));

    public void Dispose() { if (Directory.Exists(_root)) Directory.Delete(_root, true); }

    [Fact]
    public void LeftoverMarkerIsReportedOnceAndNormalExitLeavesNone()
    {
        var first = new LaunchIncidentTracker(_root);
        // No marker from an earlier launch exists yet, so nothing is reported.
        Assert.Null(first.BeginLaunch("1.0", "100", "test-os"));
        var session = Guid.NewGuid();
        first.Update(LaunchPhase.Capturing, session);

        // The first tracker never called FinishLaunch, so its marker is found as an unexpected
        // termination.
        var second = new LaunchIncidentTracker(_root);
        var report = second.BeginLaunch("1.0", "101", "test-os");
        Assert.NotNull(report);
        Assert.Equal((LaunchPhase.Capturing, session, "100"), (report.PreviousLaunch.Phase, report.PreviousLaunch.ActiveSessionID, report.PreviousLaunch.BuildNumber));
        Assert.Single(second.UnexpectedTerminationReports());
        second.FinishLaunch();

        // FinishLaunch removed the marker, so the next launch reports nothing.
        Assert.Null(new LaunchIncidentTracker(_root).BeginLaunch("1.0", "102", "test-os"));
    }

    [Fact]
    public void RestartIsNotAnUnexpectedTerminationUnlessItFails()
    {
        var tracker = new LaunchIncidentTracker(_root);
        tracker.BeginLaunch("1.0", "100", "test-os");
        tracker.PrepareForRestart();
        Assert.Null(new LaunchIncidentTracker(_root).BeginLaunch("1.0", "101", "test-os"));
        // The failed restart restores the marker, so the following launch reports build 100 again.
        tracker.ResumeAfterFailedRestart();
        Assert.Equal("100", new LaunchIncidentTracker(_root).BeginLaunch("1.0", "102", "test-os")?.PreviousLaunch.BuildNumber);
    }
}
