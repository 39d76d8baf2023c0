/*
 * Opens project files that were handed to the window one at a time, in FIFO order, through
 * OpenSelectedProjectAsync. A pass runs only when the window is open, capture preferences are
 * ready, onboarding is hidden, the queue is not paused and no other pass is running. When another
 * view blocks opening, a one-shot dispatcher timer re-enters the method later. The finally block
 * stops that timer and clears the queued notice once the queue is empty or paused.
 */
using System.Runtime.ExceptionServices;
using Microsoft.UI.Xaml;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private async Task DrainActivatedProjectFilesAsync()
    {
        if (_windowClosed || !_capturePreferencesReady || OnboardingPanel.Visibility == Visibility.Visible
            || _drainingProjectFiles || _activatedProjectFiles.IsPaused)
        {
            return;
        }

        // Set before the first await, so a timer tick or another caller arriving during an await
        // returns early at the guard.
        _drainingProjectFiles = true;
        try
        {
            while (!_windowClosed && !_activatedProjectFiles.IsPaused && _activatedProjectFiles.Count > 0)
            {
                if (!CanOpenSelectedProject())
                {
                    // Another view currently owns the UI. Keep each file in the serial queue and
                    // automatically retry without dropping FIFO order.
                    if (_projectActivationTimer is null)
                    {
                        // Created once and reused; it is non-repeating, so each blocked pass
                        // schedules at most one retry 400 ms later.
                        _projectActivationTimer = DispatcherQueue.CreateTimer();
                        _projectActivationTimer.Interval = TimeSpan.FromMilliseconds(400);
                        _projectActivationTimer.IsRepeating = false;
                        _projectActivationTimer.Tick += (_, _) => _ = DrainActivatedProjectFilesAsync();
                        Closed += (_, _) => _projectActivationTimer?.Stop();
                    }

                    // The notice is shown once per blocked stretch; the finally block resets the
                    // flag.
                    if (!_projectOpenQueuedNoticeShown)
                    {
                        _projectOpenQueuedNoticeShown = true;
                        StatusText.Text = LicenseText("ProjectPackageOpenQueued");
                    }

                    if (!_projectActivationTimer.IsRunning)
                    {
                        _projectActivationTimer.Start();
                    }

                    // Leaving the loop keeps the blocked file at the head of the queue.
                    break;
                }

                var next = _activatedProjectFiles.StartNext();
                var result = ProjectOpenResult.Handled;
                Exception? failure = null;
                try
                {
                    result = await OpenSelectedProjectAsync(() => Task.FromResult(next?.Path), next);
                }
                catch (Exception exception)
                {
                    failure = exception;
                }

                // The queue is always finished, even when opening threw; the exception is rethrown
                // afterwards with its original stack trace.
                await _activatedProjectFiles.FinishAsync(result);
                if (failure is not null)
                {
                    ExceptionDispatchInfo.Capture(failure).Throw();
                }
                ApplyPausedProjectOpenPresentation();
            }
        }
        finally
        {
            _drainingProjectFiles = false;
            if (_activatedProjectFiles.Count == 0 || _activatedProjectFiles.IsPaused)
            {
                _projectActivationTimer?.Stop();
                _projectOpenQueuedNoticeShown = false;
                // Only the queued notice is cleared, so any newer status text stays.
                if (!_windowClosed && StatusText.Text == LicenseText("ProjectPackageOpenQueued"))
                {
                    StatusText.Text = string.Empty;
                }
            }
        }
    }
}
