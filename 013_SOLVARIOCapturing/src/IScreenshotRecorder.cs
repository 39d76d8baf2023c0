/*
 * Declares a recording session that starts with a capture type and a config, can be stopped, and
 * can be paused or resumed either automatically or manually. It reports state through Recording,
 * IsPaused and IsPausedManually, and raises StateChanged, PreCapture, Captured and PostCapture
 * events.
 */
using SOLVARIO.Common;
using System;

namespace SOLVARIO.Capturing
{
    public interface IScreenshotRecorder
    {
        bool Recording { get; }
        bool IsPaused { get; }
        bool IsPausedManually { get; }
        PDRuntimeContext RecordingRuntime { get; }
        event EventHandler StateChanged;
        event EventHandler PreCapture;
        event EventHandler<ScreenshotEventArgs> Captured;
        event EventHandler PostCapture;

        bool StartRecording(CaptureType captureType, RecordingConfig config);
        void StopRecording();

        void Pause();
        void Resume();

        void ResumeManually();
        void PauseManually();
    }
}
