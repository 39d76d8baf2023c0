/*
 * View model for the live capture controls. It tracks elapsed time with a one-second timer,
 * mirrors step counts and failures raised by the capture engine, and forwards pause, resume and
 * stop to that engine. A successful stop raises SessionCompleted with the engine's result. Dispose
 * must be called to stop the timer and detach from the engine's events.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using ValteVik.App.Services;
using ValteVik.Core.Models;
using ValteVik.Core.Services;
using System.Globalization;
using System.Windows.Threading;

namespace ValteVik.App.ViewModels;

public sealed partial class CaptureControllerViewModel : ObservableObject, IDisposable
{
    private readonly ICaptureEngine _captureEngine;
    private readonly ILogger<CaptureControllerViewModel> _logger;
    private readonly DispatcherTimer _timer;
    private readonly Dispatcher _dispatcher;
    /// <summary>
    /// The recording clock starts when this view model is constructed, not when the engine begins
    /// capturing.
    /// </summary>
    private readonly DateTimeOffset _startedAt = DateTimeOffset.Now;
    [ObservableProperty]
    private string elapsed = "00:00";
    [ObservableProperty]
    private int stepCount;
    [ObservableProperty]
    private bool isPaused;
    [ObservableProperty]
    private bool isStopping;
    [ObservableProperty]
    private string? errorMessage;

    public CaptureControllerViewModel(
        ICaptureEngine captureEngine,
        ILogger<CaptureControllerViewModel> logger)
    {
        _captureEngine = captureEngine;
        _logger = logger;
        // Engine events may arrive on other threads, so the constructing thread's dispatcher is
        // kept for marshalling property updates back to it.
        _dispatcher = Dispatcher.CurrentDispatcher;
        _captureEngine.StepCaptured += CaptureEngineOnStepCaptured;
        _captureEngine.CaptureFailed += CaptureEngineOnCaptureFailed;
        _timer = new DispatcherTimer(
            TimeSpan.FromSeconds(1),
            DispatcherPriority.Background,
            TimerOnTick,
            Dispatcher.CurrentDispatcher);
        _timer.Start();
    }

    public string RecordingLabel => IsPaused ? "Paused" : "Recording";

    public string PauseLabel => IsPaused ? "Resume" : "Pause";

    /// <summary>
    /// Builds "1 step" for exactly one step and the plural form otherwise, including "0 steps".
    /// </summary>
    public string StepLabel => StepCount == 1 ? "1 step" : $"{StepCount} steps";

    public event EventHandler<CaptureSessionCompletedEventArgs>? SessionCompleted;

    /// <summary>
    /// StepLabel is computed, so the UI is told to re-read it whenever StepCount changes.
    /// </summary>
    partial void OnStepCountChanged(int value)
    {
        OnPropertyChanged(nameof(StepLabel));
    }

    partial void OnIsPausedChanged(bool value)
    {
        OnPropertyChanged(nameof(RecordingLabel));
        OnPropertyChanged(nameof(PauseLabel));
    }

    [RelayCommand]
    private void TogglePause()
    {
        if (IsPaused)
        {
            _captureEngine.ResumeCapture();
        }
        else
        {
            _captureEngine.Pause();
        }

        // The flag flips only after the engine call returns, so an engine exception leaves the
        // paused state unchanged.
        IsPaused = !IsPaused;
    }

    [RelayCommand]
    private async Task StopAsync()
    {
        // Guards against a second stop while one is running; after a successful stop the flag
        // stays true, so later calls also return here.
        if (IsStopping)
        {
            return;
        }

        IsStopping = true;

        try
        {
            var result = await _captureEngine.StopAsync();
            SessionCompleted?.Invoke(this, new CaptureSessionCompletedEventArgs(result));
        }
        catch (Exception exception)
        {
            StopFailed(_logger, exception);
            ErrorMessage =
                "Capture could not be stopped safely. Please try again or check the local logs.";
            // Clearing the flag only on failure lets the user retry the stop.
            IsStopping = false;
        }
    }

    private void TimerOnTick(object? sender, EventArgs e)
    {
        var elapsed = DateTimeOffset.Now - _startedAt;
        // Switches to an hours format once an hour has passed, so 75 seconds shows "01:15" and
        // 3725 seconds shows "01:02:05".
        Elapsed = elapsed.TotalHours >= 1
            ? elapsed.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture)
            : elapsed.ToString(@"mm\:ss", CultureInfo.InvariantCulture);
    }

    private void CaptureEngineOnStepCaptured(object? sender, CapturedStepEventArgs e)
    {
        // StepCount takes the captured step's own Number rather than being incremented.
        _ = _dispatcher.InvokeAsync(() => StepCount = e.Step.Number);
    }

    private void CaptureEngineOnCaptureFailed(object? sender, CaptureFailedEventArgs e)
    {
        _ = _dispatcher.InvokeAsync(() => ErrorMessage = e.Message);
    }

    /// <summary>
    /// Unsubscribing keeps the engine from calling into this instance after it is disposed.
    /// </summary>
    public void Dispose()
    {
        _timer.Stop();
        _captureEngine.StepCaptured -= CaptureEngineOnStepCaptured;
        _captureEngine.CaptureFailed -= CaptureEngineOnCaptureFailed;
    }

    [LoggerMessage(
        LogLevel.Error,
        "Capture controller could not stop the active session")]
    private static partial void StopFailed(ILogger logger, Exception exception);
}
