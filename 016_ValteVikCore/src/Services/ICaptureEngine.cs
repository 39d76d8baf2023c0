/*
 * Contract for a capture engine. It reports each captured step and each failure through events,
 * can pause and resume, and returns a CaptureSessionResult when stopped. It is also asynchronously
 * disposable.
 */
using ValteVik.Core.Models;

namespace ValteVik.Core.Services;

public interface ICaptureEngine : IAsyncDisposable
{
    bool IsCapturing { get; }

    bool IsPaused { get; }

    int StepCount { get; }

    event EventHandler<CapturedStepEventArgs> StepCaptured;

    event EventHandler<CaptureFailedEventArgs> CaptureFailed;

    Task StartAsync(CancellationToken cancellationToken = default);

    void Pause();

    void ResumeCapture();

    Task<CaptureSessionResult> StopAsync(CancellationToken cancellationToken = default);
}
