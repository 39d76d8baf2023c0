/*
 * Wraps a preflight report in an exception whose message is every blocker's message, joined by
 * single spaces.
 */
namespace ValteVik.Windows.Services;

public sealed class RecordingEnvironmentException : InvalidOperationException
{
    public RecordingEnvironmentException(RecordingEnvironmentReport report)
        : base(string.Join(" ", report.Blockers.Select(issue => issue.Message)))
    {
        Report = report;
    }

    public RecordingEnvironmentReport Report { get; }
}
