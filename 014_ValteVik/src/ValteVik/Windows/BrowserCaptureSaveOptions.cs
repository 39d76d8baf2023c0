/*
 * Works out which outputs a browser capture can be saved as from four flags, and picks the output
 * to use when one is requested or none is.
 */
namespace ValteVik.Windows;

/// <summary>Output availability for a recording captured in the app's own browser surface.</summary>
internal readonly record struct BrowserCaptureSaveOptions(
    bool HasVideo,
    bool HasSteps,
    bool TutorialHasNoTimedSteps,
    bool CanSaveWithoutRecording)
{
    /// <summary>
    /// VideoTutorial also needs timed steps; GuideWithoutRecording needs video, steps and the flag;
    /// any other value is false.
    /// </summary>
    public bool CanSave(BrowserCaptureOutput output) => output switch
    {
        BrowserCaptureOutput.Guide => HasSteps,
        BrowserCaptureOutput.OriginalRecording => HasVideo,
        BrowserCaptureOutput.VideoTutorial => HasVideo && HasSteps && !TutorialHasNoTimedSteps,
        BrowserCaptureOutput.GuideWithoutRecording =>
            HasVideo && HasSteps && CanSaveWithoutRecording,
        _ => false
    };

    public BrowserCaptureOutput Primary(BrowserCaptureOutput? requested)
    {
        // A requested output that can't be saved is ignored rather than rejected.
        if (requested is { } output && CanSave(output))
            return output;
        if (CanSave(BrowserCaptureOutput.VideoTutorial))
            return BrowserCaptureOutput.VideoTutorial;
        // With no video and no steps this still returns Guide, although CanSave(Guide) is false.
        return HasVideo ? BrowserCaptureOutput.OriginalRecording : BrowserCaptureOutput.Guide;
    }
}
